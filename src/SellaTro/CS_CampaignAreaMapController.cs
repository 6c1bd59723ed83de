/*
 * Builds the campaign area map screen for the current campaign location. It loads the map image
 * from a local file first and an asset bundle second, creates one marker per campaign area of the
 * current chapter and location, and fills a text legend. It also restores the zoom and scroll
 * saved in the game state. Start must create MapCoordinates and give the creator panel its back
 * reference before PopulateMapController runs; only that first pass subscribes the creator, and
 * later passes regenerate its positions. Designer mode swaps the navigation buttons for editing
 * controls, and any way out checks the creator's Dirty flag first.
 */
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.ImageUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Campaign Area Map Controller
    /// </summary>
    public class CS_CampaignAreaMapController : BC_UGMInGameNetworkReceiver
    {
        /// <summary>
        /// Button to return to the main menu for this level
        /// </summary>
        [Header("Controller")]
        [SerializeField] private Button BackToPlayerMenuButton = null;

        /// <summary>
        /// Button to switch view mode
        /// </summary>
        [SerializeField] private Button DesignerModeButton = null;

        /// <summary>
        /// Button to go to the map view
        /// </summary>
        [SerializeField] private Button ChangeViewButton = null;

        /// <summary>
        /// Button to change the zoom
        /// </summary>
        [SerializeField] private Button ZoomButton = null;

        /// <summary>
        /// Scroll rect with the map
        /// </summary>
        [SerializeField] private ScrollRect MapScrollRect = null;

        /// <summary>
        /// Map Title
        /// </summary>
        [SerializeField] private CS_TMPThemeable MapTitle = null;

        /// <summary>
        /// Map subtitle
        /// </summary>
        [SerializeField] private CS_TMPThemeable MapSubTitle = null;

        /// <summary>
        /// Prefab for the campaign area coordinate on the map
        /// </summary>
        [Header("Population")]
        [SerializeField] private GameObject MapPrefab = null;

        /// <summary>
        /// Rect transform for the image
        /// </summary>
        [SerializeField] internal RectTransform ImageRectTransform = null;

        /// <summary>
        /// Map Legend 
        /// </summary>
        [SerializeField] private CS_MapLegend MapLegend = null;

        /// <summary>
        /// Image shown on the map
        /// </summary>
        [SerializeField] private Image MapImage = null;

        /// <summary>
        /// Integrated Creator
        /// </summary>
        [Header("Creator")]
        [SerializeField] internal CS_MapCreator CreatorControlPanel = null;

        /// <summary>
        /// Button to change the image
        /// </summary>
        [SerializeField] private Button ChangeImage = null;

        /// <summary>
        /// Button to add a new area
        /// </summary>
        [SerializeField] private Button AddNewArea = null;

        /// <summary>
        /// Read by _SetDesignerModeDisplay; SetDesignerMode sets it and ToggleDesignerMode flips
        /// it. While true, the editing controls are shown and the navigation buttons are hidden.
        /// </summary>
        internal bool DesignerMode = false;

        /// <summary>
        /// Available map coordinates
        /// </summary>
        internal Dictionary<uint, CS_MapCoordinate> MapCoordinates = null;

        /// <summary>
        /// Establish who we are to the main game controller instance
        /// </summary>
        private void Awake()
        {
            // Done in Awake so the reset is in place before Start reads the game state for the
            // titles, zoom and scroll position.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignArea);

            // No character sheet mode applies while this map screen is open.
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        /// <summary>
        /// Auto-start
        /// </summary>
        private IEnumerator Start()
        {
            // Sets the presence status for this screen before the map is built.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence(
                    "Selecting the Area Map",
                    "Being GM",
                    "ugm",
                    "The UGM",
                    "ugm",
                    "The UGM");

            // make the space for the available map coordinates
            MapCoordinates = new Dictionary<uint, CS_MapCoordinate>();

            // tell the creator who we are
            CreatorControlPanel.CampaignAreaMapController = this;

            // populate everything up
            yield return PopulateMapController(false, true, false);

            // set the map title and subtitle
            MapTitle.SetText(string.Format(@"""{0}"" {1}",
                                        CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationName,
                                        CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.AreaMapHeader));

            // The title set just above puts the location name in quotes and then the area map
            // header, so a location named Harbour with header Areas reads "Harbour" Areas. The
            // subtitle is used exactly as stored.
            MapSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.AreaMapSubHeader);

            // load the scene to prepare for interaction
            CS_SceneLoader.SceneLoaderInstance.LoadScene(string.Empty, CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);

            // set up the buttons
            BackToPlayerMenuButton.onClick.AddListener(delegate { SelectBackToMainMenu(); });
            // Listeners are attached only after PopulateMapController has finished, so a click
            // while the map is still loading has no handler.
            DesignerModeButton.onClick.AddListener(delegate { ToggleDesignerMode(); });
            ChangeViewButton.onClick.AddListener(delegate { SelectChangeView(); });
            ZoomButton.onClick.AddListener(delegate { ChangeZoom(); });
            // ChangeImage and AddNewArea are visible only in designer mode, under the control of
            // _SetDesignerModeDisplay.
            ChangeImage.onClick.AddListener(delegate { ChangeMapImage(); });
            AddNewArea.onClick.AddListener(delegate { AddNewCampaignArea(); });
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {
            // Escape does one of two things per frame: it leaves the screen when help is closed,
            // and closes help when it is open. Leaving goes through the same unsaved-changes
            // prompt as the back button.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                // When the help screen is open, Escape closes it and the map screen stays.
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }



        /// <summary>
        /// What happens if we get disconnected from the server mid session
        /// </summary>
        protected override void OnDisconnect()
        {
            // The game state is written out before the return to the main menu scene, so the
            // campaign position survives the lost connection.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected("SC__MainMenu");
        }

        /// <summary>
        /// Select change view
        /// </summary>
        private void SelectChangeView()
        {
            // Dirty marks unsaved edits in the creator panel. Instead of leaving, a three-button
            // prompt is shown.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails aEvent = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                aEvent.Button1Details = new EventButtonDetails("Cancel", delegate { });
                // Clears Dirty and calls this method again, which then takes the else branch and
                // leaves without saving the area data.
                aEvent.Button2Details = new EventButtonDetails("No Thanks", delegate { CreatorControlPanel.Dirty = false; SelectChangeView(); });
                aEvent.Button3Details = new EventButtonDetails("Yes Please",
                    delegate
                    {
                        // Saves the campaign areas, then clears Dirty and calls this method again
                        // so the else branch performs the navigation.
                        CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();

                        CreatorControlPanel.Dirty = false;
                        SelectChangeView();
                    }
                );

                // Cancel's delegate is empty, so that choice keeps the user on this screen with
                // the edits still pending.
                CS_DialogModule.DialogController.AskQuestion(aEvent);
            }
            else
            {
                // Records that the area list, not this map, is the current area view. Scroll is
                // stored as normalized values from 0 to 1, and zoom as the image's x scale;
                // PopulateMapController restores both next time.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode = false;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom = ImageRectTransform.localScale.x;

                // Switches to the area selection list scene.
                CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        /// <summary>
        /// Select "Back" to the campaign location selection
        /// </summary>
        public void SelectBackToMainMenu()
        {
            // Same unsaved-changes prompt as SelectChangeView; each answer that proceeds clears
            // Dirty and re-enters this method.
            if (CreatorControlPanel.Dirty)
            {
                ModalPanelDetails aEvent = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                aEvent.Button1Details = new EventButtonDetails("Cancel", delegate { });
                aEvent.Button2Details = new EventButtonDetails("No Thanks", delegate { CreatorControlPanel.Dirty = false; SelectBackToMainMenu(); });
                aEvent.Button3Details = new EventButtonDetails("Yes Please",
                    delegate
                    {
                        CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();

                        CreatorControlPanel.Dirty = false;
                        SelectBackToMainMenu();
                    }
                );

                CS_DialogModule.DialogController.AskQuestion(aEvent);
            }
            else
            {
                // Saves the view so the map reopens where it was left. Unlike SelectChangeView,
                // this path also writes the game state to storage before loading the next scene.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom = ImageRectTransform.localScale.x;

                CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();

                // Returns to whichever location view was in use, either the location map or the
                // location list, according to CurrentCampaignLocationMapMode.
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
            }
        }

        /// <summary>
        /// Populate all the map details
        /// </summary>
        /// <param name="_DestroyExisting"></param>
        /// <param name="_SetSubscribes"></param>
        /// <param name="_AddingOrChangingArea"></param>
        /// <returns></returns>
        internal IEnumerator PopulateMapController(bool _DestroyExisting, bool _SetSubscribes, bool _AddingOrChangingArea)
        {
            // Adding or changing an area captures the current scroll and zoom first. The restore
            // at the end of this method then keeps the view where the designer was working instead
            // of jumping to the last saved view.
            if (_AddingOrChangingArea)
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode = true;
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos = new Vector2(MapScrollRect.horizontalNormalizedPosition, MapScrollRect.verticalNormalizedPosition);
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom = ImageRectTransform.localScale.x;
            }

            // turn off the image
            ImageRectTransform.gameObject.SetActive(false);

            // Stays null if neither the local file nor the bundle supplies an image, and
            // MapImage.sprite is then set to null.
            Sprite _PortraitSprite = null;

            // The scroll rect above the image is handed to each marker and used at the end to
            // restore the scroll position.
            ScrollRect _TempScrollRect = ImageRectTransform.GetComponentInParent<ScrollRect>();

            // The lookup is rebuilt on every pass. AreaID must be unique among the areas of the
            // location, since Dictionary.Add throws on a repeated key.
            MapCoordinates.Clear();

            // destroy all the existing map icons
            if (_DestroyExisting)
            {
                // Passing true includes inactive markers, and all of them are destroyed. Start
                // passes false because no markers exist yet; repopulation after adding an area
                // passes true so that no markers are duplicated.
                CS_MapCoordinate[] _ExistingMapCoords = ImageRectTransform.transform.GetComponentsInChildren<CS_MapCoordinate>(true);
                for (int i = _ExistingMapCoords.Length - 1; i >= 0; i--)
                {
                    Destroy(_ExistingMapCoords[i].gameObject);
                }
            }

            // check the the bundle is loaded
            if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) &&
                CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle == null)
            {
                // A bundle that is registered but not yet loaded is loaded here, and the method
                // waits for it, so the bundle image lookup below can use it.
                yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle);
            }

            /////////////////////////////////////////////////////////////////////////////
            // check for an image in the expected local location 
            string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + @"chap_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.ChapterID.ToString() + @"_loc_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.LocationID.ToString() + @".png",
                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // The game set ID and campaign ID fill the template's format placeholders, followed by
            // chap_<chapter>_loc_<location>.png; chapter 2, location 5 gives a name ending
            // chap_2_loc_5.png. A local file takes precedence over the bundle image.
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName).ConvertToSprite();
            }

            /////////////////////////////////////////////////////////////////////////////
            // if no image yet, look where the campaign is supposed to get it from
            else if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle) && !string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.BundleMapImageID))
            {
                // This runs only when the bundle name is present in LoadedAssetBundles, which it
                // indexes directly; the earlier check only loads it when the key exists.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.BundleMapImageID);
                // Waits for the asynchronous load to finish before reading the asset.
                yield return _BundleRequest;

                // The as cast gives null when the loaded asset is not a Sprite, which leaves the
                // map without an image.
                _PortraitSprite = _BundleRequest.asset as Sprite;
            }

            // clear the legend
            MapLegend.Items.text = string.Empty;

            // set the image
            MapImage.sprite = _PortraitSprite;

            // load in the campaign areas for this location
            foreach (DS_CampaignAreasJSON.DS_CampaignAreaData _CampaignArea in CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Where(s => s.ChapterID.Equals(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID) && s.LocationID.Equals(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID)).OrderBy(s => s.DisplayOrder))
            {
                // Each marker is parented to the image, so it moves and scales with the map when
                // it is zoomed or scrolled.
                GameObject _TempGameObject = Instantiate(MapPrefab, ImageRectTransform.transform);
                CS_MapCoordinate _TempMapCoordinate = _TempGameObject.GetComponent<CS_MapCoordinate>();

                // if the _TempMapCoordinate has a valid size and coordinates will be valid - otherwise put it off screen so it doesn't matter
                if (_CampaignArea.SizeInfo.x > 50 && _CampaignArea.SizeInfo.y > 50)
                {
                    // Both dimensions exceeded 50, so the stored coordinates and label size are
                    // used directly.
                    _TempMapCoordinate.transform.localPosition = new Vector3(_CampaignArea.CoordInfo.x, _CampaignArea.CoordInfo.y);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(_CampaignArea.SizeInfo.x, _CampaignArea.SizeInfo.y);
                }
                else
                {
                    // A size of 100x40 fails the check, so the marker is parked far outside the
                    // map at a default 100x100 size. Areas created by _MakeTheNewCampaignArea are
                    // 100x100 but also start at -9999, -9999 until they are placed.
                    _TempMapCoordinate.transform.localPosition = new Vector3(-9999, -9999);
                    _TempMapCoordinate.TextMeshRectTransform.sizeDelta = new Vector2(100, 100);
                }

                // The short map label shows on the marker; the full name appears only in the
                // legend.
                _TempMapCoordinate.TextMesh.text = _CampaignArea.MapLabel;

                // The marker receives the scroll rect before its data and controller references
                // are assigned.
                _TempMapCoordinate.PopulateMapItem(_TempScrollRect);

                // Each marker keeps its area data and a reference back to this controller.
                _TempMapCoordinate.CampaignAreaData = _CampaignArea;
                _TempMapCoordinate.CampaignAreaMapController = this;

                // add to the lists
                MapCoordinates.Add(_CampaignArea.AreaID, _TempMapCoordinate);
                // Adds one legend line per area in display order; only the first line has no
                // leading newline. Label 3 with name Docks gives 3:<indent=25%>Docks</indent>, a
                // rich-text indent that aligns every name at a quarter of the width.
                MapLegend.Items.text += string.IsNullOrEmpty(MapLegend.Items.text) ? string.Format("{0}:<indent=25%>{1}</indent>", _CampaignArea.MapLabel, _CampaignArea.Name) : string.Format("\n{0}:<indent=25%>{1}</indent>", _CampaignArea.MapLabel, _CampaignArea.Name);
            }

            // subscribe the creator
            if (_SetSubscribes)
                CreatorControlPanel.Subscribes();
            else
                CreatorControlPanel.GenerateAvailableMapPositions();

            // make sure it is showing the correct mode
            SetDesignerMode(_AddingOrChangingArea);

            // Resizes the legend scroller now that all legend lines have been appended.
            MapLegend.ResizeScroller();

            // set the zoom
            ImageRectTransform.transform.localScale = new Vector3(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom);

            // set the scroll position
            _TempScrollRect.horizontalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos.x;
            // Normalized positions run from 0 to 1 on each axis, so a saved (0.5, 0.5) returns the
            // view to the middle of the scrollable area.
            _TempScrollRect.verticalNormalizedPosition = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos.y;

            // turn images back on
            ImageRectTransform.gameObject.SetActive(true);

            // finished
            yield return null;
        }

        #region Modes


        /// <summary>
        /// Display the Designer Mode buttons and controls
        /// </summary>
        /// <param name="_SetDesignerMode"></param>
        internal void SetDesignerMode(bool _SetDesignerMode)
        {
            // Sets the mode explicitly. PopulateMapController uses this to enter designer mode
            // only when an area is being added or changed.
            DesignerMode = _SetDesignerMode;

            // The display must be refreshed whenever the flag changes, since the buttons do not
            // read it on their own.
            _SetDesignerModeDisplay();
        }

        /// <summary>
        /// Wired to DesignerModeButton; flips the mode and then refreshes which controls are shown.
        /// </summary>
        internal void ToggleDesignerMode()
        {
            // turn it on or off
            DesignerMode = !DesignerMode;

            _SetDesignerModeDisplay();
        }

        /// <summary>
        /// Show or hide the controls for the current designer mode
        /// </summary>
        private void _SetDesignerModeDisplay()
        {
            // designer controls only in designer mode
            ChangeImage.gameObject.SetActive(DesignerMode);
            // Adding areas and changing the image are available only in designer mode.
            AddNewArea.gameObject.SetActive(DesignerMode);
            // The creator panel is shown or hidden together with the designer buttons. Every
            // refresh turns placement mode off, so a caller that wants placement must enable it
            // afterwards.
            CreatorControlPanel.gameObject.SetActive(DesignerMode);

            // reset the mode
            CreatorControlPanel.PlacementMode(false);
            // The navigation buttons are hidden while designing, but Escape still reaches
            // SelectBackToMainMenu and its Dirty prompt.
            ChangeViewButton.gameObject.SetActive(!DesignerMode);
            BackToPlayerMenuButton.gameObject.SetActive(!DesignerMode);
            MapLegend.OpenLegendButton.gameObject.SetActive(!DesignerMode);

            // Entering designer mode closes any open legend detail panel.
            if (DesignerMode)
                MapLegend.CloseDetailPanel();
        }

        /// <summary>
        /// Steps the zoom through 1.25, 1, 0.5, 0.4, 0.3 and then back to 1.25. Any other scale,
        /// such as a saved 0.75, jumps to 1.25. The new zoom is saved into the game state only when
        /// the screen is left.
        /// </summary>
        public void ChangeZoom()
        {
            if (ImageRectTransform.transform.localScale.x == 1.25f)
            {
                ImageRectTransform.transform.localScale = new Vector3(1, 1, 1);
            }
            else if (ImageRectTransform.transform.localScale.x == 1f)
            {
                ImageRectTransform.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            }
            else if (ImageRectTransform.transform.localScale.x == 0.5f)
            {
                ImageRectTransform.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            }
            else if (ImageRectTransform.transform.localScale.x == 0.4f)
            {
                ImageRectTransform.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
            }
            else
            {
                ImageRectTransform.transform.localScale = new Vector3(1.25f, 1.25f, 1.25f);
            }
        }

        #endregion

        #region Change Image

        /// <summary>
        /// selection of the map image
        /// </summary>
        private void ChangeMapImage()
        {
            // Same path as the one PopulateMapController checks first, so an image saved here
            // overrides any bundle image.
            string _NewImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + @"chap_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.ChapterID.ToString() + @"_loc_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.LocationID.ToString() + @".png",
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // The companion .meta file has the same name as the image, with a different extension.
            string _NewImageMetaFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + @"chap_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.ChapterID.ToString() + @"_loc_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.LocationID.ToString() + @".meta",
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            ModalPanelDetails aEvent = new ModalPanelDetails("", "Map images are best square and minimum 1024x1024.");
            // The picker runs in a coroutine so it can wait one fixed update before opening.
            aEvent.Button1Details = new EventButtonDetails("Select Image", delegate { StartCoroutine(OpenFilePicker()); });

            // Remove Image is offered only when a local image exists.
            if (CS_UtilitiesFileIO.FileExists(_NewImageFileName))
            {
                // Removing deletes the image and its meta file, then reloads the scene. The map
                // then falls back to the bundle image, if there is one, or shows no image.
                aEvent.Button2Details = new EventButtonDetails("Remove Image",
                    delegate
                    {
                        CS_UtilitiesFileIO.FileDelete(_NewImageFileName);
                        if (CS_UtilitiesFileIO.FileExists(_NewImageMetaFileName)) CS_UtilitiesFileIO.FileDelete(_NewImageMetaFileName);
                        CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
                    });
            }

            // Cancel's delegate is empty, so choosing it leaves the image unchanged.
            aEvent.Button3Details = new EventButtonDetails("Cancel", delegate { });

            CS_DialogModule.DialogController.AskQuestion(aEvent);
        }

        /// <summary>
        /// Open the file picker and choose a new image for the area
        /// </summary>
        /// <returns></returns>
        private IEnumerator OpenFilePicker()
        {
            // pause for editor to work only
            yield return new WaitForFixedUpdate();

            // The path the user picks is passed to AssignNewImage.
            CS_UtilitiesFilePicking.FilePicker("Pick New Area Map Image", (_ImagePath) => { AssignNewImage(_ImagePath); }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        /// <summary>
        /// Assign the new image to the map
        /// </summary>
        /// <param name="_NewImage"></param>
        private void AssignNewImage(string _NewImage)
        {
            // A null or empty path leaves the current image unchanged.
            if (string.IsNullOrEmpty(_NewImage)) return;

            string _NewImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__ + @"chap_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.ChapterID.ToString() + @"_loc_" +
                                                      CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationData.LocationID.ToString() + @".png",
                                                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // The maps folder for this game set and campaign is created if it is missing, so that
            // saving the image can succeed.
            if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_NewImageFileName))) CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(_NewImageFileName));

            // The size limit is the smaller of the setting and 4096: a setting of 8192 gives 4096,
            // and a setting of 2048 gives 2048.
            CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _NewImageFileName, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeMaps_Int, 4096f));

            // The sprite is built from the saved, resized file rather than the picked source, so
            // the display matches what PopulateMapController will load.
            MapImage.sprite = CS_UtilitiesImages.LoadImageFromFile(_NewImageFileName).ConvertToSprite();
        }
        #endregion

        #region Add a New Campaign Area

        /// <summary>
        /// Add a new campaign area
        /// </summary>
        internal void AddNewCampaignArea()
        {
            // only GM/UGM can do this
            if (CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__)
            {
                // Users below the GM sub mode only get a message and cannot add an area.
                CS_DialogModule.DialogController.DisplayInformationBox("CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER", 0);
                return;
            }

            // An input dialog asks for a name; the delegate on the second button receives the text
            // the user typed.
            ModalPanelDetails aEvent = new ModalPanelDetails("Select a new Campaign Area Name", "");
            aEvent.Button1Details = new EventButtonDetails("Cancel", delegate { });
            aEvent.Button2Details = new EventButtonDetails("Set New Name", delegate { }, delegate (string _AreaName)
            {
                // The name is passed on as typed; only blank names are rejected.
                string _SaveID = _AreaName;

                // A name that is empty or only whitespace gets an information box instead of a new
                // area.
                if (!string.IsNullOrWhiteSpace(_AreaName))
                {
                    StartCoroutine(_MakeTheNewCampaignArea(_SaveID));
                }
                else
                {
                    CS_DialogModule.DialogController.DisplayInformationBox("You cannot have a blank name", 0);
                }
            });
            CS_DialogModule.DialogController.GetInput(aEvent);
        }

        /// <summary>
        /// Make the new campaign area
        /// </summary>
        /// <param name="_NewName"></param>
        /// <returns></returns>
        private IEnumerator _MakeTheNewCampaignArea(string _NewName)
        {
            // make the new iems
            DS_CampaignAreasJSON.DS_CampaignAreaData _NewCampaignArea = new DS_CampaignAreasJSON.DS_CampaignAreaData();

            // set the details for the new item
            _NewCampaignArea.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            // New areas start as normal cards with in-development status, tied to the current
            // chapter and location.
            _NewCampaignArea.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;
            _NewCampaignArea.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
            _NewCampaignArea.LocationID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
            // The area ID comes from the campaign locations data. It becomes the MapCoordinates
            // key and, as text, the default map label.
            _NewCampaignArea.AreaID = CS_GlobalData.GlobalDataInstance.CampaignLocationsData.GetNextAreaID();
            _NewCampaignArea.Name = _NewName;
            // Area ID 12 gets the map label 12 until it is edited.
            _NewCampaignArea.MapLabel = _NewCampaignArea.AreaID.ToString();
            // Starts far off the map at 100x100, so it passes the size check in
            // PopulateMapController but stays out of view until it is placed.
            _NewCampaignArea.CoordInfo = new Vector2Int(-9999, -9999);
            _NewCampaignArea.SizeInfo = new Vector2Int(100, 100);

            // A display order of 9999 sorts the new area after every area with a lower order in
            // both the markers and the legend.
            _NewCampaignArea.DisplayOrder = 9999;

            // put on the end of the list
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.Add(_NewCampaignArea);

            // save the data
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();

            // The lookup is rebuilt after the list has changed and been saved, before the map is
            // repopulated.
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();

            // repopulate
            yield return PopulateMapController(true, false, true);

            // select the item
            CreatorControlPanel.SelectMapCoordinate(_NewCampaignArea.AreaID);

            // Runs after the repopulation, because that pass rebuilds MapCoordinates with the new
            // AreaID and resets placement mode to off. The new area is therefore selected first
            // and then placement mode is switched on.
            CreatorControlPanel.PlacementMode(true);
        }

        #endregion
    }
}
