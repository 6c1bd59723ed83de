/*
 * Backs one quick-audio button in the campaign quick controls. SetQuickButton shows a
 * QuickAudioButton record and takes its SFX or Music type from the pipe-separated Options; a click
 * plays it to Target.All, and a long press offers edit or delete. Saving from the settings panel
 * writes the record into the game set's list when IsGlobal is set, otherwise into the campaign's
 * list, and saves that JSON. SetQuickButton must run before playback, because the play calls
 * branch on the AudioType it sets.
 */
using SellaTro.Data;
using SellaTro.UI;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using System;
using System.Collections;
using System.Collections.Generic;
using TNet;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CampaignQuickControlsQuickAudio : MonoBehaviour
    {
        /// <summary>
        /// This record is stored in a quick audio list. Options holds '|'-separated tokens such as
        /// FILETYPE:, VOL:, VAR: and LOOP, which are read through
        /// CS_CampaignPlayerFunctions.GetOption.
        /// </summary>
        [Serializable]
        public class QuickAudioButton
        {
            public string Name;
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
            /// This field is not serialized either. SetQuickButton derives it again from the
            /// FILETYPE: option, and it stays SFX until that has run.
            /// </summary>
            [NonSerialized]
            public CS_GlobalCollections.ENUM_AudioType AudioType = CS_GlobalCollections.ENUM_AudioType.SFX;

            public QuickAudioButton()
            { }

            public QuickAudioButton(bool _IsGlobal)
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
        public QuickAudioButton QuickButtonData = null;

        /// <summary>
        /// QUICK SETTINGS PREFAB
        /// </summary>
        [SerializeField]
        private GameObject QuickAudioSettingsPrefab = null;

        /// <summary>
        /// All work runs before the single yield, so it takes effect as soon as the coroutine is
        /// started. A null _QuickButton keeps the current record, which is how the refresh after a
        /// save works, and a null _ScrollRect leaves the button's scroll rect unchanged.
        /// </summary>
        public IEnumerator SetQuickButton(QuickAudioButton _QuickButton, ScrollRect _ScrollRect)
        {
            if (_QuickButton != null)
                QuickButtonData = _QuickButton;

            string _TempOption = "";
            int _FileType = (int)CS_GlobalCollections.ENUM_AudioType.SFX;
            // An empty Options becomes a one-element array holding an empty string, so GetOption
            // always gets an array. For example, "FILETYPE:1|VOL:80" splits into two tokens.
            string[] _AllOptions = string.IsNullOrEmpty(QuickButtonData.Options) ? new string[] { "" } : QuickButtonData.Options.Split('|');

            MainButton.SetText(QuickButtonData.Name);

            if (_ScrollRect != null)
                MainButton.SetScrollRect(_ScrollRect);

            // A missing FILETYPE: token and a non-numeric value both fall back to SFX.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILETYPE:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _FileType) == false)
                    _FileType = (int)CS_GlobalCollections.ENUM_AudioType.SFX;
            }
            else
                _FileType = (int)CS_GlobalCollections.ENUM_AudioType.SFX;

            // Only SFX and Music are handled; any other number leaves AudioType and the icon as
            // they were.
            switch ((CS_GlobalCollections.ENUM_AudioType)_FileType)
            {
                case CS_GlobalCollections.ENUM_AudioType.SFX:
                    QuickButtonData.AudioType = CS_GlobalCollections.ENUM_AudioType.SFX;
                    MainButton.SetImage(CS_CampaignQuickControls.CampaignQuickControlsInstance.SFXImage);
                    break;
                case CS_GlobalCollections.ENUM_AudioType.Music:
                    QuickButtonData.AudioType = CS_GlobalCollections.ENUM_AudioType.Music;
                    MainButton.SetImage(CS_CampaignQuickControls.CampaignQuickControlsInstance.MusicImage);
                    break;
            }

                    yield return null;
        }

        void Start()
        {
            // The listeners are attached in Start, so the button reacts only once this component's
            // Start has run.
            MainButton.onClick.AddListener(() => {
                ClickQuickAudioButton();
            });

            // Edit passes false because this record is already stored, so a save does not append
            // it to a list a second time.
            MainButton.onLongPress.AddListener(() => {
                ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", string.Format("<style=GMBold>Change Quick Audio</style><br>Do you want to edit or remove <style=GMBold>\"{0}\"</style> {1} quick audio?", QuickButtonData.Name, QuickButtonData.IsGlobal == true ? "global" : "campaign"));
                _ModalPanelDetails.Button1Details = new EventButtonDetails("Edit", () => EditQuickAudioButton(false));
                _ModalPanelDetails.Button2Details = new EventButtonDetails("Delete", () => DeleteThisButton());
                _ModalPanelDetails.Button3Details = new EventButtonDetails("Cancel", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails, true);
            });
        }

        /// <summary>
        /// Opens the settings panel under the dialog controller and waits for its callback. _Adding
        /// is true when QuickButtonData is not yet in any list: a save then appends it, and a
        /// cancel runs _DeleteAction. The coroutine runs on this component, so destroying this
        /// button while the panel is open stops it.
        /// </summary>
        public void EditQuickAudioButton(bool _Adding, UnityAction _DeleteAction = null)
        {
            CS_CampaignQuickAudioButtonPanel _CampaignQuickButtonPanel = Instantiate(QuickAudioSettingsPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_CampaignQuickAudioButtonPanel>();

            StartCoroutine(_CampaignQuickButtonPanel.OpenCampaignQuickAudioPanel(QuickButtonData, (_Saved) =>
            {
                if (_Saved == true)
                {

                    // IsGlobal picks the target: the game set JSON for global buttons, the
                    // campaign JSON otherwise. On an edit, only the save and the text refresh run.
                    if (QuickButtonData.IsGlobal == true)
                    {
                        if (_Adding == true)
                            CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons.Add(QuickButtonData);

                        CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
                        MainButton.SetText(QuickButtonData.Name);
                        CS_DebugModule.Debug("SAVED GLOBAL: " + MainButton.GetTitle);
                    }
                    else
                    {
                        if (_Adding == true)
                            CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons.Add(QuickButtonData);

                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
                        MainButton.SetText(QuickButtonData.Name);
                        CS_DebugModule.Debug("SAVED CPG: " + MainButton.GetTitle);
                    }

                    // Re-reads Options so that a changed FILETYPE: updates both AudioType and the
                    // icon.
                    StartCoroutine(SetQuickButton(null, null));
                }
                else
                    CS_DebugModule.Debug("CANCELLED: " + MainButton.GetTitle);


                // The panel is destroyed whether the user saved or cancelled.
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

        private void ClickQuickAudioButton()
        {
            // Playback is a coroutine because picking a variant has to wait for a random number.
            StartCoroutine(PlayQuickAudio());

            CS_DebugModule.Debug("EXECUTED AUDIO: " + MainButton.GetTitle);
        }

        /// <summary>
        /// Removes the record from the list matching IsGlobal, saves that JSON, then destroys this
        /// button. QuickAudioButton has no Equals override, so removal only matches the exact
        /// instance held in the list.
        /// </summary>
        void DeleteThisButton()
        {
            if (QuickButtonData.IsGlobal == true)
            {
                CS_GlobalData.GlobalDataInstance.GameSetSingleData.GameSetSingleJSON.QuickAudioButtons.Remove(QuickButtonData);
                CS_GlobalData.GlobalDataInstance.GameSetSingleData.SaveJSON();
            }
            else
            {
                CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuickAudioButtons.Remove(QuickButtonData);
                CS_GlobalData.GlobalDataInstance.CampaignSingleData.SaveJSON();
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Builds the bundle item ID for a variant: index 0 uses BundleItemID as it is, and any
        /// other index n appends n + 1. With "Hit", 0 gives "Hit", 1 gives "Hit2" and 2 gives
        /// "Hit3". _Volume arrives on the 0-100 option scale and is divided by 100 here.
        /// </summary>
        void PlayRandom(int _RandomInteger, bool _LoopAudio, float _Volume)
        {
            string _RandomDataItem = null;

            if (_RandomInteger > 0)
                _RandomDataItem = string.Format("{0}{1}", QuickButtonData.BundleItemID, _RandomInteger + 1);
            else
                _RandomDataItem = QuickButtonData.BundleItemID;

            CS_DebugModule.Debug("VARIANT : " + _RandomDataItem);

            if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(Target.All, QuickButtonData.BundleID, _RandomDataItem, _LoopAudio, (_Volume / 100F), false, false);
            else if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicTrack(Target.All, QuickButtonData.BundleID, _RandomDataItem, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _LoopAudio, (_Volume / 100F), false);
        }

        /// <summary>
        /// Reads the options, then plays from the URL if one is set, otherwise from the bundle
        /// item, possibly a random variant of it. Which play call runs depends on
        /// QuickButtonData.AudioType as set by SetQuickButton.
        /// </summary>
        IEnumerator PlayQuickAudio()
        {
            string _TempOption = "";
            string[] _AllOptions = (String.IsNullOrEmpty(QuickButtonData.Options)) ? new string[] { "" } : QuickButtonData.Options.Split('|');

            int _SourceOrVolume = (int)CS_GlobalCollections.ENUM_AudioType.SFX;
            int _NumberOfVariants = 0;

            // LOOP is a flag: its presence alone turns looping on.
            bool _LoopAudio = CS_CampaignPlayerFunctions.GetOption(_AllOptions, "LOOP", ref _TempOption);


            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "FILETYPE:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _SourceOrVolume) == false)
                    _SourceOrVolume = (int)CS_GlobalCollections.ENUM_AudioType.SFX;
            }
            else
                _SourceOrVolume = (int)CS_GlobalCollections.ENUM_AudioType.SFX;

            CS_GlobalCollections.ENUM_AudioType _AudioSource = (CS_GlobalCollections.ENUM_AudioType)_SourceOrVolume;


            // _SourceOrVolume is reused here to hold the volume on a 0-100 scale. A missing or
            // non-numeric VOL: gives 100, which plays at 1.0, and VOL:75 plays at 0.75.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "VOL:", ref _TempOption) == true)
            {
                if (Int32.TryParse(_TempOption, out _SourceOrVolume) == false)
                    _SourceOrVolume = 100;
            }
            else
                _SourceOrVolume = 100;


            // On a failed parse TryParse leaves 0, so playback uses the single bundle item.
            if (CS_CampaignPlayerFunctions.GetOption(_AllOptions, "VAR:", ref _TempOption) == true)
                Int32.TryParse(_TempOption, out _NumberOfVariants);


            // Stops with a message when there is no URL and the bundle ID or item ID is empty; a
            // URL alone is enough to play.
            if (string.IsNullOrEmpty(QuickButtonData.URL) &&
                (string.IsNullOrEmpty(QuickButtonData.BundleID) ||
                string.IsNullOrEmpty(QuickButtonData.BundleItemID)))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("<color=yellow><b><u>No SFX, Music or Mood Setup</u></b></color><br>You can't play this element because there is nothing set up to play!", 0);
                yield break;
            }


            if (string.IsNullOrEmpty(QuickButtonData.URL) == false)
            {
                // A value longer than five characters that doesn't start with HTTP, in any case,
                // is treated as a file name stored with the game data. An HTTP address, or a value
                // of five characters or fewer, is passed through unchanged.
                if (QuickButtonData.URL.Length > 5 && QuickButtonData.URL.StartsWith("HTTP", StringComparison.OrdinalIgnoreCase) == false)
                {
                    // IS A GLOBAL FILE (ORGANISED IN FOLDERS)
                    if (QuickButtonData.IsGlobal == true)
                    {
                        // The global audio constant is used as a format string with "{1}" and the
                        // file extension appended: index 0 gets the current game set ID and index
                        // 1 the file name without its extension. ReplaceMainFilePath is then
                        // applied to the result.
                        if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile(Target.All, CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__ + "{1}" + CS_UtilitiesFileIO.FileGetFileExtension(QuickButtonData.URL), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(QuickButtonData.URL))), _LoopAudio, _SourceOrVolume / 100F);
                        else if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack(Target.All, CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_AUDIO__ + "{1}" + CS_UtilitiesFileIO.FileGetFileExtension(QuickButtonData.URL), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(QuickButtonData.URL))), CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _LoopAudio, _SourceOrVolume / 100F, false);
                    }
                    else
                    {
                        // Campaign files use the campaign audio constant, with the game set ID at
                        // index 0, the campaign ID at index 1 and the file name at index 2.
                        if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                        {
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile(Target.All, CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__ + "{2}" + CS_UtilitiesFileIO.FileGetFileExtension(QuickButtonData.URL), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(QuickButtonData.URL))), _LoopAudio, _SourceOrVolume / 100F);
                        }
                        else if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                            CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack(Target.All, CS_UtilitiesFileIO.ReplaceMainFilePath(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__ + "{2}" + CS_UtilitiesFileIO.FileGetFileExtension(QuickButtonData.URL), CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID, CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(QuickButtonData.URL))), CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _LoopAudio, _SourceOrVolume / 100F);
                    }
                }
                else
                {
                    // Direct addresses and short values go to the file play calls as they are.
                    if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFXFile(Target.All, QuickButtonData.URL, _LoopAudio, _SourceOrVolume / 100F);
                    else if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicFileTrack(Target.All, QuickButtonData.URL, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _LoopAudio, _SourceOrVolume / 100F);
                }
            }
            else if (string.IsNullOrEmpty(QuickButtonData.BundleID) == false && string.IsNullOrEmpty(QuickButtonData.BundleItemID) == false)
            {
                // When VAR: is above zero, a random index is fetched first, and the yield waits
                // for it before anything plays.
                if (_NumberOfVariants > 0)
                {
                    yield return CS_UtilitiesTrueRandom.CS_UtilitiesTrueRandomInstance.GetRandomIntegerWait(0, _NumberOfVariants, false, (_Success, _RandomInt) =>
                    {
                        int _RandomInteger;

                        // If the random fetch fails, index 1 is used, which plays the item ID with
                        // "2" appended.
                        if (_Success)
                            _RandomInteger = _RandomInt[0];
                        else
                            _RandomInteger = 1;

                        PlayRandom(_RandomInteger, _LoopAudio, _SourceOrVolume);
                    });
                }
                else
                {
                    // Without variants, the bundle item plays exactly as stored.
                    if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.SFX)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlaySFX(Target.All, QuickButtonData.BundleID, QuickButtonData.BundleItemID, _LoopAudio, (_SourceOrVolume / 100F), false, false);
                    else if (QuickButtonData.AudioType == CS_GlobalCollections.ENUM_AudioType.Music)
                        CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.PlayMusicTrack(Target.All, QuickButtonData.BundleID, QuickButtonData.BundleItemID, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, _LoopAudio, (_SourceOrVolume / 100F), false);
                }
            }
        }
    }
}
