/*
 * Drives the campaign chapter selection screen. It waits for the global data to finish loading,
 * then builds a horizontal strip of chapter portraits from the chapter records, sorted by
 * DisplayOrder. The strip switches between a browsing mode and a designer mode that shows the
 * editing buttons. SetUpSelection is the one rebuild path: adding, duplicating, changing, removing
 * and viewing a chapter each finish by restarting it as a coroutine, and its flags decide whether
 * old portraits are destroyed and where the scroll lands. Portrait images come from
 * UpdatePortraitImage, which tries a file, then the campaign bundle, then a default icon. The
 * horizontal scroll position is kept in the shared game state so a rebuild or a later visit can
 * return to it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// This is the Controller for the Campaign Chapter Selection Screen. This screen is the first 'step' in the selection
    /// of a GameSet.
    /// </summary>
    public class CS_CampaignChapterSelectionController : BC_UGMInGameNetworkReceiver
    {
        #region Public And Serialized Variables

        #region Controller

        /// <summary>
        /// Scene references set in the Unity inspector; the code below uses them without null
        /// checks, so each one must be assigned.
        /// </summary>
        [Header("Controller")]
        [SerializeField] private Button BackToPlayerMenuButton = null;
        [SerializeField] private Button DesignerModeButton = null;
        [SerializeField] private Button ChangeViewButton = null;
        [SerializeField] private Button AddCampaignChapter = null;
        [SerializeField] private CS_TMPThemeable ChapterTitle = null;
        [SerializeField] private CS_TMPThemeable ChapterSubTitle = null;
        [SerializeField] private ScrollRect SelectionScrollRect = null;
        /// <summary>
        /// Opened read-only by InformationCampaignChapter and editable by ChangeCampaignChapter; in
        /// both cases its close callback rebuilds the strip.
        /// </summary>
        [SerializeField] private CS_CampaignChapterViewer CampaignChapterViewer = null;

        #endregion

        #region Population

        [Header("Population")]
        [SerializeField] private GameObject CampaignChapterPrefab = null;
        /// <summary>
        /// Parent of every portrait and the scroll content; ResizeScroller sets its width to the
        /// total width of the portraits.
        /// </summary>
        [SerializeField] private RectTransform CampaignChapterRootScroller = null;

        #endregion

        #endregion

        #region Private Variables

        /// <summary>
        /// Starts false, is set from the SetUpSelection flags on each rebuild and flipped by the
        /// designer button; _SetDesignerModeDisplay reads it to show or hide the portrait buttons.
        /// </summary>
        private bool IsDesignerMode = false;

        #endregion

        #region Main Loop Methods

        /// <summary>
        /// Just reset states.
        /// </summary>
        private void Awake()
        {
            // Done in Awake so the game state reset and the character sheet mode are in place
            // before the Start coroutine begins.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignChapter);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        /// <summary>
        /// Waits for the data to finish loading, then sets up the screen.
        /// </summary>
        private IEnumerator Start()
        {
            // Polls once per frame; nothing on this screen is built until DataIsLoading turns
            // false.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading) { yield return null; }
            
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting the Chapter",
                "Being GM", "ugm", "The UGM",
                "ugm", "The UGM");
            
            //
            // Set up the chapter portraits and the titles
            yield return SetUpSelection(false, false, false);
            // Builds the title from the campaign name in quotes and the chapter header, e.g. name
            // Ashfall and header Chapters give "Ashfall" Chapters.
            ChapterTitle.SetText(string.Format("\"{0}\" {1}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignName, 
                CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.ChapterHeader));
            ChapterSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.ChapterSubHeader);
            // Runs only after the strip and titles are set, using no scene name and the FadeOut
            // loader type.
            CS_SceneLoader.SceneLoaderInstance.LoadScene(string.Empty, CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            
            //
            // Set up our UI Events, only done once
            BackToPlayerMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu();} );
            // The button listeners are added here only, after the first build, so SetUpSelection
            // reruns never add duplicate handlers.
            DesignerModeButton.onClick.AddListener(delegate { ToggleDesignerMode();} );
            ChangeViewButton.onClick.AddListener(delegate
            {
                // The map mode flag and the scroll position are written into the shared game state
                // before the scene changes, because this object is gone after the load.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode = true;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            } );
            AddCampaignChapter.onClick.AddListener(delegate { AddNewCampaignChapter();} );
        }

        /// <summary>
        /// Respond to Key Presses...
        /// </summary>
        private void Update()
        {
            // Both branches test GetKeyDown on Escape, so a single press either closes an open
            // help screen or leaves this screen, never both.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen) SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen) CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        /// <summary>
        /// We are overriding the method from the base class...
        /// </summary>
        protected override void OnDisconnect()
        {
            // The game state is saved before the disconnect handling sends the player to the main
            // menu scene.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null, true);
        }
        
        #endregion

        #region UI  Methods
        
        /// <summary>
        /// Go Back to the previous screen, the Campaign Menu.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            //
            // Store our horizontal scroll position...
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
            // Saving after storing the scroll lets a later visit restore the strip to this spot
            // through CurrentCampaignChapterScrollPos.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            //
            // Load the scene...
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
        
        #endregion

        #region Internal Methods

        /// <summary>
        /// This method populates the page with all the chapters in display order. It is separate so it can be repopulated
        /// later on by the player.
        /// </summary>
        /// <param name="_DeleteExisting"></param>
        /// <param name="_AddingChapter"></param>
        /// <param name="_ChangingOrRemovingChapter"></param>
        internal IEnumerator SetUpSelection(bool _DeleteExisting, bool _AddingChapter, bool _ChangingOrRemovingChapter)
        {
            // Captures the live scroll before tearing down, so the rebuild's final step restores
            // it; e.g. 0.4 before a delete is set back to 0.4, which is relative to the new,
            // narrower content width.
            if (_ChangingOrRemovingChapter) CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollPos = SelectionScrollRect.horizontalNormalizedPosition; 
            
            CS_CampaignChapterPortrait _TempPortrait;
            CS_CampaignChapterPortrait _TempPreviousPortrait;
            Sprite _PortraitSprite;
            GameObject _TempGameObject;

            //
            // Do we need to delete the existing stuff?
            if (_DeleteExisting)
            {
                //
                // Destroy any existing! 
                BC_Portrait[] _ExistingGOs = CampaignChapterRootScroller.transform.GetComponentsInChildren<BC_Portrait>(true);
                // Unity's Destroy is deferred to the end of the frame, so the old portraits stay
                // children of the root until then.
                for (int i = _ExistingGOs.Length - 1; i >= 0; i--)
                {
                    Destroy(_ExistingGOs[i].gameObject);
                }
            }

            //
            // Hide the list while we populate the GameObjects...
            CampaignChapterRootScroller.gameObject.SetActive(false);
            
            //
            // Begin in the first position of the scroller.
            _TempPortrait = null;
            _TempPreviousPortrait = null;
            _PortraitSprite = null;
            // Display orders are renumbered from 1 in sorted order, e.g. stored values 2, 5 and
            // 9999 become 1, 2 and 3; the change stays in memory because nothing here saves it.
            int _DisplayOrder = 1;

            // LINQ OrderBy is a stable sort, so chapters with equal DisplayOrder keep their list
            // order. It buffers the whole source before yielding, so renumbering inside the loop
            // does not change the order.
            foreach (DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapter 
                     in CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(s => s.DisplayOrder))
            {
                //
                // Renumber the display order as we go...
                _CampaignChapter.DisplayOrder = _DisplayOrder;
                _DisplayOrder++;
                //
                // First, we need to download the Bundle the Image will come from if needed
                _PortraitSprite = null;
                // If a chapter names a bundle that is registered but not yet loaded, the bundle is
                // loaded before its portrait is built; unregistered or empty bundle IDs are
                // skipped.
                if (!string.IsNullOrEmpty(_CampaignChapter.BundleID))
                {
                    if (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_CampaignChapter.BundleID) && CS_GlobalBundles.LoadedAssetBundles[_CampaignChapter.BundleID].LoadedAssetBundle == null)
                    {
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_CampaignChapter.BundleID);
                    }
                }
                //
                // Set up the display...
                _TempGameObject = Instantiate(CampaignChapterPrefab, CampaignChapterRootScroller.transform);
                // Returns null if the prefab lacks the component, and the next lines would then
                // throw.
                _TempPortrait = _TempGameObject.GetComponent<CS_CampaignChapterPortrait>();
                // Links neighbours in both directions as they are created; the first portrait gets
                // a null PreviousPortrait, and the last one is never given a NextPortrait here.
                _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                if (_TempPortrait.PreviousPortrait != null) _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;
                _TempPortrait.CampaignChapterData = _CampaignChapter;
                _TempPortrait.CampaignChapterSelectionController = this;
                // The chapter part is appended before string.Format fills the constant's
                // placeholders with the game set and campaign IDs, so the path ends in chap_ plus
                // the ChapterID, e.g. chap_7.png.
                string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_"
                    + _CampaignChapter.ChapterID + ".png",
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
                // The callback writes into the local _PortraitSprite, which is reset for each
                // chapter. UpdatePortraitImage also sets ImageFileName and IsImageRotatable on the
                // portrait.
                yield return UpdatePortraitImage(_ImageFileName, _TempPortrait, delegate (Sprite x) { _PortraitSprite = x; });
                _TempPortrait.PopulatePortrait(_PortraitSprite, SelectionScrollRect);
                _TempPreviousPortrait = _TempPortrait;
            }
            
            //
            // Set the correct display object modes...
            SetDesignerMode(_AddingChapter || _ChangingOrRemovingChapter);
            
            //
            // Resize the scroll area BEFORE scroll positioning
            ResizeScroller();

            //
            // Reposition the scroller depending on if we added a new chapter...
            if (_AddingChapter) SelectionScrollRect.horizontalNormalizedPosition = 1f;
            else SelectionScrollRect.horizontalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollPos; 

            //
            // Bring everything back up...
            CampaignChapterRootScroller.gameObject.SetActive(true);
            // Before this point the designer mode was set from the flags, and the scroll was
            // positioned after ResizeScroller because the normalized value depends on the content
            // width; adding jumps to 1, the far right, where the new chapter is placed. The root
            // is then shown again and one more frame is yielded.
            yield return null;
        }

        /// <summary>
        /// Finds an image through a fallback chain: a file on disk, then a same-named sprite in the
        /// campaign bundle, then a newcampaignicon from the game set bundle or the templates
        /// folder. It reports the result through _PortraitAction, which may receive null if every
        /// source fails.
        /// </summary>
        public IEnumerator UpdatePortraitImage(string _ImageFileName, BC_Portrait _TempPortrait, UnityAction<Sprite> _PortraitAction)
        {
            AssetBundleRequest _BundleRequest;
            Sprite _PortraitSprite = null;

            //
            // Load in the portrait for this CampaignChapter from its file...
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                // Only images read from a file are marked rotatable and have their path recorded,
                // so images from bundles and default icons never show the rotate button.
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.IsImageRotatable = true;
            }
            else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
            {
                //
                // Ok, no file, but it might be in our Campaign bundle if there is one...
                _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                yield return _BundleRequest;
                // The as cast yields null when the asset is missing or not a Sprite, which sends
                // control into the default-icon branch below.
                if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            //
            // If we still dont have an Image, we will get the default or create one and load it.
            if (_PortraitSprite == null)
            {
                //
                // Ok, final thing to check is if this is a DLC package, then their default Image is in the bundle...
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) 
                    && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                {
                    // Repeats the outer test and also checks for an unloaded bundle, so the game
                    // set bundle is loaded on demand before its icon is requested.
                    if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)
                        && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)
                        && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                    {
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                    }

                    // The default icon is looked up in the bundle by the fixed asset name
                    // newcampaignicon.
                    _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcampaignicon");
                    yield return _BundleRequest;
                    if (_BundleRequest != null) _PortraitSprite = _BundleRequest.asset as Sprite;
                }
                else
                {
                    // The templates path is formatted with the current game set ID, so each game
                    // set has its own copy of the default icon.
                    if (!CS_UtilitiesFileIO.FileExists(string.Format(
                            CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png",
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                    {
                        //
                        // Well, we dont have a file on drive, so we have to make one from the base Bundle and save it to this DLCs template area
                        yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcampaignicon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                        // The copy writes newcampaignicon.png from the base game set's bundle into
                        // this game set's templates folder, so later calls find the file and take
                        // the else branch.
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                    else
                    {
                        _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(
                            CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png",
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                    }
                }
            }

            // Invoked exactly once per call, whichever branch supplied the sprite.
            _PortraitAction.Invoke(_PortraitSprite);
        }

        /// <summary>
        /// Sets the content width to the total width of all portraits, with a fixed sizeDelta
        /// height of -60, e.g. three portraits 300 wide give (900, -60).
        /// </summary>
        private void ResizeScroller()
        {
            float _NewSize = _GetTrackHorizontalSizes(true);
            CampaignChapterRootScroller.sizeDelta = new Vector2(_NewSize, -60f);
        }
 
        /// <summary>
        /// Sums the widths of all portraits, inactive ones included, in hierarchy order, which is
        /// creation order and so display order. With _ReOrder it also lays them out left to right
        /// and sets each sizeDelta height to 0.
        /// </summary>
        private float _GetTrackHorizontalSizes(bool _ReOrder)
        {
            float _SizeCounter = 0f;
            float _NewAnchorPos = 0f;
            foreach (BC_Portrait _UpdatedPortrait in CampaignChapterRootScroller.GetComponentsInChildren<BC_Portrait>(true))
            {
                _SizeCounter += _UpdatedPortrait.PortraitRectTransform.rect.width;
                if (_ReOrder)
                {
                    _UpdatedPortrait.PortraitRectTransform.anchoredPosition = new Vector3(_NewAnchorPos, _UpdatedPortrait.PortraitRectTransform.anchoredPosition.y);
                    _UpdatedPortrait.PortraitRectTransform.sizeDelta = new Vector2(_UpdatedPortrait.PortraitRectTransform.sizeDelta.x, 0);
                    // The offset grows after each placement, so each portrait starts where the
                    // previous one ends, e.g. widths 300, 300 and 250 give x positions 0, 300 and
                    // 600.
                    _NewAnchorPos += _UpdatedPortrait.PortraitRectTransform.rect.width;
                }
            }
            return _SizeCounter;
        }  

        /// <summary>
        /// Forces a mode; SetUpSelection uses this on every rebuild, while ToggleDesignerMode
        /// serves the designer button.
        /// </summary>
        internal void SetDesignerMode(bool _SetDesignerMode)
        {
            IsDesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        internal void ToggleDesignerMode()
        {
            IsDesignerMode = !IsDesignerMode;
            _SetDesignerModeDisplay();
        }
        
        private void _SetDesignerModeDisplay()
        {
            // GetComponentsInChildren with true includes inactive objects, so the portraits just
            // built get their buttons set even while SetUpSelection has the root hidden.
            foreach (BC_Portrait _UpdatedPortrait in CampaignChapterRootScroller.GetComponentsInChildren<BC_Portrait>(true))
            {
                _UpdatedPortrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                _UpdatedPortrait.DeleteButton.gameObject.SetActive(IsDesignerMode);
                _UpdatedPortrait.DuplicateButton.gameObject.SetActive(IsDesignerMode);
                _UpdatedPortrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _UpdatedPortrait.ChangeButton.gameObject.SetActive(IsDesignerMode);
                _UpdatedPortrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                // Needs both designer mode and an image that came from a file.
                _UpdatedPortrait.RotateImageButton.gameObject.SetActive(IsDesignerMode && _UpdatedPortrait.IsImageRotatable);
            }
            // New chapters can only be added from designer mode.
            AddCampaignChapter.gameObject.SetActive(IsDesignerMode);
        }

        /// <summary>
        /// Deletes every chapter, location and area record that carries this ChapterID, duplicates
        /// included, and saves each store before any reload.
        /// </summary>
        internal void RemoveCampaignChapter(DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData)
        {
            //
            // OK, Removal time... remove the chapter along with its locations and areas...
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.RemoveAll(x => x.ChapterID == _CampaignChapterData.ChapterID);
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
            
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.RemoveAll(x => x.ChapterID == _CampaignChapterData.ChapterID);
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.RemoveAll(x => x.ChapterID == _CampaignChapterData.ChapterID);
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            
            // Each store is read back from disk after all three saves, before validation and the
            // rebuild run.
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.LoadJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.LoadJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.LoadJSON();
            
            //
            // Validate the chapter files and records, then rebuild the display...
            StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignChaptersData.ValidateAllChapterFilesAndRecords(_CampaignChapterData, delegate
            {
                // Rebuilt with the change flag, so the scroll is kept and designer mode stays on.
                StartCoroutine(SetUpSelection(true, false, true));
            }));
        }

        internal void ChangeCampaignChapter(DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData)
        {
            // Passing false opens the viewer for editing; the rebuild runs only when the viewer
            // invokes the callback.
            CampaignChapterViewer.OpenViewer(false, _CampaignChapterData, delegate
            {
                StartCoroutine(SetUpSelection(true, false, true));
            });
        }

        internal void AddNewCampaignChapter()
        {
            // Tiers are compared as ordered values, so any SubMode below the GM constant gets the
            // notice and no prompt.
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER", 0f);
            }
            else
            {
                //
                // Ok, ask for name first...
                ModalPanelDetails _NameSetup = new ModalPanelDetails("Select a new Campaign Chapter Name", string.Empty);
                _NameSetup.Button1Details = new EventButtonDetails("Cancel", delegate { });
                // Cancel does nothing; the second delegate receives the typed text, and empty or
                // whitespace-only names are refused with a notice.
                _NameSetup.Button2Details = new EventButtonDetails("Set New Name", delegate { }, 
                delegate (string x2)
                {
                    string _NewName = x2;
                    if (!string.IsNullOrWhiteSpace(x2))
                    {
                        _MakeTheNewCampaignChapter(_NewName);
                    }
                    else
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name", 0f);
                    }
                });

                //
                // Get the new name...
                CS_DialogModule.DialogController.GetInput(_NameSetup, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            }
        }

        private void _MakeTheNewCampaignChapter(string _NewName)
        {
            // Only the name comes from the user; the status, card type, ID, map label,
            // coordinates, size and order are all given fixed starting values.
            DS_CampaignChapterJSON.DS_CampaignChapterData _NewCampaignChapter = new DS_CampaignChapterJSON.DS_CampaignChapterData();
            _NewCampaignChapter.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewCampaignChapter.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;
            _NewCampaignChapter.ChapterID = CS_GlobalData.GlobalDataInstance.CampaignSingleData.GetNextChapterID();
            //
            // New CampaignChapters have basic details set up, the only thing up to the UGM to start with is NAME
            _NewCampaignChapter.Name = _NewName;
            _NewCampaignChapter.MapLabel = _NewCampaignChapter.ChapterID.ToString();
            _NewCampaignChapter.CoordInfo = new Vector2Int(-9999, -9999);
            _NewCampaignChapter.SizeInfo = new Vector2Int(100, 100);
            // 9999 sorts the new chapter after the renumbered existing ones, so with four chapters
            // SetUpSelection renumbers it to 5.
            _NewCampaignChapter.DisplayOrder = 9999;

            //
            // Add the Chapter into the tracker for the player to use...
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.Add(_NewCampaignChapter);
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
            // Saved and the lookup rebuilt before the rebuild, which uses the adding flag to
            // scroll to the far right and turn on designer mode.
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup();

            //
            // Finally, Reset the whole show...
            StartCoroutine(SetUpSelection(true, true, false));

        }
        
        /// <summary>
        /// Asks for a name the same way as adding a chapter, then copies the chapter's files and
        /// records under that name and rebuilds with the adding flag, scrolling to the far right.
        /// </summary>
        internal void DuplicateCampaignChapter(DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData)
        {
            //
            // Ok, ask for name first...
            ModalPanelDetails _NameSetup = new ModalPanelDetails("Select a new Campaign Chapter Name", string.Empty);
            _NameSetup.Button1Details = new EventButtonDetails("Cancel", delegate { });
            _NameSetup.Button2Details = new EventButtonDetails("Set New Name", delegate { }, 
            delegate (string x2)
            {
                if (!string.IsNullOrWhiteSpace(x2))
                {
                    string _NewName = x2;
                    StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignChaptersData.DuplicateAndCopyAllChapterFilesAndRecords(_CampaignChapterData, _NewName, delegate
                    {
                        StartCoroutine(SetUpSelection(true, true, false));
                    }));
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank Name", 0f);
                }
            });
            
            //
            // Get the new name...
            CS_DialogModule.DialogController.GetInput(_NameSetup, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
        }

        internal void InformationCampaignChapter(DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapterData)
        {
            CampaignChapterViewer.OpenViewer(true, _CampaignChapterData, delegate
            {
                // This also passes the change flag, so closing the read-only viewer leaves the
                // screen in designer mode.
                StartCoroutine(SetUpSelection(true, false, true));
            });
        }
        
        #endregion
    }
}
