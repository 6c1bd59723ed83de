using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using TNet;

namespace SellaTro
{
    /// <summary>
    /// Element that triggers a web request on all clients, by button or by AUTOSTART.
    /// </summary>
    public class CS_RestURLElement : BC_CampaignPlayerElement
    {
        [Header("Rest URL Element Specific Components")]
        public Button StartRestURLButton;

        /// <summary>
        /// Listeners are bound only once the asset bundle has loaded.
        /// </summary>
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
            if(IsBeingUpdated) { StartRestURLButton.onClick.RemoveAllListeners(); }

            //Set up the Start Rest URL Button Click Listener
            if(!string.IsNullOrEmpty(ElementData.URL))
            {
                // With no URL the button gets no listener, so clicking it does nothing.
                StartRestURLButton.onClick.AddListener(delegate {   if(!CanElementBeActivated()) { return; } CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL(Target.All, ElementData.URL, false); }); 
            }
        }
        #endregion

        #region Element Functions
        //the function in charge of playing the rest url on game mode only, we first check if it's max tier validated then we try playing the element
        private void Play()
        {
            //check if we're in design mode exit out of the function
            if(CS_CampaignPlayerController.DesignerMode) { return; }

            //if we're not Total Immersion only a blank URL is allowed
            if(!(CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_TOTALIMMERSION__) && !string.IsNullOrEmpty(ElementData.URL))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.");
                return;
            }

            //Send stuff over to the connected clients to play the URL
            if(!string.IsNullOrEmpty(ElementData.URL)) { CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL(Target.All, ElementData.URL, false); }
        }
        #endregion

        #region Element Size & Set Up Display
        //function in charge of resizing the campaign element if it needs to
        internal override void SizeElement()
        {
            ElementRectTransform.sizeDelta = new Vector2(0, 85);
        }

        //function in charge of setting up how this element should look
        internal override void SetUpElementDisplay()
        {
            //Display the Text box on the screen
            Description.SetText(ElementData.Title);
            string _Option = "";
            string[] _Options;
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // AUTOSTART fires only on first setup, never on an update, so editing the element does
            // not replay it.
            if(!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(_Options, "AUTOSTART", ref _Option)) { Play(); }
        }
        #endregion

        #region Designer Options
        [SerializeField] RectTransform StartRestURLButtonRect = null;

        //function in charge of setting up settings for designer mode
        internal override void SetDesigner()
        {
            base.SetDesigner();

            // In designer mode the button is narrowed by 100 to leave room for the edit controls;
            // in play mode it is shifted right by 20 and narrowed by 60 only.
            if(CS_CampaignPlayerController.DesignerMode)
            {
                StartRestURLButtonRect.transform.localPosition = new Vector3(0, -42.5f, 0);
                StartRestURLButtonRect.anchoredPosition = new Vector2(0, 0); //This should fill the width of the element
                StartRestURLButtonRect.sizeDelta = new Vector2(-100, -20);
            }
            else
            {
                StartRestURLButtonRect.transform.localPosition = new Vector3(20, -42.5f, 0);
                StartRestURLButtonRect.anchoredPosition = new Vector2(20, 0);
                StartRestURLButtonRect.sizeDelta = new Vector2(-60, -20);
            }
        }

        //we override the Editing element click to force the validation check that it's total immersion level
        internal override void EditElementClick()
        {
            // Below Total Immersion the element cannot even be edited.
            if(!(CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_TOTALIMMERSION__)) { CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier."); return; }
            
            base.EditElementClick();
        }
        #endregion
    }
}
