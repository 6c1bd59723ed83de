using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TNet;

using Crosstales.TrueRandom;

namespace SellaTro
{
    /// <summary>
    /// Element that plays a sound on all clients, from a URL or an asset bundle, with optional
    /// random variants.
    /// </summary>
    public class CS_SFXElement : BC_CampaignPlayerElement
    {
        [Header("SFX Element Specific Components")]
        public Button PlaySFX;

        [SerializeField] RectTransform PlaySFXRect = null;

        private int NumberOfVariants = 0;
        private bool LoopAudio = false;
        /// <summary>
        /// Volume is stored as a percentage and divided by 100 when played, so 100 plays at 1.0 and
        /// 50 at 0.5.
        /// </summary>
        private int Volume = 1;

        internal override IEnumerator AfterAssetBundleIsLoaded()
        {
            //Set up the required button listeners
            SetUpListeners();

            yield return null;
        }

        #region On Enable / On Disable
        //reset events based on editor/game mode
        private void OnEnable()
        {
            // Random results arrive through a shared event, so each enabled element subscribes and
            // must unsubscribe when disabled or a destroyed element would still be called.
            TRManager.Instance.OnGenerateIntegerFinished += _PlayRandom;
        }

        //reset events based on editor/game mode
        private void OnDisable()
        {
            TRManager.Instance.OnGenerateIntegerFinished -= _PlayRandom;
        }   
        #endregion

        #region SetUp Listeners
        //function in charge of setting up all the required listeners event for the element
        private void SetUpListeners()
        {
            //if the element has been updated then remove the previously added listeners off the buttons prior to setting up the new ones
            if(IsBeingUpdated) { PlaySFX.onClick.RemoveAllListeners(); }

            //Set up the Play SFX Click Listener
            PlaySFX.onClick.AddListener(delegate { Play(); });
        }
        #endregion

        #region Element Functions
        //the function in charge of playing the SFX on game mode only, we first check if it's max tier validated then we try playing the element
        private void Play()
        {
            //check if the element can be activated first before anything
            if(!CanElementBeActivated()) { return; }

            //if we're not Total Immersion only a blank URL is allowed
            if(!(CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_TOTALIMMERSION__) && !string.IsNullOrEmpty(ElementData.URL))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.");
                return;
            }

            //Check if an SFX has been applied or open online or asset bundle
            if(string.IsNullOrEmpty(ElementData.URL) && (string.IsNullOrEmpty(ElementData.BundleID) || string.IsNullOrEmpty(ElementData.BundleItemID)))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>No SFX, Music or Mood Setup</u></b></color><br>You can't play this element because there is nothing set up to play!");
                return;
            }

            //play an online SFX
            if(!string.IsNullOrEmpty(ElementData.URL)) 
            {
                // A URL longer than five characters that does not start with HTTP is treated as a
                // file in the campaign audio folder; anything else is played as given.
                if(ElementData.URL.Length > 5 && !ElementData.URL.StartsWith("HTTP", System.StringComparison.OrdinalIgnoreCase)) { CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile(Target.All, Utilities.FileIO.CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.URL), LoopAudio, (float)Volume / 100, false); }
                else { CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile(Target.All, ElementData.URL, LoopAudio, (float)Volume / 100, false); }
            }
            //play an SFX from the assetbundle
            else if(!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))
            {
                // With variants the pick is made through the true random service and played later
                // in _PlayRandom; without them the base item plays at once.
                if(NumberOfVariants > 0)
                {
                    // The element ID is passed as the request tag so only the element that asked
                    // reacts to the result.
                    TRManager.Instance.GenerateInteger(0, NumberOfVariants, 1, ElementData.ElementID.ToString());
                }
                else
                {
                    CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(Target.All, ElementData.BundleID, ElementData.BundleItemID, LoopAudio, (float)Volume / 100, false);
                }
            }
        }

        //play the SFX based on the TR OnGenerateIntegerFinished
        private void _PlayRandom(List<int> _RandomInteger, string _ID)
        {
            // Every SFX element receives every result, so results tagged for another element are
            // ignored.
            if(_ID != ElementData.ElementID.ToString()) { return; }
            string _Item = null;
            // Result 0 plays the base item; any other result n plays the item name with n+1
            // appended, so with VAR:3 the choices are base, name2 and name3.
            if(_RandomInteger[0] > 0) { _Item = string.Format("{0}{1}", ElementData.BundleItemID, _RandomInteger[0] + 1); } else { _Item = ElementData.BundleItemID; }
            CS_DebugModule.Debug("VARIANT : " + _Item);
            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(Target.All, ElementData.BundleID, _Item, LoopAudio, (float)Volume / 100, false);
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

            LoopAudio = CS_CampaignPlayerFunctions.GetOption(_Options, "LOOP", ref _Option);
            // An unreadable or missing VAR sets the count to 0, which turns variants off.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "VAR:", ref _Option)) { int.TryParse(_Option, out NumberOfVariants); } else { NumberOfVariants = 0; }
            // VOL defaults to 100 when missing or unreadable.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "VOL:", ref _Option)) { if(!int.TryParse(_Option, out Volume)) { Volume = 100; } } else { Volume = 100; }
            // AUTOSTART runs only on first setup, after loop, variant and volume are read so it
            // uses them.
            if(!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(_Options, "AUTOSTART", ref _Option)) { Play(); }
        }
        #endregion

        #region Designer Options
        //function in charge of setting up settings for designer mode
        internal override void SetDesigner()
        {
            base.SetDesigner();

            // Designer mode leaves 100 of width for edit controls; play mode shifts the button
            // right by 20 and narrows it by 60.
            if(CS_CampaignPlayerController.DesignerMode)
            {
                PlaySFXRect.transform.localPosition = new Vector3(0, -42.5f, 0);
                PlaySFXRect.anchoredPosition = new Vector2(0, 0); //This should fill the width of the element
                PlaySFXRect.sizeDelta = new Vector2(-100, -20);
            }
            else
            {
                PlaySFXRect.transform.localPosition = new Vector3(20, -42.5f, 0);
                PlaySFXRect.anchoredPosition = new Vector2(20, 0);
                PlaySFXRect.sizeDelta = new Vector2(-60, -20);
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
