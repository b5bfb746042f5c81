/*
 * Gets a machine identifier from a GUID stored in the local machine registry, normalised to
 * upper-case dashed form.
 */
using Microsoft.Win32;
using PriteTor.BI3D.Revit.Core;

namespace PriteTor.BI3D.Revit.Addin.Implementations
{
    internal class RegistryMuidProvider : IMuidProvider
    {
        public string? GetMuid()
        {
            string muid = "something-went-wrong";
            // Any failure during the read, including a value that is not a GUID, surfaces as one
            // generic exception. A missing key or value returns null instead.
            try
            {
                muid = GetRegistryValue(RegistryHive.LocalMachine, @"SYSTEM\HardwareConfig", "LastConfig");
            }
            catch(Exception)
            {
                throw new Exception("Failed to retrieve MUID");
            }

            return muid;
        }

        private string? GetRegistryValue(RegistryHive hive, string subKey, string valueName)
        {
            // The 64-bit registry view is opened explicitly, so the same key is read whether the
            // process is 32-bit or 64-bit.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64))
            using (RegistryKey? key = baseKey.OpenSubKey(subKey))
            {
                if (key != null)
                {
                    var value = key.GetValue(valueName);
                    if (value != null)
                    {
                        // Parsing accepts forms such as a braced GUID and re-emits the dashed form
                        // without braces, which is then upper-cased.
                        Guid guid = new(value.ToString()!);
                        return guid.ToString().ToUpper();
                    }
                    return null;
                }
                return null;
            }
        }
    }
}
