/*
 * Hosts a WebView2 page in a form and bridges it to another process through WM_COPYDATA messages.
 * The constructor builds the window, starts browser setup in the background and reports its window
 * handle to the configured receiver. Messages posted from page script and execute requests
 * arriving in WndProc each go into their own queue. The 300 ms timer drains those queues one item
 * per tick and closes the form once the parent process no longer exists. Resize and close events
 * are reported through the same SendMessage path.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using Quavimex.Common.IpcBrowser.Webview2.Shared;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Quavimex.Common.IpcBrowser.Webview2
{
    internal partial class BrowserForm : System.Windows.Forms.Form
    {
        private readonly InternalBrowserConfiguration configuration;

        /// <summary>
        /// Pending outbound messages, each already carrying the execute prefix; filled by
        /// WebView_WebMessageReceived and drained by the timer.
        /// </summary>
        private Queue<string> browserToRevitActions = new Queue<string>();
        /// <summary>
        /// Pending compact JSON arguments for page script; filled by WndProc and drained by the
        /// timer.
        /// </summary>
        private Queue<string> revitToBrowserActions = new Queue<string>();
        private System.Windows.Forms.Timer actionTimer = new System.Windows.Forms.Timer()
        {
            Interval = 300
        };

        public BrowserForm(InternalBrowserConfiguration configuration)
        {
            this.configuration = configuration;
            this.InitializeComponent();
            // Not awaited, so the rest of the constructor runs while the WebView2 environment is
            // still being created.
            this.CreateBrowserAsync();

            this.FormClosed += this.Form_Browser_FormClosed;

            this.ResizeEnd += this.BrowserForm_ResizeEnd;

            this.Text = configuration.Title;
            if (!string.IsNullOrWhiteSpace(configuration.IconPath) && System.IO.File.Exists(configuration.IconPath))
            {
                using System.Drawing.Bitmap iconBitmap = new System.Drawing.Bitmap(configuration.IconPath);
                this.Icon = System.Drawing.Icon.FromHandle(iconBitmap.GetHicon());
            }

            if (!string.IsNullOrWhiteSpace(configuration.LoaderImagePath) && System.IO.File.Exists(configuration.LoaderImagePath))
            {
                var image = Image.FromFile(configuration.LoaderImagePath);
                // The loader image is in the panel's controls ahead of the web view, so it draws
                // on top until WebView_ContentLoading hides it.
                this.loaderImage.Image = image;
                this.loaderImage.Size = new Size(image.Width, image.Height);
            }

            this.Width = configuration.DialogWidth;
            this.Height = configuration.DialogHeight;

            if (configuration.ParentProcessId > 0 && configuration.WindowMode == WindowMode.Embedded)
            {
                // Set browser as a child window of Revit
                try
                {
                    System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(configuration.ParentProcessId);
                    IntPtr parentHWnd = process.MainWindowHandle;
                    User32.SetWindowLong(new HandleRef(this, this.Handle), -8, parentHWnd);
                }
                catch (Exception)
                {
                }
            }
            else if (configuration.WindowMode == WindowMode.Modal)
            {
                this.TopMost = true;
            }

            //We already know the form Handle at this point
            SendMessage(BrowserMessages.HandlePrefix + this.Handle.ToString());

            this.actionTimer.Tick += this.Action_timer_Tick;
            this.actionTimer.Start();
        }

        /// <summary>
        /// Reports the outer form size as "W,H" after the prefix, e.g. a 1024 by 768 form sends
        /// "1024,768".
        /// </summary>
        private void BrowserForm_ResizeEnd(object sender, EventArgs e)
        {
            var size = this.Size;
            SendMessage(BrowserMessages.ResizePrefix + $"{size.Width},{size.Height}");
        }

        /// <summary>
        /// Each tick handles at most one message in each direction, so five queued messages take
        /// five ticks, about 1.5 seconds.
        /// </summary>
        private void Action_timer_Tick(object sender, EventArgs e)
        {
            if (this.browserToRevitActions.Count > 0)
            {
                var message = this.browserToRevitActions.Dequeue();
                SendMessage(message);
            }

            if (this.revitToBrowserActions.Count > 0)
            {
                var message = this.revitToBrowserActions.Dequeue();
                // With object name "app" and function "run", the message {"a":1} becomes
                // app.run({"a":1}); without a function it becomes app({"a":1}).
                var script = string.IsNullOrWhiteSpace(this.configuration.Net2JsObjectOptionalExecuteFunctionName)
                    ? this.configuration.Net2JsObjectName + "(" + message + ")"
                    : this.configuration.Net2JsObjectName + "." + this.configuration.Net2JsObjectOptionalExecuteFunctionName + "(" + message + ")";

                this.webView.ExecuteScriptAsync(script);
            }

            if (configuration.ParentProcessId > 0)
            {
                try
                {
                    // Only the exception matters here: if the lookup throws, the parent is treated
                    // as gone and the form closes, which also sends the close message.
                    Process.GetProcessById(configuration.ParentProcessId);
                }
                catch (Exception)
                {
                    this.Close();
                }
            }
        }

        private void SendMessage(string message)
        {
            // A zero receiver handle makes every outbound notification a no-op.
            if (configuration.MessageHandle == IntPtr.Zero)
            {
                return; //Nothing to notify
            }

            MessageStruct data;
            data.Message = message;
            int size = Marshal.SizeOf(data);
            IntPtr pData = Marshal.AllocHGlobal(size);

            try
            {
                // The structure is copied into unmanaged memory because WM_COPYDATA carries a
                // pointer and byte count, not a managed object.
                Marshal.StructureToPtr(data, pData, true);

                CopyDataStruct cds = new CopyDataStruct();
                cds.cbData = size;
                cds.lpData = pData;

                // SendMessage blocks until the receiver has handled the message, so freeing the
                // buffer afterwards does not pull it out from under the receiver.
                User32.SendMessage(configuration.MessageHandle, User32.WM_COPYDATA, Handle, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == User32.WM_COPYDATA)
            {
                CopyDataStruct cds = (CopyDataStruct)m.GetLParam(typeof(CopyDataStruct));
                // Only payloads whose size matches MessageStruct are read; any other WM_COPYDATA
                // is passed on untouched.
                if (cds.cbData == Marshal.SizeOf(typeof(MessageStruct)))
                {
                    MessageStruct message = (MessageStruct)Marshal.PtrToStructure(cds.lpData, typeof(MessageStruct));
                    if (message.Message.StartsWith(BrowserMessages.RefreshPrefix))
                    {
                        this.webView.Reload();
                    }
                    else if (message.Message.StartsWith(BrowserMessages.ExecutePrefix))
                    {
                        var actionJson = message.Message.Substring(BrowserMessages.ExecutePrefix.Length);
                        if (TryNormalizeJson(actionJson, out var normalizedJson))
                        {
                            // Only JSON that parses cleanly is queued, since the timer splices it
                            // straight into a script call.
                            this.revitToBrowserActions.Enqueue(normalizedJson);
                        }
                    }

                    // Any correctly sized message, whatever its prefix, shows and activates the
                    // form.
                    this.Visible = true;
                    this.Activate();
                }
            }

            // Every message, including handled WM_COPYDATA, still reaches the base window
            // procedure.
            base.WndProc(ref m);
        }

        private static bool TryNormalizeJson(string text, out string json)
        {
            json = null;
            try
            {
                // DateParseHandling.None keeps date-like strings as plain strings, so they come
                // out as written rather than reformatted.
                using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    var token = JToken.ReadFrom(reader);
                    // A further token after the first value means extra input, so "1 2" is
                    // rejected.
                    if (reader.Read())
                    {
                        return false;
                    }

                    // Re-serializing without indentation collapses input such as { "a" : 1 } to
                    // {"a":1}.
                    json = token.ToString(Formatting.None);
                    return true;
                }
            }
            catch (JsonException)
            {
                return false;
            }
        }

        private async void CreateBrowserAsync()
        {
            //Embed CORS disabler
            //https://github.com/MicrosoftEdge/WebView2Feedback/issues/431#issuecomment-760712637
            var additionalFlags = "--allow-file-access-from-files";
            // CachePath is the user data folder, and the extra argument lets pages loaded from
            // files reach other local files.
            var env = await CoreWebView2Environment.CreateAsync(
                null, 
                this.configuration.CachePath, 
                new CoreWebView2EnvironmentOptions(
                    null, 
                    null, 
                    null,
                    false,
                    null)
                {
                    AdditionalBrowserArguments = additionalFlags
                });

            // CoreWebView2 and its settings are only usable after this await completes.
            await this.webView.EnsureCoreWebView2Async(env);

            // Dev tools and the default context menu are available only in debug configurations.
            this.webView.CoreWebView2.Settings.AreDevToolsEnabled = this.configuration.IsDebug;
            this.webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = this.configuration.IsDebug;
            this.webView.CoreWebView2.Settings.IsGeneralAutofillEnabled = false;

            this.webView.WebMessageReceived += WebView_WebMessageReceived;

            // With object name "bridge" and no function name, page code calls bridge(msg); with
            // function "send" it calls bridge.send(msg); both post the message to the host.
            var hostObjectEnabler =  string.IsNullOrWhiteSpace(this.configuration.Js2NetObjectOptionalExecuteFunctionName) 
                ? "window." + this.configuration.Js2NetObjectName + " = (message) => window.chrome.webview.postMessage(message)"
                : "window." + this.configuration.Js2NetObjectName + " = {" + this.configuration.Js2NetObjectOptionalExecuteFunctionName + ": (message) => window.chrome.webview.postMessage(message)}";

            // Registered before Source is set so the first document already has the bridge object.
            await this.webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(hostObjectEnabler);

            this.webView.Source = new Uri(this.configuration.Url);

            this.webView.ContentLoading += WebView_ContentLoading;
        }

        private void WebView_ContentLoading(object sender, CoreWebView2ContentLoadingEventArgs e)
        {
            this.loaderImage.Visible = false;
        }

        private void WebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            string json = e.WebMessageAsJson;
            // WebMessageAsJson gives the posted value as JSON text, so a string posted by the page
            // arrives quoted.
            this.browserToRevitActions.Enqueue(BrowserMessages.ExecutePrefix + json);
        }

        private void Form_Browser_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            // Tells the receiver the browser window has closed, including closes triggered by the
            // parent-process check.
            SendMessage(BrowserMessages.ClosePrefix);
        }
    }
}
