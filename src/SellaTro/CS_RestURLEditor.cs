/*
 * Edits a campaign element that fires a REST URL call. Loading marks the element as RestURL, fills
 * the title field, URL field and autostart toggle from ElementData, then wires the listeners. The
 * URL button opens a text-input dialog, and its result is length-checked before it goes back into
 * the URL field. Saving writes Title and URL back, blanks the bundle IDs and rebuilds Options.
 * SetUpDisplay is the shared refresh step run after each change, so the preview button follows
 * whether a URL is set.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    public class CS_RestURLEditor : BC_CampaignEditor
    {        
        [SerializeField]
        private TMP_InputField ButtonNameInput = null;

        [SerializeField]
        private CS_EditWithButton RestfulURLEdit = null;

        [SerializeField]
        private Toggle AutoStartToggle = null;
        [SerializeField]
        private TextMeshProUGUI AutoStartText = null;

        //Preview Settings
        [SerializeField]
        private Button PreviewStartButton = null;
        [SerializeField]
        private Button PreviewStopButton = null;

        /// <summary>
        /// Holds the dialog's returned text while it is checked; the value that gets saved is
        /// RestfulURLEdit's, not this.
        /// </summary>
        private string RestfulURL;
        protected override void LoadExistingElementData()
        {
            StartCoroutine(_LoadExistingElementDataIEnumerator());
        }
        /// <summary>
        /// All work happens in the first step; the single yield at the end only makes this a
        /// coroutine.
        /// </summary>
        private IEnumerator _LoadExistingElementDataIEnumerator()
        {
            ElementData.ElementType = ENUM_ElementType.RestURL;

            //Setup the Option Data.
            string _TempOption = "";
            string[] AllOptions;
            // Options is a pipe-separated token list. An empty value becomes one empty token so
            // the option lookups still have an array to search, and a value with no pipe is
            // treated as a single token, e.g. "AUTOSTART".
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] { ElementData.Options };

            ButtonNameInput.text = ElementData.Title;

            RestfulURLEdit.AssignValues(ElementData.URL);

            AutoStartToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "AUTOSTART", ref _TempOption);

            // Runs after the toggle is set, so the autostart label and preview button match the
            // loaded state before the listeners below are added.
            SetUpDisplay();

            //Listen for the ON VALUE CHANGED events.
            AutoStartToggle.onValueChanged.AddListener(delegate (bool x)
            {
                SetUpDisplay();
            });

            //Listen for Button Presses.
            RestfulURLEdit.InputFieldButton.onClick.AddListener(() =>
            {
                GetFileNameInformation();
            });

            PreviewStartButton.onClick.AddListener(() =>
            {
                // Sends the URL held in the edit field to all players; there is nothing to stop
                // afterwards.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL((TNet.Target)CS_ServerConst.ENUM_Target.ALLPLAYERS, RestfulURLEdit.GetDBValue());
            });

            

            yield return null;
        }
        private void GetFileNameInformation()
        {
            // The prompt shows the current URL when one is set, otherwise an instruction text.
            ModalPanelDetails _NewDetails = new ModalPanelDetails("Enter Rest URL",
                                                                  !string.IsNullOrEmpty(RestfulURLEdit.GetDBValue()) ? RestfulURLEdit.GetDBValue() : "Type in the RESTFul URL to trigger...");

            _NewDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _NewDetails.Button2Details = new EventButtonDetails("Add URL", delegate { }, delegate (string x)
            {
                CS_DebugModule.Debug("REST URL SELECTION: " + x);
                RestfulURL = x;

                            // Anything under five characters, e.g. a four-character entry, is
                            // refused and clears the field rather than keeping the previous URL.
                            if (RestfulURL.Length < 5)
                            {
                                CS_DialogModule.DialogController.DisplayInformationBox("The Rest URL is invalid:  Too Short.");
                                RestfulURL = "";
                            }

                RestfulURLEdit.AssignValues(RestfulURL);

                SetUpDisplay();
            });

            //Launch the Modal Panel
            CS_DialogModule.DialogController.GetInput(_NewDetails, true);
        }

        private void SetUpDisplay()
        {
            AutoStartText.gameObject.SetActive(AutoStartToggle.isOn);
            
            PreviewStartButton.interactable = !string.IsNullOrEmpty(RestfulURLEdit.GetDBValue());
            PreviewStopButton.interactable = false;       //Preview stop is not valid for the Rest URL call.
        }

        protected override void PopulateNewElementData()
        {
            ElementData.Title = ButtonNameInput.text;
            ElementData.URL = RestfulURLEdit.GetDBValue();

            ElementData.BundleID = "";
            ElementData.BundleItemID = "";

            StringBuilder _sb = new StringBuilder();

            // Only the autostart flag is stored, giving "AUTOSTART|" when on and an empty string
            // when off.
            if (AutoStartToggle.isOn)
            {
                _sb.Append("AUTOSTART");
                _sb.Append("|");
            }

            ElementData.Options = _sb.ToString();
        }
    }
}
