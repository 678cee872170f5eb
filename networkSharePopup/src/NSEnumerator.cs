/*
 * Watches the files that other users hold open on this machine's shares and reports when one opens
 * or closes. Start runs two silent passes, then a timer repeats the pass every refresh period.
 * Each pass compares the list that NetFileEnum returns with the ids already known. A file seen for
 * the first time is only marked as pending, and the next pass that still sees it reports it as
 * opened. A timer pass and the startup passes share the lock on _shares, and the delegate runs
 * while that lock is held.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace Force.yarTemp.Plugins.networkSharePopup
{
    public class NSEnumerator
    {
        /// <summary>
        /// Files known from earlier passes, keyed by the id that NetFileEnum gives each open file.
        /// </summary>
        private readonly Dictionary<int, FEnum> _shares = new Dictionary<int, FEnum>();
        /// <summary>
        /// Ids seen in only one pass so far. They leave this list when a second pass sees them, or
        /// when they vanish first.
        /// </summary>
        private readonly List<int> _prevStarted = new List<int>();
        private ShareChangedDelegate _delegate;
        private Timer _timer;

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern int NetFileEnum(string servername, string basepath, string username, int level, ref IntPtr bufptr, int prefmaxlen, out int entriesread, out int totalentries, IntPtr resume_handle);

        /// <summary>
        /// Mirrors the native level-3 file record, field for field and in order, so that
        /// PtrToStructure can read each entry of the returned buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct FILE_INFO_3
        {
            public int fi3_id;
            public int fi3_permission;
            public int fi3_num_locks;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string fi3_pathname;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string fi3_username;
        }

        [DllImport("Netapi32.dll", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr Buffer);

        public class FEnum
        {
            public int ID;
            public string UserName;
            public string FileName;

            public FEnum(int id, string userName, string fileName)
            {
                ID = id;
                UserName = userName;
                FileName = fileName;
            }
        }

        /// <summary>
        /// Opened comes on a file's second sighting. Closed means a confirmed file is gone.
        /// StartedAndStopped means a file was seen in one pass and gone by the next.
        /// </summary>
        public enum ChangeStatus
        {
            Opened,
            Closed,
            StartedAndStopped,
        }

        public delegate void ShareChangedDelegate(ChangeStatus status, FEnum f);

        public void Start(ShareChangedDelegate d, int refreshTime)
        {
            _delegate = d;
            // The refresh time is in milliseconds for both the first delay and the period; 600
            // polls a little under twice a second.
            // A tick may come during the startup passes or a slow pass: passes take turns.
            _timer = new Timer(b => { lock (_shares) Enum(true); }, null, refreshTime, refreshTime);
            // The first pass records every file that is open now as pending. The second pass
            // confirms them without raising Opened, so files that were open at start never raise
            // Opened.
            lock (_shares)
            {
                Enum(false);
                Enum(false);
            }
        }

        public void Stop()
        {
            if (_timer != null) _timer.Dispose();
        }

        private void OnShareChanged(ChangeStatus status, FEnum f)
        {
            if (_delegate != null) _delegate(status, f);
        }

        /// <summary>
        /// Only Opened depends on isAlert. Closed and StartedAndStopped are raised even in the
        /// silent startup passes.
        /// </summary>
        private void Enum(bool isAlert)
        {
            int entriesRead, totalEntries;
            IntPtr buff = IntPtr.Zero;
            FILE_INFO_3 p = default(FILE_INFO_3);
            // Level 3 asks for FILE_INFO_3 records, and the null server means the local machine. A
            // maximum length of -1 asks for every entry in one buffer, so no resume handle is
            // needed.
            var retVal = NetFileEnum(null, null, null, 3, ref buff, -1, out entriesRead, out totalEntries, IntPtr.Zero);
            // On any nonzero result, both collections stay as they were, so a failed pass raises
            // nothing and loses nothing.
            if (retVal == 0)
            {
                // Ids that this pass sees are struck from this snapshot. Whatever remains
                // afterwards has gone since the last pass.
                var tmpKeys = new List<int>(_shares.Keys);
                for (var i = 0; i < entriesRead; i++)
                {
                    // Entries lie back to back, each one record size apart. ToInt64 keeps the full
                    // address on 64-bit processes.
                    var iPtr = new IntPtr(buff.ToInt64() + i * Marshal.SizeOf(p));
                    p = (FILE_INFO_3)Marshal.PtrToStructure(iPtr, typeof(FILE_INFO_3));
                    var f = new FEnum(p.fi3_id, p.fi3_username, p.fi3_pathname);
                    if (!_shares.ContainsKey(p.fi3_id))
                    {
                        _shares[p.fi3_id] = f;
                        _prevStarted.Add(p.fi3_id);
                    }
                    else
                    {
                        tmpKeys.Remove(p.fi3_id);
                        if (_prevStarted.Contains(p.fi3_id))
                        {
                            _prevStarted.Remove(p.fi3_id);
                            // Opened carries the record from this pass, while Closed below carries
                            // the one stored on first sighting.
                            if (isAlert) OnShareChanged(ChangeStatus.Opened, f);
                        }
                    }
                }
                foreach (var k in tmpKeys)
                {
                    if (_shares.ContainsKey(k))
                    {
                        var f = _shares[k];
                        _shares.Remove(k);
                        if (_prevStarted.Contains(k))
                        {
                            _prevStarted.Remove(k);
                            OnShareChanged(ChangeStatus.StartedAndStopped, f);
                        }
                        else
                            OnShareChanged(ChangeStatus.Closed, f);
                    }
                }
            }
            NetApiBufferFree(buff);
        }
    }

}
