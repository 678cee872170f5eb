/*
 * Keeps the list of popups that are on screen and creates each popup on the thread of one hidden
 * SessionMessageForm. InitData must run first: without the hidden form, CreatePopupForm returns
 * null. Each Show method creates a form, adds it to the list, which fixes its stack index and
 * offset, and only then calls ShowPopup, because ShowPopup computes the window's height from those
 * values. Growth of an image popup and removal of a hidden one both walk the list to shift the
 * later forms. FPopupManagerWrapper sends the same Show calls through the remoting singleton,
 * reconnecting once after a failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace Force.sharedPopups
{
    public class FPopupManager
    {
        /// <summary>
        /// The constructor is private because all members are static.
        /// </summary>
        private FPopupManager()
        {
        }

        /// <summary>
        /// Shared by every creation request; the lock on _hiddenForm keeps two requests from using
        /// it or the single result slot at once.
        /// </summary>
        private static readonly AutoResetEvent _resetEvent = new AutoResetEvent(false);
        private static readonly List<DefaultPopupForm> _popupFormsList = new List<DefaultPopupForm>();
        private static SessionMessageForm _hiddenForm;

        private static DefaultPopupForm CreatePopupForm(int formType, PopupConfig config)
        {
            if (_hiddenForm == null)
                return null;

            // formType 1 makes a status popup, 2 an image popup, and any other value a plain
            // DefaultPopupForm.
            lock (_hiddenForm)
            {
                if (formType == 1)
                    _hiddenForm.CreatePopup(_resetEvent, () => new StatusPopupForm(_hiddenForm.Handle, config));
                else if (formType == 2)
                    _hiddenForm.CreatePopup(_resetEvent, () => new ImagePopupForm(config));
                else
                    _hiddenForm.CreatePopup(_resetEvent, () => new DefaultPopupForm(config));

                // The factory sets the event after it stores the new form, so GetPopup below reads
                // that form and not an earlier one.
                _resetEvent.WaitOne();

                return _hiddenForm.GetPopup();
            }
        }

        private static void AddPopupFormToList(DefaultPopupForm form)
        {
            lock (_popupFormsList)
            {
                // The new form goes on top of the stack: its index is the current count, and it
                // starts with the extra height of the form below it, since it has not grown yet
                // itself.
                form.SetStackIndex(_popupFormsList.Count);
                if (_popupFormsList.Count > 0)
                {
                    form.SetStackOffset(_popupFormsList[form.GetStackIndex() - 1].GetStackOffset());
                }
                _popupFormsList.Add(form);
            }
        }

        /// <summary>
        /// Called after a popup's height changes by heightDelta. The popup's own offset grows, and
        /// every later popup both adds the delta to its offset and moves up by it.
        /// </summary>
        internal static void ShiftStackedPopups(DefaultPopupForm form, int heightDelta)
        {
            // Запускается в основном потоке
            // Сдвинуть все формы после переданной на heightDelta
            bool takeIt = false;
            int delta = 0;
            lock (_popupFormsList)
            {
                for (int i = 0; i < _popupFormsList.Count; i++)
                {
                    DefaultPopupForm f = _popupFormsList[i];
                    if (takeIt)
                    {
                        f.SetStackOffset(f.GetStackOffset() + delta);
                        // The grown form itself is not moved here; ImagePopupForm.SetImage has
                        // already moved its Top.
                        f.Top -= delta;
                    }
                    if (f == form)
                    {
                        delta = heightDelta;
                        f.SetStackOffset(f.GetStackOffset() + delta);

                        takeIt = true;
                    }
                }
            }   
        }

        internal static int GetStackOffsetFor(DefaultPopupForm form)
        {
            // Высота всех форм над текущей
            lock (_popupFormsList)
            {
                // Returns the extra height of the popups beneath the given one, which is 0 for the
                // bottom popup.
                if (form.GetStackIndex() == 0)
                    return 0;
                return _popupFormsList[form.GetStackIndex() - 1].GetStackOffset();
            }
        }

        /// <summary>
        /// Every popup after the removed one moves down one index. Its offset loses the removed
        /// popup's total and gains the total beneath that popup, so only the removed popup's own
        /// growth is dropped. The popup then slides down.
        /// </summary>
        internal static void UnregisterPopup(DefaultPopupForm form)
        {
            // Запускается в основном потоке
            bool takeIt = false;
            lock (_popupFormsList)
            {
                for (int i = 0; i < _popupFormsList.Count; i++)
                {
                    DefaultPopupForm f = _popupFormsList[i];
                    if (takeIt)
                    {
                        f.SetStackIndex(f.GetStackIndex() - 1);
                        // GetStackOffsetFor works here because the removed form is still in the
                        // list, so its index minus one still points at the popup beneath it.
                        f.SetStackOffset(f.GetStackOffset() - form.GetStackOffset() + GetStackOffsetFor(form));
                        f.RequestSlideOut();
                    }
                    if (f == form)
                        takeIt = true;
                }

                _popupFormsList.Remove(form);
            }
            // уничтожить форму
            form.Dispose();
        }

        /// <summary>
        /// Creates the hidden form on the calling thread; that thread then creates and owns every
        /// popup, so it needs a running message loop.
        /// </summary>
        public static void InitData()
        {
            if(_hiddenForm==null)
                _hiddenForm = new SessionMessageForm();
        }

        public static StatusPopupForm ShowStatusForm(string textA, string textB, PopupConfig config)
        {
            DefaultPopupForm form = CreatePopupForm(1, config);
            AddPopupFormToList(form);

            form.ShowPopup(textA);
            form.SetTextB(textB);

            // The cast holds because formType 1 makes a StatusPopupForm.
            return (StatusPopupForm)form;
        }

        public static ImagePopupForm ShowImageForm(string textA, PopupConfig config)
        {
            ImagePopupForm form = (ImagePopupForm)CreatePopupForm(2, config);
            AddPopupFormToList(form);

            form.ShowPopup(textA);

            return form;
        }

        public static void HideForm(DefaultPopupForm form)
        {
            if (form != null)
                form.Dismiss();
        }

        /// <summary>
        /// Read by each animation tick to scale the slide speed.
        /// </summary>
        internal static int GetPopupCount()
        {
            lock (_popupFormsList)
            {
                return _popupFormsList.Count;
            }
        }

        public static bool IsWorkstationLocked
        {
            get
            {
                return _hiddenForm.IsLocked();
            }
        }

    }

    /// <summary>
    /// Routes Show calls to the process that hosts the popups. On any exception, including a null
    /// manager before the first Init, it runs Init and tries once more; a second failure reaches
    /// the caller.
    /// </summary>
    public static class FPopupManagerWrapper
    {
        public static ImagePopupForm ShowImageForm(string textA, PopupConfig config)
        {
            try
            {
                return RemotingService.GetPopupManager().ShowImageForm(textA, config);
            }
            catch (Exception)
            {
                RemotingService.Init();
                return RemotingService.GetPopupManager().ShowImageForm(textA, config);
            }
        }
        public static StatusPopupForm ShowStatusForm(string textA, string textB, PopupConfig config)
        {
            try
            {
                return RemotingService.GetPopupManager().ShowStatusForm(textA, textB, config);
            }
            catch (Exception)
            {
                RemotingService.Init();
                return RemotingService.GetPopupManager().ShowStatusForm(textA, textB, config);
            }
        }
    }
}
