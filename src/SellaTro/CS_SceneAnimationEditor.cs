/*
 * Edits an animation element that is either a scene change, with five effect choices and a hold
 * time, or a player animation with one effect. Loading parses Options and chooses the mode from
 * whichever of SCN or ANI is present. It rebuilds the effect dropdown for that mode through
 * SetAnimationDropdown before selecting the saved effect, then listens for mode changes. Saving
 * turns the fields back into a pipe-separated Options string.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Utilities.FileIO;
using static SellaTro.CS_GlobalCollections;
using SellaTro.Data;
using System.Collections.Generic;

namespace SellaTro
{
    public class CS_SceneAnimationEditor : BC_CampaignEditor
    {
        [Header("----- DERIVED CLASS -----")]
        [SerializeField]
        private CS_DropDownWithButtonNew AnimationTypeDropDown = null;
        [SerializeField]
        private TMP_InputField TitleInput = null;
        [SerializeField]
        private TMP_InputField DescriptionInput = null;
        [SerializeField]
        private CS_IncDecControl HoldTimeIncDec = null;
        [SerializeField]
        private Toggle AutoPlayToggle = null;
        
        [SerializeField]
        private Toggle PlaySoundToggle = null;        
        [SerializeField]
        private Toggle IsSceneChangeToggle = null;
        [SerializeField]
        private Toggle SendToPlayersTooToggle = null;

        protected override void LoadExistingElementData()
        {            
            ElementData.ElementType = ENUM_ElementType.SceneAnimation;

            //Setup the Option Data.
            string _TempOption = "";
            string[] AllOptions;
            if (string.IsNullOrEmpty(ElementData.Options))
                AllOptions = new string[] { "" };
            else if (ElementData.Options.Contains("|"))
                AllOptions = ElementData.Options.Split('|');
            else
                AllOptions = new string[] { ElementData.Options };

            TitleInput.text = ElementData.Title;
            DescriptionInput.text = ElementData.Text;

            // GAP is the scene hold time; 2 is used when it is absent.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "GAP:", ref _TempOption))
                HoldTimeIncDec.AssignValues(int.Parse(_TempOption));
            else
                HoldTimeIncDec.AssignValues(2);

            PlaySoundToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "SOUND", ref _TempOption);
            // The dropdown must be rebuilt for the mode before its value is set, because the scene
            // and player lists differ in length. SCN wins if both tokens are present, and with
            // neither the element starts as a scene change on the first entry.
            if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "SCN:", ref _TempOption))      //Scene Animation.
            {
                IsSceneChangeToggle.isOn = true;
                SetAnimationDropdown(IsSceneChangeToggle.isOn);
                AnimationTypeDropDown.DropDownField.value = AnimationTypeDropDown.GetIndex(int.Parse(_TempOption));
            }
            else if (CS_CampaignPlayerFunctions.GetOption(AllOptions, "ANI:", ref _TempOption))     //Player Animation.
            {
                IsSceneChangeToggle.isOn = false;
                SetAnimationDropdown(IsSceneChangeToggle.isOn);
                AnimationTypeDropDown.DropDownField.value = AnimationTypeDropDown.GetIndex(int.Parse(_TempOption));
            }
            else
            {
                IsSceneChangeToggle.isOn = true;
                SetAnimationDropdown(IsSceneChangeToggle.isOn);
                AnimationTypeDropDown.DropDownField.value = 0;
            }
            // SEND_P and AUTOSTART are bare flags read by presence.
            SendToPlayersTooToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "SEND_P", ref _TempOption);
            AutoPlayToggle.isOn = CS_CampaignPlayerFunctions.GetOption(AllOptions, "AUTOSTART", ref _TempOption);

            //Listen for the EVENT - Scene/Player Animation Changed.
            IsSceneChangeToggle.onValueChanged.AddListener(delegate (bool _IsSceneChange)
            {
                SetAnimationDropdown(_IsSceneChange);
            });
        }

        /// <summary>
        /// Scene mode enables the hold time and lists Random plus four effects with values 0 to 4;
        /// player mode disables it and lists only Tumbleweed, value 0.
        /// </summary>
        private void SetAnimationDropdown(bool _IsSceneChange)
        {
            if (_IsSceneChange)
            {
                HoldTimeIncDec.SetEnabled(true);
                AnimationTypeDropDown.SetUpDropdown(new List<string>() { "Random", 
                                                                         "Side Fly In", 
                                                                         "Zoom Crash", 
                                                                         "Gentle Reveal",
                                                                         "Red Alert"}, 
                                                    null, 
                                                    null, 
                                                    new List<int>() { 0, 1, 2, 3, 4 });
            }
            else
            {
                HoldTimeIncDec.SetEnabled(false);
                AnimationTypeDropDown.SetUpDropdown(new List<string>() { "Tumbleweed"}, 
                                                    null, 
                                                    null, 
                                                    new List<int>() { 0 });
            }
        }

        /// <summary>
        /// Example: scene mode with hold 3 and Gentle Reveal, with sound, sending and autostart
        /// off, gives "GAP:3|SCN:3|BLK|". Player mode with sound and sending on gives
        /// "SOUND|ANI:0|FADE:1|BLK|SEND_P|". With autostart on, AUTOSTART is added both at the
        /// start and at the end.
        /// </summary>
        protected override void PopulateNewElementData()
        {
            ElementData.Title = TitleInput.text;
            ElementData.Text = DescriptionInput.text;

            StringBuilder _sb = new StringBuilder();

            if (AutoPlayToggle.isOn)
            {
                _sb.Append("AUTOSTART");
                _sb.Append("|");
            }

            // The hold time is saved only for scene changes, matching the disabled control in
            // player mode.
            if (IsSceneChangeToggle.isOn)
            {
                _sb.Append("GAP:");
                _sb.Append(HoldTimeIncDec.GetDBValue());
                _sb.Append("|");
            }

            if (PlaySoundToggle.isOn)
            {
                _sb.Append("SOUND");
                _sb.Append("|");
            }

            //Scene / Player Animation
            if (IsSceneChangeToggle.isOn)
                _sb.Append("SCN:");
            else
                _sb.Append("ANI:");
            // The saved number is the effect's value from the dropdown's list, which loading turns
            // back into an index with GetIndex.
            _sb.Append(AnimationTypeDropDown.GetIntValueByIndex(AnimationTypeDropDown.DropDownField.value));
            _sb.Append("|");
            // Only player animations get FADE, and it is always written as 1.
            if (!IsSceneChangeToggle.isOn)
            {
                _sb.Append("FADE:");   //1 = Fade IN, 0 = Fade OUT
                _sb.Append(1);
                _sb.Append("|");
            }

            // BLK is written on every save; SEND_P is written only when the Send To Players toggle
            // is on.
            _sb.Append("BLK");
            _sb.Append("|");
            if (SendToPlayersTooToggle.isOn)
            {
                _sb.Append("SEND_P");   //Send Player animations to players.
                _sb.Append("|");
            }

            if (AutoPlayToggle.isOn)
            {
                _sb.Append("AUTOSTART");
                _sb.Append("|");
            }

            ElementData.Options = _sb.ToString();
        }
    }
}
