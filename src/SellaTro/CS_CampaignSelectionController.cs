/*
 * Builds and runs the campaign selection screen: it lists the campaign records of the current game
 * set as a horizontal row of portraits and lets the user open, view, edit, add, duplicate or
 * delete campaigns. Start waits for SetUpSelection, which waits for global data loading to finish,
 * gives each listed record a new DisplayOrder, then makes a portrait for each campaign whose
 * folder exists and links the portraits into a previous/next chain. UpdatePortraitImage picks each
 * portrait's sprite through a chain of fallbacks: the campaign's own image file, then the
 * campaign's asset bundle, then a default icon. After a campaign is added, removed or changed, the
 * in-memory campaign list and its saved JSON are updated first, and then RefreshCampaigns reloads
 * the scene so Awake and Start rebuild the list from that data. Designer mode is a single flag
 * that _SetDesignerModeDisplay applies to every portrait's buttons and to the add button.
 */
using SellaTro.Data;
using SellaTro.Utilities.FileIO;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CampaignSelectionController : MonoBehaviour
    {
        #region Interfaces and Variables
        // --------------------------------------------------------------------------

        [Header("Controller")]
        [SerializeField] private Button BackToPlayerMenuButton = null;
        [SerializeField] private Button DesignerModeButton = null;
        [SerializeField] private Toggle ShowHiddenCampaignsToggle = null;
        [SerializeField] private Button AddCampaign = null;
        /// <summary>
        /// Opened read-only by InformationCampaign and editable by ChangeCampaign; both pass
        /// RefreshCampaigns as the callback that runs when the viewer closes.
        /// </summary>
        [SerializeField] private CS_CampaignViewer CampaignViewer = null;
        // --------------------------------------------------------------------------

        [Header("Population")]
        [SerializeField] private GameObject CampaignPrefab = null;
        /// <summary>
        /// Parent of every portrait; its children are laid out, counted for width and cleared
        /// through GetComponentsInChildren on BC_Portrait.
        /// </summary>
        [SerializeField] private RectTransform CampaignRootScroller = null;
        /// <summary>
        /// Must carry a CS_AddNewWithID; it is used both for a new campaign and for a duplicate,
        /// and it is parented under the game dialog controller.
        /// </summary>
        [SerializeField] private GameObject AddNewDialogPrefab = null;

        /// <summary>
        /// Shared by SetDesignerMode, ToggleDesignerMode and _SetDesignerModeDisplay; each rebuild
        /// of the list sets it back to false.
        /// </summary>
        private bool IsDesignerMode = false;
        #endregion        
        #region Methods
        // ---------------------------------------------------------------------------

        private void Awake()
        {
            // Runs before Start, so the game state is reset to campaign mode before the list reads
            // CurrentGameSetID and related values from it.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates(CS_GlobalCollections.ENUM_ResetGameStateMode.Campaign);
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        // -----------------------------------------------------------------------------
        IEnumerator Start()
        {
            // Start is a coroutine, so Unity waits on it; the first build passes false, so hidden
            // campaigns are left out at first.
            CS_DiscordController.DiscordControllerInstance.UpdatePresence("Selecting the Campaign", "Being GM", "ugm", "The UGM", "ugm", "The UGM");
            // Waiting here means the button and toggle listeners below are added only once the
            // portraits exist.
            yield return SetUpSelection(false);
            ShowHiddenCampaignsToggle.gameObject.SetActive(true);
            ShowHiddenCampaignsToggle.onValueChanged.AddListener(delegate (bool x) {
                ToggleHiddenCampaigns(x);
            });
            // This call runs only after the list is built, so the FadeOut happens over the
            // finished row of portraits.
            CS_SceneLoader.SceneLoaderInstance.LoadScene("", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            BackToPlayerMenuButton.onClick.AddListener(delegate () { SelectBackToMainMenu(); });
            DesignerModeButton.onClick.AddListener(delegate () { ToggleDesignerMode(); });
            AddCampaign.onClick.AddListener(() => AddNewCampaign());
        }

        /// <summary>
        /// Destroys every current portrait and builds the list again, with or without hidden
        /// campaigns. The rebuild also turns designer mode off.
        /// </summary>
        internal void ToggleHiddenCampaigns(bool _ShowAllCampaigns)
        {
            // GetComponentsInChildren without true only finds active portraits. Inactive ones are
            // not destroyed here.
            foreach(BC_Portrait c in CampaignRootScroller.GetComponentsInChildren<BC_Portrait>())
            {
                Destroy(c.gameObject);
            }
            StartCoroutine(SetUpSelection(_ShowAllCampaigns));
        }

        //----------------------------------------------------------------------------- 
        void Update()
        {
            // Escape closes the help screen if it is open; otherwise it goes back to the Games
            // Master menu. A single key press does only one of the two.
            if (Input.GetKeyDown(KeyCode.Escape) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                SelectBackToMainMenu();
            }
            else if (Input.GetKeyDown(KeyCode.Escape) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen)
            {
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
            }
        }
        //----------------------------------------------------------------------------- 
        public void SelectBackToMainMenu()
        {
            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }


        // --------------------------------------------------------------------------
        internal IEnumerator SetUpSelection(bool _ShowAllCampaigns)
        {
            // The scroller is hidden while portraits are added and laid out, and shown again at
            // the end.
            CampaignRootScroller.gameObject.SetActive(false);
            CS_CampaignPortrait _TempPreviousPortrait = null;
            Sprite _PortraitSprite = null;

            // Waits frame by frame until the global data has finished loading, so CampaignData is
            // not read while it is half-filled.
            while (CS_GlobalData.GlobalDataInstance.DataIsLoading)
                yield return null;

            IOrderedEnumerable<DS_CampaignsJSON.DS_CampaignData> _CampaignList;
            // true lists every record; false drops records with HideCampaign set. Either way, the
            // order is by the stored DisplayOrder.
            if (_ShowAllCampaigns)
                _CampaignList = CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.OrderBy(s => s.DisplayOrder);
            else
                _CampaignList = CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.Where(s => s.HideCampaign.Equals(false)).OrderBy(s => s.DisplayOrder);

            // Renumbers the listed records 1, 2, 3 in their sorted order. For example, stored
            // orders 4, 10 and 9999 become 1, 2 and 3, which is how a new record given 9999 ends
            // up last. Hidden records that are filtered out keep their old numbers, and a record
            // without a folder still uses up a number.
            int _DisplayOrder = 1;
            foreach (DS_CampaignsJSON.DS_CampaignData _Campaign in _CampaignList)
            {
                // This changes the shared record objects in memory. The numbers reach disk only
                // when a later SaveJSON runs.
                _Campaign.DisplayOrder = _DisplayOrder;
                _DisplayOrder++;
                // This stops any ApplicationBundle Campaigns that don't actually have any directories associated with them
                // I.E. they are returned to default values
                if (CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Campaign.CampaignID)))
                {
                    // The sprite variable is shared across iterations and set through the
                    // callback, so it is cleared first. Otherwise a portrait could show the
                    // previous campaign's image if no sprite is delivered.
                    _PortraitSprite = null;
                    // The bundle is loaded only when its entry is registered but not yet loaded. A
                    // BundleID missing from LoadedAssetBundles skips this, and the image lookup
                    // below then falls back to the default icon.
                    if (!string.IsNullOrEmpty(_Campaign.BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_Campaign.BundleID) && CS_GlobalBundles.LoadedAssetBundles[_Campaign.BundleID].LoadedAssetBundle == null)
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_Campaign.BundleID);

                    // Portraits are made only for campaigns whose folder exists, so the
                    // previous/next chain links only the portraits that are shown.
                    GameObject _TempGameObject = Instantiate(CampaignPrefab, CampaignRootScroller.transform);
                    CS_CampaignPortrait _TempPortrait = _TempGameObject.GetComponent<CS_CampaignPortrait>();
                    // Builds a doubly linked list in display order. The first portrait has no
                    // previous portrait, and the last one gets no next portrait.
                    _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                    if (_TempPortrait.PreviousPortrait != null)
                        _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;
                    _TempPortrait.CampaignData = _Campaign;
                    _TempPortrait.CampaignSelectionController = this;
                    // default to the current GameSets
                    string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ + "cpimage.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _Campaign.CampaignID);
                    // A coroutine cannot return a value, so the chosen sprite comes back through
                    // this lambda before PopulatePortrait uses it.
                    yield return UpdatePortraitImage(_ImageFileName, _TempPortrait, (Sprite x) => { _PortraitSprite = x; }, _Campaign);
                    _TempPortrait.PopulatePortrait(_PortraitSprite);
                    _TempPreviousPortrait = _TempPortrait;
                }
            }
            // Applies the display for designer mode off to the new portraits, which hides the
            // designer buttons and the add button.
            SetDesignerMode(false);

            // Runs after every portrait exists, because the scroller width is the sum of their
            // widths.
            ResizeScroller();

            CampaignRootScroller.gameObject.SetActive(true);
            yield return null;
        }

        /// <summary>
        /// Picks a sprite in three steps: the image file in the campaign folder; if that is missing
        /// and the campaign's bundle is registered, the bundle asset named after the file without
        /// its extension; and if neither gave a sprite, the newcampaignicon default. The result
        /// goes to _PortraitAction rather than being returned.
        /// </summary>
        public IEnumerator UpdatePortraitImage(string _ImageFileName, BC_Portrait _TempPortrait, UnityEngine.Events.UnityAction<Sprite> _PortraitAction, DS_CampaignsJSON.DS_CampaignData _Campaign)
        {
            Sprite _PortraitSprite = null;
            AssetBundleRequest _BundleRequest;

            // default to the current GameSets
            if (CS_UtilitiesFileIO.FileExists(_ImageFileName))
            {
                // load it from the current GameSet
                _PortraitSprite = CS_Texture2DExtensions.ConvertToSprite(Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(_ImageFileName));
                // Only an image loaded from a file records its path and is marked rotatable. This
                // is what later lets designer mode show the rotate button.
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.IsImageRotatable = true;
            }
            else if (!string.IsNullOrEmpty(_Campaign.BundleID) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey(_Campaign.BundleID))
            {
                // load it from the ApplicationBundle, from it's preferred gameset
                _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[_Campaign.BundleID].LoadedAssetBundle.LoadAssetAsync<Sprite>(CS_UtilitiesFileIO.FileGetFileNameWithoutExtension(_ImageFileName));
                // Waits for the asynchronous asset load. A missing asset leaves asset null, and
                // `as Sprite` keeps that null, which moves on to the default icon.
                yield return _BundleRequest;
                if (_BundleRequest != null)
                    _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            //default to the current GameSets is none of the above two worked
            // or there was no image at all
            if (_PortraitSprite == null)
            {
                // Takes the default icon from the current game set's asset bundle when that bundle
                // is registered. It loads the bundle first if it is registered but not yet loaded.
                if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle)
                )
                {
                    // The load the background from the asset bundle as it is valid
                    if (!string.IsNullOrEmpty(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                        CS_GlobalBundles.LoadedAssetBundles.ContainsKey(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle) &&
                        CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null)
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle);

                    // At this point the bundle is registered, and if it was unloaded it has just
                    // been loaded.
                    _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>("newcampaignicon");
                    yield return _BundleRequest;
                    if (_BundleRequest != null)
                        _PortraitSprite = _BundleRequest.asset as Sprite;
                }
                else
                {
                    // Without a usable bundle, the icon comes from the game set's templates
                    // folder, and is first copied there from the bundle if the file is not there
                    // yet.
                    if (!CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)))
                    {
                        // this typically happens when the default files are copied into the directories for the first time.
                        yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates(
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID,
                            "newcampaignicon",
                            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                            ".png"
                        );
                        _PortraitSprite = CS_Texture2DExtensions.ConvertToSprite(Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)));
                    }
                    else
                    {
                        _PortraitSprite = CS_Texture2DExtensions.ConvertToSprite(Utilities.ImageUtils.CS_UtilitiesImages.LoadImageFromFile(string.Format(CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID)));
                    }
                }
            }
            // Always called, even when the sprite stayed null, so the caller's variable is always
            // set.
            _PortraitAction(_PortraitSprite);
        }


        // -------------------------------------------------------------------------
        private void ResizeScroller()
        {
            // Lays the portraits out and then sets the scroller width to their total. For example,
            // three portraits 200 wide give a width of 600.
            float _ScrollerSize = 0;
            _GetTrackHorizontalSizes(out _ScrollerSize, true);
            CampaignRootScroller.sizeDelta = new Vector2(_ScrollerSize, -60); // magic stuff to fix scrolling horizontal size issue
        }

        /// <summary>
        /// Adds up the widths of all portraits, including inactive ones. When _ReOrder is true, it
        /// also places them from left to right at the running offset: with widths 200, 250 and 200,
        /// they go to x = 0, 200 and 450. Each portrait's vertical sizeDelta is set to 0, so its
        /// height comes from its anchors alone.
        /// </summary>
        private void _GetTrackHorizontalSizes(out float _ScrollerSize, bool _ReOrder)
        {
            _ScrollerSize = 0;
            float _CurrentY = 0;
            BC_Portrait[] _Portraits = CampaignRootScroller.GetComponentsInChildren<BC_Portrait>(true);
            foreach (BC_Portrait _Portrait in _Portraits)
            {
                _ScrollerSize += _Portrait.PortraitRectTransform.rect.width;
                if (_ReOrder)
                {
                    // Only x changes; the current y is kept. _CurrentY holds the running
                    // horizontal offset despite its name.
                    _Portrait.PortraitRectTransform.anchoredPosition = new Vector3(_CurrentY, _Portrait.PortraitRectTransform.anchoredPosition.y);
                    _Portrait.PortraitRectTransform.sizeDelta = new Vector2(_Portrait.PortraitRectTransform.sizeDelta.x, 0);
                    _CurrentY += _Portrait.PortraitRectTransform.rect.width;
                }

            }
        }
        // -------------------------------------------------------------------------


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
            // Includes inactive portraits, so hidden ones also get the right buttons when they
            // become active.
            BC_Portrait[] _Portraits = CampaignRootScroller.GetComponentsInChildren<BC_Portrait>(true);
            foreach (BC_Portrait _Portrait in _Portraits)
            {
                _Portrait.MoveLeftButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.DeleteButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.DuplicateButton.gameObject.SetActive(IsDesignerMode);
                // The information button is the only control shown outside designer mode, and it
                // is hidden inside designer mode.
                _Portrait.InformationButton.gameObject.SetActive(!IsDesignerMode);
                _Portrait.ChangeButton.gameObject.SetActive(IsDesignerMode);
                _Portrait.MoveRightButton.gameObject.SetActive(IsDesignerMode);
                // The rotate button needs both designer mode and an image loaded from a file,
                // since only that path sets IsImageRotatable.
                _Portrait.RotateImageButton.gameObject.SetActive(IsDesignerMode && _Portrait.IsImageRotatable);
                (_Portrait as CS_CampaignPortrait).ValidateButton.gameObject.SetActive(false);
            }
            AddCampaign.gameObject.SetActive(IsDesignerMode);
        }

        /// <summary>
        /// Reloading the scene runs Awake and Start again, which rebuilds the portraits from the
        /// current CampaignData. Every add, remove and viewer close goes through here.
        /// </summary>
        internal void RefreshCampaigns()
        {
            // We need to reload the PC so that the Campaigns are updated and loaded
            CS_SceneLoader.SceneLoaderInstance.ReloadCurrentLevel();
        }

        internal IEnumerator RemoveCampaign(DS_CampaignsJSON.DS_CampaignData _CampaignData)
        {
            // Removes every record with a matching ID, so duplicate IDs are all removed too. The
            // change is saved before the folder is deleted and before the reload.
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.RemoveAll(x => x.CampaignID == _CampaignData.CampaignID);
            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            string _DirectoryToDelete = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignData.CampaignID);
            if (CS_UtilitiesFileIO.DirectoryExists(_DirectoryToDelete))
                CS_UtilitiesFileIO.DirectoryDelete(_DirectoryToDelete, true);
            // Reloads the campaign list from the file that was just saved, then reloads the scene
            // to show it.
            CS_GlobalData.GlobalDataInstance.CampaignData.LoadJSON();
            RefreshCampaigns();
            yield return null;
        }

        internal void ChangeCampaign(DS_CampaignsJSON.DS_CampaignData _CampaignData)
        {
            CampaignViewer.OpenViewer(false, _CampaignData, delegate ()
            {
                RefreshCampaigns();
            });
        }

        /// <summary>
        /// Opens the ID, name and notes dialog. On confirm with a non-empty ID and name, it starts
        /// building the campaign and closes the dialog. If either is empty, it shows a message and
        /// keeps the dialog open. Cancel only closes the dialog.
        /// </summary>
        private void AddNewCampaign()
        {
            CS_AddNewWithID _NewCampaign = Instantiate(AddNewDialogPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_AddNewWithID>();
            _NewCampaign.GetNewEntry("New Campaign Setup", CS_AddNewWithID.ENUM_EntryType.Campaign, delegate (string _ID, string _Name, string _Notes)
            {
                if (!string.IsNullOrEmpty(_ID) && !string.IsNullOrEmpty(_Name))
                {
                    StartCoroutine(_MakeTheNewCampaign(_ID, _Name, _Notes));
                    Destroy(_NewCampaign.gameObject);
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("Campaign Name and ID cannot be blank", 0);
            },
            delegate ()
            {
                Destroy(_NewCampaign.gameObject);
            });
        }

        /// <summary>
        /// Builds a new campaign from the game set's templates: it creates the folders, copies the
        /// template files, fills in CampaignSingle.json, adds an index record and saves it, then
        /// reloads the scene.
        /// </summary>
        private IEnumerator _MakeTheNewCampaign(string _DestinationID, string _NewName, string _NewNotes)
        {
            // Start Processing the Template
            _DestinationID = ("usr_cp_" + _DestinationID.Trim()).ToUpper();

            string _DestinationFolder = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID);
            // An existing folder ends the build with a message, so no existing campaign is
            // overwritten. The dialog is already closed at this point.
            if (CS_UtilitiesFileIO.DirectoryExists(_DestinationFolder))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Campaign already exists on your device", 0);
                yield break;
            }
            // Create the big dirctory
            CS_UtilitiesFileIO.DirectoryCreate(_DestinationFolder);
            // The NPC and area element folders are created only if missing. The other subfolders
            // are created without checking.
            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));

            if (!CS_UtilitiesFileIO.DirectoryExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID)))
                CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AREA_ELEMENTS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));
            CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));
            CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_MAPS__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));
            CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));
            CS_UtilitiesFileIO.DirectoryCreate(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID));
            // Fill the new folder from the templates
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"CampaignAreas",_DestinationFolder, "CampaignAreas", ".json", true, false);
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"CampaignChapters",_DestinationFolder, "CampaignChapters", ".json", true, false);
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"CampaignLocations",_DestinationFolder, "CampaignLocations", ".json", true, false);
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"CampaignNPCs",_DestinationFolder, "CampaignNPCs", ".json", true, false);
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"CampaignSingle",_DestinationFolder, "CampaignSingle", ".json", true, false);
            yield return CS_UtilitiesModule.GetNewTextTemplate(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,"License",_DestinationFolder, "license", "", true, false);

            // The path joins the folder and the file name with no separator, so the folder string
            // from __JSON_GAMESET_CAMPAIGN_FILES__ must end with one.
            DS_CampaignSingleJSON _CurrentCampaignSingle = JsonUtility.FromJson<DS_CampaignSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format("{0}CampaignSingle{1}", _DestinationFolder, ".json")));
            _CurrentCampaignSingle.CampaignID = _DestinationID;
            _CurrentCampaignSingle.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _CurrentCampaignSingle.Name = _NewName;
            _CurrentCampaignSingle.BaseGameSetID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
            _CurrentCampaignSingle.Description = _NewNotes;


            // The index record is made from the updated single data. 9999 puts it after the others
            // until the next SetUpSelection renumbers it.
            DS_CampaignsJSON.DS_CampaignData _CurrentCampaignRecord = _CurrentCampaignSingle.CloneFromSingleData(_DestinationID, _NewName);
            _CurrentCampaignRecord.DisplayOrder = 9999;
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.Add(_CurrentCampaignRecord);

            // The file is written back, the index is saved and the lookup is rebuilt before the
            // reload, so the rebuilt scene sees the new campaign.
            CS_UtilitiesFileIO.FileWriteAllText(string.Format("{0}CampaignSingle{1}", _DestinationFolder, ".json"), JsonUtility.ToJson(_CurrentCampaignSingle, true));
            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.RebuildLookup();
            RefreshCampaigns();
        }


        /// <summary>
        /// Asks for an ID, name and notes for a copy. On a valid entry, it first checks the source
        /// campaign's files, and only when that check calls back does it start the copy and close
        /// the dialog.
        /// </summary>
        internal void AddNewDuplicateCampaign(DS_CampaignsJSON.DS_CampaignData _CampaignData)
        {
            CS_AddNewWithID _NewCampaign = Instantiate(AddNewDialogPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_AddNewWithID>();
            _NewCampaign.GetNewEntry(string.Format("Duplicating \"{0}\"", _CampaignData.Name), CS_AddNewWithID.ENUM_EntryType.Campaign, delegate (string _ID, string _Name, string _Notes)
            {
                if (!string.IsNullOrEmpty(_ID) && !string.IsNullOrEmpty(_Name))
                {
                    // Make sure the Source Folder is valid
                    StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignSingleData.ValidateAllCampaignFiles(_CampaignData.CampaignID, delegate ()
                    {
                        StartCoroutine(_MakeTheDuplicate(_CampaignData, _ID, _Name, _Notes));
                        Destroy(_NewCampaign.gameObject);
                    }));

                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox("Character Name and ID cannot be blank", 0);
            },
            delegate ()
            {
                Destroy(_NewCampaign.gameObject);
            });
        }

        //------------------------------------------------------
        private IEnumerator _MakeTheDuplicate(DS_CampaignsJSON.DS_CampaignData _CampaignData, string _DestinationID, string _NewName, string _NewNotes)
        {
            // Uses the same ID form as new campaigns, so a duplicate's ID is prefixed and
            // upper-cased in the same way.
            _DestinationID = ("usr_cp_" + _DestinationID.Trim()).ToUpper();

            string _FolderToDuplicate = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _CampaignData.CampaignID);
            string _FolderDestination = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, _DestinationID);

            // Make sure the Source Folder is valid
            if (!CS_UtilitiesFileIO.DirectoryExists(_FolderToDuplicate))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("The main campaign folder to duplicate doesn't seem to exist", 0);
                yield break;
            }
            // Make sure the destination folder doesn't already exist
            if (CS_UtilitiesFileIO.DirectoryExists(_FolderDestination))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("This Campaign already exists on your device", 0);
                yield break;
            }

            // Create the Destination Folders
            CS_UtilitiesFileIO.DirectoryCreate(_FolderDestination);
            // Copies the whole source folder recursively. Progress is ignored, and each error is
            // only logged as a warning, so the steps below still run after a failed copy.
            yield return CS_UtilitiesFileIO.DirectoryCopy(
                _FolderToDuplicate,
                _FolderDestination,
                true,
                (CS_UtilitiesFileIO.ProgressHandler _Progress) => { },
                (string _Error) => { CS_DebugModule.Warning("Campaign Copy Error: " + _Error, false, false); }
            );

            // Unlike the new-campaign path, this path puts a slash between the folder and the file
            // name.
            DS_CampaignSingleJSON _CurrentCampaignSingle = JsonUtility.FromJson<DS_CampaignSingleJSON>(CS_UtilitiesFileIO.FileReadAllText(string.Format("{0}/CampaignSingle{1}", _FolderDestination, ".json")));
            // The copied file still holds the source campaign's ID and name, so they are replaced
            // along with the status, game set and description.
            _CurrentCampaignSingle.CampaignID = _DestinationID;
            _CurrentCampaignSingle.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _CurrentCampaignSingle.Name = _NewName;
            _CurrentCampaignSingle.BaseGameSetID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID;
            _CurrentCampaignSingle.Description = _NewNotes;


            DS_CampaignsJSON.DS_CampaignData _CurrentCampaignRecord = _CurrentCampaignSingle.CloneFromSingleData(_DestinationID, _NewName);
            _CurrentCampaignRecord.DisplayOrder = 9999;
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.CampaignData.Add(_CurrentCampaignRecord);
            CS_UtilitiesFileIO.FileWriteAllText(string.Format("{0}/CampaignSingle{1}", _FolderDestination, ".json"), JsonUtility.ToJson(_CurrentCampaignSingle, true));

            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.RebuildLookup();
            // After saving, the user chooses between reloading this scene (Close) and loading the
            // new campaign straight away (Open Campaign).
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("Open Duplicated Campaign", "Do you want to open the new duplicated campaign: " + _NewName);
            _ModelDetails.Button1Details = new EventButtonDetails("Close", delegate ()
            {
                RefreshCampaigns();
            });
            _ModelDetails.Button2Details = new EventButtonDetails("Open Campaign", delegate ()
            {
                StartCoroutine(LoadCampaign(_DestinationID));
            });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }

        /// <summary>
        /// Opens the same viewer as ChangeCampaign but passes true instead of false, and it also
        /// reloads the scene when the viewer closes.
        /// </summary>
        internal void InformationCampaign(DS_CampaignsJSON.DS_CampaignData _CampaignData)
        {
            CampaignViewer.OpenViewer(true, _CampaignData, delegate ()
            {
                RefreshCampaigns();
            });
        }

        /// <summary>
        /// Shows a busy indicator while the campaign's data loads, then moves to the campaign menu
        /// scene. The scene changes only after LoadCampaignData has finished.
        /// </summary>
        private IEnumerator LoadCampaign(string _CampaignID)
        {
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("", false);
            yield return CS_GlobalData.GlobalDataInstance.LoadCampaignData(_CampaignID);
            CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();

            CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
        }
        #endregion
    }
}
