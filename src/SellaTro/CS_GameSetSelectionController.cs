/*
 * Builds a horizontal scroller of game set portraits from the global game set list and handles the
 * screen's actions: designer-mode buttons, the show-hidden toggle, deleting, duplicating and
 * opening a set. Start waits for SetUpSelection to finish before wiring listeners. SetUpSelection
 * waits for global data to load, filters and orders the sets, creates one linked portrait per set
 * whose resource file exists, resolves each image and then lays the portraits out. Every rebuild
 * goes through ToggleHiddenGameSets, which destroys the current portraits and restarts
 * SetUpSelection. The IsDesignerMode field is the shared state that _SetDesignerModeDisplay reads
 * to show or hide each portrait's buttons.
 */
using System.Collections;
using System.Linq;
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Each serialized reference is used directly by Start, SetUpSelection and the display methods,
    /// so all of them must be assigned in the inspector.
    /// </summary>
    public class CS_GameSetSelectionController : MonoBehaviour
    {
        [Header("Controller")]
        [SerializeField] Button BackToPlayerMenuButton = null;
        [SerializeField] Button DesignerModeButton = null;
        [SerializeField] Toggle ShowHiddenGameSetsToggle = null;
        [SerializeField] Button GameSetManagerButton = null;
        [SerializeField] CS_GameSetViewer GameSetViewer = null;

        [Header("Population")]
        [SerializeField] GameObject GameSetPrefab = null;
        [SerializeField] RectTransform GameSetRootScroller = null;
        [SerializeField] GameObject AddNewDialogPrefab = null;

        /// <summary>
        /// Read by _SetDesignerModeDisplay. Every SetUpSelection pass sets it back to false, so a
        /// rebuild always leaves designer mode off.
        /// </summary>
        bool IsDesignerMode = false;

        // ########################################################################
        private void Awake()
        {
            // Awake runs before Start, so game states are cleared with the All mode before the
            // selection list is built.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.All);
        }

        // ########################################################################
        private IEnumerator Start()
        {
            CS_DebugModule.SpecialCheck("GO ALONE FINISHED");

            // Sets the presence status. Only the second text differs between games-master mode and
            // player mode.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting a GameSet", "Being GM", "ugm", "The UGM", "ugm", "The UGM");
            else
                CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting a GameSet", "Being a Player", "ugm", "The UGM", "ugm", "The UGM");

            // Passing false shows only non-hidden sets. Designer listeners are attached only after
            // this build completes.
            yield return SetUpSelection(false);

            // The designer button, hidden toggle and manager listener are enabled only when
            // SubMode is at least the player sub-mode constant.
            if (CS_Globals.SubMode >= CS_GlobalConst.___SUBMODE_PLAYER__)
            {
                DesignerModeButton.gameObject.SetActive(true);

                ShowHiddenGameSetsToggle.gameObject.SetActive(true);
                // Each change of the toggle destroys and rebuilds the whole list, including hidden
                // sets when the value is true.
                ShowHiddenGameSetsToggle.onValueChanged.AddListener((bool x) => { ToggleHiddenGameSets(x); });
                DesignerModeButton.onClick.AddListener(() => { ToggleDesignerMode(); });

                // Add New GameSet Button
                GameSetManagerButton.onClick.AddListener(() => { AddNewGameSet(); });
            }

            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // Set up Button Functions
            BackToPlayerMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
        }

        // ########################################################################
        private void Update()
        {
            // Pressed Escape?
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        // ########################################################################
        public void SelectBackToMainMenu()
        {        
            // Shared by the back button and the Escape key.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC__NetworkMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        // ########################################################################
        internal IEnumerator SetUpSelection(bool _ShowAllGameSets)
        {
            // Hide the scroller while we create it
            GameSetRootScroller.gameObject.SetActive(false);

            // Preview Loop
            CS_GameSetPortrait _TempPreviousPortrait = null;
            // Filled by the callback given to UpdatePortraitImage, and reset for each set before
            // the lookup.
            Sprite _PortraitSprite = null;

            // Polls once per frame because the game set list is read from global data that may
            // still be loading.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
                yield return null;

            // GameSet Loop
            DS_GameSetsJSON.DS_GameSetData[] _GameSetList;

            // LINQ OrderBy is stable, so sets with equal DisplayOrder keep their list order.
            if (_ShowAllGameSets)
                _GameSetList = CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.OrderBy(s => s.DisplayOrder).ToArray();
            else
                _GameSetList = CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData
                                    .Where(s => s.HideGameSet.Equals(false))
                                    .OrderBy(s => s.DisplayOrder).ToArray();

            // Renumbers shown sets from 1 and skips sets whose files are missing. For example,
            // orders 2, 5 and 9 with the middle set missing become 1 and 2. The new numbers are
            // written back to the shared global records.
            int _DisplayOrder = 1;

            // A set gets a portrait only if a file exists at the path built from the game set path
            // constant, formatted with the ID as argument 0, plus the resource file name and the
            // .json extension.
            foreach (DS_GameSetsJSON.DS_GameSetData _GameSet in _GameSetList)
            {
                // Check to See If the Game Set Folder Actually Exists on the User's Device/OS
                if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET__ + "{1}{2}", _GameSet.ID, CS_GlobalData.GlobalDataInstance.GameSetSingleData.ResourceFile, ".json")))
                {
                    // Correct the Display Order in the Global Collection
                    _GameSet.DisplayOrder = _DisplayOrder;
                    _DisplayOrder++;
                    _PortraitSprite = null;
                    
                    // Load the Asset bundle first
                    if (!string.IsNullOrEmpty(_GameSet.BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_GameSet.BundleID) && CS_GlobalBundles.LoadedAssetBundles[_GameSet.BundleID].LoadedAssetBundle == null)
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_GameSet.BundleID);

                    // Created only after any needed bundle load, because UpdatePortraitImage may
                    // read the set's sprite from that bundle.
                    GameObject _TempGameObject = Instantiate(GameSetPrefab, GameSetRootScroller.transform);
                    CS_GameSetPortrait _TempPortrait = _TempGameObject.GetComponent<CS_GameSetPortrait>();
                    // Links the portraits into a chain in display order: each new portrait points
                    // back to the previous one, and the previous one points forward to it.
                    _TempPortrait.PreviousPortrait = _TempPreviousPortrait;

                    if (_TempPortrait.PreviousPortrait != null)
                        _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;

                    // The portrait keeps the record itself, so later delete, duplicate or change
                    // actions act on the global entry.
                    _TempPortrait.GameSetData = _GameSet;
                    _TempPortrait.GameSetSelectionController = this;

                    // Get the Portrait Image from the Asset Bundle (if it exists)
                    string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET__ + $"gsimage.png", _GameSet.ID);
                    // Waits for the image lookup. The callback stores the sprite in the local
                    // variable before PopulatePortrait reads it.
                    yield return UpdatePortraitImage(_ImageFileName, _TempPortrait, (Sprite x) => { _PortraitSprite = x; }, _GameSet);
                    _TempPortrait.PopulatePortrait(_PortraitSprite);

                    // Becomes the back link for the next portrait created.
                    _TempPreviousPortrait = _TempPortrait;
                }
            }

            // Update the UI
            yield return new WaitForEndOfFrame();
            // Hides designer buttons on all new portraits and always hides the manager button.
            SetDesignerMode(false);
            // Runs after the end-of-frame wait, once the new portraits exist, so their widths are
            // summed and positioned.
            ResizeScroller();

            // Show the scroller now we've finished with it
            GameSetRootScroller.gameObject.SetActive(true);

            yield return null;
        }

        // ########################################################################
        public IEnumerator UpdatePortraitImage(string _ImageFileName, BC_Portrait _TempPortrait, UnityAction<Sprite> _PortraitAction, DS_GameSetsJSON.DS_GameSetData _GameSet)
        {
            // Resolution order: an image file on disk first, then the gsimage sprite in the set's
            // bundle, then the newgameseticon sprite from the core bundle.
            Sprite _PortraitSprite = null;

            // Does the image exist for this GameSet?
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                // Only images read from disk record a file name and become rotatable. Bundle
                // sprites leave IsImageRotatable unchanged.
                _PortraitSprite = CS_Texture2DExtensions.ConvertToSprite(CS_UtilitiesImages.LoadImageFromFile(_ImageFileName));
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.IsImageRotatable = true;
            }
            else if (!string.IsNullOrEmpty(_GameSet.BundleID))
            {
                // Needs the set's bundle to be in the loaded dictionary and already loaded.
                // SetUpSelection loads it before calling this method.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_GameSet.BundleID].LoadedAssetBundle.LoadAssetAsync<Sprite>("gsimage");
                yield return _BundleRequest;

                if (_BundleRequest != null)
                    _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // No Image? Use the UGM Core Image
            if (_PortraitSprite == null)
            {
                // Load in UGMCore Asset Bundle first - Load the Asset bundle first
                if (!string.IsNullOrEmpty("freshinstall/ugm_core_fresh_install") && CS_GlobalBundles.LoadedAssetBundles.ContainsKey("freshinstall/ugm_core_fresh_install") && CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"].LoadedAssetBundle == null)
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle("freshinstall/ugm_core_fresh_install");

                // Fallback for sets with neither a disk image nor a bundle sprite, such as
                // duplicates, whose BundleID is cleared.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles["freshinstall/ugm_core_fresh_install"].LoadedAssetBundle.LoadAssetAsync<Sprite>("newgameseticon");
                yield return _BundleRequest;

                if (_BundleRequest != null)
                    _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // Send it up the action in which it was created above
            _PortraitAction(_PortraitSprite);
        }

        // ########################################################################
        void ResizeScroller()
        {
            // The width is the sum of all portrait widths. For example, three portraits 300 wide
            // give a sizeDelta of (900, -60).
            float _ScrollerSize = 0.0f;
            // Passing true also repositions each portrait as it is measured.
            _GetTrackHorizontalSizes(out _ScrollerSize, true);
            GameSetRootScroller.sizeDelta = new Vector2(_ScrollerSize, -60f);
        }

        // ########################################################################
        private void _GetTrackHorizontalSizes(out float _ScrollerSize, bool _ReOrder)
        {
            // Includes inactive portraits, because the inactive flag passed to
            // GetComponentsInChildren is true.
            _ScrollerSize = 0.0f;
            float _X = 0;

            // Get All the Track objects in the scroller (not the Spacer Models)
            BC_Portrait[] _Portraits = GameSetRootScroller.GetComponentsInChildren<BC_Portrait>(true);

            foreach (BC_Portrait _Portrait in _Portraits)
            {
                _ScrollerSize += _Portrait.PortraitRectTransform.rect.width;

                if (_ReOrder)
                {
                    // Places each portrait at the running x total, in hierarchy order. Widths of
                    // 300, 300 and 250 give x positions 0, 300 and 600, with a total of 850.
                    _Portrait.PortraitRectTransform.anchoredPosition = new Vector3(_X, _Portrait.PortraitRectTransform.anchoredPosition.y);
                    // Sets only the y sizeDelta to 0, so the width used on the next line is
                    // unchanged.
                    _Portrait.PortraitRectTransform.sizeDelta = new Vector2(_Portrait.PortraitRectTransform.sizeDelta.x, 0);
                    _X += _Portrait.PortraitRectTransform.rect.width;
                }
            }
        }

        // ########################################################################
        internal void SetDesignerMode(bool _SetDesignerMode)
        {
            // Used after every rebuild, so new portraits match the stored mode.
            IsDesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        // ########################################################################
        internal void ToggleDesignerMode()
        {
            // Flips the mode and reapplies it to every portrait in the scroller.
            IsDesignerMode = !IsDesignerMode;
            _SetDesignerModeDisplay();
        }

        // ########################################################################
        void _SetDesignerModeDisplay()
        {
            // The loop casts each portrait to CS_GameSetPortrait, so every portrait under the
            // scroller is expected to be that type.
            BC_Portrait[] _Portraits = GameSetRootScroller.GetComponentsInChildren<BC_Portrait>(true);

            foreach (BC_Portrait _Portrait in _Portraits)
            {
                _Portrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                // Delete is shown only in designer mode, in games-master mode, and for sets that
                // are not read-only.
                _Portrait.DeleteButton.gameObject.SetActive(IsDesignerMode && !(_Portrait as CS_GameSetPortrait).GameSetData.ReadOnlySet && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
                _Portrait.DuplicateButton.gameObject.SetActive(IsDesignerMode && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
                // The information button is the inverse of designer mode.
                _Portrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _Portrait.ChangeButton.gameObject.SetActive(IsDesignerMode && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
                _Portrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                // Rotate also requires an image loaded from disk, as set in UpdatePortraitImage.
                _Portrait.RotateImageButton.gameObject.SetActive(IsDesignerMode && _Portrait.IsImageRotatable && !(_Portrait as CS_GameSetPortrait).GameSetData.ReadOnlySet && CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster);
            }

            // Runs on every call, so the manager button is hidden in both modes.
            GameSetManagerButton.gameObject.SetActive(false);
        }

        // ########################################################################
        internal void ToggleHiddenGameSets(bool _ShowAllGameSets)
        {
            // Remove All the Old Images from the Scroller
            BC_Portrait[] _Portraits = GameSetRootScroller.GetComponentsInChildren<BC_Portrait>();

            // Destroy takes effect before this frame renders. SetUpSelection measures only after
            // WaitForEndOfFrame, so removed portraits are not counted in the new width.
            foreach (BC_Portrait _Portrait in _Portraits)
                Destroy(_Portrait.gameObject);

            // Started as a coroutine because the rebuild waits on data loading, bundle loads and
            // image requests.
            StartCoroutine(SetUpSelection(_ShowAllGameSets));
        }

        // ########################################################################
        internal void RefreshGameSets()
        {
            // Reuses the toggle's current state, so a refresh keeps the user's hidden-set choice.
            ToggleHiddenGameSets(ShowHiddenGameSetsToggle.isOn);
        }

        // ########################################################################
        internal IEnumerator RemoveGameSet(DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            // Remove the GameSet
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.RemoveAll(x => x.ID == _GameSetData.ID);
            // Saves after RemoveAll, which drops every record that shares the ID, not just the
            // first one.
            CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();

            // Remove the Folder from the DLC
            string _GameSetFolder = string.Format(CS_GlobalConst.__JSON_GAMESET__, _GameSetData.ID);

            // The folder is deleted recursively, and only if it exists.
            if (CS_UtilitiesFileIO.DirectoryExists(_GameSetFolder))
                CS_UtilitiesFileIO.DirectoryDelete(_GameSetFolder, true);

            // Reloads from the saved file so the in-memory list matches disk before the rebuild.
            CS_GlobalData.GlobalDataInstance.GameSetsData.LoadJSON();

            this.RefreshGameSets();

            yield return null;
        }

        // ########################################################################
        internal void ChangeGameSet(DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            // View the GameSet
            GameSetViewer.OpenViewer(false, _GameSetData, () => { this.RefreshGameSets(); });
        }

        // ########################################################################
        internal void AddNewGameSet()
        {
        }

        // ########################################################################
        internal void AddNewDuplicateGameSet(DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            // Parents the ID entry dialog under the dialog controller's transform.
            CS_AddNewWithID _NewGameSet = Instantiate(AddNewDialogPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_AddNewWithID>();

            // The first callback receives the ID, name and notes. The second callback handles
            // cancel and only destroys the dialog.
            _NewGameSet.GetNewEntry($"Duplicating \"{_GameSetData.Name}\"", CS_AddNewWithID.ENUM_EntryType.GameSet, (string _ID, string _Name, string _Notes) =>
            {
                // Check ID/Name Blank - this can be sorted via GlobalSearch but it is a very quick one
                if (!string.IsNullOrEmpty(_ID) && !string.IsNullOrEmpty(_Name))
                {
                    // The dialog closes only when both the ID and the name are non-empty.
                    // Otherwise an information box appears and the dialog stays open.
                    StartCoroutine(_MakeTheDuplicate(_GameSetData, _ID, _Name, _Notes));
                    Destroy(_NewGameSet.gameObject);
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("Game Set Name and ID cannot be blank");

            }, () => { Destroy(_NewGameSet.gameObject); });
        }

        // ########################################################################
        IEnumerator _MakeTheDuplicate(DS_GameSetsJSON.DS_GameSetData _GameSetData, string _DestinationID, string _NewName, string _NewNotes)
        {
            // Put the ID to Uppercase and prefix with "usr_gs_"
            _DestinationID = ("usr_gs_" + _DestinationID.Trim()).ToUpper();

            // The ID has already been trimmed, prefixed and upper-cased, so an entry of " abc "
            // becomes "USR_GS_ABC".
            string _SourceFolder = $"{CS_GlobalConst.__JSON_GAMESETS_ROOT__}{_GameSetData.ID}/";
            string _DestinationFolder = $"{CS_GlobalConst.__JSON_GAMESETS_ROOT__}{_DestinationID}/";

            // Check to See if the Destination Folder ID Exists
            if (CS_UtilitiesFileIO.DirectoryExists(_DestinationFolder))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Game Set already exists on your device");
                // Stops before anything is copied or registered if the destination folder already
                // exists.
                yield break;
            }

            // Create the Duplicate Folder in the Player's Data Folder
            CS_UtilitiesFileIO.DirectoryCreate(_DestinationFolder);

            // Copy Them to the Duplicate Folder
            yield return CS_UtilitiesFileIO.DirectoryCopy(_SourceFolder, _DestinationFolder, true, (CS_UtilitiesFileIO.ProgressHandler _Progress) => { }, (string _Error) => { CS_DebugModule.Warning("GameSet Copy Error: " + _Error); });

            // Copy the Shared Template Files
            yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyTemplateFiles(_GameSetData.ID, _DestinationID);

            // Now we need to change the Corrections to the appropriate ID, Name, and for Priority - Fix to bottom for the moment
            string _CurrentGameSetSingleFile = CS_UtilitiesFileIO.FileReadAllText($"{_DestinationFolder}/GameSetSingle{".json"}");
            // Reads the single-set JSON that the copy placed in the new folder.
            DS_GameSetSingleJSON _CurrentGameSetSingle = JsonUtility.FromJson<DS_GameSetSingleJSON>(_CurrentGameSetSingleFile);

            _CurrentGameSetSingle.ID = _DestinationID;
            _CurrentGameSetSingle.Name = _NewName;
            // The copy becomes editable, so delete and rotate can appear for it in designer mode.
            _CurrentGameSetSingle.ReadOnlySet = false;
            // Cleared so UpdatePortraitImage skips the bundle lookup and uses a disk image or the
            // core fallback.
            _CurrentGameSetSingle.BundleID = "";
            _CurrentGameSetSingle.Description = _NewNotes;

            // Now Update the Game Set Template with the right data
            DS_GameSetsJSON.DS_GameSetData _CurrentGameSetRecord = _CurrentGameSetSingle.CloneFromSingleData(_CurrentGameSetSingle.ID, _CurrentGameSetSingle.Name);
            // 9999 sorts the copy last. The next SetUpSelection renumbers it, so with four sets
            // already shown it becomes 5.
            _CurrentGameSetRecord.DisplayOrder = 9999;

            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.GameSetData.Add(_CurrentGameSetRecord);
            // Rewrites the single-set file with pretty-printed JSON and the new ID, name and
            // notes.
            CS_UtilitiesFileIO.FileWriteAllText($"{_DestinationFolder}/GameSetSingle{".json"}", JsonUtility.ToJson(_CurrentGameSetSingle, true));

            // Update the Various Registers
            CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
            // Rebuilds the lookup after the record is added, so the new ID can be found.
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.RebuildLookup();

            // Ask to see if the GM wants to load it
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Open Duplicated Game Set", $"Do you want to open the new duplicated game set: {_NewName}");
            // Close refreshes the list so the duplicate appears.
            _ModelDetails.Button1Details = new EventButtonDetails("Close", () => { this.RefreshGameSets(); });
            // Open loads the new set directly, and the scene change makes a refresh unnecessary.
            _ModelDetails.Button2Details = new EventButtonDetails("Open Game Set", () => { StartCoroutine(LoadGameSet(_DestinationID)); });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
        }

        // ########################################################################
        internal void InformationGameSet(DS_GameSetsJSON.DS_GameSetData _GameSetData)
        {
            // View the GameSet
            GameSetViewer.OpenViewer(true, _GameSetData, () => { this.RefreshGameSets(); });
        }

        // ########################################################################
        IEnumerator LoadGameSet(string _GameSetID)
        {
            // Show the Busy Rotator while we do things in the background
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("Loading Game Set");

            // The busy rotator stays up until the set data has finished loading.
            yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(_GameSetID);

            // Hide the Busy Rotator
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();

            // The next scene depends on the mode: the games-master menu for games-master mode,
            // otherwise character selection.
            if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            else
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }
    }
}
