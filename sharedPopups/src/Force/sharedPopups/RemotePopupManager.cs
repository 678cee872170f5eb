/*
 * The remotely callable front of the popup manager, which passes each call to the static
 * FPopupManager in its host process.
 */
using System;

namespace Force.sharedPopups
{
    /// <summary>
    /// Менеджер уведомлений
    /// </summary>
    public class RemotePopupManager : MarshalByRefObject
    {
        /// <summary>
        /// Does nothing; CreateClient calls it to prove that a server answers.
        /// </summary>
        public void Check()
        {}
        public ImagePopupForm ShowImageForm(string textA, PopupConfig config)
        {
            return FPopupManager.ShowImageForm(textA, config);
        }

        public StatusPopupForm ShowStatusForm(string textA, string textB, PopupConfig config)
        {
            return FPopupManager.ShowStatusForm(textA, textB, config);
        }

        public override object InitializeLifetimeService()
        {
            // A null lease means the remoting singleton never expires while clients still hold
            // proxies to it.
            return null;
        }
    }
}
