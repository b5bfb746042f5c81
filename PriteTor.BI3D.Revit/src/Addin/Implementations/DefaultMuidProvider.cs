/*
 * Reads the machine's hardware UUID by running wmic against the computer system product class and
 * parsing its Value-style output.
 */
using System.Diagnostics;
using PriteTor.BI3D.Revit.Core;

namespace PriteTor.BI3D.Revit.Addin.Implementations
{
    internal class DefaultMuidProvider : IMuidProvider
    {
        public string GetMuid()
        {
            string muid = "something-went-wrong";

            string wmicPath = "wmic";
            // Prefers the wbem copy, then the System32 one, and otherwise relies on wmic being
            // found on the path. If none can be started, Process.Start throws.
            if (File.Exists("C:\\Windows\\System32\\wbem\\WMIC.exe"))
            {
                wmicPath = "C:\\Windows\\System32\\wbem\\WMIC.exe";
            }
            else if (File.Exists("C:\\Windows\\System32\\WMIC.exe"))
            {
                wmicPath = "C:\\Windows\\System32\\WMIC.exe";
            }

            var process = new System.Diagnostics.Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = wmicPath,
                    Arguments = "path win32_computersystemproduct get uuid /Value",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };

            process.Start();

            // Output is read to the end before waiting, so a full redirected pipe cannot block the
            // child while this waits for it to exit.
            var output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            // With /Value the output is UUID=<value> surrounded by blank lines. Trimming it and
            // taking the text after the last '=' leaves just the value.
            muid = output.Trim().Split('=').Last();
            return muid;
        }
    }
}
