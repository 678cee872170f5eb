/*
 * Plugin entry class: Start launches a background thread that polls Winamp every half second and,
 * while it plays, raises the popup callback with song info whenever the caption changes. SetHandle
 * adds a WinForms timer that watches for Win+Alt+S and shows the current song or Winamp's status
 * on demand. Stop disposes the timer, signals the thread through an AutoResetEvent and waits for
 * it to end. The callback receives a two-element string array as sender.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using Timer = System.Windows.Forms.Timer;

namespace Force.yarTemp.Plugins.winampPopup
{
    public class ytPlugin
    {
        Thread _thr; // thread to execute main work
        /// <summary>
        /// Set only by Stop; the worker waits on it both as its poll delay and as its exit signal.
        /// </summary>
        readonly AutoResetEvent _breakEvent = new AutoResetEvent(false); // thread synchronization
        EventHandler _popupRef;
        Timer _hookTimer; // timer to check hot keys status

        /// <summary>
        /// Static, so it is shared by every instance; it keeps one held key press from firing
        /// ShowSong on each 150 ms tick.
        /// </summary>
        static bool _isCatched; // state to indicate whether win-alt-S was hit or not

        Form _mainForm;

        /// <summary>
        /// method to start plugin work
        /// </summary>
        public void Start(EventHandler popupRef, Dictionary<string, string> config)
        {
            _popupRef = popupRef;
            // A second Start while the thread exists only replaces the callback.
            if (_thr == null)
            {
                _thr = new Thread(Work);
                _thr.Start();
            }
        }

        /// <summary>
        /// stores application form and starts timer polling the hot keys
        /// </summary>
        /// <param name="mainForm"></param>
        public void SetHandle(Form mainForm)
        {
            _mainForm = mainForm;

            _hookTimer = new Timer();
            _hookTimer.Tick += (sender, eventArgs) =>
            {
                int state = Methods.GetAsyncKeyState(Keys.S);
                int state2l = Methods.GetAsyncKeyState(Keys.LWin);
                int state2r = Methods.GetAsyncKeyState(Keys.RWin);
                int state3 = Methods.GetAsyncKeyState(Keys.Menu);
                // S, Alt (Keys.Menu) and either Windows key must all be held.
                bool currentState = (state < 0) && (state3 < 0) && ((state2r < 0) || (state2l < 0));

                // if under current state of aplication we should run opertation
                if (currentState && (!_isCatched))
                {
                    _isCatched = true;
                    ShowSong();
                }
                else if (!currentState)
                {
                    _isCatched = false;
                }
            };
            // The WinForms timer ticks on the thread that runs the form's message loop, so
            // ShowSong runs there while Work raises the callback from its own thread.
            _hookTimer.Interval = 150;
            _hookTimer.Start();
        }

        internal static string GetVersion()
        {
            return typeof(ytPlugin).Assembly.GetName().Version.ToString();
        }

        void ShowSong()
        {
            // Playing and Paused both show the song; Stopped and NotRunning show a status line
            // with the assembly version.
            WinampCode.WinampStatus curStatus = WinampCode.GetStatus();
            if (curStatus == WinampCode.WinampStatus.Playing ||
                curStatus == WinampCode.WinampStatus.Paused)
            {
                SongInfo.Info info = SongInfo.GetInfo(WinampCode.GetCurrentSong());
                if (_popupRef != null)
                    _popupRef(new string[] { info.Title, info.Text }, EventArgs.Empty);
            }
            else
            {
                if (curStatus == WinampCode.WinampStatus.NotRunning)
                {
                    if (_popupRef != null)
                        _popupRef(new string[] { "Winamp is not running", "yarTemp Winamp Plugin " + GetVersion() }, EventArgs.Empty);
                }

                if (curStatus == WinampCode.WinampStatus.Stopped)
                {
                    if (_popupRef != null)
                        _popupRef(new string[] { "Winamp stopped", "yarTemp Winamp Plugin " + GetVersion() }, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// main work function
        /// </summary>
        void Work()
        {
            // WaitOne(500) returns true once Stop sets the event, ending the loop; otherwise it
            // acts as a 500 ms poll delay.
            while (!_breakEvent.WaitOne(500))
            {
                WinampCode.WinampStatus stt = WinampCode.GetStatus();
                if (stt == WinampCode.WinampStatus.Playing)
                {
                    if (WinampCode.MonitorChanges())
                    {
                        SongInfo.Info info = SongInfo.GetInfo(WinampCode.GetCurrentSong());
                        if (_popupRef != null)
                            _popupRef(new string[] { info.Title, info.Text }, EventArgs.Empty);
                    }
                }

                if (stt == WinampCode.WinampStatus.Paused)
                {
                    // Called only to update the stored caption, so resuming the same song raises
                    // no popup.
                    WinampCode.MonitorChanges();
                }

                if (stt == WinampCode.WinampStatus.Stopped)
                {
                    // While stopped, polling slows to about every 4 seconds, and Stop can still
                    // end this wait at once.
                    if (_breakEvent.WaitOne(3500))
                        break;
                }
            }//end while!_break.WaitOne(500)!
        }

        /// <summary>
        /// method to stop all stuff
        /// </summary>
        public void Stop()
        {
            if (_hookTimer != null)
            {
                _hookTimer.Stop();
                _hookTimer.Dispose();
                _hookTimer = null;
            }

            // Must come before Join, or the worker keeps looping and Join does not return.
            _breakEvent.Set();
            _thr.Join();
            
            _thr = null;
            _popupRef = null;
        }

        public int GetPluginVersion()
        {
            return 1;
        }

        public string GetShortName()
        {
            return "winampPopup";
        }
    }
}
