/*
 * Base for modal dialogs. Open copies the inspector timings into countdowns, sets a dim or clear
 * backdrop and fades the CanvasGroup in with LeanTween. Update counts down an active auto-close.
 * Close fades out and then destroys the whole GameObject, so each dialog instance is shown once.
 * Subclasses must set ClickToClose, FadeTime and DialogAlpha before calling Open, since Open reads
 * them.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public abstract class BC_DialogBox : MonoBehaviour
    {
        #region Inspector Properties

        [Header("Dialog Box (Base Class)")]
        [SerializeField]
        protected CS_TMPLinkable DialogDescription = null;

        [SerializeField]
        private Image DialogBackgroundColour = null;

        [SerializeField]
        protected CanvasGroup DialogBackground = null;

        [SerializeField]
        private Button DialogBackgroundButton = null;

        [SerializeField]
        protected float AutoCloseAfterSeconds;

        [SerializeField]
        protected float DisplayBeforeAllowClose;

        #endregion


        #region Instance Variables

        private bool _AutoCloseActive = false;
        private float _AutoCloseAfterSeconds = 0f;
        private bool _DisplayBeforeActive = false;
        private float _DisplayBeforeAllowClose = 0f;
        protected float FadeTime = 0.5f;
        protected float DialogAlpha = 1f;
        protected bool ClickToClose = false;
        protected bool CanClose = true;

        #endregion


        #region Class Methods

        /// <summary>
        /// Counts down by frame time and closes on the first frame the remainder drops below zero.
        /// Clearing the flag first means Close runs only once. For example, 3 seconds at 60 fps
        /// closes after about 180 frames.
        /// </summary>
        protected virtual void Update()
        {
            if (_AutoCloseActive)
            {
                _AutoCloseAfterSeconds -= Time.deltaTime;

                if (_AutoCloseAfterSeconds < 0)
                {
                    _AutoCloseActive = false;
                    Close();
                }
            }
        }

        protected void Open(bool _ClearBackground = false)
        {
            CanClose = true;
            _AutoCloseActive = false;
            _DisplayBeforeActive = false;
            _AutoCloseAfterSeconds = AutoCloseAfterSeconds;
            _DisplayBeforeAllowClose = DisplayBeforeAllowClose;

            // Auto-close takes precedence. The display-before-close delay is armed only when
            // AutoCloseAfterSeconds is zero or less, and in that case CanClose starts false.
            if (AutoCloseAfterSeconds > 0)
                _AutoCloseActive = true;
            else
            {
                if (DisplayBeforeAllowClose > 0)
                {
                    CanClose = false;
                    _DisplayBeforeActive = true;
                }
            }

            // A clear background is fully transparent; otherwise black at 0.7 alpha dims the scene
            // behind.
            DialogBackgroundColour.color = _ClearBackground ? new Color(0, 0, 0, 0f) : new Color(0, 0, 0, 0.7f);

            if (ClickToClose)
                DialogBackgroundButton.onClick.AddListener(delegate { Close(); });
            else
                DialogBackgroundButton.enabled = false;

            // Alpha is set to 0 before activation so the fade runs from invisible up to
            // DialogAlpha over FadeTime.
            DialogBackground.alpha = 0f;

            DialogBackground.gameObject.SetActive(true);
            LeanTween.alphaCanvas(DialogBackground, DialogAlpha, FadeTime);
        }

        protected void Close()
        {
            LeanTween.alphaCanvas(DialogBackground, 0f, FadeTime).setOnComplete(delegate { Destroy(gameObject); });
        }

        #endregion
    }
}
