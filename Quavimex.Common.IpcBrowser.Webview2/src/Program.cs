using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Quavimex.Common.IpcBrowser.Webview2
{
    internal static class Program
    {
        /// <summary>
        /// Arguments, as ExternalBrowserDialog gives them: the configuration as Base64 of its
        /// JSON, the add-in's process id and the handle of the add-in's message window.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            string json = Encoding.UTF8.GetString(Convert.FromBase64String(args[0]));
            var configuration = JsonConvert.DeserializeObject<InternalBrowserConfiguration>(json);
            configuration.ParentProcessId = int.Parse(args[1]);
            configuration.MessageHandle = new IntPtr(long.Parse(args[2]));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new BrowserForm(configuration));
        }
    }
}
