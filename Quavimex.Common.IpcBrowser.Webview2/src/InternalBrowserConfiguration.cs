using Quavimex.Common.IpcBrowser.Webview2.Shared;

namespace Quavimex.Common.IpcBrowser.Webview2
{
    /// <summary>
    /// The add-in's configuration plus what only the browser process needs.
    /// </summary>
    internal class InternalBrowserConfiguration : BrowserConfiguration
    {
        /// <summary>
        /// The add-in's process; the browser closes when it is gone.
        /// </summary>
        public int ParentProcessId { get; set; }
        /// <summary>
        /// The add-in's window that messages go to.
        /// </summary>
        public IntPtr MessageHandle { get; set; }
    }
}
