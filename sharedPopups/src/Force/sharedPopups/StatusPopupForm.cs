/*
 * A status popup that grows wider when its text would not fit and hides itself after a configured
 * number of seconds. ShowPopup starts the hide timer, and clicking the form or either label stops
 * it so the popup stays up. SetTextB moves to the UI thread before resizing and passing the text
 * on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Force.sharedPopups {
    public class StatusPopupForm : DefaultPopupForm {
        readonly Timer timer;
        readonly IntPtr handle;

        internal StatusPopupForm(IntPtr handle, PopupConfig config)
            : base(config) {
            this.handle = handle;

            btnAbort.Visible = false;
            lbRec.Font = new Font(Font, FontStyle.Bold);
            lbRec.Width += 23;
            lbPcnt.Width += 23;

            // These handlers read the timer field only when clicked, so assigning it below is
            // fine.
            lbPcnt.Click += (sender, e) => timer.Enabled = false;
            lbRec.Click += (sender, e) => timer.Enabled = false;
            this.Click += (sender, e) => timer.Enabled = false;

            timer = new Timer();
            // PopupShowTime is in seconds, so 5 gives 5000 ms.
            timer.Interval = _config.PopupShowTime * 1000;
            timer.Tick += (sender, e) => {
                // While locked with DontHideOnLock set, the timer stops instead of hiding the
                // popup.
                if(FPopupManager.IsWorkstationLocked && _config.DontHideOnLock) {
                    timer.Enabled = false;
                    return;
                }

                FPopupManager.HideForm(this);
            };
        }

        protected override void Dispose(bool disposing) {
            base.Dispose(disposing);
            if(timer != null) timer.Dispose();
        }

        internal override void ShowPopup(string text) {
            base.ShowPopup(text);
            Recalculate(text, lbRec);
            timer.Start();
        }

        public override void SetTextB(string infoString) {
            if(InvokeRequired) {
                Invoke(new SetTextDelegate(SetTextB), new object[]{ infoString});
                return;
            }
            Recalculate(infoString, lbPcnt);
            base.SetTextB(infoString);
        }

        void Recalculate(string text, Label label) {
            int width = GetWidth(text, label);
            // Widths only grow: a 100-pixel label with text measuring 130 widens the label and
            // form by 30 and shifts btnHide right by 30.
            if(width > label.Width) {
                int delta = width - label.Width;
                label.Width += delta;
                Width += delta;
                btnHide.Left += delta;
            }
        }

        int GetWidth(string text, Label label) {
            Graphics graphics = Graphics.FromHwnd(handle);
            SizeF size = graphics.MeasureString(text, label.Font);
            graphics.Dispose();
            // The fractional width is truncated and 12 pixels of padding added.
            return (int)size.Width + 12;
        }
    }
}
