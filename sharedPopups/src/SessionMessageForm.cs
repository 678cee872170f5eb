/*
 * A hidden helper window that owns the popups' UI thread and watches for session locks.
 * FPopupManager calls CreatePopup from any thread; the factory runs on this window's thread, the
 * result is stored in one field and the caller's event is set, after which the caller reads the
 * result with GetPopup. Creating the handle also creates a LockDetector, and WndProc passes
 * session-change messages to it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Force.sharedPopups;

internal sealed class SessionMessageForm : Form
{
    private LockDetector _lockDetector;
    private DefaultPopupForm _retvalue;

    private delegate bool SignalWaitDelegate(AutoResetEvent are, PopupFactory @delegate);

    internal delegate DefaultPopupForm PopupFactory();

    public SessionMessageForm()
    {
        StartPosition = FormStartPosition.Manual;
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        Size = new System.Drawing.Size(10, 10);
        Location = new System.Drawing.Point(-200, -200);
        // Show followed by Hide creates the window handle, which Invoke needs and OnHandleCreated
        // uses, without leaving anything on screen.
        Show();
        Hide();
    }

    /// <summary>
    /// Runs the factory on this form's thread, keeps the popup it made and sets the event.
    /// </summary>
    internal void CreatePopup(AutoResetEvent are, PopupFactory factory)
    {
        // Invoke waits for SignalWait to finish, so the factory always runs on the thread that
        // created this window.
        if (InvokeRequired)
            Invoke(new SignalWaitDelegate(SignalWait), are, factory);
        else
            SignalWait(are, factory);
    }

    private bool SignalWait(AutoResetEvent are, PopupFactory factory)
    {
        // A single slot for the result, so the caller must serialise requests, as FPopupManager
        // does with its lock.
        _retvalue = factory();
        return are.Set();
    }

    internal DefaultPopupForm GetPopup()
    {
        return _retvalue;
    }

    internal bool IsLocked()
    {
        return _lockDetector.IsLocked;
    }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);

        // Each new handle gets its own detector, registered for that handle's notifications.
        _lockDetector = new LockDetector(Handle, null);
    }

    protected override void WndProc(ref Message m)
    {
        // Messages that arrive before the detector exists are passed straight to the base handler.
        if (m.Msg == 0x02B1 && _lockDetector != null)
        {
            _lockDetector.HandleSessionChange(m.WParam.ToInt32());
        }
        base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (_lockDetector != null)
        {
            // Unregisters the notifications after the base form has been disposed.
            _lockDetector.Dispose();
        }
    }
}
