/*
 * Shows the campaign areas of the current chapter and location as a horizontal row of portraits,
 * and lets the user open, add, duplicate, change or delete them. Start waits for the global data
 * to finish loading, builds the row through SetUpSelection, fills the titles and only then wires
 * the buttons. SetUpSelection filters and sorts the area records, renumbers them and creates one
 * linked portrait per record, taking its image from UpdatePortraitImage. It then sets designer
 * mode, lays out the track and restores the scroll position. That position lives in
 * GameStatesJSON.CurrentCampaignAreaScrollPos, which is written before leaving the scene and
 * before rebuilds that change or remove areas. Every edit changes the global area list, saves it
 * and ends by calling SetUpSelection again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SellaTro.Utilities.ImageUtils;
using SellaTro.Utilities.FileIO;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Scene controller for area selection; as a BC_UGMInGameNetworkReceiver subclass it overrides
    /// OnDisconnect to save game state and leave the scene.
    /// </summary>
    public class CS_CampaignAreaSelectionController : BC_UGMInGameNetworkReceiver
    {
        #region Unity Inspector Fields

        [Header("Controller")]
        [SerializeField] private Button                 BackToPlayerMenuButton      = null;
        [SerializeField] private Button                 DesignerModeButton          = null;
        [SerializeField] private Button                 ChangeViewButton            = null;
        [SerializeField] private Button                 AddCampaignArea             = null;
        /// <summary>
        /// Start sets this to the current location name in quotes followed by the campaign's
        /// AreaHeader.
        /// </summary>
        [SerializeField] private CS_TMPThemeable        AreaTitle                   = null;                                              // Setable Label
        [SerializeField] private CS_TMPThemeable        AreaSubTitle                = null;                                              // Setable Label
        /// <summary>
        /// Its horizontal normalized position is read and written to keep the scroll offset across
        /// scene loads and rebuilds, and it is handed to every portrait in PopulatePortrait.
        /// </summary>
        [SerializeField] private ScrollRect             SelectionScrollRect         = null;
        [SerializeField] private CS_CampaignAreaViewer  CampaignAreaViewer          = null;

        [Header("Population")]
        [SerializeField] private GameObject             PortraitPrefab              = null;
        /// <summary>
        /// Parent of every instantiated portrait; destroying, layout and designer-mode visibility
        /// all work on the BC_Portrait components found under it, inactive ones included.
        /// </summary>
        [SerializeField] private RectTransform          CampaignAreaRootScroller    = null;

        #endregion Unity Inspector Fields

        #region Private Variables

        /// <summary>
        /// Drives which portrait buttons are visible; every rebuild overwrites it, setting it true
        /// only when the rebuild followed an add, change or removal.
        /// </summary>
        bool    IsDesignerMode = false;

        #endregion Variables

        #region Unity Standards

        /// <summary>
        /// Reset the game states for the campaign area and clear the character sheet mode.
        /// </summary>
        private void Awake()
        {
			// Awake runs before the Start coroutine, so the game states are reset before the wait
			// for data loading begins.
			CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignArea);
			CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
		}

        internal IEnumerator Start()
        {
            // Yields one frame per pass while data is loading, so no area or game state data is
            // read before it is ready.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
            {
                yield return null;
            }

            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting the Area", "Being GM", "ugm", "The UGM", "ugm", "The UGM");
            // All flags are false on first entry: there are no portraits to destroy, the saved
            // scroll position is restored and designer mode starts off.
            yield return SetUpSelection(false, false, false);

            AreaTitle.SetText(string.Format("\"{0}\" {1}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationName, CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.AreaHeader));
            AreaSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.AreaSubHeader);

            // Runs only once the rebuild above has finished, because yielding a coroutine waits
            // for it to complete.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut);

            // Listeners are attached after the row is built, so the buttons do nothing during the
            // initial load.
            BackToPlayerMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            DesignerModeButton.onClick.AddListener(() => { ToggleDesignerMode(); });
            ChangeViewButton.onClick.AddListener(() => 
            {
                // Stores the map-mode flag and the current scroll offset in the shared game state
                // before loading the map scene.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode = true;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaMapSelect", CS_SceneLoader.LoaderType.FadeIn);
            });
            AddCampaignArea.onClick.AddListener(() => { AddNewCampaignArea(); });
        }

        /// <summary>
        /// Update needed for Escape key return to previous menu.
        /// </summary>
        private void Update()
        {
            // GetKeyDown is true only in the frame the key goes down. Escape closes the help
            // screen if it is open; otherwise it leaves this screen.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }

        /// <summary>
        /// If disconnected we are removed and put back to the menu.
        /// </summary>
        protected override void OnDisconnect()
        {
            // Game state is saved before the disconnect handler moves to the main menu scene, so
            // the scroll position and mode flags survive.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }
        #endregion Unity Standards

        /// <summary>
        /// Loads one of the two location selection scenes, not the main menu. The map version is
        /// chosen when CurrentCampaignLocationMapMode is set. The scroll offset is saved first.
        /// </summary>
        public void SelectBackToMainMenu()
        {
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();

            if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode)
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationMapSelect", CS_SceneLoader.LoaderType.FadeIn);
            }
            else
            {
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn);
            }
        }

        /// <summary>
        /// _DeleteExisting destroys the current portraits, _AddingArea jumps the scroll to the end,
        /// and _ChangingOrRemovingArea stores the live scroll offset so it is restored afterwards.
        /// Either of the last two turns designer mode on.
        /// </summary>
        internal IEnumerator SetUpSelection(bool _DeleteExisting, bool _AddingArea, bool _ChangingOrRemovingArea)
        {
            if (_ChangingOrRemovingArea)
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
            }

            if (_DeleteExisting)
            {
                // Passing true also collects inactive portraits; the loop walks from last to
                // first.
                BC_Portrait[] _ExistingGOs = CampaignAreaRootScroller.transform.GetComponentsInChildren<BC_Portrait>(true);
                for (int _Index = _ExistingGOs.Length - 1; _Index >= 0; _Index--)
                {
                    Destroy(_ExistingGOs[_Index].gameObject);
                }
            }

            // The track stays hidden while portraits are created and positioned, and is shown
            // again only after the scroll position has been set.
            CampaignAreaRootScroller.gameObject.SetActive(false);

            CS_CampaignAreaPortrait _TempPreviousPortrait = null;
            Sprite _PortraitSprite = null;

            // Records are renumbered in sorted order, so saved orders 3, 7 and 9999 become 1, 2
            // and 3. This changes the in-memory records only and is not saved here.
            int _DisplayOrder = 1;
            foreach (DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignArea in
                CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData
                .Where(s => s.ChapterID.Equals(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID) &&
                            s.LocationID.Equals(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID))
                .OrderBy(s => s.DisplayOrder))
            {
                // Renumbering lets a new area stored with 9999 take the next consecutive number on
                // its first rebuild.
                _CampaignArea.DisplayOrder = _DisplayOrder++;

                // Cleared for every area so that a portrait with no image found cannot inherit the
                // previous area's sprite.
                _PortraitSprite = null;

                // Loads the area's bundle only when it is registered but not yet loaded; areas
                // with no BundleID or an unregistered one skip this step.
                if (!string.IsNullOrEmpty(_CampaignArea.BundleID) &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_CampaignArea.BundleID) && CS_GlobalBundles.LoadedAssetBundles[_CampaignArea.BundleID].LoadedAssetBundle == null)
                {
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_CampaignArea.BundleID);
                }

                // Make the portrait gameObject.
                GameObject _TempGameObject = Instantiate(PortraitPrefab, CampaignAreaRootScroller.transform);
                CS_CampaignAreaPortrait _TempPortrait = _TempGameObject.GetComponent<CS_CampaignAreaPortrait>();

                // Builds a doubly linked list in display order. The first portrait's
                // PreviousPortrait is null, and the last one's NextPortrait is not set here.
                _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                if (_TempPortrait.PreviousPortrait != null)
                {
                    _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;
                }
                _TempPortrait.CampaignAreaData = _CampaignArea;
                _TempPortrait.CampaignAreaSelectionController = this;

                // The whole concatenated path is passed to string.Format with the game set ID and
                // campaign ID; chapter 2, location 5, area 11 ends in "chap_2_loc_5_area_11.png".
                string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + _CampaignArea.ChapterID.ToString() + "_loc_" + _CampaignArea.LocationID.ToString() + "_area_" + _CampaignArea.AreaID.ToString() + ".png",
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

                // The callback writes into the local, and yielding the coroutine waits for it to
                // finish, so the sprite is set before PopulatePortrait runs.
                yield return UpdatePortraitImage(_ImageFileName, _TempPortrait, (Sprite x) => { _PortraitSprite = x; });
                _TempPortrait.PopulatePortrait(_PortraitSprite, SelectionScrollRect);

                _TempPreviousPortrait = _TempPortrait;
            }

            // Turns designer mode on after add, change or removal (including closing the
            // information viewer) and off on a plain load; this also refreshes every button's
            // visibility.
            SetDesignerMode((_AddingArea || _ChangingOrRemovingArea));

            // Must run after all portraits exist, because it sizes and positions them from the
            // children currently under the root.
            ResizeScroller();

            // We add the area and set the mode for designer mode, so go to the end (the add button)
            if (_AddingArea)
            {
                // A horizontal normalized position of 1 is the far right end of the ScrollRect.
                SelectionScrollRect.horizontalNormalizedPosition = 1.0f;
            }
            else
            {
                SelectionScrollRect.horizontalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollPos;
            }

            CampaignAreaRootScroller.gameObject.SetActive(true);

            yield return null;
        }

        /// <summary>
        /// Tries sources in order: a local PNG, then a sprite in the campaign bundle named after
        /// the file without its extension, then the "newcampaignicon" fallback. The result goes to
        /// _PortraitAction and may be null.
        /// </summary>
        public IEnumerator UpdatePortraitImage(string _ImageFileName, BC_Portrait _TempPortrait, UnityAction<Sprite> _PortraitAction)
        {
            Sprite _PortraitSprite = null;

            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                // Only images loaded from disk record their file name and are marked rotatable,
                // which is what lets designer mode show the rotate button.
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.IsImageRotatable = true;
            }
            else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle))
            {
                // This assumes the campaign bundle is already loaded; it is not loaded on demand
                // here as the game set bundle is below.
                var _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(
                    CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));

                // Yielding an AssetBundleRequest waits until the asynchronous load completes.
                yield return _BundleRequest;

                if (_BundleRequest != null)
                {
                    // The asset is null when the bundle has no sprite of that name, which leaves
                    // the fallback below to run.
                    _PortraitSprite = _BundleRequest.asset as Sprite;
                }
            }

            // Reached whenever neither the file nor the campaign bundle produced a sprite.
            if(_PortraitSprite == null)
            {
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle))
                {
                    // Unlike the outer test, this also checks whether the registered game set
                    // bundle is not yet loaded, and loads it on demand before the request.
                    if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                        CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                        CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                    {
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);
                    }

                    var _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcampaignicon");

                    yield return _BundleRequest;

                    if (_BundleRequest != null)
                    {
                        _PortraitSprite = _BundleRequest.asset as Sprite;
                    }
                }
                else if (!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                {
                    yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID,
                        "newcampaignicon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png");
                    _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                }
                else
                {
                    _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)).ConvertToSprite();
                }
            }

            _PortraitAction(_PortraitSprite);
        }

        #region Position Change Operations

        /// <summary>
        /// Sets the track width to the total portrait width; the height delta is fixed at -60.
        /// </summary>
        private void ResizeScroller()
        {
            float _TrackLength = _GetTrackHorizontalSizes(true);
            CampaignAreaRootScroller.sizeDelta = new Vector2(_TrackLength, -60);
        }

        /// <summary>
        /// Returns the summed widths. With _ReOrder it places each portrait at the running x offset
        /// in hierarchy order: widths 200, 200 and 250 give x positions 0, 200 and 400 and a total
        /// of 650.
        /// </summary>
        private float _GetTrackHorizontalSizes(bool _ReOrder)
        {
            float CumulativeWidth = 0;
            float CumulativeHeight = 0;

            foreach (BC_Portrait _Portrait in CampaignAreaRootScroller.GetComponentsInChildren<BC_Portrait>(true))
            {
                CumulativeWidth += _Portrait.PortraitRectTransform.rect.width;

                if (_ReOrder)
                {
                    // CumulativeHeight holds the running x offset here, and each portrait is
                    // placed before its own width is added.
                    _Portrait.PortraitRectTransform.anchoredPosition = new Vector3(CumulativeHeight, _Portrait.PortraitRectTransform.anchoredPosition.y);
                    // Zeroes only the vertical size delta, so the portrait's width, read next, is
                    // unaffected.
                    _Portrait.PortraitRectTransform.sizeDelta = new Vector2(_Portrait.PortraitRectTransform.sizeDelta.x, 0);

                    CumulativeHeight += _Portrait.PortraitRectTransform.rect.width;
                }
            }

            return CumulativeWidth;
        }

        #endregion

        #region Designer Mode

        /// <summary>
        /// Used by rebuilds to force a mode, while ToggleDesignerMode serves the button; both
        /// refresh the display at once.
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
            // Information is the only button shown outside designer mode; the rotate button also
            // needs an image loaded from disk.
            foreach (BC_Portrait _Portrait in CampaignAreaRootScroller.GetComponentsInChildren<BC_Portrait>(true))
            {
                _Portrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.DeleteButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.DuplicateButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _Portrait.ChangeButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.RotateImageButton.gameObject.SetActive((IsDesignerMode && _Portrait.IsImageRotatable));
            }

            AddCampaignArea.gameObject.SetActive(IsDesignerMode);
        }

        /// <summary>
        /// Removes every record matching the chapter, location and area triple, saves and reloads
        /// the list, then runs ValidateAllAreaFilesAndRecords. Its callback rebuilds the row,
        /// keeping the scroll offset and turning designer mode on.
        /// </summary>
        internal void RemoveCampaignArea(DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData, GameObject _AreaGameObject)
        {
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.RemoveAll(x =>
                x.ChapterID == _CampaignAreaData.ChapterID &&
                x.LocationID == _CampaignAreaData.LocationID &&
                x.AreaID == _CampaignAreaData.AreaID);
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.LoadJSON();

            StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignAreasData.ValidateAllAreaFilesAndRecords(_CampaignAreaData, 
                () => { StartCoroutine(SetUpSelection(true, false, true)); } ));
        }

        /// <summary>
        /// Opens the viewer with false as its first argument, where InformationCampaignArea passes
        /// true; closing it rebuilds the row with the scroll kept.
        /// </summary>
        internal void ChangeCampaignArea(DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData)
        {
            CampaignAreaViewer.OpenViewer(false, _CampaignAreaData, () => { StartCoroutine(SetUpSelection(true, false, true)); });
        }

        internal void AddNewCampaignArea()
        {
            // Users whose SubMode is below the GM tier get an information box, and no dialog is
            // opened.
            if(CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER");
                return;
            }

            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails(
                "Select a new Campaign Area Name",
                "");

            _ModalPanelDetails.Button1Details = new EventButtonDetails(
                "Cancel",
                () => { });

            _ModalPanelDetails.Button2Details = new EventButtonDetails(
                "Set New Name",
                () => { },
                (string x2) => {
                    string _TheDetailResult = x2;
                    // Empty or whitespace-only names are rejected with a message and no area is
                    // created.
                    if (!string.IsNullOrWhiteSpace(x2))
                    {
                        _MakeTheNewCampaignArea(_TheDetailResult);
                    }
                    else
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name");
                    }
                });

            CS_DialogModule.DialogController.GetInput(_ModalPanelDetails);
        }

        /// <summary>
        /// Creates a record in the current chapter and location with the next area ID from
        /// CampaignLocationsData; area 12 gets the map label "12".
        /// </summary>
        private void _MakeTheNewCampaignArea(string _NewName)
        {
            DS_CampaignAreasJSON.DS_CampaignAreaData _NewArea = new DS_CampaignAreasJSON.DS_CampaignAreaData();

            _NewArea.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewArea.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;

            _NewArea.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
            _NewArea.LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
            _NewArea.AreaID = CS_GlobalData.GlobalDataInstance.CampaignLocationsData.GetNextAreaID();

            _NewArea.Name = _NewName;
            _NewArea.MapLabel = _NewArea.AreaID.ToString();

            _NewArea.CoordInfo = new Vector2Int(-9999, -9999);
            _NewArea.SizeInfo = new Vector2Int(100, 100);
            // 9999 sorts the new record after every renumbered area in SetUpSelection's OrderBy,
            // as long as fewer than 9999 areas share the location.
            _NewArea.DisplayOrder = 9999;

            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Add(_NewArea);
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            // The lookup is rebuilt after the add, whereas RemoveCampaignArea reloads the JSON
            // instead.
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();

            // Rebuilt as an add, so the view scrolls to the right end and designer mode turns on.
            StartCoroutine(SetUpSelection(true, true, false));
        }

        /// <summary>
        /// Asks for a name the same way as adding; DuplicateAndCopyAllAreaFilesAndRecords copies
        /// the area, and its callback rebuilds the row as an add.
        /// </summary>
        internal void DuplicateCampaignArea(DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData)
        {
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails(
                "Select a new Campaign Area Name",
                "");

            _ModalPanelDetails.Button1Details = new EventButtonDetails(
                "Cancel",
                () => { });

            _ModalPanelDetails.Button2Details = new EventButtonDetails(
                "Set New Name",
                () => { },
                (string x2) => {
                    if (!string.IsNullOrWhiteSpace(x2))
                    {
                        string _TheDetailResult = x2;
                        StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignAreasData.DuplicateAndCopyAllAreaFilesAndRecords(null, null, _CampaignAreaData, _TheDetailResult,
                            () => 
                        {
                            StartCoroutine(SetUpSelection(true, true, false));
                        }));
                    }
                    else
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank Name");
                    }
                });

            CS_DialogModule.DialogController.GetInput(_ModalPanelDetails);
        }

        /// <summary>
        /// Because the rebuild passes the change flag, closing the viewer from the information
        /// button also turns designer mode on.
        /// </summary>
        internal void InformationCampaignArea(DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignAreaData)
        {
            CampaignAreaViewer.OpenViewer(true, _CampaignAreaData, () => { StartCoroutine(SetUpSelection(true, false, true)); });            
        }
        #endregion Designer Mode
    }
}
