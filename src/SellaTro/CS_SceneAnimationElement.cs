using System.Collections;
using UnityEngine;
using UnityEngine.UI;


namespace SellaTro
{
    /// <summary>
    /// Element that sends a scene change or an animation to clients, by button or by AUTOSTART.
    /// </summary>
    public class CS_SceneAnimationElement : BC_CampaignPlayerElement
    {
        [Header("Scene Animation Element Specific Components")]
        public Button PlayAnimation;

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
            if(IsBeingUpdated) { PlayAnimation.onClick.RemoveAllListeners(); }

            //Set up the Play Animation Click Listener
            PlayAnimation.onClick.AddListener(delegate { Play(); });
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
            //Display the Text box on the screen
            Description.SetText($"<align=\"center\"><b><u>{ElementData.Title}</u></b></align>\n{ElementData.Text}");

            string _Option = "";
            string[] _Options;
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // AUTOSTART runs only on first setup so updates do not replay the scene.
            if(!IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption(_Options, "AUTOSTART", ref _Option)) { Play(); }
        }
        #endregion

        //function in charge of playing a scene animation on clients
        private void Play()
        {
            //check if we're able to play the element
            if(!CanElementBeActivated()) { return; }

            //With the information that we need set up the scene animation and then send it over to the connected clients
            bool _ChangeScene = false, _Sound = false;
            byte _SceneAniNum = 0, _Fade = 0;

            //delay
            int _Gap;
            string _Option = "";
            string[] _Options;
            if(string.IsNullOrEmpty(ElementData.Options)) { _Options = new string[]{ "" }; } else if(ElementData.Options.Contains("|")) { _Options = ElementData.Options.Split('|'); } else { _Options = new string[]{ ElementData.Options }; }
            // GAP is in seconds and defaults to 2 when missing or unreadable; it is sent as
            // milliseconds, for example 3 becomes 3000.
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "GAP:", ref _Option)) { if(!int.TryParse(_Option, out _Gap)) { _Gap = 2; } } else { _Gap = 2; }

            _Sound = CS_CampaignPlayerFunctions.GetOption(_Options, "SOUND", ref _Option);

            //scene change or animation?
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "SCN:", ref _Option))
            { 
                // Values outside 0 to 255 fail to parse as byte and fall back to 0.
                if(!byte.TryParse(_Option, out _SceneAniNum)) { _SceneAniNum = 0; } 
                _ChangeScene = true;
            }  
            else if(CS_CampaignPlayerFunctions.GetOption(_Options, "ANI:", ref _Option))
            { 
                if(!byte.TryParse(_Option, out _SceneAniNum)) { _SceneAniNum = 0; } 
                _ChangeScene = false;
            }  
            else { _ChangeScene = true; _SceneAniNum = 0; }

            //fade or blacken?
            if(CS_CampaignPlayerFunctions.GetOption(_Options, "FADE:", ref _Option))
            { 
                if(!byte.TryParse(_Option, out _Fade)) { _Fade = 0; } 
            }  
            else { _Fade = 0; }

            
            //How should it be sent across
            CS_ConnectedInstructionData _CPD = new CS_ConnectedInstructionData();
            // A scene change sends title, text, gap and scene number; an animation sends the BLK
            // flag and fade instead and no text. The receiving side reads each array by position,
            // so order matters.
            if(_ChangeScene)
            {
                _CPD.StringArray = new string[]{ ElementData.Title, ElementData.Text };
                _CPD.BoolArray = new bool[]{ _ChangeScene, _Sound };
                _CPD.IntArray = new int[]{ System.Convert.ToInt32(_Gap * 1000), _SceneAniNum };
                // SEND_P decides whether the event also goes to players.
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent(_CPD, CS_CampaignPlayerFunctions.GetOption(_Options, "SEND_P", ref _Option), true);
            }
            else
            {
                _CPD.BoolArray = new bool[]{ _ChangeScene, _Sound, CS_CampaignPlayerFunctions.GetOption(_Options, "BLK", ref _Option) };
                _CPD.IntArray = new int[]{ _SceneAniNum, _Fade };
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent(_CPD, CS_CampaignPlayerFunctions.GetOption(_Options, "SEND_P", ref _Option), true);
            }
        }
    }
}
