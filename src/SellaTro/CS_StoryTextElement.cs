using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Element showing story text, with an optional autocue scroller of the same text.
    /// </summary>
    public class CS_StoryTextElement : BC_CampaignPlayerElement
    {
        [Header("Story Text Element Specific Components")]
        public Button StartAutoCueButton = null;

        private int AutocueSpeed = 0;

        internal override IEnumerator AfterAssetBundleIsLoaded()
        {
            //Set up the required button listeners
            SetUpListeners();

            yield return null;
        }

        #region SetUp Listeners
        //function in charge of setting up all the required listeners event for the element
        private void SetUpListeners()
        {
            //if the element has been updated then remove the previously added listeners off the buttons prior to setting up the new ones
            if(IsBeingUpdated) { StartAutoCueButton.onClick.RemoveAllListeners(); }

            //Set up the Start Auto Cue Button Listener
            StartAutoCueButton.onClick.AddListener(delegate { if(!CanElementBeActivated()) { return; } CS_DialogModule.DialogController.DisplayInformationScroller("", Description.text, AutocueSpeed); });
        }
        #endregion

        #region Element Size & Set Up Display
        //function in charge of resizing the campaign element if it needs to
        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Description.preferredHeight, 115));
        }

        //function in charge of setting up how this element should look
        internal override void SetUpElementDisplay()
        {
            //if required setup autocue speed and display. Otherwise hide the button.
            string _Option = "";
            string[] _Options;
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // The autocue button is shown only when SPD holds a whole number; otherwise it is
            // hidden and speed falls back to 100.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "SPD:", ref _Option))
            {
                if(!int.TryParse(_Option, out AutocueSpeed)) { AutocueSpeed = 100; StartAutoCueButton.gameObject.SetActive(false); } else { StartAutoCueButton.gameObject.SetActive(true); }
            }
            else{ AutocueSpeed = 100; StartAutoCueButton.gameObject.SetActive(false); }

            //Display the Text box on the screen
            Description.SetText($"<align=\"center\"><b><u>{ElementData.Title}</u></b></align>\n{ElementData.Text}");

            //check if the option is set to autostart, if so slap it up on the screen
            if(!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(_Options, "AUTOSTART", ref _Option)) { CS_DialogModule.DialogController.DisplayInformationScroller("", Description.text, AutocueSpeed); }
        }
        #endregion
    }
}
