/*
 * Runs the NPC selection screen: it resets NPC game state, builds a horizontal row of portrait
 * objects from the campaign's shared NPC list, and wires the screen's buttons and toggles.
 * SetUpSelection filters and sorts that list, renumbers DisplayOrder, instantiates one linked
 * portrait per NPC, and gets each sprite from UpdatePortraitImage, which tries a file on disk,
 * then the campaign bundle, then a default icon. Every later rebuild goes through
 * ToggleHiddenCampaigns, which stops a running build, destroys the old portraits and starts again;
 * RefreshNPCs, deletion, the viewer and the add or duplicate dialogs all use it. Adding or
 * duplicating an NPC writes a new JSON file, appends the record to the shared list, saves it and
 * offers to open the new NPC.
 */
using SellaTro.Data;
using static SellaTro.Data.DS_CharacterSingleJSON;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.CS_GlobalConst;
using static SellaTro.Utilities.FileIO.CS_UtilitiesFileIO;
using static SellaTro.Utilities.ImageUtils.CS_UtilitiesImages;
using Object = UnityEngine.Object;

namespace SellaTro
{
    /// <summary>
    /// Scene controller for NPC selection; it derives from the in-game network receiver so it can
    /// replace the disconnect behaviour below.
    /// </summary>
    public class
        CS_NPCSelectionController : BC_UGMInGameNetworkReceiver
    {
        #region Untiy --------------------------------------------------------------------------------------------------

        /// <summary>
        /// Awake runs before Start, so NPC game state is reset and the character sheet mode is
        /// cleared before the first list build reads any of it.
        /// </summary>
        private void Awake()
        {
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(
                ENUM_ResetGameStateMode.NPC);
            CS_GlobalControllers.CharacterSheetMode = ENUM_CharacterSheetMode.None;
        }

        /// <summary>
        /// Set up the NPC selection list and hook up the controls
        /// </summary>
        private IEnumerator Start()
        {
            // Sets the presence text to the GM selecting an NPC.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting an NPC", "Being GM", "ugm",
                "The UGM", "ugm", "The UGM");

            // Start yields on this first build directly, so the toggle and button listeners below
            // are attached only after the initial list (non-pre-rolled, non-archived NPCs) is
            // complete.
            yield return SetUpSelection(false, false);

            ShowArchivedNPCsToggle.gameObject.SetActive(true);
            // The archived toggle passes the pre-rolled toggle's current state with its own new
            // value, so both filters are always applied together.
            ShowArchivedNPCsToggle.onValueChanged.AddListener((x) => { ToggleHiddenCampaigns(ViewPreRolledCharactersToggle.isOn, x); });

            // Called with an empty scene name and FadeOut once the first list is built.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut,
                CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            BackToPlayerMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });
            DesignerModeButton.onClick.AddListener(delegate { ToggleDesignerMode(); }); 
            SearchButton.onClick.AddListener(delegate { SearchNPCs(); });
            AddNPC.onClick.AddListener(() => AddNewNPC());
            // The pre-rolled toggle mirrors the archived toggle: its new value plus the archived
            // toggle's current state go to the rebuild.
            ViewPreRolledCharactersToggle.onValueChanged.AddListener((x) => { ToggleHiddenCampaigns(x, ShowArchivedNPCsToggle.isOn); });
            // Clears the active single NPC so no NPC opened earlier stays selected while on this
            // screen.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle = null;
        }

        private void Update()
        {
            // Escape returns to the campaign menu only while the help screen is closed; when help
            // is open the second branch closes it instead, and each branch returns so one key
            // press does one thing.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape)    && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
                return;
            }
        }

        /// <summary>
        /// Overwrite the OnDisconnect function of the networking module, as the disconnect should not take you back to the simple lobby
        /// </summary>
        protected override void OnDisconnect()
        {
            // A disconnect here sends the player to the main menu scene rather than using the base
            // class handling.
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }

        #endregion Unity ------------------------------------------------------------------------------------------

        #region BackButton ------------------------------------------------------------------------------------------

        /// <summary>
        /// Inspector-assigned UI references; all start null and are used without null checks, so
        /// each must be set on the scene object.
        /// </summary>
        [Header("Controller")] [SerializeField]
        private Button
            BackToPlayerMenuButton = null;

        [SerializeField]
        private Button
            DesignerModeButton = null;

        /// <summary>
        /// When on, archived NPCs are included in the rebuilt list; when off they are filtered out.
        /// </summary>
        [SerializeField]
        private Toggle
            ShowArchivedNPCsToggle = null;

        [SerializeField]
        private Button
            SearchButton = null;

        [SerializeField]
        private Button
            AddNPC = null;

        /// <summary>
        /// Viewer opened by InformationNPC to show one NPC's details.
        /// </summary>
        [SerializeField]
        private CS_NPCViewer
            NPCViewer = null;

        /// <summary>
        /// Chooses between pre-rolled-only characters and regular NPCs; the list always shows
        /// exactly one of the two groups.
        /// </summary>
        [SerializeField]
        private Toggle
            ViewPreRolledCharactersToggle = null;

        /// <summary>
        /// Loads the campaign menu scene; Escape and the back button both call this.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn,
                CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        #endregion BackButton ---------------------------------------------------------------------------------------

        #region SetUp Campaign Selection with NPCs ---------------------------------------------------------------------

        /// <summary>
        /// Portrait prefab; SetUpSelection reads a CS_NPCPortrait component from each instance
        /// without a null check, so the prefab must carry one.
        /// </summary>
        [Header("Population")]
        [SerializeField]
        private GameObject
            NPCPrefab = null;

        /// <summary>
        /// Parent of all portraits; its width is recomputed by ResizeScroller after each build.
        /// </summary>
        [SerializeField]
        private RectTransform
            NPCRootScroller = null;

        /// <summary>
        /// Dialog prefab for new and duplicated NPCs; it must carry a CS_AddNewWithID component.
        /// </summary>
        [SerializeField]
        private GameObject
            AddNewDialogPrefab = null;

        /// <summary>
        /// Handle of the build started by ToggleHiddenCampaigns, kept so a later rebuild can stop
        /// one still in progress.
        /// </summary>
        private Coroutine
            _SelectionBuild = null;

        /// <summary>
        /// Rebuilds the list: stops the running build first so two builds never add portraits to
        /// the scroller at once, then removes the old portraits and starts a new build with the
        /// given filters.
        /// </summary>
        internal void
            ToggleHiddenCampaigns(bool _ShowPreRolledCharacters, bool _ShowAllNPCs)
        {
            if (_SelectionBuild != null) StopCoroutine(_SelectionBuild);
            // includeInactive is true because SetUpSelection hides the scroller while building, so
            // portraits under it may be inactive. Destroy is deferred to the end of the frame;
            // ResizeScroller runs several frames later, so the destroyed portraits are gone before
            // widths are summed.
            foreach (BC_Portrait _Portrait in NPCRootScroller.GetComponentsInChildren<BC_Portrait>(true))
                Object.Destroy(_Portrait.gameObject);
            _SelectionBuild = StartCoroutine(SetUpSelection(_ShowPreRolledCharacters, _ShowAllNPCs));
        }
        /// <summary>
        /// Builds the portrait row for the current filters; callers either yield on it or start it
        /// through ToggleHiddenCampaigns.
        /// </summary>
        internal IEnumerator
            SetUpSelection(bool _ShowPreRolledCharacters, bool _ShowAllNPCs)
        {

            // The scroller stays hidden until every portrait is placed and sized, so a half-built
            // list is never shown.
            NPCRootScroller.gameObject.SetActive(false);

            // Last portrait created, used to link each new portrait to the one before it.
            CS_NPCPortrait _TempPreviousPortrait = null;

            Sprite
                _PortraitSprite = null;

            while (CS_GlobalData.GlobalDataInstance.DataIsLoading) yield return null;

            IOrderedEnumerable<DS_CharacterData> 
                _NPCList;

            // Both queries keep only NPCs whose pre-rolled flag equals the pre-rolled toggle; the
            // second also drops archived NPCs. orderby buffers every match before the loop starts,
            // so changing DisplayOrder inside the loop does not reorder it.
            if (_ShowAllNPCs)
                _NPCList =
                    from s in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData
                    where s.IsPreRolledOnlyCharacter.Equals(_ShowPreRolledCharacters)
                    orderby s.DisplayOrder
                    select s;
            else
                _NPCList =
                    from s in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData
                    where s.IsPreRolledOnlyCharacter.Equals(_ShowPreRolledCharacters) && s.Archived.Equals(false)
                    orderby s.DisplayOrder
                    select s;

            // Shown NPCs are renumbered from 1 in their sorted order, so values 3, 7 and 9999
            // become 1, 2 and 3; NPCs hidden by the filter keep their old values, and nothing is
            // saved here.
            var _DisplayOrder = 1;

            foreach (DS_CharacterData _NPC in _NPCList)
            {
                _NPC.DisplayOrder= _DisplayOrder;
                _DisplayOrder++;

                // Cleared per NPC so each portrait gets only the sprite found for its own NPC.
                _PortraitSprite = null;

                //This is where we load the asset bundle stuff f it has not been loaded already

                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                             .CurrentCampaignAssetBundle)                                  &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData
                                                                                .GameStatesJSON.CurrentCampaignAssetBundle) &&
                    CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                                      .CurrentCampaignAssetBundle].LoadedAssetBundle ==
                    null)

                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(
                        CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                     .CurrentCampaignAssetBundle);


                // Instantiated portraits become children of the scroller in display order, and
                // _GetTrackHorizontalSizes later lays them out in that hierarchy order.
                GameObject _TempGameObject = Instantiate(NPCPrefab, NPCRootScroller.transform);
                CS_NPCPortrait _TempPortrait = _TempGameObject.GetComponent<CS_NPCPortrait>();

                // Portraits form a doubly linked chain in display order: the first has no previous
                // portrait and the last gets no next portrait here.
                _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                if (_TempPortrait.PreviousPortrait != null) _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;
                _TempPortrait.CampaignNPCData  = _NPC;
                _TempPortrait.NPCSelectionController = this;

                // The image name is the NPC's ID with its npc_ prefix swapped for img_, plus .png,
                // under the campaign NPC folder; the whole string is formatted with the game set
                // ID and campaign ID.
                var _ImageFileName =
                    string.Format(
                                  __JSON_GAMESET_CAMPAIGN_NPCS__ + _NPC.CharacterID.ReplaceIgnoreCase("npc_", "img_") + ".png",
                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

                // A coroutine cannot return a value, so the sprite is handed back through this
                // callback into the local variable.
                yield return UpdatePortraitImage(_ImageFileName, _TempPortrait,
                                                 delegate(Sprite x) { _PortraitSprite = x; });

                // Waits one more frame before the portrait is populated with the sprite, which may
                // be null if no source had an image.
                yield return null;

                _TempPortrait.PopulatePortrait(_PortraitSprite);

                // This portrait becomes the previous one for the next NPC in the loop.
                _TempPreviousPortrait = _TempPortrait;
            }

            // Runs after every portrait is created; each rebuild turns designer mode off, so
            // changing a filter also leaves designer mode.
            yield return new WaitForEndOfFrame();

            SetDesignerMode(false);

            ResizeScroller();

            NPCRootScroller.gameObject.SetActive(true);

            yield return null;
        }

        /// <summary>
        /// Finds a portrait sprite in order: the image file on disk, then the campaign bundle asset
        /// with the same base name, then the default newnpcicon from the game set bundle or the
        /// game set templates folder. The result, possibly null, goes to _PortraitAction.
        /// </summary>
        public IEnumerator UpdatePortraitImage(string _ImageFileName, BC_Portrait _TempPortrait,
                                               UnityAction<Sprite> _PortraitAction)
        {
            Sprite
                _PortraitSprite = null;

            // Only an image found on disk sets the file and thumbnail names and marks the portrait
            // rotatable; the thumbnail name swaps img_ for imgtn_ in the same path.
            if (FileExists(_ImageFileName))

            {
                _PortraitSprite          = LoadImageFromFile(_ImageFileName).ConvertToSprite();
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.ImageFileThumbnailName = _ImageFileName.ReplaceIgnoreCase("img_", "imgtn_");
                _TempPortrait.IsImageRotatable       = true;
            }

            else if (!string.IsNullOrEmpty(
                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                   .CurrentCampaignAssetBundle))

            {
                // This branch indexes the loaded bundle table directly, so it relies on the
                // campaign bundle being registered and loaded, as SetUpSelection arranges before
                // calling. The asset name is the file name without extension, such as the img_
                // name built above.
                var _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[
                                                                         CS_GlobalData.GlobalDataInstance
                                                                                      .GameStatesData.GameStatesJSON
                                                                                      .CurrentCampaignAssetBundle]
                                                     .LoadedAssetBundle.LoadAssetAsync<Sprite>(
                                                                                               CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(
                                                                                                _ImageFileName));

                yield return _BundleRequest;

                // The as cast gives null when the asset is missing or is not a sprite, which lets
                // the default icon lookup below run.
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // The default icon is used whenever no NPC-specific sprite was found, whichever branch
            // above ran.
            if (_PortraitSprite == null)

                if (!string.IsNullOrEmpty(
                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                   .CurrentGameSetAssetBundle)                                &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(
                                 CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                              .CurrentGameSetAssetBundle))
                {
                    // The first two tests repeat the enclosing condition, so only the
                    // unloaded-bundle test decides whether the game set bundle is loaded before
                    // its newnpcicon asset is requested.
                    if (!string.IsNullOrEmpty(
                                          CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                       .CurrentGameSetAssetBundle)                                  &&
                        CS_GlobalBundles.LoadedAssetBundles.ContainsKey(
                                     CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                  .CurrentGameSetAssetBundle)                                      &&
                        CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData
                                                                          .GameStatesJSON.CurrentGameSetAssetBundle]
                                        .LoadedAssetBundle == null)
                        yield return
                            CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(
                                                                                                    CS_GlobalData
                                                                                                       .GlobalDataInstance
                                                                                                       .GameStatesData
                                                                                                       .GameStatesJSON
                                                                                                       .CurrentGameSetAssetBundle);

                    var _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[
                                                                             CS_GlobalData.GlobalDataInstance
                                                                                          .GameStatesData.GameStatesJSON
                                                                                          .CurrentGameSetAssetBundle]
                                                         .LoadedAssetBundle.LoadAssetAsync<Sprite>("newnpcicon");

                    yield return _BundleRequest;

                    if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                }

                else if (!FileExists(string.Format(__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png",
                                                   CS_GlobalData.GlobalDataInstance.GameStatesData
                                                                .GameStatesJSON.CurrentGameSetID)))
                {
                    // Without a game set bundle entry and with no template file on disk, the icon
                    // is first copied from the base game set into the current game set's
                    // templates, then loaded from there.
                    yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(
                                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                               .CurrentGameSetBaseID, "newnpcicon",
                                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                               .CurrentGameSetID, ".png");

                    _PortraitSprite = LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png",
                                                                      CS_GlobalData.GlobalDataInstance.GameStatesData
                                                                                   .GameStatesJSON
                                                                                   .CurrentGameSetID)).ConvertToSprite();
                }

                else
                {
                    // The template icon already exists on disk, so it is loaded directly.
                    _PortraitSprite = LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + "newnpcicon.png",
                                                                      CS_GlobalData.GlobalDataInstance.GameStatesData
                                                                                   .GameStatesJSON
                                                                                   .CurrentGameSetID)).ConvertToSprite();
                }

            // Invoked on every path, with null if no source produced a sprite.
            _PortraitAction.Invoke(_PortraitSprite);
        }

        /// <summary>
        /// Sets the scroller width to the summed portrait widths after laying them out; the
        /// vertical sizeDelta is fixed at -60.
        /// </summary>
        private void
            ResizeScroller()
        {
            var _ScrollerSize = 0f;

            _GetTrackHorizontalSizes(out _ScrollerSize, true);

            NPCRootScroller.sizeDelta = new Vector2(_ScrollerSize, -60);
        }
        /// <summary>
        /// Sums the widths of every portrait under the scroller, inactive ones included. With
        /// _ReOrder it also places them left to right in hierarchy order: widths 200, 200 and 250
        /// give x positions 0, 200 and 400 and a total of 650.
        /// </summary>
        private void
            _GetTrackHorizontalSizes(out float _ScrollerSize, bool _ReOrder)
        {
            _ScrollerSize = 0f;
            var _CurrentPositionInScroller = 0f;

            foreach (BC_Portrait _PortraitObject in NPCRootScroller.GetComponentsInChildren<BC_Portrait>(true))
            {
                _ScrollerSize += _PortraitObject.PortraitRectTransform.rect.width;

                if (_ReOrder)
                {
                    _PortraitObject.PortraitRectTransform.anchoredPosition =
                        new Vector3(_CurrentPositionInScroller, _PortraitObject.PortraitRectTransform.anchoredPosition.y);
                    // Each portrait's vertical sizeDelta is reset to 0 while its width is kept.
                    _PortraitObject.PortraitRectTransform.sizeDelta =
                        new Vector2(_PortraitObject.PortraitRectTransform.sizeDelta.x, 0);
                    _CurrentPositionInScroller += _PortraitObject.PortraitRectTransform.rect.width;
                }
            }
        }
        /// <summary>
        /// Sets designer mode to a given value and refreshes every portrait's buttons to match;
        /// SetUpSelection calls it with false after each build.
        /// </summary>
        internal void
            SetDesignerMode(bool _SetDesignerMode)
        {
            IsDesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        /// <summary>
        /// Shared by the set and toggle methods; it is reset to false by every rebuild.
        /// </summary>
        private bool
            IsDesignerMode = false;

        /// <summary>
        /// Flips designer mode from the designer button and refreshes every portrait's buttons.
        /// </summary>
        internal void
            ToggleDesignerMode()
        {
            IsDesignerMode = !IsDesignerMode;
            _SetDesignerModeDisplay();
        }

        /// <summary>
        /// Applies the mode to each portrait under the scroller: editing buttons are shown only in
        /// designer mode, the information button only outside it, and the rotate button only in
        /// designer mode for portraits whose image came from disk.
        /// </summary>
        private void
            _SetDesignerModeDisplay()
        {
            var _NPCList                          = NPCRootScroller.GetComponentsInChildren<CS_NPCPortrait>(true);

            foreach (var _NPCPortrait in _NPCList)
            {
                _NPCPortrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                _NPCPortrait.DeleteButton.gameObject.SetActive(IsDesignerMode);
                _NPCPortrait.DuplicateButton.gameObject.SetActive(IsDesignerMode);
                _NPCPortrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _NPCPortrait.ChangeButton.gameObject.SetActive(IsDesignerMode);
                _NPCPortrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                _NPCPortrait.RotateImageButton.gameObject.SetActive(IsDesignerMode && _NPCPortrait.IsImageRotatable);
            }

            // The add NPC button is visible only in designer mode.
            AddNPC.gameObject.SetActive(IsDesignerMode);

        }

        /// <summary>
        /// Rebuilds the list with the toggles' current values; deletion, the viewer callback and
        /// the dialogs' Close buttons use it.
        /// </summary>
        internal void
            RefreshNPCs()
        {
            ToggleHiddenCampaigns(ViewPreRolledCharactersToggle.isOn,
                ShowArchivedNPCsToggle.isOn);
        }

        /// <summary>
        /// Removes every record with this NPC's ID from the shared list and saves it, deletes up to
        /// five files (the JSON, the image and thumbnail PNGs and their .meta files), each only if
        /// present, then reloads the list from disk and rebuilds. All of the work runs before the
        /// single yield at the end.
        /// </summary>
        internal IEnumerator
            RemoveNPC(DS_CharacterData _CampaignNPCData)
        {
            
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.RemoveAll(x =>
                                                                                    x.CharacterID ==
                                                                                    _CampaignNPCData.CharacterID);
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();

            var _SourceFolder = string.Format(
                                              __JSON_GAMESET_CAMPAIGN_NPCS__,
                                              CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                           .CurrentGameSetID,
                                              CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                           .CurrentCampaignID);

            var _FileToDelete = string.Format("{0}{1}{2}", _SourceFolder, _CampaignNPCData.CharacterID, ".json");

            if (FileExists(_FileToDelete)) FileDelete(_FileToDelete);

            _FileToDelete = string.Format("{0}{1}{2}",
                                          _SourceFolder, _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "img_"),
                                          ".png");

            if (FileExists(_FileToDelete)) FileDelete(_FileToDelete);

            _FileToDelete = string.Format("{0}{1}{2}",
                                          _SourceFolder,
                                          _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "imgtn_"),
                                          ".png");

            if (FileExists(_FileToDelete)) FileDelete(_FileToDelete);

            _FileToDelete = string.Format("{0}{1}{2}",
                                          _SourceFolder, _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "img_"),
                                          ".meta");

            if (FileExists(_FileToDelete)) FileDelete(_FileToDelete);

            _FileToDelete = string.Format("{0}{1}{2}",
                                          _SourceFolder,
                                          _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "imgtn_"),
                                          ".meta");

            if (FileExists(_FileToDelete)) FileDelete(_FileToDelete);

            // Reloading after the save replaces the in-memory list with what was written, before
            // the rebuild reads it.
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.LoadJSON();
            RefreshNPCs();
            yield return null;
        }

        /// <summary>
        /// Loads the NPC's full data by ID and name, marks its list record as active, then opens
        /// the character creator scene; the load is awaited so that scene starts with the data in
        /// place.
        /// </summary>
        internal IEnumerator
            ChangeNPC(DS_CharacterData _CampaignNPCData)
        {

            yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_CampaignNPCData.CharacterID,
                _CampaignNPCData.CharacterName);
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList = _CampaignNPCData;

            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterCreator", CS_SceneLoader.LoaderType.FadeIn,
                CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
        }

        /// <summary>
        /// Opens the new NPC dialog under the dialog controller. On confirm, a blank ID or name
        /// shows a message and leaves the dialog open; otherwise creation starts and the dialog is
        /// destroyed. Cancel only destroys the dialog.
        /// </summary>
        private void
            AddNewNPC()
        {
            var _NewNPC = Instantiate(AddNewDialogPrefab,
                                      CS_DialogGameModule.DialogController.gameObject
                                                         .transform).GetComponent<CS_AddNewWithID>();

            _NewNPC.GetNewEntry("New NPC Setup", CS_AddNewWithID.ENUM_EntryType.NPC,
                delegate(string _ID, string _Name, string _Notes)
            {
                if (!string.IsNullOrEmpty(_ID) && !string.IsNullOrEmpty(_Name))
                {
                    // The coroutine runs on this controller, not on the dialog, so destroying the
                    // dialog on the next line does not stop it.
                    StartCoroutine(_MakeTheNewNPC(_ID, _Name, _Notes));

                    Destroy(_NewNPC.gameObject);
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(
                        "NPC Name and ID cannot be blank");
                }
            }, delegate { Destroy(_NewNPC.gameObject); });
        }

        /// <summary>
        /// Creates a new NPC from the newnpcjson template. Input " guard " becomes NPC_GUARD:
        /// trimmed, prefixed with npc_, then upper-cased. Creation stops with a message if the file
        /// already exists or any listed NPC matches the ID or name ignoring case.
        /// </summary>
        private IEnumerator
            _MakeTheNewNPC(string _DestinationID, string _NewName, string _NewNotes)
        {
            _DestinationID = ("npc_"                 + _DestinationID.Trim()).ToUpper();

            var _DestinationFolder = string.Format(
                                                   __JSON_GAMESET_CAMPAIGN_NPCS__,
                                                   CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                                .CurrentGameSetID,
                                                   CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                                .CurrentCampaignID);

            // The JSON path is the campaign NPC folder plus the normalised ID, the same layout
            // RemoveNPC deletes from.
            var _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json");

            if (FileExists(_FileToDuplicate))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This NPC already exists on your device");

                yield break;
            }

            // The first matching record stops the coroutine, so at most one message is shown.
            foreach (var _CampaignNPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON
                                                      .NPCAllData)
            {
                if (_CampaignNPC.CharacterID.Equals(_DestinationID, System.StringComparison.OrdinalIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(
                                                                               "There is already an npc with this id in this campaign");

                    yield break;
                }

                if (_CampaignNPC.CharacterName.Equals(_NewName, System.StringComparison.OrdinalIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(
                                                                               "There is already an NPC with this name in this campaign");

                    yield break;
                }
            }

            // Writes the template JSON into the campaign folder under the new ID; the file is read
            // back right after, so this step must complete first.
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                         .CurrentGameSetAssetBundle, "newnpcjson", _DestinationFolder,
                _DestinationID, ".json", true, false);

            // The template's ID, name and roleplay notes are replaced with the entered values
            // before the record is stored.
            var _CurrentNPCHeaderRecord =
                JsonUtility.FromJson<DS_NPCSingleJSON>(FileReadAllText(string.Format("{0}{1}{2}",
                    _DestinationFolder, _DestinationID, ".json")));

            _CurrentNPCHeaderRecord.NPCSingleData.CharacterID                   = _DestinationID;
            _CurrentNPCHeaderRecord.NPCSingleData.CharacterName                 = _NewName;
            _CurrentNPCHeaderRecord.NPCSingleData.PersonalDetails.RoleplayNotes = _NewNotes;

            var _CurrentNPCRecord = _CurrentNPCHeaderRecord.NPCSingleData;

            // 9999 sorts the new NPC after the existing ones on the next build, where renumbering
            // gives it the next number in sequence.
            _CurrentNPCRecord.DisplayOrder = 9999;

            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Add(_CurrentNPCRecord);

            // The NPC file, the shared list file and the lookup are all updated before the dialog
            // below, so either button sees the new NPC.
            FileWriteAllText(string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json"),
                             JsonUtility.ToJson(_CurrentNPCHeaderRecord, true));

            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.RebuildLookup();


            // Close rebuilds the list to show the new NPC; Open NPC opens its sheet without
            // rebuilding.
            ModalPanelDetails _ModelDetails = new("Open New NPC",
                "Do you want to open the new NPC: " + _NewName);

            _ModelDetails.Button1Details = new EventButtonDetails("Close", delegate { RefreshNPCs(); });

            _ModelDetails.Button2Details =
                new EventButtonDetails("Open NPC",
                      delegate { StartCoroutine(LoadNPC(_CurrentNPCRecord)); });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);

            yield break;
        }

        /// <summary>
        /// Same dialog flow as AddNewNPC, but a confirmed entry duplicates the given NPC under the
        /// new ID, name and notes.
        /// </summary>
        internal void
            AddNewDuplicateNPC(DS_CharacterData _CampaignNPCData)
        {
            var _NewNPC = Instantiate(AddNewDialogPrefab,
                                      CS_DialogGameModule.DialogController.gameObject
                                                         .transform).GetComponent<CS_AddNewWithID>();

            _NewNPC.GetNewEntry($"Duplicating \"{_CampaignNPCData.CharacterName}\"",
                CS_AddNewWithID.ENUM_EntryType.NPC,
                delegate(string _ID, string _Name, string _Notes)
            {
                if (!string.IsNullOrEmpty(_ID) && !string.IsNullOrEmpty(_Name))
                {
                    StartCoroutine(_MakeTheDuplicate(_CampaignNPCData, _ID, _Name, _Notes));

                    Destroy(_NewNPC.gameObject);
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox(
                        "NPC Name and ID cannot be blank");
                }
            }, delegate { Destroy(_NewNPC.gameObject); });
        }

        /// <summary>
        /// Duplicates an NPC's files under a new ID normalised as in _MakeTheNewNPC. It stops with
        /// a message if the source JSON is missing or the destination JSON already exists, then
        /// copies the JSON and whichever image, thumbnail and .meta files exist, swapping the ID
        /// prefix in each name.
        /// </summary>
        private IEnumerator
            _MakeTheDuplicate(DS_CharacterData _CampaignNPCData, string _DestinationID, string _NewName,
                              string          _NewNotes)
        {
            _DestinationID = ("npc_"                 + _DestinationID.Trim()).ToUpper();

            var _DestinationFolder = string.Format(
                                                   __JSON_GAMESET_CAMPAIGN_NPCS__,
                                                   CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                                .CurrentGameSetID,
                                                   CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON
                                                                .CurrentCampaignID);

            var _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder, _CampaignNPCData.CharacterID,
                                                 ".json");

            if (!FileExists(_FileToDuplicate))
            {
                CS_DialogModule.DialogController.DisplayInformationBox(
                                                                       "The main NPC File to duplicate doesn't seem to exist");

                yield break;
            }

            var _FileDestination = string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json");

            if (FileExists(_FileDestination))
            {
                CS_DialogModule.DialogController.DisplayInformationBox(
                                                                       "This NPC already exists on your device");

                yield break;
            }

            if (FileExists(_FileToDuplicate)) FileCopy(_FileToDuplicate, _FileDestination, true);

            _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "img_"), ".png");

            _FileDestination = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _DestinationID.ReplaceIgnoreCase("npc_", "img_"), ".png");

            if (FileExists(_FileToDuplicate)) FileCopy(_FileToDuplicate, _FileDestination, true);

            _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "imgtn_"), ".png");

            _FileDestination = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _DestinationID.ReplaceIgnoreCase("npc_", "imgtn_"), ".png");

            if (FileExists(_FileToDuplicate)) FileCopy(_FileToDuplicate, _FileDestination, true);

            _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "img_"), ".meta");

            _FileDestination = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _DestinationID.ReplaceIgnoreCase("npc_", "img_"), ".meta");

            if (FileExists(_FileToDuplicate)) FileCopy(_FileToDuplicate, _FileDestination, true);

            _FileToDuplicate = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _CampaignNPCData.CharacterID.ReplaceIgnoreCase("npc_", "imgtn_"), ".meta");

            _FileDestination = string.Format("{0}{1}{2}", _DestinationFolder,
                                             _DestinationID.ReplaceIgnoreCase("npc_", "imgtn_"), ".meta");

            if (FileExists(_FileToDuplicate)) FileCopy(_FileToDuplicate, _FileDestination, true);


            // The source JSON is read and its ID, name and notes are replaced; writing it under
            // the new ID below overwrites the plain copy made above.
            var _CurrentNPCHeaderRecord =
                JsonUtility.FromJson<DS_NPCSingleJSON>(FileReadAllText(string.Format("{0}{1}{2}",
                    _DestinationFolder, _CampaignNPCData.CharacterID, ".json")));

            _CurrentNPCHeaderRecord.NPCSingleData.CharacterID                   = _DestinationID;
            _CurrentNPCHeaderRecord.NPCSingleData.CharacterName                 = _NewName;
            _CurrentNPCHeaderRecord.NPCSingleData.PersonalDetails.RoleplayNotes = _NewNotes;

            var _CurrentNPCRecord = _CurrentNPCHeaderRecord.NPCSingleData;

            // As for a new NPC, 9999 places the duplicate last until the next build renumbers it.
            _CurrentNPCRecord.DisplayOrder = 9999;

            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Add(_CurrentNPCRecord);

            FileWriteAllText(string.Format("{0}{1}{2}", _DestinationFolder, _DestinationID, ".json"),
                             JsonUtility.ToJson(_CurrentNPCHeaderRecord, true));

            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.RebuildLookup();

            // Same choice as for a new NPC: Close rebuilds the list, Open NPC opens the
            // duplicate's sheet.
            ModalPanelDetails _ModelDetails = new("Open Duplicated NPC",
                "Do you want to open the new duplicated NPC: " + _NewName);

            _ModelDetails.Button1Details = new EventButtonDetails("Close", delegate { RefreshNPCs(); });

            _ModelDetails.Button2Details =
                new EventButtonDetails("Open NPC",
                      delegate { StartCoroutine(LoadNPC(_CurrentNPCRecord)); });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }

        /// <summary>
        /// Opens the viewer for this NPC; closing it rebuilds the list so any changes made there
        /// are shown.
        /// </summary>
        internal void
            InformationNPC(DS_CharacterData _CampaignNPCData)
        {
            NPCViewer.OpenViewer(true, _CampaignNPCData, delegate { RefreshNPCs(); });
        }

        /// <summary>
        /// Opens the NPC multi-select dialog; cancelling does nothing, and selecting opens the
        /// sheet of only the first chosen NPC, ignoring a null or empty selection.
        /// </summary>
        private void
            SearchNPCs()
        {
            ModalPanelDetails<UnityAction<List<DS_CharacterData>>> _NPCSelectDetails = new("NPC Compendium", "NPC Compendium");

            _NPCSelectDetails.Button1Details =
                new EventButtonDetails<UnityAction<List<DS_CharacterData>>>("Cancel", delegate { });

            _NPCSelectDetails.Button2Details =
                new EventButtonDetails<UnityAction<List<DS_CharacterData>>>("Select NPC", delegate(List<DS_CharacterData> x)
                                                                             {
                                                                                 if (x != null && x.Count > 0)
                                                                                     
                                                                                 {
                                                                                     StartCoroutine(
                                                                                      CS_CampaignQuickControls
                                                                                     .CampaignQuickControlsInstance
                                                                                     .OpenNPCSheet(x[0]));
                                                                                 }
                                                                             });

            CS_DialogGameModule.DialogController.NPCMultiSelectDialog(_NPCSelectDetails);
        }

        /// <summary>
        /// Wraps the sheet opening as a coroutine of this controller so dialog button delegates can
        /// start it with StartCoroutine.
        /// </summary>
        private IEnumerator
            LoadNPC(DS_CharacterData _CharacterData)
        {
            yield return CS_CampaignQuickControls.CampaignQuickControlsInstance.OpenNPCSheet(_CharacterData);
        }

        #endregion preset campaign selection
    }
}
