/*
 * Reads the machine UUID straight from the firmware table through kernel32 instead of starting a
 * process. GetMuid sizes and copies the raw table. ExtractUUIDFromSMBIOS then walks its structures
 * to the first type 0x01 entry and formats the 16 bytes there as a GUID string.
 */
using System.Runtime.InteropServices;
using PriteTor.BI3D.Revit.Core;

namespace PriteTor.BI3D.Revit.Addin.Implementations
{
    internal class DirectBiosMuidProvider : IMuidProvider
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern uint GetSystemFirmwareTable(uint FirmwareTableProviderSignature, uint FirmwareTableID, IntPtr pFirmwareTableBuffer, uint BufferSize);

        public string GetMuid()
        {
            string muid = "something-went-wrong";

            // This first call, with a null buffer and size 0, only reports the size needed. A
            // result of zero means the table could not be read and becomes an exception.
            uint bufferSize = GetSystemFirmwareTable(0x52534D42, 0, IntPtr.Zero, 0);
            if (bufferSize == 0)
            {
                throw new Exception("Failed to retrieve muid.");
            }

            // The unmanaged buffer is freed in finally even if copying or parsing throws.
            IntPtr buffer = Marshal.AllocHGlobal((int)bufferSize);
            try
            {
                GetSystemFirmwareTable(0x52534D42, 0, buffer, bufferSize);
                byte[] rawData = new byte[bufferSize];
                Marshal.Copy(buffer, rawData, 0, (int)bufferSize);

                muid = ExtractUUIDFromSMBIOS(rawData);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
            
            return muid;
        }

        /// <summary>
        /// Reads each structure's type from its first byte and its length from its second, then
        /// jumps by that length and past any zero bytes to the next candidate. If no match is
        /// found, the descriptive text is returned as the id instead of throwing.
        /// </summary>
        private string ExtractUUIDFromSMBIOS(byte[] rawData)
        {
            int index = 0;
            while (index < rawData.Length - 4)
            {
                byte type = rawData[index];
                byte length = rawData[index + 1];

                // At least 0x18 bytes are required so that the 16 bytes starting at offset 0x08
                // lie inside the structure.
                if (type == 0x01 && length >= 0x18) // UUID structure
                {
                    byte[] uuidBytes = new byte[16];
                    Array.Copy(rawData, index + 0x08, uuidBytes, 0, 16);

                    // Convert to a standard UUID format
                    byte[] uuidFormatted = new byte[16];
                    Array.Copy(uuidBytes, 0, uuidFormatted, 0, 16);
                    // Guid's byte constructor reads the first three groups little-endian, so
                    // reversing them makes the string show those bytes in stored order. For
                    // example, raw 01 02 03 04 starts the string with 01020304.
                    Array.Reverse(uuidFormatted, 0, 4);
                    Array.Reverse(uuidFormatted, 4, 2);
                    Array.Reverse(uuidFormatted, 6, 2);

                    return new Guid(uuidFormatted).ToString();
                }

                index += length;
                while (index < rawData.Length && rawData[index] == 0x00) index++;
            }

            return "UUID not found in SMBIOS data";
        }
    }
}
