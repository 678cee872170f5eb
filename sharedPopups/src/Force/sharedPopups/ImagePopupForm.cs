/*
 * A popup that first shows a bold caption and then loads an image from a URL, showing progress as
 * a percentage in the second line. When the picture arrives, SetImage resizes the window to it,
 * keeps the hide button in the top-right corner and asks FPopupManager to move the later popups up
 * by the change in height. If the load fails or is cancelled, the caption is replaced with the
 * failure text. A 200 ms timer can add one to three dots to the caption while the caller waits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Force.sharedPopups
{
    /// <summary>
    /// Форма, которая может показывать состояние операции, отображать надпись и картинку
    /// </summary>
    public class ImagePopupForm : DefaultPopupForm
    {
        private readonly PictureBox pictureBox1;
        private readonly Timer timer;

        private string _baseText;
        private int _iter;
        private string _failText = "Ошибка";
        private string _completedPart = ResourceStrings.GetString(551558418);

        internal ImagePopupForm(PopupConfig config) : base(config)
        {
            // This form has no abort button and shows the percentage line only once a load starts.
            btnAbort.Visible=false;
                
            lbPcnt.Visible = false;
            lbRec.Font = new Font(lbRec.Font, FontStyle.Bold);

            pictureBox1 = new PictureBox();
            // Placed one pixel in from the corner so the image sits inside the one-pixel painted
            // border.
            pictureBox1.Location = new Point(1, 1);
            pictureBox1.Visible = false;

            pictureBox1.LoadCompleted += pictureBox1_LoadCompleted;
            pictureBox1.LoadProgressChanged += pictureBox1_LoadProgressChanged;

            timer = new Timer();
            // Runs on the UI thread; each tick adds one dot, so the dots cycle through four steps
            // every 800 ms.
            timer.Interval = 200;
            timer.Tick+=OnTimerTick;

            Controls.Add(pictureBox1);
        }

        private void pictureBox1_LoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The second value in the text is _completedPart, which SetTexts can change.
            SetTextB(string.Format("Загруженно {0}% из {1}", e.ProgressPercentage, _completedPart));
        }

        /// <summary>
        /// Включить анимацию изменения текста
        /// </summary>
        /// <param name="isEnable"></param>
        public void EnableAnimation(bool isEnable)
        {
            // Captures the caption at the moment of the call, so set the caption before enabling;
            // disabling does not restore the undotted text.
            _baseText = lbRec.Text;
            timer.Enabled = isEnable;
        }

        /// <summary>
        /// Вывод текста с анимацией
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // _iter cycles 1, 2, 3, 0, giving the base text followed by one, two, three and then
            // no dots.
            _iter++;
            if (_iter > 3)
                _iter = 0;
            lbRec.Text = _baseText + new string('.', _iter);
        }

        private delegate void SetUrlDelegate(string url);

        public void SetImageUrl(string url)
        {
            if (InvokeRequired)
            {
                Invoke(new SetUrlDelegate(SetImageUrl), new object[] { url });
                return;
            }

            lbPcnt.Visible = true;

            // Shows 0% at once instead of waiting for the first progress event.
            pictureBox1_LoadProgressChanged(this, new ProgressChangedEventArgs(0, null));

            pictureBox1.LoadAsync(url);

        }

        public void SetTexts(string fail, string completedPart)
        {
            _failText = fail;
            _completedPart = completedPart;
        }

        private void pictureBox1_LoadCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only a load that completed without error shows the picture; a cancelled or failed
            // load keeps the text layout.
            if (!e.Cancelled && e.Error == null)
            {
                SetImage(pictureBox1.Image);
            }else
            {
                EnableAnimation(false);

                lbRec.Text = _failText;
                lbPcnt.Visible = true;

                if (e.Error != null)
                    SetTextB(e.Error.Message);
            }
        }

        private delegate void SetImageDelegate(Image imageFile);

        public void SetImage(Image image)
        {
            // Вызов из неопределенного потока
            if (InvokeRequired)
            {
                Invoke(new SetImageDelegate(SetImage), new object[] { image });
                return;
            }

            // The two labels are hidden so they are not drawn over the picture.
            lbRec.Visible = false;
            lbPcnt.Visible = false;


            var size = image.Size;

            // Отодвинем, для учета разницы размера окна и рисунка

            if(!IsInProcessing())
                Left += Width - size.Width - 2;
            // Moves the window so its bottom edge stays put as its height changes. With Height 44
            // and a 100-pixel image, Top goes up by 56.
            Top += Height - size.Height;
            

            // Отодвинем кнопку закрытия, т.к. она должна оставаться в правом верхнем углу
            btnHide.Left -= (Width - size.Width);
            
            // Изменим рамер на рамер картинки
            Width = image.Width + 2;
            
            // Measured after the width change but before the height change, against the old
            // Height: a 100-pixel image over 44 gives 56, while Height becomes 102.
            var heightDelta = image.Height - Height;

            Height = image.Height + 2;

            pictureBox1.Size = size;
            
            pictureBox1.Image = image;
            pictureBox1.Visible = true;

            Refresh();
            
            // Later popups move up by heightDelta so they stay clear of this one.
            FPopupManager.ShiftStackedPopups(this, heightDelta);
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        /// <param name="disposing">If false, garbage collector calls destructor</param>
        protected override void Dispose(bool disposing)
        {
            // The picture box and timer are released before the base form disposes the rest.
            if (disposing)
            {
                pictureBox1.Dispose();
                timer.Dispose();
            }
            
            base.Dispose(disposing);
        }
    }
}
