#region "Comments"
// Character Selection
#endregion

namespace SellaTro
{
    #region "Using Directives"
    using System;
    using System.Collections;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.UI;
    using SellaTro.Data;
    using SellaTro.Utilities.FileIO;
    using SellaTro.Utilities.ImageUtils;
    using static SellaTro.Data.DS_CharacterSingleJSON;
    using static SellaTro.CS_GlobalConst;
    using static SellaTro.CS_GlobalData;
    using static SellaTro.CS_SceneLoader;
    using static SellaTro.CS_GlobalCollections;
    using static SellaTro.CS_OverlayAnimationsModule;
    using static SellaTro.CS_UtilitiesModule;
    #endregion

    /// <summary>
    /// Drives the character selection screen: it builds a horizontal strip of portrait objects from
    /// the current game set's character list and wires the screen's buttons. It also adds,
    /// duplicates, deletes, inspects and opens characters. Start waits for SetUpSelection, which
    /// fills the scroller from the shared global data, links the portraits to each other, loads
    /// each portrait image through UpdatePortraitImage and then lays the strip out with
    /// ResizeScroller. Designer mode is one flag that _SetDesignerModeDisplay pushes onto every
    /// portrait's buttons, and each rebuild resets it to off. Changes to the character list are
    /// written to disk and the shared header file, and the screen then refreshes by reloading the
    /// whole scene rather than patching the strip in place.
    /// </summary>
    public class CS_CharacterSelectionController : MonoBehaviour
    {
        #region "Properties"
        /// <summary>
        /// Scene references set in the inspector; every method below uses them without null checks,
        /// so each must be assigned.
        /// </summary>
        [HeaderAttribute("Controller")]
        [SerializeField] private Button BackToPlayerMenuButton = null;
        [SerializeField] private Button DesignerModeButton = null;
        [SerializeField] private Toggle ShowArchivedCharactersToggle = null;
        [SerializeField] private Button SearchButton = null;
        [SerializeField] private Button AddCharacter = null;
        /// <summary>
        /// Opened by InformationCharacter; the viewer is handed a callback that reloads this scene
        /// when it closes.
        /// </summary>
        [SerializeField] private CS_CharacterViewer CharacterViewer = null;
        [HeaderAttribute("Population")]
        [SerializeField] private GameObject CharacterPrefab = null;
        /// <summary>
        /// Parent of every portrait, and the only place the layout, rebuild and designer-mode code
        /// look for them; its width is recomputed by ResizeScroller.
        /// </summary>
        [SerializeField] private RectTransform CharacterRootScroller = null;
        /// <summary>
        /// Shared by the add and duplicate flows; the prefab must carry a CS_AddNewWithID
        /// component.
        /// </summary>
        [SerializeField] private GameObject AddNewDialogPrefab = null;
        #endregion

        #region "Internal Properties"
        /// <summary>
        /// Whether portraits show their edit buttons; only read by _SetDesignerModeDisplay, and set
        /// back to false at the end of every SetUpSelection run.
        /// </summary>
        private bool IsDesignerMode = false;
        #endregion


        //<summary>
        // Awake
        // 
        //</summary>
        private void Awake()
        {
            // Runs before Start, so the game state is reset in Character mode before any portrait
            // is built or any button is wired.
            GlobalDataInstance.GameStatesData.ResetGameStates(ENUM_ResetGameStateMode.Character);
        }

        //<summary>
        // Start
        // 
        //</summary>
        private IEnumerator Start()
        {
            // Sets the Discord rich-presence text and image keys for this screen.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting a Character", "Being a Player", "ugm", "The UGM", "ugm", "The UGM");

            // The designer button is switched on here; the add button, in contrast, stays hidden
            // until designer mode is turned on.
            DesignerModeButton.gameObject.SetActive(true);
            DesignerModeButton.onClick.AddListener(() => { ToggleDesignerMode(); });
            SearchButton.onClick.AddListener(() => { SearchCharacters(); });
            AddCharacter.onClick.AddListener(() => AddNewCharacter());
            // In the free sub mode only the first character is shown, so a list holding more than
            // one entry triggers this notice; the count covers every entry in the list, not just
            // character-type ones.
            if (CS_Globals.SubMode <= ___SUBMODE_FREE__ && GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Count > 1) CS_DialogModule.DialogController.DisplayInformationBox("TOO MANY CHARACTERS FOR FREE VERSION - DISPLAYING FIRST CHARACTER");

            // Waits for the first full build before going on, so the archive toggle listener below
            // is attached only after the strip exists and a toggle change cannot start a second
            // build during the first.
            yield return SetUpSelection(false);
            // Starts from the toggle's current value being ignored: the first build always hides
            // archived characters, whatever state the toggle shows.
            ShowArchivedCharactersToggle.gameObject.SetActive(true);
            ShowArchivedCharactersToggle.onValueChanged.AddListener((x) => { ToggleHiddenCampaigns(x); });


            // Clear out any Character related things
            GlobalDataInstance.ActiveCharacterNPCSingle = null;


            // Called only after the first build has finished, so the loader's fade happens once
            // the portraits are already in place.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", LoaderType.FadeOut, ENUM_FadeSpeed.Fast, true);
            // Wired last, so the back button does nothing until the strip has been built.
            BackToPlayerMenuButton.onClick.AddListener(() => { SelectBackToPlayerMenu(); });
        }

