/*
 * Runs the campaign chapter map scene. It shows a map image with one marker per campaign chapter
 * and a text legend, and lets the user switch into a designer mode for placing chapters, changing
 * the image or adding chapters. Start builds everything through the PopulateMapController
 * coroutine and wires the buttons only after that build. Adding a chapter reruns the same
 * coroutine. Scroll position and zoom live in the shared GameStatesJSON: they are written there
 * before a rebuild or when leaving, and read back at the end of every rebuild. The creator panel's
 * Dirty flag makes the user confirm or save before leaving.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using SellaTro.Data;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    /// <summary>
    /// Scene controller for the chapter map, with the creator panel as its editing partner: the
    /// panel receives a back reference in Start and is driven through Subscribes,
    /// GenerateAvailableMapPositions, SelectMapCoordinate and PlacementMode.
    /// </summary>
    public class CS_CampaignChapterMapController : BC_UGMInGameNetworkReceiver
    {
        [Header("Controller")]
        [SerializeField] private Button BackToPlayerMenuButton = null;
        [SerializeField] private Button DesignerModeButton = null;
        [SerializeField] private Button ChangeViewButton = null;
        [SerializeField] private Button ZoomButton = null;
        [SerializeField] private ScrollRect MapScrollRect = null;
        [SerializeField] private CS_TMPThemeable MapTitle = null;
        [SerializeField] private CS_TMPThemeable MapSubTitle = null;

        [Header("Population")]
        [SerializeField] private GameObject MapPrefab = null;
        [SerializeField] internal RectTransform ImageRectTransform = null;
        [SerializeField] private CS_MapLegend MapLegend = null;
        [SerializeField] private Image MapImage = null;

        [Header("Creator")]
        [SerializeField] internal CS_MapCreator CreatorControlPanel = null;
        [SerializeField] private Button ChangeImage = null;
        [SerializeField] private Button AddNewChapter = null;

        /// <summary>
        /// Current designer state. It is changed only through SetDesignerMode or
        /// ToggleDesignerMode, which both refresh the visible controls from it.
        /// </summary>
        internal bool DesignerMode = false;
        /// <summary>
        /// Chapter markers keyed by ChapterID. It stays null until Start creates it and is emptied
        /// and refilled on each population.
        /// </summary>
        internal Dictionary<uint, CS_MapCoordinate> MapCoordinates = null;

        #region Initialize

        private void Awake()
        {
            // Runs before Start, so the game states are reset for chapter mode before the
            // population reads scroll, zoom and campaign values from them.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignChapter);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        private IEnumerator Start()
        {
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting the Chapter Map", "Being GM", "ugm", "The UGM", "ugm", "The UGM");

            // Must exist before PopulateMapController runs, because that coroutine clears and
            // fills this dictionary.
            MapCoordinates = new Dictionary<uint, CS_MapCoordinate>();
            // The back reference is set before the population below, which calls into the panel
            // through Subscribes.
            CreatorControlPanel.CampaignChapterMapController = this;

            // First build: nothing to destroy, the panel subscribes, and the false last argument
            // leaves designer mode off.
            yield return PopulateMapController(false, true, false);

            MapTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.ChapterMapHeader);
            MapSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.ChapterMapSubHeader);

            // Called with an empty scene name and FadeOut only after the map has been built and
            // the titles set.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // Listeners are attached after the population has finished, so clicks made while the
            // map is still building trigger none of these handlers.
            BackToPlayerMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });
            DesignerModeButton.onClick.AddListener(delegate { ToggleDesignerMode(); });
            ChangeViewButton.onClick.AddListener(delegate { SelectChangeView(); });
            ZoomButton.onClick.AddListener(delegate { ChangeZoom(); });
            ChangeImage.onClick.AddListener(delegate { ChangeMapImage(); });
            AddNewChapter.onClick.AddListener(delegate { AddNewCampaignChapter(); });
        }
        #endregion

        // Update is called once per frame
        void Update()
        {
            // Escape Key
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        /// <summary>
        /// Game states are saved before the disconnect handling sends the user to the main menu
        /// scene.
        /// </summary>
        protected override void OnDisconnect()
        {
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }

        private void SelectChangeView()
        {
            // With unsaved creator edits, the user is asked first. "No Thanks" clears Dirty and
            // calls this method again, so the second pass reaches the else branch. "Yes Please"
            // saves the chapter data before doing the same. "Cancel" leaves everything as it is.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                modalPanelDetails.Button2Details = new EventButtonDetails("No Thanks", delegate { CreatorControlPanel.Dirty = false; SelectChangeView(); });
                modalPanelDetails.Button3Details = new EventButtonDetails("Yes Please", delegate { CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON(); CreatorControlPanel.Dirty = false; SelectChangeView(); });
                CS_DialogModule.DialogController.AskQuestion(modalPanelDetails);
            }
            else
            {
                // Scroll position and zoom are written to the game states so that the next
                // population of this map restores the same view.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode = false;
                // Both values are the ScrollRect's normalized positions, in the 0 to 1 range.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                // Only the x scale is stored, because every scale this class sets is uniform on
                // all three axes.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom = ImageRectTransform.localScale.x;

                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        public void SelectBackToMainMenu()
        {
            // Same unsaved-changes prompt as SelectChangeView. Each button clears Dirty or saves,
            // then re-enters this method.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails modalPanelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                modalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                modalPanelDetails.Button2Details = new EventButtonDetails("No Thanks", delegate { CreatorControlPanel.Dirty = false; SelectBackToMainMenu(); });
                modalPanelDetails.Button3Details = new EventButtonDetails("Yes Please", delegate { CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON(); CreatorControlPanel.Dirty = false; SelectBackToMainMenu(); });
                CS_DialogModule.DialogController.AskQuestion(modalPanelDetails);
            }
            else
            {
                // Unlike the view switch, this path also calls SaveJSON on the game states before
                // loading the campaign menu scene.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom = ImageRectTransform.localScale.x;
                CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        /// <summary>
        /// Rebuilds the map image, markers and legend. _DestroyExisting removes the old markers.
        /// _SetSubscribes chooses between panel subscription on the first build and regenerating
        /// placement positions on later builds. _AddingOrChangingArea captures the current view and
        /// leaves designer mode on.
        /// </summary>
        internal IEnumerator PopulateMapController(bool _DestroyExisting, bool _SetSubscribes, bool _AddingOrChangingArea)
        {
            // The end of this method reapplies the stored scroll and zoom. Snapshotting them here
            // keeps the current view through an edit-driven rebuild instead of jumping back to
            // older saved values.
            if (_AddingOrChangingArea)
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode = true;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom = ImageRectTransform.localScale.x;
            }

            // The map stays hidden while markers are replaced and the view is restored, and is
            // shown again at the end.
            ImageRectTransform.gameObject.SetActive(false);

            Sprite _PortraitSprite = null;
            ScrollRect _TempScrollRect = ImageRectTransform.GetComponentInParent<ScrollRect>();
            // Cleared before the loop, because Dictionary.Add throws on a ChapterID that is
            // already present.
            MapCoordinates.Clear();

            // Destroy the existing
            if (_DestroyExisting)
            {
                // Includes inactive markers. Unity's Destroy takes effect at the end of the frame,
                // so the old objects still exist while the new ones are created, but only the new
                // ones enter MapCoordinates.
                CS_MapCoordinate[] _ExistingMapCoords = ImageRectTransform.transform.GetComponentsInChildren<CS_MapCoordinate>(true);

                for (int i = _ExistingMapCoords.Length - 1; i >= 0; i--)
                    Destroy(_ExistingMapCoords[i].gameObject);
            }

            // When the campaign bundle is registered but has no loaded bundle object, it is loaded
            // first so the bundle branch below has something to read the sprite from.
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && (CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null))
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);

            // The current game set and campaign IDs are formatted into the maps folder constant,
            // followed by a fixed file name. ChangeMapImage and AssignNewImage build the same
            // path.
            string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "wld_world_map.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // A local image file takes precedence over the bundle sprite. If neither source
            // applies, the sprite stays null.
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
            }
            else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignData.BundleMapImageID))
            {
                // This branch runs only when the campaign bundle name is registered in
                // LoadedAssetBundles, which it indexes directly.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignData.BundleMapImageID);
                // Waits for the asynchronous load. The cast gives null if the asset is not a
                // Sprite.
                yield return _BundleRequest;
                _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // Cleared so the loop below can append lines and treat an empty text as the first
            // entry.
            MapLegend.Items.text = "";
            MapImage.sprite = _PortraitSprite;

            // Repopulate
            foreach (DS_CampaignChapterJSON.DS_CampaignChapterData _CampaignChapter in CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(s => s.DisplayOrder))
            {
                // Chapters are created in ascending DisplayOrder, so new chapters with order 9999
                // come after lower-ordered ones.
                GameObject _TempGameObject = Instantiate(MapPrefab, ImageRectTransform.transform);
                CS_MapCoordinate _TempMapCoordinate = _TempGameObject.GetComponent<CS_MapCoordinate>();

                // The stored coordinates are used only when both sizes exceed 50. A size of (40,
                // 120) fails this test, and the marker is parked at (-9999, -9999) with a 100x100
                // label.
                if (_CampaignChapter.SizeInfo.x > 50f && _CampaignChapter.SizeInfo.y > 50f)
                {
                    _TempMapCoordinate.transform.localPosition = new Vector3(_CampaignChapter.CoordInfo.x, _CampaignChapter.CoordInfo.y);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(_CampaignChapter.SizeInfo.x, _CampaignChapter.SizeInfo.y);
                }
                else
                {
                    _TempMapCoordinate.transform.localPosition = new Vector3(-9999, -9999);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(100, 100);
                }

                _TempMapCoordinate.TextMesh.text = _CampaignChapter.MapLabel;
                // The parent ScrollRect is handed to each marker as it is created.
                _TempMapCoordinate.PopulateMapItem(_TempScrollRect);
                _TempMapCoordinate.CampaignChapterData = _CampaignChapter;
                _TempMapCoordinate.CampaignChapterMapController = this;
                // The ChapterID is the key. A second chapter with the same ID would make Add throw
                // and stop the rebuild partway.
                MapCoordinates.Add(_CampaignChapter.ChapterID, _TempMapCoordinate);

                // The first entry has no leading newline and later entries start with one.
                // Chapters 1 "Intro" and 2 "Siege" give
                // "1:<indent=25%>Intro</indent>\n2:<indent=25%>Siege</indent>", using TextMeshPro
                // rich-text indentation.
                MapLegend.Items.text += (string.IsNullOrEmpty(MapLegend.Items.text)) ? string.Format("{0}:<indent=25%>{1}</indent>", _CampaignChapter.MapLabel, _CampaignChapter.Name) : string.Format("\n{0}:<indent=25%>{1}</indent>", _CampaignChapter.MapLabel, _CampaignChapter.Name);
            }

            // Subscribes is used on the first build from Start. Rebuilds after adding a chapter
            // only regenerate the panel's available positions.
            if (_SetSubscribes)
                CreatorControlPanel.Subscribes();
            else
                CreatorControlPanel.GenerateAvailableMapPositions();

            // Designer mode follows the third argument, so the initial build leaves it off and an
            // add rebuild turns it on.
            SetDesignerMode(_AddingOrChangingArea);

            MapLegend.ResizeScroller();
            // The stored zoom is applied uniformly before the scroll position, because normalized
            // positions depend on the content size that the scale changes.
            ImageRectTransform.transform.localScale = new Vector3(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom);
            _TempScrollRect.horizontalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos.x;
            _TempScrollRect.verticalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos.y;
            ImageRectTransform.gameObject.SetActive(true);

            // Yields one more frame before the coroutine finishes.
            yield return null;
        }

        /// <summary>
        /// Used by population to force a state. ToggleDesignerMode flips it from the button
        /// instead.
        /// </summary>
        internal void SetDesignerMode(bool _SetDesignerMode)
        {
            DesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        internal void ToggleDesignerMode()
        {
            DesignerMode = !DesignerMode;
            _SetDesignerModeDisplay();
        }

        /// <summary>
        /// Editing controls are shown in designer mode, and the navigation controls and legend
        /// button otherwise.
        /// </summary>
        private void _SetDesignerModeDisplay()
        {
            ChangeImage.gameObject.SetActive(DesignerMode);
            AddNewChapter.gameObject.SetActive(DesignerMode);
            CreatorControlPanel.gameObject.SetActive(DesignerMode);
            // Placement mode is switched off on every display change. Code that wants placement
            // must enable it after this runs, as the new-chapter coroutine does.
            CreatorControlPanel.PlacementMode(false);

            ChangeViewButton.gameObject.SetActive(!DesignerMode);
            BackToPlayerMenuButton.gameObject.SetActive(!DesignerMode);
            MapLegend.OpenLegendButton.gameObject.SetActive(!DesignerMode);

            // Entering designer mode also closes the legend's detail panel.
            if (DesignerMode)
                MapLegend.CloseDetailPanel();
        }

        /// <summary>
        /// Cycles the zoom 1.25 → 1 → 0.5 → 0.4 → 0.3 → 1.25 using exact float comparison. Any
        /// other scale, such as a restored 0.75, falls to the last branch and becomes 1.25.
        /// </summary>
        public void ChangeZoom()
        {
            if (ImageRectTransform.transform.localScale.x == 1.25f)
                ImageRectTransform.transform.localScale = new Vector3(1f, 1f, 1f);
            else if (ImageRectTransform.transform.localScale.x == 1f)
                ImageRectTransform.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            else if (ImageRectTransform.transform.localScale.x == 0.5f)
                ImageRectTransform.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            else if (ImageRectTransform.transform.localScale.x == 0.4f)
                ImageRectTransform.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            else
                ImageRectTransform.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
        }

        /// <summary>
        /// Offers a new image through the file picker. "Remove Image" is added only when a local
        /// map file exists: it deletes that file and its .meta, then reloads the scene so
        /// population falls back to the bundle sprite, if any.
        /// </summary>
        private void ChangeMapImage()
        {
            string _NewImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "wld_world_map.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            string _NewImageMetaFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "wld_world_map.meta", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            ModalPanelDetails _MyDetails = new ModalPanelDetails("", "Map images are best square and minimum 1024x1024.");
            _MyDetails.Button1Details = new EventButtonDetails("Select Image", delegate
            {
                // The picker is opened from a coroutine so that it can wait before showing.
                StartCoroutine(OpenFilePicker());
            });

            if (CS_UtilitiesFileIO.FileExists(_NewImageFileName))
            {
                _MyDetails.Button2Details = new EventButtonDetails("Remove Image", delegate
                {
                    CS_UtilitiesFileIO.FileDelete(_NewImageFileName);

                    if (CS_UtilitiesFileIO.FileExists(_NewImageMetaFileName))
                        CS_UtilitiesFileIO.FileDelete(_NewImageMetaFileName);

                    CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
                });
            }

            _MyDetails.Button3Details = new EventButtonDetails("Cancel", delegate
            {
            });

            CS_DialogModule.DialogController.AskQuestion(_MyDetails);
        }

        private IEnumerator OpenFilePicker()
        {
            // Waits for the next fixed update before opening the picker.
            yield return new WaitForFixedUpdate();

            CS_UtilitiesFilePicking.FilePicker("Pick New Chapter Map Image", delegate (string _ImagePath)
            {
                AssignNewImage(_ImagePath);
            }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        /// <summary>
        /// Copies the picked image into the campaign's map path and shows it immediately. The
        /// markers are not rebuilt.
        /// </summary>
        private void AssignNewImage(string _NewImage)
        {
            // An empty path, as returned when nothing is picked, leaves the current image
            // unchanged.
            if (string.IsNullOrEmpty(_NewImage))
                return;

            string _DestinationFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "wld_world_map.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Creates the maps folder on first use so that the save below has a destination.
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_DestinationFileName)))
                CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(_DestinationFileName));

            // The size limit is the user's map setting capped at 4096, so a setting of 8192 saves
            // at 4096 and a setting of 2048 stays at 2048.
            CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _DestinationFileName, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeMaps_Int, 4096f));
            // Reloads the saved file, so the display shows the resized copy and not the source
            // image.
            MapImage.sprite = CS_UtilitiesImages.LoadImageFromFile(_DestinationFileName).ConvertToSprite();
        }
        #region Add / Change / Remove

        internal void AddNewCampaignChapter()
        {
            // Users below the GM subscription tier get an information box and no input dialog.
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER", 0f);
                return;
            }

            ModalPanelDetails _InputModalPanelDetails = new ModalPanelDetails("Select a new Campaign Chapter Name", "");
            _InputModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate
            {
            });
            _InputModalPanelDetails.Button2Details = new EventButtonDetails("Set New Name", delegate
            {
            }, delegate (string _ChapterName)
            {
                string _CampaignChapterName = _ChapterName;

                // Names that are empty or only whitespace are rejected. Otherwise the chapter is
                // created in a coroutine because it waits for the map rebuild.
                if (!string.IsNullOrWhiteSpace(_ChapterName))
                {
                    StartCoroutine(_MakeTheNewCampaignChapter(_CampaignChapterName));
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name", 0f);
            });
            CS_DialogModule.DialogController.GetInput(_InputModalPanelDetails);
        }

        /// <summary>
        /// Creates an unplaced chapter. Its ID comes from the campaign data, its label is that ID,
        /// it is parked at (-9999, -9999) with a 100x100 size and order 9999, and it starts as
        /// InDevelopment. Chapter ID 7, for example, shows as label "7".
        /// </summary>
        private IEnumerator _MakeTheNewCampaignChapter(string _NewName)
        {
            DS_CampaignChapterJSON.DS_CampaignChapterData _NewCampaignChapter = new DS_CampaignChapterJSON.DS_CampaignChapterData();
            _NewCampaignChapter.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewCampaignChapter.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;
            _NewCampaignChapter.ChapterID = CS_GlobalData.GlobalDataInstance.CampaignSingleData.GetNextChapterID();
            _NewCampaignChapter.Name = _NewName;
            _NewCampaignChapter.MapLabel = _NewCampaignChapter.ChapterID.ToString();
            _NewCampaignChapter.CoordInfo = new Vector2Int(-9999, -9999);
            _NewCampaignChapter.SizeInfo = new Vector2Int(100, 100);
            _NewCampaignChapter.DisplayOrder = 9999;

            // The chapter is added, saved and re-indexed before the rebuild, because population
            // reads this same list.
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.Add(_NewCampaignChapter);
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.RebuildLookup();

            // Destroys the old markers, regenerates placement positions and turns designer mode
            // on.
            yield return PopulateMapController(true, false, true);
            // Runs after the rebuild, because SelectMapCoordinate relies on the new marker and the
            // rebuild's display refresh turns placement mode off.
            CreatorControlPanel.SelectMapCoordinate(_NewCampaignChapter.ChapterID);
            CreatorControlPanel.PlacementMode(true);
        }
        #endregion
    }
}
