/*
 * Queries a running Winamp through its main window: status and playlist position by WM_USER
 * messages, and the current file path by reading Winamp's memory at the address one message
 * returns. A private static caption kept between calls lets MonitorChanges report a change
 * whenever the window title differs from the last one seen. Each query looks the window up again
 * by class name, so nothing else is held between calls.
 */
using System;
using System.Text;

namespace Force.yarTemp.Plugins.winampPopup
{
    ///<summary>
    ///Class to work with Winamp API
    ///</summary>
    public static class WinampCode
    {
        /// <summary>
        /// Values are the IPC_ISPLAYING reply cast directly; NotRunning is set here only when the
        /// window is not found.
        /// </summary>
        public enum WinampStatus:int
        {
            NotRunning = -1,
            Stopped = 0,
            Playing = 1,
            Paused = 3,
        }

        /// <summary>
        /// Caption seen on the previous MonitorChanges call; reset to null when Winamp is absent,
        /// so the first caption after a restart counts as a change.
        /// </summary>
        static string _prevCaption;

        static IntPtr GetWinampMainWindow()
        {
            return Methods.FindWindowEx(IntPtr.Zero, IntPtr.Zero, "Winamp v1.x", IntPtr.Zero);
        }

        ///<summary>
        ///gets current Wimap status
        ///</summary>
        public static WinampStatus GetStatus()
        {
            IntPtr mainHandle = GetWinampMainWindow();

            if (mainHandle == IntPtr.Zero)
                return WinampStatus.NotRunning;

            unchecked
            {
                const int WM_USER = 0x0400;
                const int IPC_ISPLAYING = 104;
                int status = (int)Methods.SendMessage(mainHandle, WM_USER, 0, (IntPtr)IPC_ISPLAYING);
                return (WinampStatus)status;
            }
        }

        /// <summary>
        /// gets current song with path
        /// </summary>
        /// <returns>strings with current song with path</returns>
        public static String GetCurrentSong()
        {
            IntPtr mainHandle = GetWinampMainWindow();
            unchecked
            {
                const int WM_USER = 0x0400;
                const int IPC_GETLISTPOS = 125;
                const int IPC_GETPLAYLISTFILE = 214;

                long posInPlaylist = (long)Methods.SendMessage(mainHandle, WM_USER, 0, (IntPtr)IPC_GETLISTPOS);
                // The position counts from 0; 0xFFFFFFFF is -1 seen as an unsigned 32-bit value.
                // Both forms of -1 yield null.
                if ((posInPlaylist == -1) || (posInPlaylist == 0xFFFFFFFF))
                    return null;

                // The returned pointer is an address inside Winamp's process, not this one, so the
                // string must be copied out with ReadProcessMemory.
                IntPtr stringWithCurrentSongPtr = Methods.SendMessage(mainHandle, WM_USER, (int)posInPlaylist, (IntPtr)IPC_GETPLAYLISTFILE);
                if (stringWithCurrentSongPtr == IntPtr.Zero)
                    return null;

                int processId = 0;
                Methods.GetWindowThreadProcessId(mainHandle, ref processId);
                if (processId == 0)
                    return null;

                const int PROCESS_VM_READ = (0x0010);
                IntPtr hProcess = Methods.OpenProcess(PROCESS_VM_READ, false, processId);
                if (hProcess == IntPtr.Zero)
                    return null;
                // 499 bytes are requested into a 500-byte buffer, so the last byte stays zero.
                byte[] filePath = new byte[500];
                int bytesRead = 0;
                Methods.ReadProcessMemory(hProcess, stringWithCurrentSongPtr, filePath, filePath.Length - 1, ref bytesRead);
                Methods.CloseHandle(hProcess);
                if (bytesRead == 0)
                    return null;

                int length = 0;
                // Scans two bytes at a time for a 0x0000 UTF-16 terminator; for "C:\a.mp3", 8
                // units, length stops at 16 bytes.
                for (; length < filePath.Length; length += 2)
                {
                    if ((filePath[length] == 0) && (filePath[length + 1] == 0))
                        break;
                }
                return Encoding.Unicode.GetString(filePath, 0, length);
            }
        }

        /// <summary>
        /// determines whether wamp changed song or not
        /// </summary>
        /// <returns>indication about song change</returns>
        public static bool MonitorChanges()
        {
            IntPtr mainHandle = GetWinampMainWindow();
            if (mainHandle == IntPtr.Zero)
            {
                _prevCaption = null;
                return false;
            }

            StringBuilder windowCaption = new StringBuilder(500);
            Methods.GetWindowText(mainHandle, windowCaption, 500);
            string caption = windowCaption.ToString();
            // Returns true once per caption change; later calls with the same caption return
            // false.
            if (caption != _prevCaption)
            {
                _prevCaption = caption;
                return true;
            }

            return false;
        }

    }
}
