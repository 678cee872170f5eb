/*
 * A borderless 234 by 44 notification window that slides in from the right edge of the screen's
 * working area, sits above popups shown before it and slides back out when dismissed. ShowPopup
 * places the form just past the right edge at a height taken from its stack index and offset, then
 * registers AnimateShow with IdleDispatcher, which moves it a few pixels per tick. HideForm
 * reverses the target and reuses the same handler. When a hide slide ends, the form unregisters
 * itself from FPopupManager, which disposes it and calls RequestSlideOut on the later forms so
 * AnimateMove drops them into the gap. Text and colour setters marshal onto the form's thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;

namespace Force.sharedPopups
{
    public class DefaultPopupForm : Form
    {
        /// <summary>
        /// Settings given by the caller; the constructor reads them for the starting opacity and
        /// each animation step reads them again to fade the window.
        /// </summary>
        protected readonly PopupConfig _config;
        protected Label lbRec;
        protected Control btnAbort;
        protected Label lbPcnt;
        protected Control btnHide;
        /// <summary>
        /// Set by the abort button's click and reset to false by each ShowPopup; callers poll it
        /// through IsAborting.
        /// </summary>
        private bool _abortFlag;
        /// <summary>
        /// True from the start of a show or hide slide until AnimateShow reaches its target;
        /// ImagePopupForm reads it to decide whether to shift the window itself.
        /// </summary>
        private bool _onprocessing;
        /// <summary>
        /// The x coordinate the right edge is driven to: the working area's right edge while
        /// showing, that edge plus Width while hiding.
        /// </summary>
        private int _targetCoordinate;
        private bool _show;
        /// <summary>
        /// Right edge at the start of the show slide; AnimateShow measures fade-in progress from
        /// it.
        /// </summary>
        private int _showCoordinate;
        /// <summary>
        /// Right edge at the start of the hide slide, used as the zero point of the fade-out.
        /// </summary>
        private int _hideCoordinate;
        /// <summary>
        /// Position in FPopupManager's list, 0 being the bottom popup.
        /// </summary>
        private int _index;
        /// <summary>
        /// Total extra height, beyond the base 44 pixels, of this popup and every popup beneath it,
        /// kept up to date by FPopupManager.
        /// </summary>
        private int _totalHeight;

        public DefaultPopupForm(PopupConfig config)
        {
            _config = config;

            // All painting goes through OnPaint into an off-screen buffer, which keeps the border
            // from flickering while the window moves every few milliseconds.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);

            
            InitializeComponent();

            ((ImageButton) btnAbort).SetImage(GetImage("cross"));
            ((ImageButton) btnHide).SetImage(GetImage("minus"));

            // Вырубаем кнопку отмены
            btnAbort.Enabled = false;

            BackColor = Color.White;
            ForeColor = Color.Black;
            TopMost = false;

            // Позиция по умолчанию (за экраном)
            StartPosition = FormStartPosition.Manual;
            // Manual placement off screen, so creating the window below shows nothing where the
            // user can see it.
            Location = new Point(-200, -200);

            // Создать окно
            CreateControl();

            // Without animation, the window keeps a fixed opacity of 1 minus the configured
            // transparency; with animation it starts invisible and AnimateShow raises it. For
            // example, transparency 0.25 gives opacity 0.75.
            if (!_config.AnimatePopupTransparency && _config.BasePopupTransparency != 0)
            {
                Opacity = (1 - _config.BasePopupTransparency);
            }
            if (_config.AnimatePopupTransparency)
            {
                Opacity = 0;
            }

            // These native calls act on the handle that CreateControl just made; Hide then keeps
            // the window invisible until ShowPopup.
            ShowWindow(Handle, 4);
            
            SetWindowPos(Handle, new IntPtr(-1), 0, 0, 0, 0, 19);
            // скрываем
            Hide();
        }
        /// <summary>
        /// Reads a PNG embedded in this assembly under the Force.sharedPopups.img namespace, so
        /// "cross" maps to Force.sharedPopups.img.cross.png.
        /// </summary>
        private static Image GetImage(string name)
        {
            return new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("Force.sharedPopups.img." + name + ".png"));
        }

        /// <summary>
        /// Освободить ресурсы
        /// </summary>
        /// <param name="disposing">If false, garbage collector calls destructor</param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // Takes the show/hide handler off the shared timer so it is no longer called for
                // this form once it is disposed.
                IdleDispatcher.Remove(AnimateShow);
            }
        }
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, ExactSpelling = true)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        public static extern Int32 SetClassLong(IntPtr hWnd, Int32 nIndex, Int32 dwNewLong);

        [System.Runtime.InteropServices.DllImport("User32.dll")]

        public static extern Int32 GetClassLong(IntPtr hWnd, Int32 nIndex);
        
        [System.Runtime.InteropServices.DllImport("User32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


        /// <summary>
        /// Builds the two text lines and the two image buttons. The 44-pixel client height is the
        /// base height AnimateMove assumes for every popup in the stack.
        /// </summary>
        private void InitializeComponent()
        {
            lbRec = new Label();
            btnAbort = new ImageButton();
            lbPcnt = new Label();
            btnHide = new ImageButton();
            SuspendLayout();
            // 
            // resLabel1
            // 
            Font = new Font("Tahoma", 11F, FontStyle.Regular, GraphicsUnit.Pixel);
            lbRec.Location = new Point(8, 8);
            lbRec.Name = "resLabel1";
            lbRec.Size = new Size(170, 16);
            lbRec.TabIndex = 0;
            lbRec.Text = "Загрузка изображения";
            lbRec.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // resSpinner1
            // 
            ((ImageButton) btnAbort).SetBorderColor(Color.FromArgb(143, 140, 127));
            ((ImageButton) btnAbort).SetImage(null);
            btnAbort.Location = new Point(170, 10);
            btnAbort.Name = "resSpinner1";
            btnAbort.Size = new Size(23, 23);
            btnAbort.TabIndex = 1;
            btnAbort.Click += AbortProcessing;
            // 
            // resLabel2
            // 
            lbPcnt.Location = new Point(8, 24);
            lbPcnt.Name = "resLabel2";
            lbPcnt.Size = new Size(170, 16);
            lbPcnt.TabIndex = 2;
            lbPcnt.Text = "Загрузка изображения";
            lbPcnt.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // resDismiss1
            // 
            ((ImageButton) btnHide).SetBorderColor(Color.FromArgb(143, 140, 127));
            ((ImageButton) btnHide).SetImage(null);
            btnHide.Location = new Point(202, 10);
            btnHide.Name = "resDismiss1";
            btnHide.Size = new Size(23, 23);
            btnHide.TabIndex = 3;
            btnHide.Click += AnimateHide;
            // 
            // StatusForm
            // 
            ClientSize = new Size(234, 44);
            Controls.Add(btnHide);
            Controls.Add(lbPcnt);
            Controls.Add(btnAbort);
            Controls.Add(lbRec);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StatusForm";
            ShowInTaskbar = false;
            Text = "StatusForm";
            TopMost = true;
            ResumeLayout(false);

        }


        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // CreateParams is read whenever the handle is made, so this extra extended style
                // bit is on every window this form creates.
                cp.ExStyle |= 0x80;
                return cp;
            }
        }

        /// <summary>
        /// Добавить рамку на форму
        /// </summary>
        /// <param name="e">Параметры события</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Рисуем кастомную рамку
            Color borderColor = ControlPaint.Light(SystemColors.Highlight);
            // Drawn after the base paint so the one-pixel frame stays on top of the background.
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, borderColor, ButtonBorderStyle.Solid);
        }

        internal delegate void SetTextDelegate(string value);

        /// <summary>
        /// Has no thread check, so callers must already be on the form's thread, as ShowPopup is
        /// after its own Invoke.
        /// </summary>
        protected void SetTextA(string captionString)
        {
            lbRec.Text = captionString;
        }

        internal delegate void SetColorDelegate(Color color);

        public virtual void SetTextB(string infoString)
        {
            // Invoke is synchronous: a caller on another thread waits until the label has changed.
            if (InvokeRequired)
                Invoke(new SetTextDelegate(SetTextB), new object[] { infoString });
            else
                lbPcnt.Text = infoString;
        }

        public virtual void SetBackColor(Color color)
        {
            if (InvokeRequired)
                Invoke(new SetColorDelegate(SetBackColor), new object[] { color });
            else
                BackColor = color;
        }

        /// <summary>
        /// Is abort was requested/processed
        /// </summary>
        public bool IsAborting
        {
            // The flag is only stored here; nothing in this form stops a task when it is set.
            get { return _abortFlag; }
            set { _abortFlag = value; }
        }

        /// <summary>
        /// Возвращает статус обработки уведомления
        /// </summary>
        /// <returns>Yes if onprocessing</returns>
        protected bool IsInProcessing()
        {
            return _onprocessing;
        }

        /// <summary>
        /// Анимация появление формы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AnimateShow(object sender, EventArgs e)
        {
            if (IsDisposed)
                return;

            // Кросспоточная проверка вызова
            if (InvokeRequired)
            {
                // If the form is disposed or its handle is destroyed between the check and the
                // call, Invoke throws; the tick is dropped quietly instead.
                try
                {
                    Invoke(new EventHandler(AnimateShow));
                }
                catch (ObjectDisposedException) 
                { }
                catch (InvalidOperationException) 
                { }
                return;
            }
            
            // Pixels moved per timer tick. Past ten popups the speed grows with the count, using
            // integer maths: 14 popups give 7 pixels, and 11 give 55/10 = 5.
            int updatePeriod = 5;

            int count = FPopupManager.GetPopupCount();
            if (count > 10)
                updatePeriod = 5*count/10;

            if (_show){
                if (Right > _targetCoordinate)
                {
                    Left -= Math.Min(Right - _targetCoordinate, updatePeriod);

                    if (_config.AnimatePopupTransparency)
                    {
                        // Opacity grows in step with distance. With Width 234, _showCoordinate
                        // lies 234 beyond the target, so after one 5-pixel step it is
                        // (1-t)*(-5)/(-234); at the target it reaches 1-t. It is then capped by
                        // the fixed upper bound.
                        Opacity = Math.Min(
                        (1-_config.BasePopupTransparency) / (_targetCoordinate - _showCoordinate) * (Right - _showCoordinate),
                        0.996078431372549        // "Магическое" число для плавного перехода между окнами
                    );
                    }
                }
                else
                {
                    // The show slide is done. The handler removes itself, which is allowed because
                    // IdleDispatcher calls a copy of its list.
                    IdleDispatcher.Remove(AnimateShow);
                    _onprocessing = false;
                    return;
                }
            }else if (Right < _targetCoordinate)
            {
                // Hide slide moving right: opacity falls from 1-t at the start to 0 when the right
                // edge reaches _targetCoordinate.
                Left += Math.Min(_targetCoordinate - Right, updatePeriod);
                if (_config.AnimatePopupTransparency)
                {
                    Opacity = Math.Min(
                        (1 - _config.BasePopupTransparency) / (_targetCoordinate - _hideCoordinate) *(_targetCoordinate-Right),
                        0.996078431372549        // "Магическое" число для плавного перехода между окнами
                    );
                }
            }else
            {
                // The hide slide is finished. UnregisterPopup disposes this form, so nothing may
                // touch it after this call.
                IdleDispatcher.Remove(AnimateShow);
                _onprocessing = false;
                // Форма скрылась
                // Скрыть форму
                this.Hide();
                // Обновит положения форм
                FPopupManager.UnregisterPopup(this);
            }
        }

        /// <summary>
        /// Запустить перемещение формы на её место в стопке
        /// </summary>
        internal void RequestSlideOut()
        {
            // Forms already sliding away are skipped, so only visible popups drop into the freed
            // space.
            if(!_show)
                return;

            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RequestSlideOut));
                return;
            }


            IdleDispatcher.Add(this, AnimateMove);
        }
        public bool IsShow
        {
            get { return _show; }
        }
        /// <summary>
        /// Показать форму
        /// </summary>
        /// <param name="textA"></param>
        internal virtual void ShowPopup(string textA)
        {// Вызов из неопределенного потока

            // Runs the whole method on the form's thread, because the window position and label
            // are changed below.
            if (InvokeRequired)
            {
                Invoke(new SetTextDelegate(ShowPopup), new object[] { textA });
                return;
            }

            // Покажем окно
            _show = true;
            _abortFlag = false;
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            _targetCoordinate = workingArea.Right;
            _hideCoordinate = _targetCoordinate;
            Left = workingArea.Right;
            // Stacks by index and by the extra height of the popups beneath. For example, Bottom
            // 1040, Height 44, index 2 and offset 0 give Top = 1040 - 132 = 908.
            Top = workingArea.Bottom - Height * (GetStackIndex() + 1) - GetStackOffset();
            // Left was just set to the working area's right edge, so the window starts fully off
            // screen and this is its starting right edge.
            _showCoordinate = Left + Width;
            SetTextA(textA);
            ShowWindow(Handle, 4);
            _onprocessing = true;
            // Both the flag and the handler are set before Refresh; the first tick then starts
            // moving the window left.
            IdleDispatcher.Add(this, AnimateShow);
            Refresh();
        }

        private void AbortProcessing(object sender, EventArgs e)
        {
            _abortFlag = true;
        }

        private void AnimateMove(object sender, EventArgs e)
        {
            if (IsDisposed) return;

            // Кросспоточная проверка вызова
            if (InvokeRequired)
            {
                Invoke(new EventHandler(AnimateMove));
                return;
            }

            int updatePeriod = 5;

            int count = FPopupManager.GetPopupCount();
            if (count > 10)
                updatePeriod = 5 * count / 10;

            // Сумма высот всех окон, которые ниже текущего окна: начальная высота 44 каждого и их рост
            Rectangle workingArea = Screen.FromControl(this).WorkingArea;
            // Where the top should be once this form sits at its index. For example, Bottom 1040,
            // index 1, no extra height below and Height 44 give 952.
            int targetY = workingArea.Bottom - 44 * GetStackIndex() - FPopupManager.GetStackOffsetFor(this) - Height;

            // Only moves downward, as popups above a removed one fall; when Top is at or below
            // targetY the handler removes itself.
            if (Top < targetY)
            {
                Top += Math.Min(targetY - Top, updatePeriod);
                return;
            }
            IdleDispatcher.Remove(AnimateMove);
        }

        /// <summary>
        /// Контроллер анимаций скрытия формы
        /// </summary>
        internal void Dismiss()
        {
            // Вручную скроем форму с экрана
            if(!_show)
                return;
            // HideForm marshals to the form's thread itself, so Dismiss may be called from any
            // thread.
            HideForm();
        }

        /// <summary>
        /// Скрытие формы
        /// </summary>
        private void HideForm()
        {
            // Кросспоточная проверка вызова
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(HideForm));
                return;
            }

            // Указывает на то, что окно закрыто/закрывается
            _show = false;
            // Moves the target one full width past the right edge so the window leaves the screen
            // entirely before AnimateShow's final branch hides it.
            _targetCoordinate = Screen.FromControl(this).WorkingArea.Right + Width;
            IdleDispatcher.Add(this, AnimateShow);
            _onprocessing = true;
        }

        /// <summary>
        /// Обработчик кнопки скрытия формы
        /// </summary>
        /// <param name="sender">default</param>
        /// <param name="e">default</param>
        private void AnimateHide(object sender, EventArgs e)
        {
            // Goes through the manager, which only calls Dismiss on a non-null form.
            FPopupManager.HideForm(this);
        }
        /// <summary>
        /// The index and offset accessors are written only by FPopupManager under its list lock.
        /// </summary>
        internal int GetStackIndex()
        {
            return _index;
        }

        internal void SetStackIndex(int value)
        {
            _index = value;
        }

        internal int GetStackOffset()
        {
            return _totalHeight;
        }

        internal void SetStackOffset(int value)
        {
            _totalHeight = value;
        }
    }
}
