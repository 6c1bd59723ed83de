/*
 * Backs one quick-control button that sends a scene-change or animation event. SetQuickButton
 * shows a QuickControlButton record and picks its icon from the FILETYPE: option; a click builds a
 * CS_ConnectedInstructionData from the options and sends it, and a long press offers edit or
 * delete. Saving from the settings panel writes the record into the game set's list when IsGlobal
 * is set, otherwise into the campaign's list, and saves that JSON. Deleting removes the record
 * from the same list and destroys the button.
 */
using SellaTro.Data;
using SellaTro.UI;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CampaignQuickControlsQuickControls : MonoBehaviour
    {
        /// <summary>
        /// This record is stored in a quick control list. Title and Desc are sent only with scene
        /// changes, and Options holds '|'-separated tokens read through GetOption.
        /// </summary>
        [Serializable]
        public class QuickControlButton
        {
            public string Name;
            public string Title;
            public string Desc;
            public string URL;
            public string Options;
            public string BundleID;
            public string BundleItemID;

            /// <summary>
            /// This field is not serialized, so it must be set after loading, for example through
            /// the bool constructor. It picks which list edits and deletes touch.
            /// </summary>
            [NonSerialized]
            public bool IsGlobal = false;

            /// <summary>
            /// This field is not serialized either. SetQuickButton derives it again from FILETYPE:,
            /// while PlayQuickControl parses FILETYPE: on its own.
            /// </summary>
            [NonSerialized]
            public CS_GlobalCollections.ENUM_ControlType ControlType = CS_GlobalCollections.ENUM_ControlType.Scene;

            public QuickControlButton()
            { }

            public QuickControlButton(bool _IsGlobal)
            {
                IsGlobal = _IsGlobal;
            }
        }

        /// <summary>
        /// MAIN BUTTON
        /// </summary>
        [SerializeField]
        private CS_Button MainButton = null;

        /// <summary>
        /// DATA FOR QUICK BUTTON
        /// </summary>
        [SerializeField]
        public QuickControlButton QuickButtonData = null;

        /// <summary>
        /// QUICK SETTINGS PREFAB
        /// </summary>
        [SerializeField]
        private GameObject QuickControlSettingsPrefab = null;

        /// <summary>
        /// All work runs before the single yield, so it takes effect as soon as the coroutine
        /// starts. A null _QuickButton keeps the current record, and a null _ScrollRect leaves the
        /// scroll rect unchanged.
        /// </summary>
        public IEnumerator SetQuickButton(QuickControlButton _QuickButton, ScrollRect _ScrollRect)
        {
            if (_QuickButton != null)
                QuickButtonData = _QuickButton;

            string _TempOption = "";
            int _FileType = (int)CS_GlobalCollections.ENUM_ControlType.Scene;
            // An empty Options becomes a one-element array holding an empty string, so GetOption
            // always gets an array to search.
            string[] _AllOptions = string.IsNullOrEmpty(QuickButtonData.Options) ? new string[] { "" } : QuickButtonData.Options.Split('|');

            MainButton.SetText(QuickButtonData.Name);

            if (_ScrollRect != null)
                MainButton.SetScrollRect(_ScrollRect);

            // A missing FILETYPE: token and a non-numeric value both fall back to Scene.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILETYPE:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _FileType) == false)
                    _FileType = (int)CS_GlobalCollections.ENUM_ControlType.Scene;
            }
            else
                _FileType = (int)CS_GlobalCollections.ENUM_ControlType.Scene;

            // Only Scene and Animation are handled; other values leave ControlType and the icon
            // unchanged.
            switch ((CS_GlobalCollections.ENUM_ControlType)_FileType)
            {
                case CS_GlobalCollections.ENUM_ControlType.Scene:
                    QuickButtonData.ControlType = CS_GlobalCollections.ENUM_ControlType.Scene;
                    MainButton.SetImage(CS_CampaignQuickControls.CampaignQuickControlsInstance.SceneImage);
                    break;
                case CS_GlobalCollections.ENUM_ControlType.Animation:
                    QuickButtonData.ControlType = CS_GlobalCollections.ENUM_ControlType.Animation;
                    MainButton.SetImage(CS_CampaignQuickControls.CampaignQuickControlsInstance.AnimationImage);
                    break;
            }

            yield return null;
        }

        void Start()
        {
            // The listeners are attached in Start, so the button reacts only once this component's
            // Start has run.
            MainButton.onClick.AddListener(() => {
                ClickQuickControlButton();
            });

            // Edit passes false because the record is already stored, so a save won't append it
            // again.
            MainButton.onLongPress.AddListener(() => {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", string.Format("<style=GMBold>Change Quick Control</style><br>Do you want to edit or remove <style=GMBold>\"{0}\"</style> {1} quick control?", QuickButtonData.Name, QuickButtonData.IsGlobal == true ? "global" : "campaign"));
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Edit", () => EditQuickControlButton(false));
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Delete", () => DeleteThisButton());
                _ModalPanelDetails.Button3Details = new EventButtonDetails("Cancel", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
            });
        }

        /// <summary>
        /// Opens the settings panel under the dialog controller. On a save, the record is appended
        /// only when _Adding is true, then the chosen JSON is saved and the button is refreshed; a
        /// cancelled add runs _DeleteAction. The panel is destroyed either way.
        /// </summary>
        public void EditQuickControlButton(bool _Adding, UnityAction _DeleteAction = null)
        {
            CS_CampaignQuickControlsButtonPanel _CampaignQuickButtonPanel = Instantiate(QuickControlSettingsPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_CampaignQuickControlsButtonPanel>();

            StartCoroutine(_CampaignQuickButtonPanel.OpenCampaignQuickControlsPanel(QuickButtonData, (_Saved) =>
            {
                if (_Saved == true)
                {

                    if (QuickButtonData.IsGlobal == true)
                    {
                        if (_Adding == true)
                            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickControlButtons.Add(QuickButtonData);

                        CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                        MainButton.SetText(QuickButtonData.Name);
                        CS_DebugModule.Debug("SAVED GLOBAL: " + MainButton.GetTitle);
                    }
                    else
                    {
                        if (_Adding == true)
                            CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickControlButtons.Add(QuickButtonData);

                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
                        MainButton.SetText(QuickButtonData.Name);
                        CS_DebugModule.Debug("SAVED CPG: " + MainButton.GetTitle);
                    }

                    // Re-reads Options so that a changed FILETYPE: updates ControlType and the
                    // icon.
                    StartCoroutine(SetQuickButton(null, null));
                }
                else
                    CS_DebugModule.Debug("CANCELLED: " + MainButton.GetTitle);


                Destroy(_CampaignQuickButtonPanel.gameObject);

                // Only a cancelled add triggers _DeleteAction; a cancelled edit keeps the button
                // and its record.
                if (_Adding == true &&
                    _Saved == false)
                {
                    if (_DeleteAction != null)
                        _DeleteAction.Invoke();
                }

            }));

            CS_DebugModule.Debug("OPEN EDITOR FOR: " + MainButton.GetTitle);
        }

        private void ClickQuickControlButton()
        {
            StartCoroutine(PlayQuickControl());

            CS_DebugModule.Debug("EXECUTED CONTROL: " + MainButton.GetTitle);
        }

        /// <summary>
        /// Removal matches only the exact instance held in the list, because QuickControlButton has
        /// no Equals override; the chosen JSON is then saved and this button is destroyed.
        /// </summary>
        void DeleteThisButton()
        {
            if (QuickButtonData.IsGlobal == true)
            {
                CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickControlButtons.Remove(QuickButtonData);
                CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
            }
            else
            {
                CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickControlButtons.Remove(QuickButtonData);
                CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Builds the event from the options and sends it through SendSceneChangeEvent in both
        /// branches. The first BoolArray entry tells a scene change (true) from an animation
        /// (false).
        /// </summary>
        IEnumerator PlayQuickControl()
        {
            string _TempOption = "";
            string[] _AllOptions = (String.IsNullOrEmpty(QuickButtonData.Options)) ? new string[] { "" } : QuickButtonData.Options.Split('|');

            int _ControlType;
            int _ControlAnimation;
            int _HoldTime;

            byte _FadeType = (byte)0;


            // A missing or non-numeric FILETYPE: means Scene.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILETYPE:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _ControlType) == false)
                    _ControlType = (int)CS_GlobalCollections.ENUM_ControlType.Scene;
            }
            else
                _ControlType = (int)CS_GlobalCollections.ENUM_ControlType.Scene;

            // ANI: defaults to 0, and GAP: below defaults to 2, when missing or non-numeric.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "ANI:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _ControlAnimation) == false)
                    _ControlAnimation = 0;
            }
            else
                _ControlAnimation = 0;

            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "GAP:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _HoldTime) == false)
                    _HoldTime = 2;
            }
            else
                _HoldTime = 2;

            // FADE: is parsed as a byte, so a non-numeric value or one outside 0-255 gives 0.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FADE:", ref _TempOption) == true)
            {
                if (Byte.TryParse(_TempOption, out _FadeType) == false)
                    _FadeType = 0;
            }
            else
                _FadeType = 0;


            // SOUND, BLK and SEND_P are flags: their presence alone sets them.
            bool _PlaySound = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "SOUND", ref _TempOption);
            // Any type other than Scene, including unknown numbers, takes the animation branch.
            bool _IsSceneChange = _ControlType == (int)CS_GlobalCollections.ENUM_ControlType.Scene;
            bool _BlockRaycasts = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "BLK", ref _TempOption);
            bool _DisplayOnPlayersAsWellAsSpectators = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "SEND_P", ref _TempOption);
            CS_ConnectedInstructionData _ConnectedInstructionData = null;

            if (_IsSceneChange == true)
            {
                _ConnectedInstructionData = new CS_ConnectedInstructionData();
                _ConnectedInstructionData.StringArray = new string[] { QuickButtonData.Title, QuickButtonData.Desc };
                _ConnectedInstructionData.BoolArray = new bool[] { true, _PlaySound };
                // GAP is multiplied by 1000, so the default of 2 is sent as 2000.
                _ConnectedInstructionData.IntArray = new int[] { Convert.ToInt32(_HoldTime * 1000), _ControlAnimation };

                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent(_ConnectedInstructionData, _DisplayOnPlayersAsWellAsSpectators, true);
            }
            else
            {
                _ConnectedInstructionData = new CS_ConnectedInstructionData();
                // Animation events carry no strings. BLK is sent only here, and the second int is
                // fixed at 1.
                _ConnectedInstructionData.BoolArray = new bool[] { false, _PlaySound, _BlockRaycasts };
                _ConnectedInstructionData.IntArray = new int[] { _ControlAnimation, 1 };

                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.SendSceneChangeEvent(_ConnectedInstructionData, _DisplayOnPlayersAsWellAsSpectators, true);
            }
            // The only yield comes after sending, so the event goes out as soon as the coroutine
            // starts.
            yield return null;
        }
    }
}
