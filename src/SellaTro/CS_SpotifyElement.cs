using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using TNet;

namespace SellaTro
{
    /// <summary>
    /// Element that sends a music URL as a web request to all clients.
    /// </summary>
    public class CS_SpotifyElement : BC_CampaignPlayerElement
    {
        [Header("Spotify Element Specific Components")]
        public Button PlaySpotify;

        [SerializeField] RectTransform PlaySpotifyRect = null;

        /// <summary>
        /// Kept in the 0 to 1 range in the inspector; nothing shown reads it.
        /// </summary>
        [Range(0, 1)] public float PlayMaxVolume = 1;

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
            if(IsBeingUpdated) { PlaySpotify.onClick.RemoveAllListeners(); }

            //Set up the Play Spotify Button Click Listener
            if(!string.IsNullOrEmpty(ElementData.URL))
            {
                // With no URL the button gets no listener, so clicking it does nothing.
                PlaySpotify.onClick.AddListener(delegate { if(!CanElementBeActivated()) { return; } CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL(Target.All, ElementData.URL, false); });
            }
        }
        #endregion

        #region Element Functions
        //function in charge of playing spotify on game mode only, we first check if it's max tier validated then we try playing the element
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

            //Send the URL over to be played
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
            // AUTOSTART fires only on first setup, never on an update.
            if(!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(_Options, "AUTOSTART", ref _Option)) { Play(); }
        }
        #endregion

        #region Designer Options
        //function in charge of setting up settings for designer mode
        internal override void SetDesigner()
        {
            base.SetDesigner();

            // Designer mode leaves 100 of width for edit controls; play mode shifts right by 20
            // and narrows by 60.
            if(CS_CampaignPlayerController.DesignerMode)
            {
                PlaySpotifyRect.transform.localPosition = new Vector3(0, -42.5f, 0);
                PlaySpotifyRect.anchoredPosition = new Vector2(0, 0); //This should fill the width of the element
                PlaySpotifyRect.sizeDelta = new Vector2(-100, -20);
            }
            else
            {
                PlaySpotifyRect.transform.localPosition = new Vector3(20, -42.5f, 0);
                PlaySpotifyRect.anchoredPosition = new Vector2(20, 0);
                PlaySpotifyRect.sizeDelta = new Vector2(-60, -20);
            }
        }

        //we override the Editing element click to force the validation check that it's total immersion level
        internal override void EditElementClick()
        {
            // Below Total Immersion the element cannot be edited.
            if(!(CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_TOTALIMMERSION__)) { CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier."); return; }

            base.EditElementClick();
        }
        #endregion
    }
}
