using System.Diagnostics;
using System.Drawing;
using System.Text;
using Newtonsoft.Json;
using PriteTor.BI3D.Revit.Addin.MainWindow.External.BrowserConnector;
using Quavimex.Common.IpcBrowser.Webview2.Shared;

namespace Quavimex.Common.IpcBrowser.Webview2.Controller
{
    /// <summary>
    /// Shows a web page in the browser process and exchanges messages with it through a hidden
    /// MessageHandler window of this process.
    /// </summary>
    public class ExternalBrowserDialog
    {
        private const string BROWSER_EXECUTABLE_NAME = "Quavimex.Common.IpcBrowser.Webview2.exe";

        private readonly BrowserConfiguration configuration;
        private readonly MessageHandler messageHandler = new MessageHandler();
        private Process? browserProcess;

        public bool IsRunning => browserProcess != null && !browserProcess.HasExited;

        public ExternalBrowserDialog(BrowserConfiguration configuration, Action<string> onMessage, Action<Size> onResized)
        {
            this.configuration = configuration;
            messageHandler.MessageReceivedEvent += (sender, e) => onMessage(e.Script);
            messageHandler.ResizedEvent += (sender, size) => onResized(size);
        }

        /// <summary>
        /// Starts the browser process, which the build puts beside this assembly, with the
        /// configuration, this process's id and the handle of the window its messages go to.
        /// </summary>
        public void Show()
        {
            if (IsRunning) return;
            string directory = Path.GetDirectoryName(typeof(ExternalBrowserDialog).Assembly.Location)!;
            string configurationJson = JsonConvert.SerializeObject(configuration);
            string arguments = $"{Convert.ToBase64String(Encoding.UTF8.GetBytes(configurationJson))} {Process.GetCurrentProcess().Id} {messageHandler.Handle}";
            browserProcess = Process.Start(Path.Combine(directory, BROWSER_EXECUTABLE_NAME), arguments);
        }

        /// <summary>
        /// Closes the browser window, which tells the MessageHandler so as it closes.
        /// </summary>
        public void Close()
        {
            if (IsRunning) browserProcess!.CloseMainWindow();
        }

        /// <summary>
        /// The page receives the action as JSON.
        /// </summary>
        public void SendAction(Dictionary<string, object> action)
        {
            messageHandler.Send(BrowserMessages.ExecutePrefix + JsonConvert.SerializeObject(action));
        }
    }
}
