

namespace SellaTro
{
    /// <summary>
    /// Footer message that either waits for a click or closes itself after a set time.
    /// </summary>
    public class CS_FooterMessage : BC_DialogBox
    {
        public void DisplayMessage(string _Message)
        {
            DialogDescription.SetText(_Message);
            AutoCloseAfterSeconds = 0.0f;
            // The one-second delay before a click can close it keeps a click already in progress
            // from dismissing the message at once.
            DisplayBeforeAllowClose = 1.0f;
            DialogAlpha = 0.9f;
            ClickToClose = true;

            //This is a fullscreen blocking message - we want the user to dismiss it by clicking so this will block all input until its dismissed
            DialogBackground.interactable = true;
            DialogBackground.blocksRaycasts = true;

            Open(false);
        }

        public void DisplayMessage(string _Message, float _AutoCloseAfter, bool _BlockInput)
        {
            DialogDescription.SetText(_Message);
            AutoCloseAfterSeconds = _AutoCloseAfter;
            DisplayBeforeAllowClose = 0.0f;
            DialogAlpha = 0.9f;
            ClickToClose = false;

            //This is a few second autoclose message - we may want to block input while it is hanging around at the bottom of the screen
            DialogBackground.interactable = _BlockInput;
            DialogBackground.blocksRaycasts = _BlockInput;

            // A non-blocking message is opened with true, the blocking one with false, so the
            // argument follows whether input passes through.
            Open(!_BlockInput);
        }
    }
}
