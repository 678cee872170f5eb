using System;

namespace Force.sharedPopups
{
    /// <summary>
    /// Настройки поведения окна уведомления
    /// </summary>
    [Serializable]
    public class PopupConfig
    {
        /// <summary>
        /// Использовать анимационное затухание. Иначе - окно сможке быть полностью прозрачным, когда показатель прозрачности равен 1.
        /// </summary>
        public bool AnimatePopupTransparency
        {
            get { return _animatePopupTransparency; }
            set { _animatePopupTransparency = value; }
        }
        /// <summary>
        /// Степень прозрачности окна. 0 - non-transparency, 1 - full transparency.
        /// </summary>
        public double BasePopupTransparency
        {
            // The setter stores any value, so the 0 to 1 range is not enforced here.
            get { return _basePopupTransparency; }
            set { _basePopupTransparency = value; }
        }
        /// <summary>
        /// Время отображения окна
        /// </summary>
        public int PopupShowTime
        {
            get { return _popupShowTime; }
            set { _popupShowTime = value; }
        }

        /// <summary>
        /// Не скрывать окно при блокировке а показывать до первого разлочивания
        /// </summary>
        public bool DontHideOnLock
        {
            get { return _dontHideOnLock; }
            set{ _dontHideOnLock = value;}
        }
        /// <summary>
        /// Because the class is serializable, a config is copied by value across remoting, and
        /// these private fields form its serialized shape.
        /// </summary>
        private bool _animatePopupTransparency;
        private double _basePopupTransparency;
        /// <summary>
        /// Only the show time starts non-zero. A new config is fully opaque, not animated, and
        /// hides on lock.
        /// </summary>
        private int _popupShowTime=20;
        private bool _dontHideOnLock;
    }
}
