/*
 * Declares the Win32 functions the plugin calls through P/Invoke: finding a window and sending it
 * messages, mapping a window to its process, opening that process to read its memory and closing
 * the handle, reading a window caption, registering hot keys and polling key state. The
 * Modificators flags can be OR-ed into the modifier mask for RegisterHotKey.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Force.yarTemp.Plugins.winampPopup
{
    ///<summary>
    ///win32 API methods via importing dlls
    ///</summary>
    public static class Methods
    {
        /// <summary>
        /// Passing IntPtr.Zero as the parent searches top-level windows; the title is typed as
        /// IntPtr so callers can pass IntPtr.Zero to match any title.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, IntPtr windowTitle);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint message, int wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern int GetWindowThreadProcessId(IntPtr hWnd, ref int lpdwProcessId);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenProcess(uint desiredAccess, bool inheritHandle, int processId);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, ref int lpNumberOfBytesRead);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern int GetWindowText(IntPtr hWnd, [MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll")]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, Modificators fsModifiers, Keys vk);

        [DllImport("user32.dll")]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The result is negative while the key is down at the time of the call, which is how
        /// callers test it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetAsyncKeyState(Keys vKey);

        [Flags]
        public enum Modificators : int
        {
            MOD_NONE = 0x0, //(none)
            MOD_ALT = 0x1, //ALT
            MOD_CONTROL = 0x2, //CTRL
            MOD_SHIFT = 0x4, //SHIFT
            MOD_WIN = 0x8, //WINDOWS
        }

    }
}
