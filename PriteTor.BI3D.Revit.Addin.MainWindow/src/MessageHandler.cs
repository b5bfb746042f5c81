/*
 * Exchanges strings with a browser process through WM_COPYDATA on this form's window. Outgoing
 * strings are packed into a fixed-size Unicode block and sent synchronously to BrowserHandle.
 * Incoming blocks of the same size are decoded in WndProc and routed by prefix: one sets
 * BrowserHandle, one clears it, one raises MessageReceivedEvent with a script, and one raises
 * ResizedEvent. Send reaches the browser only after it has announced its handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Quavimex.Common.IpcBrowser.Webview2.Shared;

namespace PriteTor.BI3D.Revit.Addin.MainWindow.External.BrowserConnector { 
    // WM_COPYDATAメッセージを送受信するためのForm
    public class MessageHandler : Form {
        System.Windows.Forms.Timer actionHandler = new System.Windows.Forms.Timer { Interval = 300 };

        // ブラウザのウィンドウハンドル
        public IntPtr BrowserHandle { get; private set; }

        // 受信したスクリプトを通知するイベント
        public event MessageReceivedEventHandler MessageReceivedEvent;

        // メッセージを受け取るイベントハンドラ用デリゲート
        public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);

        // ブラウザのウィンドウサイズの変更を通知するイベント
        public event EventHandler<System.Drawing.Size> ResizedEvent;

        public MessageHandler() {
            InitializeComponent();
        }

        // WM_COPYDATAのメッセージID
        internal const int WM_COPYDATA = 0x4A;

        // WM_COPYDATAの構造体
        [StructLayout(LayoutKind.Sequential)]
        internal struct COPYDATASTRUCT {
            // 値
            public IntPtr dwData;
            // データサイズ
            public int cbData;
            // データへのポインター
            public IntPtr lpData;
        }

        // WM_COPYDATAでやり取りする文字列
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct MessageStruct {
            /// <summary>
            /// The text sits inline in a fixed buffer of MESSAGE_MAX_SIZE UTF-16 characters, so
            /// every message has the same byte size whatever its length, and longer strings are cut
            /// to fit.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MESSAGE_MAX_SIZE)]
            public string Message;
        }

        // WM_COPYDATAでやり取りする文字列は最大16M文字に制限する
        const int MESSAGE_MAX_SIZE = 0x1000000;

        [System.Security.SuppressUnmanagedCodeSecurity]
        internal class NativeMethod {
            [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr SendMessage(
                IntPtr hWnd,
                int Msg,
                IntPtr wParam,
                ref COPYDATASTRUCT lParam
            );
        }        

        public void Send(string message) {            
            DoSend(message);
        }

        private void DoSend(string message) {
            MessageStruct msg = new MessageStruct { Message = message };
            // Because the buffer is fixed, msgSize is always the full struct size: 0x1000000
            // characters at 2 bytes each is 33,554,432 bytes, even for a short message.
            int msgSize = Marshal.SizeOf(msg);
            IntPtr msgPtr = Marshal.AllocHGlobal(msgSize);
            try {
                Marshal.StructureToPtr(msg, msgPtr, true);

                COPYDATASTRUCT cds;
                cds.dwData = IntPtr.Zero;
                cds.cbData = msgSize;
                cds.lpData = msgPtr;

                // SendMessage blocks until the receiver's window procedure returns, so the block
                // is freed in finally only after the receiver has handled it, and wParam
                // identifies this form as the sender.
                NativeMethod.SendMessage(
                    BrowserHandle,
                    WM_COPYDATA,
                    Handle,
                    ref cds
                );
            }
            finally {
                Marshal.FreeHGlobal(msgPtr);
            }
        }

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_COPYDATA) {
                var data = (COPYDATASTRUCT)m.GetLParam(typeof(COPYDATASTRUCT));
                // Only blocks of exactly the MessageStruct size are decoded, so both sides must
                // use the same MESSAGE_MAX_SIZE, and any other WM_COPYDATA goes straight to base
                // handling.
                if (data.cbData == Marshal.SizeOf(typeof(MessageStruct))) {
                    // Web Browserプロセスから送信されたWM_COPYDATAを受け取る
                    var msg = (MessageStruct)Marshal.PtrToStructure(data.lpData, typeof(MessageStruct));
                    // The prefix checks are independent rather than else-if, so a message matching
                    // several prefixes runs each branch. The rest of the text is read as a decimal
                    // number, so "<prefix>1234" gives handle 1234.
                    if (msg.Message.StartsWith(BrowserMessages.HandlePrefix)) {
                        BrowserHandle = new IntPtr(int.Parse(msg.Message.Replace(BrowserMessages.HandlePrefix, "")));
                    }

                    if(msg.Message.StartsWith(BrowserMessages.ClosePrefix)) {
                        BrowserHandle = IntPtr.Zero;
                    }

                    if (msg.Message.StartsWith(BrowserMessages.ExecutePrefix)) {
                        string script = msg.Message.Substring(BrowserMessages.ExecutePrefix.Length);

                        MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs(script));
                    }

                    if (msg.Message.StartsWith(BrowserMessages.ResizePrefix)) {
                        // The rest of the text is expected as "width,height", so "<prefix>800,600"
                        // raises ResizedEvent with Size(800, 600).
                        string[] size = msg.Message.Replace(BrowserMessages.ResizePrefix, "").Split(',');
                        ResizedEvent?.Invoke(this, new System.Drawing.Size(int.Parse(size[0]), int.Parse(size[1])));
                    }
                }
            }
            // Every message, including a handled WM_COPYDATA, still reaches the base window
            // procedure.
            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "MessageHandler";
        }
    }
}
