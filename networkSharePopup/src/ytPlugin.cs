/*
 * Turns open-file change notifications from NSEnumerator into popup requests for a host callback.
 * Start stores the callback and reads the optional "showclosed" and "refreshtime" settings.
 * SetHandle then starts the enumerator with the refresh time and ShareChanged as its handler, and
 * Stop stops it. SetHandle and Stop both use the enumerator that Start creates, so Start must run
 * first. Each change reaches the callback as an array of label, file name and colour, passed as
 * sender.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Force.yarTemp.Plugins.networkSharePopup
{
    public class ytPlugin
    {
        private NSEnumerator _nsEnumerator;
        private EventHandler _popupRef;

        private bool _showClosed = true;
        private int _refreshTime = 600;

        /// <summary>
        /// Tries "true"/"false" text first, then an integer where any nonzero value is true: "0"
        /// gives false, "5" gives true, and "yes" keeps defaultValue.
        /// </summary>
        private static bool _ensureBool(string s, bool defaultValue)
        {
            var value = defaultValue;
            try
            {
                value = Convert.ToBoolean(s);
            }
            catch (FormatException)
            {
                try
                {
                    value = Convert.ToBoolean(Convert.ToInt32(s));
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }

            return value;
        }

        /// <summary>
        /// Text that is not a number or is out of range returns defaultValue: "abc" or
        /// "99999999999" leaves 600.
        /// </summary>
        private static int _ensureInt(string s, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(s);
            }
            catch (FormatException)
            {
            }
            catch (OverflowException)
            {
            }
            return defaultValue;

        }

        public void Start(EventHandler popupRef, Dictionary<string, string> config)
        {
            _popupRef = popupRef;
            _nsEnumerator = new NSEnumerator();
            if (config.ContainsKey("showclosed"))
                _showClosed = _ensureBool(config["showclosed"], _showClosed);
            if (config.ContainsKey("refreshtime"))
                _refreshTime = _ensureInt(config["refreshtime"], _refreshTime);
        }

        /// <summary>
        /// mainForm is ignored; enumeration begins here rather than in Start.
        /// </summary>
        public void SetHandle(Form mainForm)
        {
            _nsEnumerator.Start(ShareChanged, _refreshTime);
        }

        private void ShareChanged(NSEnumerator.ChangeStatus status, NSEnumerator.FEnum f)
        {
            if (_popupRef != null)
            {
                // With showclosed false, Closed changes produce no popup, while the other statuses
                // still do.
                if (status == NSEnumerator.ChangeStatus.Closed
                    && !_showClosed)
                {
                    return;
                }
                // The prefix and shade mark the change: "+" with the lightest pink for Opened, "-"
                // with plain pink for Closed, and "*" with a lighter pink for StartedAndStopped.
                if (status == NSEnumerator.ChangeStatus.Opened) _popupRef.Invoke(sender: new object[]
                {
                    "+ " + f.UserName,
                    f.FileName,
                    ControlPaint.LightLight(System.Drawing.Color.Pink)
                }, e: EventArgs.Empty);
                if (status == NSEnumerator.ChangeStatus.Closed) _popupRef.Invoke(sender: new object[]
                {
                    "- " + f.UserName,
                    f.FileName,
                    System.Drawing.Color.Pink
                }, e: EventArgs.Empty);
                if (status == NSEnumerator.ChangeStatus.StartedAndStopped) _popupRef.Invoke(sender: new object[]
                {
                    "* " + f.UserName,
                    f.FileName,
                    ControlPaint.Light(System.Drawing.Color.Pink)
                }, e: EventArgs.Empty);
            }
        }

        internal static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        public void Stop()
        {
            _nsEnumerator.Stop();
        }

        public int GetPluginVersion()
        {
            return 1;
        }

        public string GetShortName()
        {
            return "networkSharePopup";
        }
    }
}
