/*
 * Drives the game master's campaign location map screen. It loads the current chapter's map image,
 * preferring a local PNG file over a sprite in the campaign asset bundle. It then creates one
 * marker per location of that chapter in display order and builds a text legend. Scroll position
 * and zoom live in the shared game state: they are written before the scene is left or rebuilt and
 * read back at the end of every population. Designer mode swaps the navigation buttons for creator
 * controls, and the creator panel's Dirty flag makes any exit ask about saving first. A new
 * location is appended and saved, the map is rebuilt, and the new marker is put straight into
 * placement mode.
 */
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.ImageUtils;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Network receiver for the location map scene; its only network-specific behaviour here is
    /// OnDisconnect, which saves game state and returns to the main menu.
    /// </summary>
    public class CS_CampaignLocationMapController : BC_UGMInGameNetworkReceiver
    {
        #region INSPECTOR VARIABLES
        // ****************************************************************************************************
        [Header("Controller")]
        [SerializeField] Button BackToPlayerMenuButton = null;
        [SerializeField] Button DesignerModeButton = null;
        [SerializeField] Button ChangeViewButton = null;
        [SerializeField] Button ZoomButton = null;
        /// <summary>
        /// Its normalized horizontal and vertical positions are copied into game state whenever the
        /// scene is left, so the view can be restored on return.
        /// </summary>
        [SerializeField] ScrollRect MapScrollRect = null;
        [SerializeField] CS_TMPThemeable MapTitle = null;
        [SerializeField] CS_TMPThemeable MapSubTitle = null;

        [Header("Population")]
        [SerializeField] GameObject MapPrefab = null;
        /// <summary>
        /// Parent of every map marker and of the map image; its localScale.x is the zoom value that
        /// is saved, restored and cycled by ChangeZoom.
        /// </summary>
        [SerializeField] internal RectTransform ImageRectTransform = null;
        [SerializeField] CS_MapLegend MapLegend = null;
        [SerializeField] Image MapImage = null;

        [Header("Creator")]
        [SerializeField] internal CS_MapCreator CreatorControlPanel = null;
        [SerializeField] Button ChangeImage = null;
        [SerializeField] Button AddNewLocation = null;
        // ****************************************************************************************************
        #endregion

        #region INTERNAL VARIABLES
        // ****************************************************************************************************
        internal bool DesignerMode = false;
        /// <summary>
        /// Null until Start creates it, and PopulateMapController clears it on every rebuild; keyed
        /// by LocationID, so two locations sharing an ID would make Add throw.
        /// </summary>
        internal System.Collections.Generic.Dictionary<uint, CS_MapCoordinate> MapCoordinates = null;
        // ****************************************************************************************************
        #endregion

        #region INITIALIZE
        // ********************************************************************************
        void Awake()
        {
            // Awake runs before Start, so the campaign-location reset of game states and the
            // cleared character sheet mode are in place before the map is populated.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignLocation);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        // ********************************************************************************
        IEnumerator Start()
        {
            // Sets the Discord rich presence text shown while this screen is open.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence(
                    "Selecting the Location Map", "Being GM",
                    "ugm", "The UGM",
                    "ugm", "The UGM");
            // Must exist before PopulateMapController runs, because population calls Clear and Add
            // on it.
            MapCoordinates = new System.Collections.Generic.Dictionary<uint, CS_MapCoordinate>();
            // Set before population because PopulateMapController calls Subscribes on the panel,
            // and markers and the panel call back into this controller.
            CreatorControlPanel.CampaignLocationMapController = this;
            // First build: no markers exist yet to destroy, the creator panel subscribes, and
            // designer mode starts off because the third argument is false.
            yield return PopulateMapController(false, true, false);

            // The chapter name is wrapped in quotes before the header; e.g. chapter "Ruins" with
            // header "Map" gives "Ruins" Map in quotes as shown.
            MapTitle.SetText(string.Format("\"{0}\" {1}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterName, CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.LocationMapHeader));
            MapSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.LocationMapSubHeader);

            // Called with an empty scene name and FadeOut only after the map is built, so the
            // overlay clears once population has finished.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            // Listeners are attached only after population completes, so no button can act on a
            // half-built map.
            BackToPlayerMenuButton.onClick.AddListener(() => { SelectBackToMainMenu(); });
            DesignerModeButton.onClick.AddListener(() => { ToggleDesignerMode(); });
            ChangeViewButton.onClick.AddListener(() => { SelectChangeView(); });
            ZoomButton.onClick.AddListener(() => { ChangeZoom(); });
            ChangeImage.onClick.AddListener(() => { ChangeMapImage(); });
            AddNewLocation.onClick.AddListener(() => { AddNewCampaignLocation(); });
        }
        // ********************************************************************************
        #endregion

        // ********************************************************************************
        void Update()
        {
            // Escape closes the help screen when it is open; otherwise it takes the same route as
            // the back button, including the unsaved-changes prompt.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                SelectBackToMainMenu();
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        #region SCENE HANDLING
        // ********************************************************************************
        protected override void OnDisconnect()
        {
            // Game state is saved before the disconnect handler moves to the main menu scene.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu", null, true);
        }

        // ********************************************************************************
        void SelectChangeView()
        {
            // With unsaved changes a three-button dialog is shown: Cancel does nothing, No Thanks
            // clears Dirty and calls this method again, and Yes Please saves the locations first;
            // both retries then take the else branch.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails _ModalDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                _ModalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
                _ModalDetails.Button2Details = new EventButtonDetails("No Thanks", delegate ()
                {
                    CreatorControlPanel.Dirty = false;
                    SelectChangeView();
                });
                _ModalDetails.Button3Details = new EventButtonDetails("Yes Please", delegate ()
                {
                    CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
                    CreatorControlPanel.Dirty = false;
                    SelectChangeView();
                });
                CS_DialogModule.DialogController.AskQuestion(_ModalDetails, true);
            }
            else
            {
                // Clearing map mode makes the selection scene open in its list view; scroll and
                // zoom are stored in game state, but unlike SelectBackToMainMenu the game state is
                // not saved to disk here.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode = false;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos =
                    new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom = ImageRectTransform.localScale.x;
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            }
        }

        // ********************************************************************************
        public void SelectBackToMainMenu()
        {
            // Same unsaved-changes pattern as SelectChangeView: the No Thanks and Yes Please
            // answers clear Dirty and re-enter this method so the else branch runs.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails _ModalDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                _ModalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
                _ModalDetails.Button2Details = new EventButtonDetails("No Thanks", delegate ()
                {
                    CreatorControlPanel.Dirty = false;
                    SelectBackToMainMenu();
                });
                _ModalDetails.Button3Details = new EventButtonDetails("Yes Please", delegate ()
                {
                    CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
                    CreatorControlPanel.Dirty = false;
                    SelectBackToMainMenu();
                });
                CS_DialogModule.DialogController.AskQuestion(_ModalDetails, true);
            }
            else
            {
                // Stores the current scroll and zoom and writes game state to disk before leaving,
                // so the view is restored on the next visit.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos =
                    new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom = ImageRectTransform.localScale.x;
                CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
                // Returns to whichever chapter screen was in use: the chapter map when
                // CurrentCampaignChapterMapMode is set, otherwise the chapter list.
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            }
        }
        #endregion

        #region MAP CODE
        // ********************************************************************************
        internal IEnumerator PopulateMapController(bool _DestroyExisting, bool _SetSubscribes, bool _AddingOrChangingArea)
        {
            // When adding or changing an area, the current view is captured first, so the restore
            // at the end of this method brings back what the user was looking at rather than an
            // older saved view.
            if (_AddingOrChangingArea)
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode = true;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos =
                    new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom = ImageRectTransform.localScale.x;
            }

            // The marker container stays hidden while it is rebuilt and is shown again only after
            // zoom and scroll are restored.
            ImageRectTransform.gameObject.SetActive(false);
            Sprite _PortraitSprite = null;
            // Nearest ScrollRect above the image; it is handed to every marker and used to restore
            // the scroll position.
            ScrollRect _TempScrollRect = ImageRectTransform.GetComponentInParent<ScrollRect>();
            // Markers are destroyed only when _DestroyExisting is true; Start passes false because
            // there are none yet.
            MapCoordinates.Clear();

            if (_DestroyExisting)
            {
                CS_MapCoordinate[] _ExistingMapCoords = ImageRectTransform.transform.GetComponentsInChildren<CS_MapCoordinate>(true);
                // Collects inactive markers too and walks the array backwards while destroying
                // their game objects.
                for (int i = _ExistingMapCoords.Length - 1; i >= 0; i--)
                    Destroy(_ExistingMapCoords[i].gameObject);
            }

            // If the campaign's bundle is registered but not yet loaded, population waits for it
            // to load before any sprite is requested from it.
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null)
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);


            // Chapter ID and ".png" are appended to the maps path constant, which is then
            // formatted with the game set ID and campaign ID; ChangeMapImage and AssignNewImage
            // build the same path.
            string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" +
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.ChapterID.ToString() + ".png",
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // A local map file takes priority over the bundle image; if neither source applies,
            // the map sprite stays null.
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
            }
            else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                    !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.BundleMapImageID))
            {
                // Loads the chapter's bundle sprite asynchronously and waits for it; the "as
                // Sprite" cast leaves null if the asset is not a sprite.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.BundleMapImageID);
                yield return _BundleRequest;
                _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // The legend is rebuilt from empty on every population.
            MapLegend.Items.text = "";
            MapImage.sprite = _PortraitSprite;
            // Only locations of the current chapter are shown, in ascending DisplayOrder; new
            // locations get 9999 and therefore sort near the end.
            foreach (DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocation in
                CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Where(s => s.ChapterID.Equals(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID)).OrderBy(s => s.DisplayOrder))
            {
                GameObject _TempGameObject = Instantiate(MapPrefab, ImageRectTransform.transform);
                CS_MapCoordinate _TempMapCoordinate = _TempGameObject.GetComponent<CS_MapCoordinate>();
                // A location is drawn on the map only when both sizes exceed 50; e.g. size (60,
                // 40) fails because 40 is not above 50.
                if (_CampaignLocation.SizeInfo.x > 50f && _CampaignLocation.SizeInfo.y > 50f)
                {
                    _TempMapCoordinate.transform.localPosition = new Vector3(_CampaignLocation.CoordInfo.x, _CampaignLocation.CoordInfo.y);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(_CampaignLocation.SizeInfo.x, _CampaignLocation.SizeInfo.y);
                }
                else
                {
                    // Unplaced locations are parked far off the image at -9999 with a default 100
                    // by 100 size, the same values a newly created location starts with.
                    _TempMapCoordinate.transform.localPosition = new Vector3(-9999f, -9999f);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(100f, 100f);
                }
                _TempMapCoordinate.TextMesh.text = _CampaignLocation.MapLabel;
                // Gives the marker the scroll rect found above the image.
                _TempMapCoordinate.PopulateMapItem(_TempScrollRect);
                _TempMapCoordinate.CampaignLocationData = _CampaignLocation;
                _TempMapCoordinate.CampaignLocationMapController = this;
                // Each marker is registered by LocationID so the creator panel can find it later,
                // for example when a new location is selected.
                MapCoordinates.Add(_CampaignLocation.LocationID, _TempMapCoordinate);
                // The first legend entry has no leading newline; e.g. label "3" and name "Harbour"
                // give "3:<indent=25%>Harbour</indent>", a TextMeshPro indent tag that lines up
                // the names.
                MapLegend.Items.text += (string.IsNullOrEmpty(MapLegend.Items.text) ?
                    string.Format("{0}:<indent=25%>{1}</indent>", _CampaignLocation.MapLabel, _CampaignLocation.Name)
                    :
                    string.Format("\n{0}:<indent=25%>{1}</indent>", _CampaignLocation.MapLabel, _CampaignLocation.Name));
            }

            // The first population subscribes the creator panel; later rebuilds only regenerate
            // its available map positions.
            if (_SetSubscribes)
                CreatorControlPanel.Subscribes();
            else
                CreatorControlPanel.GenerateAvailableMapPositions();

            // Designer mode is switched on only for rebuilds that add or change an area; every
            // other population leaves it off.
            SetDesignerMode(_AddingOrChangingArea);
            MapLegend.ResizeScroller();

            // Zoom is applied uniformly on all three axes from the saved value before the scroll
            // position is restored.
            ImageRectTransform.transform.localScale = new Vector3(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom,
                                                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom,
                                                                  CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom);
            _TempScrollRect.horizontalNormalizedPosition =
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos.x;
            _TempScrollRect.verticalNormalizedPosition =
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos.y;
            // The container is shown again, and the final yield waits one more frame before the
            // caller continues.
            ImageRectTransform.gameObject.SetActive(true);
            yield return null; 
        }

        // ********************************************************************************
        internal void SetDesignerMode(bool _SetDesignerMode)
        {
            // Sets the mode explicitly; PopulateMapController uses this form.
            DesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }

        // ********************************************************************************
        internal void ToggleDesignerMode()
        {
            // Flips the mode; wired to the designer mode button.
            DesignerMode = !DesignerMode;
            _SetDesignerModeDisplay();
        }

        // ********************************************************************************
        private void _SetDesignerModeDisplay()
        {
            // Creator controls and the normal navigation buttons are shown as opposites, and
            // placement mode is switched off on every change of mode.
            ChangeImage.gameObject.SetActive(DesignerMode);
            AddNewLocation.gameObject.SetActive(DesignerMode);
            CreatorControlPanel.gameObject.SetActive(DesignerMode);
            CreatorControlPanel.PlacementMode(false);
            ChangeViewButton.gameObject.SetActive(!DesignerMode);
            BackToPlayerMenuButton.gameObject.SetActive(!DesignerMode);
            MapLegend.OpenLegendButton.gameObject.SetActive(!DesignerMode);
            // Entering designer mode also closes any open legend detail panel.
            if (DesignerMode)
                MapLegend.CloseDetailPanel();
        }

        // ********************************************************************************
        public void ChangeZoom()
        {
            // Zoom cycles 1.25 → 1 → 0.5 → 0.4 → 0.3 → 1.25; any scale not in that list, including
            // 0.3, jumps to 1.25. Exact float comparison works for values this method set itself.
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

        // ********************************************************************************
        private void ChangeMapImage()
        {
            // Same PNG path as PopulateMapController, plus a matching ".meta" path that is deleted
            // together with the image.
            string _NewImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" +
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.ChapterID.ToString() + ".png",
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            string _NewImageMetaFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" +
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.ChapterID.ToString() + ".meta",
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Select Image is always offered; Remove Image appears only when a local map file
            // exists.
            ModalPanelDetails _ModalDetails = new ModalPanelDetails("", "Map images are best square and minimum 1024x1024.");
            _ModalDetails.Button1Details = new EventButtonDetails("Select Image", delegate ()
            {
                StartCoroutine(OpenFilePicker());
            });
            if (CS_UtilitiesFileIO.FileExists(_NewImageFileName))
            {
                _ModalDetails.Button2Details = new EventButtonDetails("Remove Image", delegate ()
                {
                    // Deletes the PNG and any meta file, then reloads the scene; on the rebuild
                    // the bundle image, if any, is used again.
                    CS_UtilitiesFileIO.FileDelete(_NewImageFileName);
                    if (CS_UtilitiesFileIO.FileExists(_NewImageMetaFileName)) CS_UtilitiesFileIO.FileDelete(_NewImageMetaFileName);
                    CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
                });
            }
            _ModalDetails.Button3Details = new EventButtonDetails("Cancel", delegate () { });
            CS_DialogModule.DialogController.AskQuestion(_ModalDetails, true);
        }

        // ********************************************************************************
        private IEnumerator OpenFilePicker()
        {
            // Waits one fixed update after the dialog button callback before opening the picker.
            yield return new WaitForFixedUpdate();
            // The chosen path is passed to AssignNewImage, which ignores an empty result.
            CS_UtilitiesFilePicking.FilePicker("Pick New Location Map Image", delegate (string _ImagePath)
            {
                AssignNewImage(_ImagePath);
            }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        // ********************************************************************************
        private void AssignNewImage(string _NewImage)
        {
            // An empty or null path, as from a cancelled pick, leaves the current image untouched.
            if (string.IsNullOrEmpty(_NewImage))
                return;

            string _TargetPath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + "chap_" +
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterData.ChapterID.ToString() + ".png",
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            // The maps folder is created on demand so the resized image can be written into it.
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_TargetPath)))
                CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(_TargetPath));

            // The size limit is the user's map setting capped at 4096; e.g. a setting of 8192
            // passes 4096, while 2048 passes 2048.
            CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _TargetPath,
                Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeMaps_Int, 4096f));

            // Only the map sprite is replaced from the saved file; markers and legend stay as they
            // are.
            MapImage.sprite = CS_UtilitiesImages.LoadImageFromFile(_TargetPath).ConvertToSprite();
        }

        // ********************************************************************************
        internal void AddNewCampaignLocation()
        {
            // Creating locations needs at least the GM subscription tier; lower tiers get an
            // information box and nothing is created.
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER");
                return;
            }

            ModalPanelDetails _ModalDetails = new ModalPanelDetails("Select a new Campaign Location Name", "");
            _ModalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
            // The text entered in the input dialog arrives here; empty or whitespace-only names
            // are rejected with a message instead of creating a location.
            _ModalDetails.Button2Details = new EventButtonDetails("Set New Name", delegate () { }, delegate (string _LocationName)
            {
                string _Temp = _LocationName;
                if (!string.IsNullOrWhiteSpace(_LocationName))
                { StartCoroutine(_MakeTheNewCampaignLocation(_Temp)); }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name");
            });
            CS_DialogModule.DialogController.GetInput(_ModalDetails);
        }

        // ********************************************************************************
        private IEnumerator _MakeTheNewCampaignLocation(string _NewName)
        {
            // Defaults put the location off the map at -9999 with size 100, so
            // PopulateMapController parks it until it is placed; its map label starts as its
            // location ID.
            DS_CampaignLocationsJSON.DS_CampaignLocationData _NewCampaignLocation = new DS_CampaignLocationsJSON.DS_CampaignLocationData();
            _NewCampaignLocation.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewCampaignLocation.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;
            _NewCampaignLocation.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
            _NewCampaignLocation.LocationID = CS_GlobalData.GlobalDataInstance.CampaignChaptersData.GetNextLocationID();
            _NewCampaignLocation.Name = _NewName;
            _NewCampaignLocation.MapLabel = _NewCampaignLocation.LocationID.ToString();
            _NewCampaignLocation.CoordInfo = new Vector2Int(-9999, -9999);
            _NewCampaignLocation.SizeInfo = new Vector2Int(100, 100);
            _NewCampaignLocation.DisplayOrder = 9999;

            // The location is added, saved and the lookup rebuilt before the map is repopulated,
            // so the rebuild and the panel see the new entry.
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Add(_NewCampaignLocation);
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.RebuildLookup();

            // The rebuild destroys the old markers, skips resubscribing and turns designer mode
            // on; only then is the new marker selected and put into placement mode.
            yield return PopulateMapController(true, false, true);
            CreatorControlPanel.SelectMapCoordinate(_NewCampaignLocation.LocationID);
            CreatorControlPanel.PlacementMode(true);
        }
        #endregion
    }
}
