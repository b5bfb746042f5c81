/*
 * Hosts the add-in's web UI in an external browser window and bridges it to the reducer. JSON
 * messages from the page are parsed into dictionaries and passed to Reduce, and each state change
 * the reducer raises is sent back to the page. The browser dialog is created on the first Show and
 * reused afterwards. While it is not running, state changes are dropped rather than queued.
 */
using System.Drawing;
using System.Reflection;
using Quavimex.Common.IpcBrowser.Webview2.Controller;
using Quavimex.Common.IpcBrowser.Webview2.Shared;
using PriteTor.BI3D.Revit.Addin.Storage;
using Newtonsoft.Json;

namespace PriteTor.BI3D.Revit.Addin.Dialogs
{
    internal class MainDialog : IMainWindow
    {
        private readonly IGlobalStore globalStore;
        private readonly IReduxReducer reduxReducer;

        private ExternalBrowserDialog? browserDialog;

        /// <summary>
        /// True only when a dialog exists and reports that it is running. Show and Close rely on it
        /// to do nothing when the window is already shown or hidden.
        /// </summary>
        public bool IsVisible
        {
            get => browserDialog != null && browserDialog.IsRunning;
        }

        public MainDialog(IGlobalStore globalStore, IReduxReducer reduxReducer)
        {
            this.globalStore = globalStore;
            this.reduxReducer = reduxReducer;

            reduxReducer.OnStateChanged += HandleReduxReducerStateChanged;
        }

        public void Close()
        {
            if(!IsVisible) return;
            browserDialog!.Close();
        }

        /// <summary>
        /// The first call builds the configuration and the dialog, and later calls reopen the same
        /// instance. Configuration changes therefore only take effect for a new MainDialog.
        /// </summary>
        public void Show()
        {
            if (IsVisible)
                return;

            if (browserDialog != null)
            {
                browserDialog.Show();
            } else
            {
                string resources = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!, "Resources");
                // The cache goes to the same folder the store keeps its settings in. The object
                // and function names here are what the page script and this bridge must agree on
                // for messages in each direction.
                var config = new BrowserConfiguration
                {
                    CachePath = globalStore.GetAppTempDirectoryPath(),
                    DialogHeight = 500,
                    DialogWidth = 500,
                    IconPath = Path.Combine(resources, "3dbi.ico"),
                    Url = Path.Combine(resources, "ui", "index.html"),
                    LoaderImagePath = Path.Combine(resources, "loader.gif"),
                    IsDebug = false,
                    Title = "3DBI, by Northbridge",
                    WindowMode = Quavimex.Common.IpcBrowser.Webview2.Shared.WindowMode.PRIMARY,
                    Js2NetObjectName = "revit",
                    Js2NetObjectOptionalExecuteFunctionName = "execute",
                    Net2JsObjectName = "fromRevit",
                    Net2JsObjectOptionalExecuteFunctionName = "updatePartialState"
                };

                browserDialog = new ExternalBrowserDialog(config, HandleMessageReceived, HandleBrowserResized);
                browserDialog.Show();
            }
        }

        /// <summary>
        /// The message must be a JSON object. A JSON null reaches Reduce as null, and malformed
        /// text throws from the deserializer.
        /// </summary>
        private void HandleMessageReceived(string message)
        {
            Dictionary<string, object>? deserialized = JsonConvert.DeserializeObject<Dictionary<string, object>>(message);
            reduxReducer.Reduce(deserialized!);
        }

        private void HandleBrowserResized(Size size)
        {
        }

        /// <summary>
        /// Drops the update when the window is closed; the page is not told about state it missed.
        /// </summary>
        private void HandleReduxReducerStateChanged(object? sender, Dictionary<string, object> e)
        {
            if(browserDialog == null || !browserDialog.IsRunning) return;
            browserDialog.SendAction(e);
        }
    }
}
