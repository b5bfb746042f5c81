namespace Quavimex.Common.IpcBrowser.Webview2.Shared
{
    /// <summary>
    /// Prefixes of the WM_COPYDATA messages between the browser process and the add-in's
    /// MessageHandler window.
    /// </summary>
    public static class BrowserMessages
    {
        /// <summary>
        /// Browser to add-in: the browser window's handle follows.
        /// </summary>
        public const string HandlePrefix = "handle:";
        /// <summary>
        /// Browser to add-in: the browser window closed.
        /// </summary>
        public const string ClosePrefix = "close:";
        /// <summary>
        /// Both ways: a JSON message follows.
        /// </summary>
        public const string ExecutePrefix = "execute:";
        /// <summary>
        /// Browser to add-in: the window's new size follows as "width,height".
        /// </summary>
        public const string ResizePrefix = "resize:";
        /// <summary>
        /// Add-in to browser: reload the page.
        /// </summary>
        public const string RefreshPrefix = "refresh:";
    }
}
