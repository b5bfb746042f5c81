using System.Runtime.InteropServices;

namespace Quavimex.Common.IpcBrowser.Webview2
{
    internal static class User32
    {
        public const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref CopyDataStruct lParam);

        /// <summary>
        /// The 64-bit entry point, which Revit's 64-bit windows need.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SetWindowLongPtr", SetLastError = true)]
        public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, IntPtr dwNewLong);
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct CopyDataStruct
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }

    /// <summary>
    /// The same layout as the add-in's MessageHandler.MessageStruct, so that each side accepts the
    /// other's messages by their size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct MessageStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x1000000)]
        public string Message;
    }
}
