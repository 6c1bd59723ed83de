/*
 * Shows a long scrollable message that can optionally scroll itself at a set speed. DisplayMessage
 * sets the text and measures the text and viewport heights. When the speed is positive and the
 * text is taller than the viewport, it shows the close, pause, rewind and fast-forward buttons and
 * wires them to change IsRunning and CurrentSpeed. While IsRunning is true, Update advances
 * CurrentPosition each frame, maps it onto the scroll rect, and stops at the end that matches the
 * direction of travel. The buttons and Update share the private speed and position fields, so
 * DisplayMessage must run first to set them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {

    public class CS_ScrollingDisplay : BC_DialogBox {

        #region Private fields

        [Header ("Scrolling Display Fields")]
        [SerializeField] private TextMeshProUGUI DialogHeader = null;
        [SerializeField] private Button CloseButton = null;
        [SerializeField] private Button PauseAutoCueButton = null;
        [SerializeField] private Button RewindAutoCueButton = null;
        [SerializeField] private Button FastForwardAutoCueButton = null;
        [SerializeField] private ScrollRect TextScrollRect = null;

        /// <summary>
        /// CurrentPosition is progress from 0 at the top to 1 at the bottom, the reverse of
        /// verticalNormalizedPosition, which is 1 at the top.
        /// </summary>
        private bool IsRunning = false;
        private float OriginalSpeed = 0;
        private float CurrentSpeed = 0;
        /// <summary>
        /// RunSpeed grows with how many viewports tall the text is. OriginalSpeed is the caller's
        /// speed, and CurrentSpeed is the signed speed Update uses.
        /// </summary>
        private float RunSpeed = 0;
        private float TotalHeight = 0;
        private float ScreenAreaHeight = 0;
        private float CurrentPosition = 0;

        #endregion Private fields

        #region Public Methods

        public void DisplayMessage (string _Header, string _Message, int _AutocueSpeed = 0) {

            DialogHeader.text = _Header;
            DialogDescription.SetText (_Message);
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 2;

            DialogAlpha = 0.82f;
            ClickToClose = true;

            DialogBackground.interactable = true;
            DialogBackground.blocksRaycasts = true;

            OriginalSpeed = System.Convert.ToSingle (_AutocueSpeed);
            IsRunning = false;
            CurrentPosition = 0;
            // The view starts at the top with progress 0, matching CurrentPosition.
            TextScrollRect.verticalNormalizedPosition = 1.0f;

            TotalHeight = DialogDescription.GetComponent<RectTransform> ().rect.height;
            ScreenAreaHeight = TextScrollRect.GetComponent<RectTransform> ().rect.height;

            // Text that already fits has nothing to scroll, so the speed is cleared and the
            // scrolling buttons stay hidden.
            if (OriginalSpeed > 0 && TotalHeight <= ScreenAreaHeight) {
                OriginalSpeed = 0;
                RunSpeed = 0;
            } else if (OriginalSpeed > 0) {
                // For example, text 1200 units tall in a 400-unit viewport gives (1200 / 400) * 20
                // = 60.
                RunSpeed = (TotalHeight / ScreenAreaHeight) * 20;
                DialogDescription.margin = new Vector4 (DialogDescription.margin.w, 0, DialogDescription.margin.y, 0);
            }

            CloseButton.gameObject.SetActive (OriginalSpeed > 0);
            // The three scrolling buttons follow the close button's state, so all four appear only
            // when scrolling is enabled.
            PauseAutoCueButton.gameObject.SetActive (CloseButton.gameObject.activeSelf);
            RewindAutoCueButton.gameObject.SetActive (CloseButton.gameObject.activeSelf);
            FastForwardAutoCueButton.gameObject.SetActive (CloseButton.gameObject.activeSelf);

            if (OriginalSpeed > 0) {

                CloseButton.onClick.RemoveAllListeners ();
                PauseAutoCueButton.onClick.RemoveAllListeners ();
                RewindAutoCueButton.onClick.RemoveAllListeners ();
                FastForwardAutoCueButton.onClick.RemoveAllListeners ();

                CloseButton.onClick.AddListener (() => {
                    Close ();
                });

                PauseAutoCueButton.onClick.AddListener (() => {

                    ValidatePosition ();

                    // If the view is running at a rewind or fast-forward speed, a press first
                    // returns to normal speed instead of pausing. Otherwise the press flips
                    // IsRunning.
                    if (IsRunning && CurrentSpeed != OriginalSpeed) CurrentSpeed = OriginalSpeed;
                    else IsRunning = !IsRunning;

                    if (IsRunning) CurrentSpeed = OriginalSpeed;

                });

                RewindAutoCueButton.onClick.AddListener (() => {

                    ValidatePosition ();

                    if (TextScrollRect.verticalNormalizedPosition > 1) return;
                    IsRunning = true;
                    // Rewind runs at -30 times the normal speed, so a speed of 2 gives -60 and
                    // Update moves back toward the top.
                    if (IsRunning) CurrentSpeed = OriginalSpeed * 30 * -1;

                });

                FastForwardAutoCueButton.onClick.AddListener (() => {

                    ValidatePosition ();

                    if (TextScrollRect.verticalNormalizedPosition < 0) return;
                    IsRunning = true;
                    if (IsRunning) CurrentSpeed = OriginalSpeed * 30;

                });
            }

            Open (false);

        }

        /// <summary>
        /// Clamps CurrentPosition to 0..1 and snaps the scroll rect to the matching end. Each
        /// button calls it first, pulling back any overshoot that Update left.
        /// </summary>
        private void ValidatePosition () {

            if (CurrentPosition < 0.0f) {
                CurrentPosition = 0;
                TextScrollRect.verticalNormalizedPosition = 1;
            } else if (CurrentPosition > 1.0f) {
                CurrentPosition = 1;
                TextScrollRect.verticalNormalizedPosition = 0;
            }

        }

        protected override void Update () {

            base.Update ();

            if (IsRunning) {

                // A full pass takes (RunSpeed / CurrentSpeed) * 120 seconds. With RunSpeed 60,
                // speed 2 takes 3600 s, and fast-forward at 60 takes 120 s. A negative speed makes
                // the step negative.
                CurrentPosition += Time.deltaTime / ((RunSpeed / CurrentSpeed) * 120);
                // Mathf.Lerp clamps its t to 0..1, so the scroll position stays in range even when
                // CurrentPosition overshoots.
                TextScrollRect.verticalNormalizedPosition = Mathf.Lerp (1, 0, CurrentPosition);

                UnityEngine.Debug.Log ("S Position: " + TextScrollRect.verticalNormalizedPosition.ToString ());
                UnityEngine.Debug.Log ("T Position: " + CurrentPosition.ToString ());

                // Scrolling stops only at the end it is moving toward, so rewinding from the
                // bottom isn't halted by starting at 0.
                if ((TextScrollRect.verticalNormalizedPosition <= 0 && CurrentSpeed > 0) || (TextScrollRect.verticalNormalizedPosition >= 1.0f && CurrentSpeed < 0)) {
                    IsRunning = false;
                    UnityEngine.Debug.Log ("STOPPED");
                }
            }

        }

        #endregion Public Methods

    } // Class

} //Namespace
