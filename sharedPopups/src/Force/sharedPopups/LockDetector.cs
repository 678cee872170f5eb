/*
 * Tracks whether the Windows session is locked by registering a window for session-change
 * notifications. The owning window's message handler passes each notification's wParam to
 * HandleSessionChange, which keeps the IsLocked flag and can start a handler when the lock begins.
 * Dispose, also reached from the finalizer, unregisters the window once.
 */
using System;
using System.Runtime.InteropServices;

namespace Force.sharedPopups
{
    public class LockDetector
    {
        public LockDetector(IntPtr hwnd, EventHandler deactivateHandler)
        {
            _hwnd = hwnd;
            _deactivateHandler = deactivateHandler;
            // Until Dispose is called, the window receives session-change messages and must pass
            // them on to HandleSessionChange.
            WTSRegisterSessionNotification(hwnd, 0);
        }

        public bool IsLocked
        {
            get { return _isLocked; }
        }

        internal void HandleSessionChange(int wParam)
        {
            // Value 7 sets the locked state and value 8 clears it; any other value leaves the flag
            // as it is.
            if (wParam == 7)
            {
                _isLocked = true;
                if (_deactivateHandler != null)
                {
                    // BeginInvoke runs the handler asynchronously, so the message loop is not
                    // blocked while it runs.
                    _deactivateHandler.BeginInvoke(this, EventArgs.Empty, null, null);
                }
            }
            if (wParam == 8)
            {
                _isLocked = false;
            }
        }
        ~LockDetector()
        {
            Dispose();
        }
        private IntPtr _hwnd;
        private readonly EventHandler _deactivateHandler;

        [DllImport("wtsapi32.dll")]
        static extern bool WTSRegisterSessionNotification(IntPtr hWnd, uint dwFlags);
        [DllImport("wtsapi32.dll")]
        static extern bool WTSUnRegisterSessionNotification(IntPtr hWnd);

        public void Dispose()
        {
            // Zeroing the handle makes a second call, such as the finalizer's after an explicit
            // Dispose, do nothing.
            if(_hwnd!=IntPtr.Zero)
                WTSUnRegisterSessionNotification(_hwnd);
            _hwnd = IntPtr.Zero;
        }
        private bool _isLocked;
    }
}
