/*
 * Configures one dialog box, with a header, a description and up to four answer buttons, and then
 * opens it through the inherited Open(false). AskQuestion fills in the text and hides every
 * button. It then shows only the buttons whose details are non-null, and each one is wired to
 * Close followed by the caller's action. Both DisplayInformationBox overloads show a single OK
 * button that only closes the dialog, and they pass the caller's timeout to the inherited
 * auto-close setting. Each method sets the inherited display fields itself, so no call relies on
 * what an earlier call left behind.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {

    public class CS_ScrollingDialog : BC_DialogBox {

        [Header ("Scrolling Dialog Fields")]
        [SerializeField] protected TextMeshProUGUI DialogHeader;
        /// <summary>
        /// Every use of CloseButton is null-checked, so a prefab may leave it unassigned.
        /// </summary>
        [SerializeField] protected Button CloseButton;
        /// <summary>
        /// The four buttons and their texts are used without null checks, so all of them must be
        /// assigned in the Inspector.
        /// </summary>
        [SerializeField] protected Button button1;
        [SerializeField] protected Button button2;
        [SerializeField] protected Button button3;
        [SerializeField] protected Button button4;
        [SerializeField] protected TextMeshProUGUI button1Text;
        [SerializeField] protected TextMeshProUGUI button2Text;
        [SerializeField] protected TextMeshProUGUI button3Text;
        [SerializeField] protected TextMeshProUGUI button4Text;

        /// <summary>
        /// Each non-null Button1Details..Button4Details entry of _DialogDetail becomes one visible
        /// answer. The close button is shown only when _HideCloseButton is false and the button is
        /// assigned.
        /// </summary>
        public void AskQuestion (ModalPanelDetails _DialogDetail, bool _HideCloseButton = true) {

            DialogHeader.text = _DialogDetail.Header;
            if (DialogDescription != null) DialogDescription.SetText (_DialogDetail.Message);
            // Both are reset to zero because these inherited fields keep whatever the previous
            // call on this instance set, for example a timeout from DisplayInformationBox.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;

            DialogAlpha = 0.9f;
            ClickToClose = false;

            // Everything is hidden first so that buttons from the previous question don't linger;
            // only the slots that have details are shown again below.
            if (CloseButton != null) CloseButton.gameObject.SetActive (false);
            button1.gameObject.SetActive (false);
            button2.gameObject.SetActive (false);
            button3.gameObject.SetActive (false);
            button4.gameObject.SetActive (false);

            if (CloseButton != null && !_HideCloseButton) {
                // Clearing old handlers stops one click from also running the actions of earlier
                // questions.
                CloseButton.onClick.RemoveAllListeners ();
                // Close is registered before the caller's action, so the dialog's Close runs first
                // on each click.
                CloseButton.onClick.AddListener (Close);
                // CloseDetails is optional; without it the close button only closes.
                if (_DialogDetail.CloseDetails != null) CloseButton.onClick.AddListener (_DialogDetail.CloseDetails.Action);
                CloseButton.gameObject.SetActive (true);
            }

            // The same pattern repeats for each slot. For example, details for slots 1 and 3 only
            // show two buttons and leave slots 2 and 4 hidden.
            if (_DialogDetail.Button1Details != null) {
                button1.onClick.RemoveAllListeners ();
                button1.onClick.AddListener (Close);
                button1.onClick.AddListener (_DialogDetail.Button1Details.Action);
                button1Text.text = _DialogDetail.Button1Details.ButtonTitle;
                button1.gameObject.SetActive (true);
            }

            if (_DialogDetail.Button2Details != null) {
                button2.onClick.RemoveAllListeners ();
                button2.onClick.AddListener (Close);
                button2.onClick.AddListener (_DialogDetail.Button2Details.Action);
                button2Text.text = _DialogDetail.Button2Details.ButtonTitle;
                button2.gameObject.SetActive (true);
            }

            if (_DialogDetail.Button3Details != null) {
                button3.onClick.RemoveAllListeners ();
                button3.onClick.AddListener (Close);
                button3.onClick.AddListener (_DialogDetail.Button3Details.Action);
                button3Text.text = _DialogDetail.Button3Details.ButtonTitle;
                button3.gameObject.SetActive (true);
            }

            if (_DialogDetail.Button4Details != null) {
                button4.onClick.RemoveAllListeners ();
                button4.onClick.AddListener (Close);
                button4.onClick.AddListener (_DialogDetail.Button4Details.Action);
                button4Text.text = _DialogDetail.Button4Details.ButtonTitle;
                button4.gameObject.SetActive (true);
            }

            Open (false);

        }

        /// <summary>
        /// Shows a header and message with one OK button. A positive _CloseAfterSecs is handed to
        /// the inherited auto-close field.
        /// </summary>
        public void DisplayInformationBox (string _Header, string _Message, float _CloseAfterSecs, Sprite _IconImage = null) {

            DialogHeader.text = _Header;
            if (DialogDescription != null) DialogDescription.SetText (_Message);
            AutoCloseAfterSeconds = _CloseAfterSecs;
            // Any positive timeout sets the minimum display value to 1, and anything else sets it
            // to 0. For example, 3 seconds gives 1 and 0 gives 0.
            DisplayBeforeAllowClose = _CloseAfterSecs > 0 ? 1 : 0;

            DialogAlpha = 0.9f;
            ClickToClose = false;

            if (CloseButton != null) CloseButton.gameObject.SetActive (false);
            button1.gameObject.SetActive (false);
            button2.gameObject.SetActive (false);
            button3.gameObject.SetActive (false);
            button4.gameObject.SetActive (false);

            // Only Close is attached, so OK runs no caller code, and listeners left from an
            // earlier AskQuestion are removed.
            button1.onClick.RemoveAllListeners ();
            button1.onClick.AddListener (Close);
            button1Text.text = "OK";
            button1.gameObject.SetActive (true);

            Open (false);

        }

        /// <summary>
        /// Same as the overload above, but the header is cleared to an empty string.
        /// </summary>
        public void DisplayInformationBox (string _Message, float _CloseAfterSecs, Sprite _IconImage = null) {

            DialogHeader.text = "";
            if (DialogDescription != null) DialogDescription.SetText (_Message);
            AutoCloseAfterSeconds = _CloseAfterSecs;
            DisplayBeforeAllowClose = _CloseAfterSecs > 0 ? 1 : 0;

            DialogAlpha = 0.9f;
            ClickToClose = false;

            if (CloseButton != null) CloseButton.gameObject.SetActive (false);
            button1.gameObject.SetActive (false);
            button2.gameObject.SetActive (false);
            button3.gameObject.SetActive (false);
            button4.gameObject.SetActive (false);

            button1.onClick.RemoveAllListeners ();
            button1.onClick.AddListener (Close);
            button1Text.text = "OK";
            button1.gameObject.SetActive (true);

            Open (false);

        }

    } // Class

} //Namespace
