namespace Quavimex.Common.IpcBrowser.Webview2.Shared
{
    /// <summary>
    /// What the add-in sets for its browser window; the browser process gets it as JSON.
    /// </summary>
    public class BrowserConfiguration
    {
        public string Url { get; set; }
        public string Title { get; set; }
        public string IconPath { get; set; }
        /// <summary>
        /// Shown until the page starts loading.
        /// </summary>
        public string LoaderImagePath { get; set; }
        /// <summary>
        /// The browser's user data folder.
        /// </summary>
        public string CachePath { get; set; }
        public int DialogWidth { get; set; }
        public int DialogHeight { get; set; }
        /// <summary>
        /// Turns on the dev tools and the default context menu.
        /// </summary>
        public bool IsDebug { get; set; }
        public WindowMode WindowMode { get; set; }
        /// <summary>
        /// The page calls window.[Js2NetObjectName].[Js2NetObjectOptionalExecuteFunctionName](message)
        /// to send a message, or window.[Js2NetObjectName](message) when no function name is set.
        /// </summary>
        public string Js2NetObjectName { get; set; }
        public string Js2NetObjectOptionalExecuteFunctionName { get; set; }
        /// <summary>
        /// What the page defines to receive messages, named the same way.
        /// </summary>
        public string Net2JsObjectName { get; set; }
        public string Net2JsObjectOptionalExecuteFunctionName { get; set; }
    }

    /// <summary>
    /// PRIMARY is a window of its own, Embedded a window owned by the add-in's main window, Modal
    /// a window that stays on top.
    /// </summary>
    public enum WindowMode
    {
        PRIMARY,
        Embedded,
        Modal
    }
}