        //<summary>
        // Update
        // 
        //</summary>
        private void Update()
        {
            // This keeps the ESC on the PC or TV Remote from closing the app
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen) SelectBackToPlayerMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        //<summary>
        // Select Back to Player Menu
        // 
        //</summary>
        public void SelectBackToPlayerMenu()
        {
            // Leaving goes to the game set selection scene; the Escape key in Update takes the
            // same path when help is closed.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GameSetSelection", LoaderType.FadeIn, ENUM_FadeSpeed.Fast, true);
        }


        //<summary>
        // Toggle Hidden Characters
        // 
        //</summary>
        internal void ToggleHiddenCampaigns(Boolean _ShowAllCharacters)
        {
            // Destroys every portrait under the scroller before rebuilding; without this the new
            // build would add a second set of portraits next to the old ones.
            foreach (BC_Portrait item in CharacterRootScroller.GetComponentsInChildren<BC_Portrait>()) Destroy(item.gameObject);
            // The flag is passed straight through: true lists archived characters too, false hides
            // them.
            StartCoroutine(SetUpSelection(_ShowAllCharacters));
        }

        //<summary>
        // Setup the selection
        // 
        //</summary>
        internal IEnumerator SetUpSelection(Boolean _ShowAllCharacters)
        {
            // The scroller is hidden while portraits are created and laid out, and shown again
            // only after ResizeScroller has placed them.
            CharacterRootScroller.gameObject.SetActive(false);
            // Tracks the portrait made on the previous loop pass, so each new portrait can be
            // linked both ways to its neighbour.
            CS_CharacterPortrait _TempPreviousPortrait = null;
            Sprite _PortraitSprite = null;


            while (GlobalDataInstance.DataIsLoading) yield return null;

            // Filtering and order depend on the sub mode: player level or higher lists every
            // character-type entry, minus archived ones unless the flag is set; lower modes list
            // one entry.
            IOrderedEnumerable<DS_CharacterData> _CharacterList;
            // Only character-type entries are ever listed; other playing character types in the
            // same list are skipped in every branch.
            if (CS_Globals.SubMode >= ___SUBMODE_PLAYER__)
            {
                if (_ShowAllCharacters) _CharacterList = GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Where(s => s.PlayingCharacterType == ENUM_PlayingCharacterType.Character).OrderBy(s => s.DisplayOrder);
                else _CharacterList = GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Where(s => s.PlayingCharacterType == ENUM_PlayingCharacterType.Character && s.Archived.Equals(false)).OrderBy(s => s.DisplayOrder);
            }
            else _CharacterList = GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Where(s => s.PlayingCharacterType == ENUM_PlayingCharacterType.Character).Take(1).OrderBy(s => s.DisplayOrder);


            // Display orders are rewritten from 1 upward in sorted order on the shared data
            // objects. A new character saved with 9999 after two others becomes 3 here. When
            // archived characters are hidden, only the shown ones are renumbered.
            Int32 _DisplayOrder = 1;
            foreach (DS_CharacterData _Character in _CharacterList)
            {
                _Character.DisplayOrder = _DisplayOrder;
                _DisplayOrder++;

                // Look in the Asset Bundle first
                if (!String.IsNullOrEmpty(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                {
                    // Loads the current game set's asset bundle only when it is registered but not
                    // yet loaded, so that UpdatePortraitImage can read sprites from it.
                    if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null) yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                }

                // Portraits are appended to the scroller in the sorted order, which is the order
                // ResizeScroller later uses to place them left to right.
                GameObject _TempGameObject = GameObject.Instantiate(CharacterPrefab, CharacterRootScroller.transform);
                CS_CharacterPortrait _TempPortrait = _TempGameObject.GetComponent<CS_CharacterPortrait>();

                // Builds a doubly linked chain: the first portrait has no previous one, and the
                // last has no next one because no later pass sets it.
                _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                if (_TempPortrait.PreviousPortrait != null) _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;

                _TempPortrait.CharacterData = _Character;
                _TempPortrait.CharacterSelectionController = this;

                // The characters folder pattern is formatted with the game set ID and then char_
                // is swapped for img_, so ID CHAR_BOB looks for IMG_BOB.png in that folder.
                String _ImageFileName = string.Format(__JSON_GAMESET_CHARACTERS__ + _Character.CharacterID + ".png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID).ReplaceIgnoreCase("char_", "img_");
                // The sprite comes back through the callback because a coroutine cannot return a
                // value; the wait ensures _PortraitSprite is set before PopulatePortrait reads it.
                yield return UpdatePortraitImage(_ImageFileName, _TempPortrait, (x) => { _PortraitSprite = x; });
                _TempPortrait.PopulatePortrait(_PortraitSprite);
                _TempPreviousPortrait = _TempPortrait;
            }

            // Every rebuild turns designer mode off and refreshes each portrait's buttons,
            // including portraits built after the user had turned it on.
            SetDesignerMode(false);
            ResizeScroller();
            CharacterRootScroller.gameObject.SetActive(true);
            yield return null;
        }

        //<summary>
        // Update Portrait Image
        // 
        //</summary>
        public IEnumerator UpdatePortraitImage(String _ImageFileName, BC_Portrait _TempPortrait, UnityEngine.Events.UnityAction<Sprite> _PortraitAction)
        {
            // Tries, in order, the image file on disk, the sprite in the game set's asset bundle,
            // and then the template icon, and then repeats the bundle and template fallbacks if
            // the result is still null. The result is passed to _PortraitAction once, at the end,
            // and may be null if every source failed.
            Sprite _PortraitSprite = null;
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
                // Only a portrait loaded from a local file records its file names and is marked
                // rotatable; that flag decides whether designer mode shows the rotate button.
                _TempPortrait.ImageFileName = _ImageFileName;
                // Thumbnail names follow the same pattern with imgtn_ in place of img_, e.g.
                // IMG_BOB.png becomes IMGTN_BOB.png.
                _TempPortrait.ImageFileThumbnailName = _ImageFileName.Replace("img_", "imgtn_");
                _TempPortrait.IsImageRotatable = true;
            }
            else if (!String.IsNullOrEmpty(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
            {
                // Asset bundle sprites are looked up by the file name without its extension, e.g.
                // IMG_BOB for IMG_BOB.png.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(_ImageFileName.FileGetFileNameWithoutExtension());
                yield return _BundleRequest;
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // Not a Unique Character - Now Look at the Base Characters
            else if (!CS_UtilitiesFileIO.FileExists(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
            {
                // Copy from the Asset Bundle just in case it has been deleted
                yield return GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcharactericon", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                // The template icon is copied from the base game set's bundle into the game set's
                // templates folder first, so the file load that follows has a file to read.
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
            }

            // Default Image
            else _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();

            // Just Double Check it was loaded from somewhere
            if (_PortraitSprite == null)
            {
                // Copy from the Asset Bundle just in case it has been deleted
                if (!String.IsNullOrEmpty(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                {
                    // Default Image
                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcharactericon");
                    // This second bundle lookup uses the fixed name newcharactericon rather than
                    // the character's image name.
                    yield return _BundleRequest;
                    if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                }

                // Not a Unique Character - Now Look at the Base Characters
                else if (!CS_UtilitiesFileIO.FileExists(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                {
                    // Copy from the Asset Bundle just in case it has been deleted
                    yield return GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcharactericon", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                    // Same copy-then-load path as the first pass, used when no bundle is
                    // registered and the template icon file is missing.
                    _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                }

                // Default Image
                else _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(__JSON_GAMESET_TEMPLATES__ + @"newcharactericon.png", GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
            }

            // Reports the sprite to the caller once every source has been tried.
            _PortraitAction(_PortraitSprite);
        }

        //<summary>
        // Resize the Scroller
        // 
        //</summary>
        private void ResizeScroller()
        {
            // Gives the scroller a width equal to the sum of the portrait widths; with three
            // portraits of width 200 it becomes 600.
            Single _ScrollerSize = 0;
            // Passing true also places every portrait while the widths are summed.
            _GetTrackHorizontalSizes(out _ScrollerSize, true);
            // The height component of sizeDelta is set to -60, so the scroller is 60 units shorter
            // than its parent's anchored height.
            CharacterRootScroller.sizeDelta = new Vector2(_ScrollerSize, -60.0f);
        }

        //<summary>
        // Get Track Horizontal Sizes
        // 
        //</summary>
        private void _GetTrackHorizontalSizes(out Single _ScrollerSize, Boolean _ReOrder)
        {
            // Walks the portraits in hierarchy order, including inactive ones, adding each width
            // to the total. When _ReOrder is set, it also places each one at the running x offset,
            // so widths of 200 give positions 0, 200 and 400.
            _ScrollerSize = 0.0f;
            Single _HorizontalPosition = 0.0f;
            // Any BC_Portrait under the scroller is counted, not only character portraits.
            BC_Portrait[] _Portraits = CharacterRootScroller.GetComponentsInChildren<BC_Portrait>(true);
            foreach (BC_Portrait _TempPortrait in _Portraits)
            {
                _ScrollerSize += _TempPortrait.PortraitRectTransform.rect.width;

                if (_ReOrder)
                {
                    _TempPortrait.PortraitRectTransform.anchoredPosition = new Vector3(_HorizontalPosition, _TempPortrait.PortraitRectTransform.anchoredPosition.y);
                    // Setting the height delta to zero makes each portrait take the full height of
                    // its anchors.
                    _TempPortrait.PortraitRectTransform.sizeDelta = new Vector2(_TempPortrait.PortraitRectTransform.sizeDelta.x, 0);
                    // The offset is advanced after the portrait is placed, so the first portrait
                    // always starts at x = 0.
                    _HorizontalPosition += _TempPortrait.PortraitRectTransform.rect.width;
                }
            }
        }

        //<summary>
        // Set the Designer Mode
        // 
        //</summary>
        internal void SetDesignerMode(Boolean _SetDesignerMode)
        {
            // Used by SetUpSelection to force a known state after a rebuild; ToggleDesignerMode
            // flips the current state instead.
            IsDesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        //<summary>
        // Toggle the Designer Mode
        // 
        //</summary>
        internal void ToggleDesignerMode()
        {
            // Bound to the designer mode button in Start.
            IsDesignerMode = !IsDesignerMode;
            _SetDesignerModeDisplay();
        }

        //<summary>
        // Set the Designer Mode Display
        // 
        //</summary>
        private void _SetDesignerModeDisplay()
        {
            // Applies the flag to every portrait, including inactive ones, so portraits that are
            // hidden at the moment still follow designer mode.
            CS_CharacterPortrait[] _AllPortraits = CharacterRootScroller.GetComponentsInChildren<CS_CharacterPortrait>(true);
            foreach (CS_CharacterPortrait _Portrait in _AllPortraits)
            {
                _Portrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.DeleteButton.gameObject.SetActive(IsDesignerMode);
                // Duplicating also requires the player sub mode or higher, so in lower modes the
                // duplicate button stays hidden even in designer mode.
                _Portrait.DuplicateButton.gameObject.SetActive(IsDesignerMode && CS_Globals.SubMode >= ___SUBMODE_PLAYER__);
                // The information button is the only one shown outside designer mode, and it is
                // hidden inside it.
                _Portrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _Portrait.ChangeButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                // Rotation is offered only for portraits that UpdatePortraitImage loaded from a
                // local file.
                _Portrait.RotateImageButton.gameObject.SetActive(IsDesignerMode && _Portrait.IsImageRotatable);
            }

            // Adding a character is only possible in designer mode.
            AddCharacter.gameObject.SetActive(IsDesignerMode);
        }


        //<summary>
        // Refresh Characters
        // 
        //</summary>
        internal void RefreshCharacters()
        {
            // Refreshes the screen by reloading the whole scene, which runs Awake and Start again
            // and rebuilds the strip from the global data.
            CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
        }

        //<summary>
        // Remove a Character
        // 
        //</summary>
        internal IEnumerator RemoveCharacter(DS_CharacterData _CharacterData)
        {
            // Delete From the Main File
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.RemoveAll(x => x.CharacterID == _CharacterData.CharacterID);
            // The character is taken out of the list and the header file saved first, so that
            // _IsOtherCharacterFile below tests files only against the characters that remain.
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();

            // Delete the Character File
            String _DestinationFolder = string.Format(__JSON_GAMESET_CHARACTERS__,
                        CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            // Deletes the character's own JSON file, portrait, thumbnail, both meta files and its
            // notes folder, each only if it exists, so a character without a portrait is removed
            // without error.
            String _TargetFile = string.Format("{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID, ".json");
            if (CS_UtilitiesFileIO.FileExists(_TargetFile)) CS_UtilitiesFileIO.FileDelete(_TargetFile);

            // Delete a Potential Portrait File
            _TargetFile = string.Format("{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "img_"), ".png");
            if (CS_UtilitiesFileIO.FileExists(_TargetFile)) CS_UtilitiesFileIO.FileDelete(_TargetFile);

            // Delete a Potential Portrait FileThumbnail
            _TargetFile = string.Format("{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "imgtn_"), ".png");
            if (CS_UtilitiesFileIO.FileExists(_TargetFile)) CS_UtilitiesFileIO.FileDelete(_TargetFile);

            // Delete the Potential Portrait File Meta
            _TargetFile = string.Format("{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "img_"), ".meta");
            if (CS_UtilitiesFileIO.FileExists(_TargetFile)) CS_UtilitiesFileIO.FileDelete(_TargetFile);

            // Delete a Potential Portrait FileThumbnail Meta
            _TargetFile = string.Format("{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "imgtn_"), ".meta");
            if (CS_UtilitiesFileIO.FileExists(_TargetFile)) CS_UtilitiesFileIO.FileDelete(_TargetFile);

            // Delete the Character Folder (and all notes)
            _TargetFile = string.Format(@"{0}{1}", _DestinationFolder, _CharacterData.CharacterID);
            // The folder is deleted with its contents, since the second argument is true.
            if (CS_UtilitiesFileIO.DirectoryExists(_TargetFile)) CS_UtilitiesFileIO.DirectoryDelete(_TargetFile, true);

            // Scrub Any After Game Set and Character files as well as the images folder
            String _SearchFolder = string.Format("{0}{1}{2}", string.Format(__JSON_GAMESET_CHARACTERS__,
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), _CharacterData.CharacterID, ".json");
            // Matches are gathered first and deleted in a second pass.
            List<String> _FilesToDelete = new List<string>();
            List<String> _DirectoriesToDelete = new List<string>();

            // Check the Character Files
            if (CS_UtilitiesFileIO.DirectoryExists(string.Format(__JSON_GAMESET_CHARACTERS__,
                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
            {
                // The pattern is built from the ID without its char_ prefix. For CHAR_BOB it is
                // *_BOB.*, which would also match CHAR_JIM_BOB.json, so any file that is the main
                // or portrait file of a remaining character is kept.
                foreach (String _TempFile in CS_UtilitiesFileIO.FileGetAll(string.Format(__JSON_GAMESET_CHARACTERS__,
                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), "*_" + _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "") + ".*")) if (!_IsOtherCharacterFile(_TempFile)) _FilesToDelete.Add(_TempFile);
                // Shape and polymorph files for the character are added without the
                // remaining-character check.
                foreach (String _TempFile in CS_UtilitiesFileIO.FileGetAll(string.Format(__JSON_GAMESET_CHARACTERS__,
                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), "*_" + _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "") + "_(SHAPE)_*.*")) _FilesToDelete.Add(_TempFile);
                foreach (String _TempFile in CS_UtilitiesFileIO.FileGetAll(string.Format(__JSON_GAMESET_CHARACTERS__,
                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID), "*_" + _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "") + "_(POLYMORPH)*.*")) _FilesToDelete.Add(_TempFile);
            }

            // Check the Character Folders
            if (CS_UtilitiesFileIO.DirectoryExists(string.Format(__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CharacterData.CharacterID)))
            {
                // Collects every file in the character's images folder; the loop below deletes
                // them one by one.
                foreach (String _TempImage in CS_UtilitiesFileIO.FileGetAll(string.Format(__JSON_GAMESET_CHARACTERIMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CharacterData.CharacterID))) _DirectoriesToDelete.Add(_TempImage);
            }

            // Loop Through and Delete the files to delete
            for (Int32 _Index = 0; _Index < _FilesToDelete.Count; _Index++) CS_UtilitiesFileIO.FileDelete(_FilesToDelete[_Index]);

            // Loop Through and Delete the directories to delete
            for (Int32 _Index = 0; _Index < _DirectoriesToDelete.Count; _Index++) CS_UtilitiesFileIO.FileDelete(_DirectoriesToDelete[_Index]);

            // Reloads the header data from disk after the deletions, before the file system is
            // reindexed.
            CS_GlobalData.GlobalDataInstance.CharactersData.LoadJSON();

            // Quick Re-Sort on the JSON Data
            yield return ReindexGameSetAndCharacterFileSystem();

            // Refresh
            RefreshCharacters();
            // RefreshCharacters has already reloaded the scene by this point.
            yield return null;
        }

        //<summary>
        // Is the file the main file or portrait of a remaining character
        // 
        //</summary>
        private static Boolean _IsOtherCharacterFile(String _FileName)
        {
            // Compares the file name without its extension, ignoring case, against each
            // character's ID and its img_ and imgtn_ forms. IMG_JIM_BOB.png matches the character
            // CHAR_JIM_BOB and so is kept.
            String _Name = Path.GetFileNameWithoutExtension(_FileName);
            return GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Any(c =>
                _Name.Equals(c.CharacterID, StringComparison.OrdinalIgnoreCase) ||
                _Name.Equals(c.CharacterID.ReplaceIgnoreCase("char_", "img_"), StringComparison.OrdinalIgnoreCase) ||
                _Name.Equals(c.CharacterID.ReplaceIgnoreCase("char_", "imgtn_"), StringComparison.OrdinalIgnoreCase));
        }

        //<summary>
        // Change the Character
        // 
        //</summary>
        internal IEnumerator ChangeCharacter(DS_CharacterData _CharacterData)
        {
            // Waits for the character's data to load before marking it active and opening the
            // creator scene, so the creator finds it ready; unlike LoadCharacter, no busy rotator
            // is shown.
            yield return GlobalDataInstance.LoadCharacterData(_CharacterData.CharacterID, _CharacterData.CharacterName);
            GlobalDataInstance.ActiveCharacterNPCInList = _CharacterData;
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterCreator", LoaderType.FadeIn, ENUM_FadeSpeed.Fast, true);
        }

        //<summary>
        // Add New Character
        // 
        //</summary>
        private void AddNewCharacter()
        {
            // The dialog is parented to the game dialog controller. It stays open after a blank
            // entry and is destroyed on a valid submit or on cancel.
            CS_AddNewWithID _NewCharacter = GameObject.Instantiate(AddNewDialogPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_AddNewWithID>();
            _NewCharacter.GetNewEntry("New Character Setup", CS_AddNewWithID.ENUM_EntryType.Character, (_ID, _Name, _Notes) =>
            {
                // Both ID and name are required; notes may be empty.
                if (!String.IsNullOrEmpty(_ID) && !String.IsNullOrEmpty(_Name))
                {
                    // Checks for duplicates happen later, in _MakeTheNewCharacter, so the dialog
                    // is already gone when a duplicate ID or name is reported.
                    StartCoroutine(_MakeTheNewCharacter(_ID, _Name, _Notes));
                    GameObject.Destroy(_NewCharacter.gameObject);
                }
                else CS_DialogModule.DialogController.DisplayInformationBox("Character Name and ID cannot be blank");
            },
                                () =>
                                {
                                    GameObject.Destroy(_NewCharacter.gameObject);
                                });
        }

        //<summary>
        // Make the New Character
        // 
        //</summary>
        private IEnumerator _MakeTheNewCharacter(String _DestinationID, String _NewName, String _NewNotes)
        {
            // Check if the name already exists before here
            _DestinationID = ("char_" + _DestinationID.Trim()).ToUpper();

            // Check to see if it has already been duplicated - Stop it if so
            String _DestinationFolder = string.Format(__JSON_GAMESET_CHARACTERS__, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);
            // The ID is trimmed, prefixed and upper-cased first, so an entry of " bob " is stored
            // as CHAR_BOB and its file is CHAR_BOB.json. A file with that name already on disk
            // stops creation.
            String _DestinationFile = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID, ".json");
            if (CS_UtilitiesFileIO.FileExists(_DestinationFile))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Character ID already exists on your device");
                yield break;
            }

            // Check for case insensitive duplicate names
            foreach (DS_CharacterData _OtherCharacters in GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData)
            {
                // IDs and names are compared against every entry in the list, ignoring case,
                // whatever the entry's type.
                if (_OtherCharacters.CharacterID.Equals(_DestinationID, StringComparison.OrdinalIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("There is already a character with this ID in this game set");
                    yield break;
                }
                if (_OtherCharacters.CharacterName.Equals(_NewName, StringComparison.OrdinalIgnoreCase))
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("There is already a character with this NAME in this game set");
                    yield break;
                }
            }


            // Check the Asset Bundle - Otherwise use the user resources - if not make a default
            yield return CS_UtilitiesModule.GetNewTextTemplate(GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcharacterjson",
                                                                _DestinationFolder, _DestinationID, ".json",
                                                                true);


            // Add the new entry to the character tab
            DS_CharacterSingleJSON _CurrentCharacterHeaderRecord = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID, ".json")));
            // The template file is created on disk by the step above and read back here, so its
            // contents provide every field the three lines below leave unchanged.
            _CurrentCharacterHeaderRecord.CharacterSingleData.CharacterID = _DestinationID;
            _CurrentCharacterHeaderRecord.CharacterSingleData.CharacterName = _NewName;
            _CurrentCharacterHeaderRecord.CharacterSingleData.PersonalDetails.RoleplayNotes = _NewNotes;


            // Add the already rebuilt character series
            DS_CharacterData _CurrentCharacterRecord = _CurrentCharacterHeaderRecord.CharacterSingleData;
            // 9999 sorts the new character after the others until the next SetUpSelection
            // renumbers the list.
            _CurrentCharacterRecord.DisplayOrder = 9999;
            // The record is added to the in-memory list before the headers are saved, so SaveJSON
            // writes it out together with the others.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Add(_CurrentCharacterRecord);


            // Save the Character File
            CS_UtilitiesFileIO.FileWriteAllText(string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID, ".json"), JsonUtility.ToJson(_CurrentCharacterHeaderRecord, true));


            // save the headers
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            // The lookup is rebuilt after the list grows; code that reads the lookup rather than
            // the list would not see the new entry otherwise.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();


            // Determine if you need to open the new character
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Open New Character", "Do you want to open the new character: " + _NewName);
            // Closing reloads the scene so the new portrait shows; opening goes straight to the
            // character sheet through LoadCharacter.
            _ModelDetails.Button1Details = new EventButtonDetails("Close", () => { RefreshCharacters(); });
            _ModelDetails.Button2Details = new EventButtonDetails("Open Character", () => { StartCoroutine(LoadCharacter(_CurrentCharacterRecord)); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);

            yield break;
        }

        //<summary>
        // Add New Duplicate Character
        // 
        //</summary>
        internal void AddNewDuplicateCharacter(DS_CharacterData _CharacterData)
        {
            // Same dialog flow as AddNewCharacter, with the title naming the character being
            // copied.
            CS_AddNewWithID _NewCharacter = GameObject.Instantiate(AddNewDialogPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_AddNewWithID>();
            _NewCharacter.GetNewEntry(String.Format("Duplicating \"{0}\"", _CharacterData.CharacterName), CS_AddNewWithID.ENUM_EntryType.Character, (_ID, _Name, _Notes) =>
            {
                if (!String.IsNullOrEmpty(_ID) && !String.IsNullOrEmpty(_Name))
                {
                    // The source record is captured by the lambda and passed to the coroutine
                    // together with the entered ID, name and notes.
                    StartCoroutine(_MakeTheDuplicate(_CharacterData, _ID, _Name, _Notes));
                    GameObject.Destroy(_NewCharacter.gameObject);
                }
                else CS_DialogModule.DialogController.DisplayInformationBox("Character Name and ID cannot be blank");
            },
                                () =>
                                {
                                    GameObject.Destroy(_NewCharacter.gameObject);
                                });
        }

        //<summary>
        // Make the duplicate
        // 
        //</summary>
        private IEnumerator _MakeTheDuplicate(DS_CharacterData _CharacterData, String _DestinationID, String _NewName, String _NewNotes)
        {
            // Normalised the same way as in _MakeTheNewCharacter, e.g. " bob " becomes CHAR_BOB.
            _DestinationID = ("char_" + _DestinationID.Trim()).ToUpper();

            String _DestinationFolder = string.Format(__JSON_GAMESET_CHARACTERS__, GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID);

            // Copy the character file to the user folder
            String _FileToDuplicate = string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID, ".json");
            String _FileDestination = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID, ".json");
            // Stops if the source JSON file is missing or the target JSON file already exists.
            // Unlike _MakeTheNewCharacter, the ID and name are not checked against the loaded
            // list.
            if (!CS_UtilitiesFileIO.FileExists(_FileToDuplicate))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("The main Character File to duplicate doesn't seem to exist");
                yield break;
            }

            if (CS_UtilitiesFileIO.FileExists(_FileDestination))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Character already exists on your device");
                yield break;
            }

            // Copy Reference Profiles
            if (CS_UtilitiesFileIO.FileExists(_FileToDuplicate)) CS_UtilitiesFileIO.FileCopy(_FileToDuplicate, _FileDestination, true);

            // Copy the main Graphic
            _FileToDuplicate = string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "img_"), ".png");
            _FileDestination = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID.ReplaceIgnoreCase("char_", "img_"), ".png");
            // Each image and meta file is copied only if it exists, with the img_ or imgtn_ prefix
            // swapped in for the new ID, e.g. IMG_BOB.png copied to IMG_SAM.png.
            if (CS_UtilitiesFileIO.FileExists(_FileToDuplicate)) CS_UtilitiesFileIO.FileCopy(_FileToDuplicate, _FileDestination, true);

            // Copy a Graphic Thumbnail
            _FileToDuplicate = string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "imgtn_"), ".png");
            _FileDestination = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID.ReplaceIgnoreCase("char_", "imgtn_"), ".png");
            if (CS_UtilitiesFileIO.FileExists(_FileToDuplicate)) CS_UtilitiesFileIO.FileCopy(_FileToDuplicate, _FileDestination, true);

            // Copy the main Graphic Meta
            _FileToDuplicate = string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "img_"), ".meta");
            _FileDestination = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID.ReplaceIgnoreCase("char_", "img_"), ".meta");
            if (CS_UtilitiesFileIO.FileExists(_FileToDuplicate)) CS_UtilitiesFileIO.FileCopy(_FileToDuplicate, _FileDestination, true);

            // Copy a Graphic Thumbnail Meta
            _FileToDuplicate = string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID.ReplaceIgnoreCase("char_", "imgtn_"), ".meta");
            _FileDestination = string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID.ReplaceIgnoreCase("char_", "imgtn_"), ".meta");
            if (CS_UtilitiesFileIO.FileExists(_FileToDuplicate)) CS_UtilitiesFileIO.FileCopy(_FileToDuplicate, _FileDestination, true);


            // Now make the record - fix the ID, Name and notes
            DS_CharacterSingleJSON _CurrentCharacterHeaderRecord = JsonUtility.FromJson<DS_CharacterSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format(@"{0}{1}{2}", _DestinationFolder, _CharacterData.CharacterID, ".json")));
            // Reads the source character's JSON, then overwrites the ID, name and notes; the
            // result is written over the copy made above.
            _CurrentCharacterHeaderRecord.CharacterSingleData.CharacterID = _DestinationID;
            _CurrentCharacterHeaderRecord.CharacterSingleData.CharacterName = _NewName;
            _CurrentCharacterHeaderRecord.CharacterSingleData.PersonalDetails.RoleplayNotes = _NewNotes;


