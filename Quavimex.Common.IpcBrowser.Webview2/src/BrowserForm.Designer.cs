namespace Quavimex.Common.IpcBrowser.Webview2
{
    partial class BrowserForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Panel panelBrowser;
        private Microsoft.Web.WebView2.WinForms.WebView2 webView;
        private System.Windows.Forms.PictureBox loaderImage;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelBrowser = new System.Windows.Forms.Panel();
            this.webView = new Microsoft.Web.WebView2.WinForms.WebView2();
            this.loaderImage = new System.Windows.Forms.PictureBox();
            this.panelBrowser.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.webView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.loaderImage)).BeginInit();
            this.SuspendLayout();
            // 
            // panelBrowser
            // 
            this.panelBrowser.BackColor = System.Drawing.SystemColors.ControlDarkDark;
            this.panelBrowser.Controls.Add(this.loaderImage);
            this.panelBrowser.Controls.Add(this.webView);
            this.panelBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelBrowser.Location = new System.Drawing.Point(0, 2);
            this.panelBrowser.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.panelBrowser.Name = "panelBrowser";
            this.panelBrowser.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.panelBrowser.Size = new System.Drawing.Size(1200, 690);
            this.panelBrowser.TabIndex = 0;
            // 
            // webView
            // 
            this.webView.AllowExternalDrop = true;
            this.webView.CreationProperties = null;
            this.webView.DefaultBackgroundColor = System.Drawing.Color.White;
            this.webView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webView.Location = new System.Drawing.Point(0, 2);
            this.webView.Name = "webView";
            this.webView.Size = new System.Drawing.Size(1200, 688);
            this.webView.TabIndex = 0;
            this.webView.ZoomFactor = 1D;
            // 
            // loaderImage
            // 
            this.loaderImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.loaderImage.Location = new System.Drawing.Point(0, 2);
            this.loaderImage.Name = "loaderImage";
            this.loaderImage.Size = new System.Drawing.Size(1200, 688);
            this.loaderImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.loaderImage.TabIndex = 1;
            this.loaderImage.TabStop = false;
            // 
            // BrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1200, 692);
            this.Controls.Add(this.panelBrowser);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "BrowserForm";
            this.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.Text = "Form1";
            this.panelBrowser.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.webView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.loaderImage)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
