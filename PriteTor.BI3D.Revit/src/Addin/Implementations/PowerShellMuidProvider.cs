/*
 * Gets the machine UUID by running PowerShell's Get-CimInstance on the computer system product
 * class and returning the printed value. This is the provider the add-in registers.
 */
using System.Diagnostics;
using PriteTor.BI3D.Revit.Core;

namespace PriteTor.BI3D.Revit.Addin.Implementations
{
    internal class PowerShellMuidProvider : IMuidProvider
    {
        public string GetMuid()
        {
            string muid = "something-went-wrong";

            // ExpandProperty prints the bare UUID with no key= prefix.
            string command = "Get-CimInstance -ClassName Win32_ComputerSystemProduct | Select-Object -ExpandProperty UUID";

            var process = new System.Diagnostics.Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -Command \"{command}\"",
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    UseShellExecute = false,
                    CreateNoWindow = true,
                }
            };

            process.Start();

            var output = process.StandardOutput.ReadToEnd();

            process.WaitForExit();

            // The output has no '=', so Split returns the whole trimmed text and Last yields it
            // unchanged. Empty output gives an empty string.
            muid = output.Trim().Split('=').Last();
            return muid;
        }
    }
}