            // Add the new entry to the character tab
            DS_CharacterData _CurrentCharacterRecord = _CurrentCharacterHeaderRecord.CharacterSingleData;
            // As for new characters, 9999 places the copy last until SetUpSelection renumbers the
            // list.
            _CurrentCharacterRecord.DisplayOrder = 9999;
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Add(_CurrentCharacterRecord);


            // Save the Character File
            CS_UtilitiesFileIO.FileWriteAllText(string.Format(@"{0}{1}{2}", _DestinationFolder, _DestinationID, ".json"), JsonUtility.ToJson(_CurrentCharacterHeaderRecord, true));


            // save the headers
            CS_GlobalData.GlobalDataInstance.CharactersData.SaveJSON();
            // Keeps the lookup in step with the enlarged list, as in _MakeTheNewCharacter.
            CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.RebuildLookup();


            // Determine if you need to open the new character
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Open Duplicated Character", "Do you want to open the new duplicated character: " + _NewName);
            // Same close-or-open choice as for a new character.
            _ModelDetails.Button1Details = new EventButtonDetails("Close", () => { RefreshCharacters(); });
            _ModelDetails.Button2Details = new EventButtonDetails("Open Character", () => { StartCoroutine(LoadCharacter(_CurrentCharacterRecord)); });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
            yield break;
        }

        //<summary>
        // Get the Information about the Character
        // 
        //</summary>
        internal void InformationCharacter(DS_CharacterData _CharacterData)
        {
            // The true argument and the character record go to the viewer; its callback reloads
            // this scene.
            CharacterViewer.OpenViewer(true, _CharacterData, () => { RefreshCharacters(); });
        }

        //<summary>
        // Search for Characters
        // 
        //</summary>
        private void SearchCharacters()
        {
            // Lists every entry in the character list, of any type and archived or not, sorted by
            // name, with the record itself kept in Data for the selection callback.
            List<GenericMultiSelect> _CharacterType = GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData.Select(
                                                                                            _Characters => new GenericMultiSelect()
                                                                                            {
                                                                                                ID = _Characters.CharacterID,
                                                                                                Title = _Characters.CharacterName,
                                                                                                Description = "",
                                                                                                Data = _Characters
                                                                                            }).OrderBy(x => x.Title).ToList();

            ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>> _ModelDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Character Compendium", "Character Compendium");
            // Closing does nothing.
            _ModelDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Close", (_) => { });
            _ModelDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<GenericMultiSelect>>>("Select Character", (x) =>
            {
                // Only the first selected entry is opened, and an empty selection is ignored.
                if (x != null && x.Count > 0)
                {
                    StartCoroutine(LoadCharacter(x[0].Data as DS_CharacterData));
                }
            });
            // The character list is passed in for display together with the two button handlers.
            CS_DialogGameModule.DialogController.GenericMultiSelectDialog(_ModelDetails, _CharacterType);
        }
        /// <summary>
        /// Opens a character on the character sheet. A busy rotator is shown while the data loads
        /// and hidden before the scene change, and the record is marked active only after loading
        /// finishes.
        /// </summary>
        private IEnumerator LoadCharacter(DS_CharacterData _CharacterData)
        {
            // Busy Rotator
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("");

            // Loads by ID and name and waits until loading is done.
            yield return GlobalDataInstance.LoadCharacterData(_CharacterData.CharacterID, _CharacterData.CharacterName);
            GlobalDataInstance.ActiveCharacterNPCInList = _CharacterData;

            // Cancel the Busy rotator
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
            // The sheet scene is loaded only after the data and active record are in place.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSheet", LoaderType.FadeIn, ENUM_FadeSpeed.Fast, true);
        }

    }

}
