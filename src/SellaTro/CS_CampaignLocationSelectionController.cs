/*
 * Lists the current chapter's campaign locations as a horizontal strip of portraits and lets a
 * designer add, duplicate, change or delete them. Start waits for the global data to finish
 * loading and builds the strip with SetUpSelection, then wires the buttons. SetUpSelection keeps
 * only the records whose ChapterID matches the current chapter, renumbers their DisplayOrder, and
 * creates one linked portrait per record, with its image resolved by UpdatePortraitImage. Every
 * edit path changes the shared global data and then restarts SetUpSelection to rebuild the strip.
 * The strip's scroll position is kept in the game-state JSON, so a rebuild or a later return to
 * the scene can restore it.
 */
using SellaTro.Data;
using SellaTro.UI;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_CampaignLocationSelectionController : BC_UGMInGameNetworkReceiver
    {
        [Header( "Controller" )]
        [SerializeField] private Button BackToPlayerMenuButton = null;
        [SerializeField] private Button DesignerModeButton = null;
        [SerializeField] private Button ChangeViewButton = null;
        [SerializeField] private Button AddCampaignLocation = null;

        [SerializeField] private CS_TMPThemeable LocationTitle = null;
        [SerializeField] private CS_TMPThemeable LocationSubTitle = null;

        [SerializeField] private ScrollRect SelectionScrollRect = null;
        [SerializeField] private CS_CampaignLocationViewer CampaignLocationViewer = null;

        [Header( "Population" )]
        [SerializeField] private GameObject CampaignLocationPrefab = null;
        [SerializeField] private RectTransform CampaignLocationRootScroller = null;

        /// <summary>
        /// Drives which buttons every portrait shows and whether the add button is visible. Only
        /// SetDesignerMode and ToggleDesignerMode write it, and both refresh the display straight
        /// away.
        /// </summary>
        private bool IsDesignerMode = false;

        private void Awake()
        {
            // Awake runs before the Start coroutine, so the game state is reset and the character
            // sheet mode is cleared before any record is read.
            CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates( CS_GlobalCollections.ENUM_ResetGameStateMode.CampaignLocation );
            CS_GlobalControllers.CharacterSheetMode = CS_GlobalCollections.ENUM_CharacterSheetMode.None;
        }

        private IEnumerator Start()
        {
            // SetUpSelection reads the location and game-state data, so Start polls once per frame
            // until loading has finished.
            while( CS_GlobalData.GlobalDataInstance.DataIsLoading )
                yield return null;

            CS_DiscordController.DiscordControllerInstance.UpdatePresence( "Selecting the Location", "Being GM", "ugm", "The UGM", "ugm", "The UGM" );

            // First build: there are no portraits to destroy, designer mode starts off, and the
            // scroll position comes from the saved game state.
            yield return SetUpSelection( false, false, false );

            // For chapter name Dawn and header Locations, the title reads "Dawn" Locations, with
            // the chapter name in quotes.
            LocationTitle.SetText( string.Format( "\"{0}\" {1}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterName, CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.LocationHeader ) );
            LocationSubTitle.SetText(CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.LocationSubHeader );

            CS_SceneLoader.SceneLoaderInstance.LoadScene( "", CS_SceneLoader.LoaderType.FadeOut, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );

            // Listeners are attached only after the first build finishes, so until then these
            // buttons do nothing.
            BackToPlayerMenuButton.onClick.AddListener( () => { SelectBackToMainMenu(); } );
            DesignerModeButton.onClick.AddListener( () => { ToggleDesignerMode(); } );
            ChangeViewButton.onClick.AddListener( () =>
            {
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode = true;
                // The current scroll position is stored so the strip can be restored when this
                // list view is opened again.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
                CS_SceneLoader.SceneLoaderInstance.LoadScene( "SC_CampaignLocationMapSelect",
                    CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
            } );
            AddCampaignLocation.onClick.AddListener( () => { AddNewCampaignLocation(); } );
        }
        private void Update()
        {
            // One Escape press does only one thing: it closes the help screen if it is open, and
            // otherwise leaves for the chapter selection.
            if( Input.GetKeyDown( KeyCode.Escape ) && !CS_HelpScreen.HelpScreenInstance.IsHelpOpen )
                SelectBackToMainMenu();
            else if( Input.GetKeyDown( KeyCode.Escape ) && CS_HelpScreen.HelpScreenInstance.IsHelpOpen )
                CS_HelpScreen.HelpScreenInstance.CloseHelpScreen();
        }

        protected override void OnDisconnect()
        {
            // The game state is written to disk before the disconnection handler moves to the main
            // menu scene.
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();
            CS_GlobalNetworking.YouHaveBeenDisconnected( "SC__MainMenu", null, true );
        }
        public void SelectBackToMainMenu()
        {
            // The scroll position is saved and written to disk, so the next SetUpSelection can
            // restore it when it is called without the adding flag.
            CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollPos = SelectionScrollRect.horizontalNormalizedPosition;
            CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON();

            // The way back depends on how chapters were last viewed: the map scene when
            // CurrentCampaignChapterMapMode is set, and the list scene otherwise.
            if( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterMapMode )
                CS_SceneLoader.SceneLoaderInstance.LoadScene( "SC_CampaignChapterMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
            else
                CS_SceneLoader.SceneLoaderInstance.LoadScene( "SC_CampaignChapterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
        }

        /// <summary>
        /// Rebuilds the portrait strip. _DeleteExisting destroys the current portraits first.
        /// _AddingLocation scrolls to the right end. _ChangingOrRemovingLocation saves the current
        /// scroll first so the view stays in place. Either of the last two flags turns designer
        /// mode on after the rebuild.
        /// </summary>
        internal IEnumerator SetUpSelection( bool _DeleteExisting, bool _AddingLocation, bool _ChangingOrRemovingLocation )
        {
            // The position is captured before the old portraits are destroyed, because the later
            // restore step reads it back from the game state.
            if( _ChangingOrRemovingLocation )
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollPos = SelectionScrollRect.horizontalNormalizedPosition;

            if( _DeleteExisting )
            {
                // Passing true also finds portraits on inactive objects, so hidden ones are
                // destroyed as well.
                BC_Portrait[] _ExistingGOs = CampaignLocationRootScroller.transform.GetComponentsInChildren<BC_Portrait>( true );
                for( int _GOsIndex = _ExistingGOs.Length - 1; _GOsIndex >= 0; _GOsIndex-- )
                    Destroy( _ExistingGOs[_GOsIndex].gameObject );
            }
            // The root stays hidden while portraits are created and laid out, and it is shown
            // again only after resizing and scrolling.
            CampaignLocationRootScroller.gameObject.SetActive( false );

            CS_CampaignLocationPortrait _TempPreviousPortrait = null;
            Sprite _PortraitSprite = null;

            // DisplayOrder is renumbered from 1 in sorted order, which closes any gaps. Records
            // ordered 3, 7 and 9999 become 1, 2 and 3. The change is made on the records in memory
            // and is not saved here.
            int _DisplayOrder = 1;

            // Only records from the current chapter are used. OrderBy is a stable sort, so records
            // with the same DisplayOrder keep their list order.
            foreach( DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocation in CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Where( s => s.ChapterID.Equals( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID ) ).OrderBy( s => s.DisplayOrder ) )
            {
                _CampaignLocation.DisplayOrder = _DisplayOrder++;
                _PortraitSprite = null;

                // The location's bundle is loaded only when it is registered but not yet loaded.
                // An unregistered BundleID loads nothing.
                if( !string.IsNullOrEmpty( _CampaignLocation.BundleID ) &&
                    CS_GlobalBundles.LoadedAssetBundles.ContainsKey( _CampaignLocation.BundleID ) &&
                    CS_GlobalBundles.LoadedAssetBundles[_CampaignLocation.BundleID].LoadedAssetBundle == null )
                    yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle(_CampaignLocation.BundleID );

                GameObject _TempGameObject = Instantiate( CampaignLocationPrefab, CampaignLocationRootScroller.transform );
                CS_CampaignLocationPortrait _TempPortrait = _TempGameObject.GetComponent<CS_CampaignLocationPortrait>();
                // Each portrait links back to the one before it, and that one links forward to it,
                // giving a chain in display order. The first portrait has no previous one, and
                // this loop never assigns NextPortrait on the last.
                _TempPortrait.PreviousPortrait = _TempPreviousPortrait;
                if( _TempPortrait.PreviousPortrait != null )
                    _TempPortrait.PreviousPortrait.NextPortrait = _TempPortrait;
                _TempPortrait.CampaignLocationData = _CampaignLocation;
                _TempPortrait.CampaignLocationSelectionController = this;

                // The chapter and location numbers are joined into the format string before
                // string.Format fills the game set ID and campaign ID into the folder template.
                // Chapter 2, location 5 ends in chap_2_loc_5.png.
                string _ImageFileName = string.Format( CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ +  "chap_" + _CampaignLocation.ChapterID.ToString() + "_loc_" + _CampaignLocation.LocationID.ToString() + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID );

                // An iterator cannot return a value as well as yield, so the sprite comes back
                // through the callback, which sets the local variable.
                yield return UpdatePortraitImage( _ImageFileName, _TempPortrait, (x => _PortraitSprite = x ) );

                _TempPortrait.PopulatePortrait( _PortraitSprite, SelectionScrollRect );

                _TempPreviousPortrait = _TempPortrait;
            }

            // This runs after all the portraits exist, so the display update reaches the new ones
            // too.
            SetDesignerMode( _AddingLocation || _ChangingOrRemovingLocation );
            ResizeScroller();
            // When adding, the strip scrolls to its right end, where the record with the highest
            // DisplayOrder sits. Otherwise it goes back to the saved position.
            if( _AddingLocation )
                SelectionScrollRect.horizontalNormalizedPosition = 1f;
            else
                SelectionScrollRect.horizontalNormalizedPosition= CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollPos;
            CampaignLocationRootScroller.gameObject.SetActive( true );

            yield return null;
        }

        /// <summary>
        /// Test that the image exists in runtime and use it if it does, otherwise use the default
        /// </summary>
        public IEnumerator UpdatePortraitImage( string _ImageFileName, BC_Portrait _TempPortrait, UnityAction< Sprite > _PortraitAction )
        {
            // The image is looked for in this order: a file on disk, then the campaign bundle
            // under the file's base name, then "newcampaignicon" in the game set bundle, and last
            // a template PNG. Only an image from disk marks the portrait as rotatable.
            Sprite _PortraitSprite = null;

            if( CS_UtilitiesFileIO.FileExists( _ImageFileName ) )
            {
                _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile( _ImageFileName ).ConvertToSprite();
                _TempPortrait.ImageFileName = _ImageFileName;
                _TempPortrait.IsImageRotatable = true;
            }
            // Check for Campaign Asset Bundles icon
            else if( !string.IsNullOrEmpty( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle ) )
            {
                // The asset name is the file name without its extension, for example chap_2_loc_5.
                AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>( _ImageFileName.FileGetFileNameWithoutExtension() );
                yield return _BundleRequest;
                if( _BundleRequest != null )
                    _PortraitSprite = _BundleRequest.asset as Sprite;
            }
            // Check for Asset Bundles icons
            if( _PortraitSprite == null )
            {
                if( !string.IsNullOrEmpty( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle ) && CS_GlobalBundles.LoadedAssetBundles.ContainsKey( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle ) )
                {
                    // If the game set bundle is registered but not yet loaded, it is loaded before
                    // the asset request.
                    if( !string.IsNullOrEmpty( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle ) &&
                        CS_GlobalBundles.LoadedAssetBundles.ContainsKey( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle ) &&
                        CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle == null )
                        yield return CS_GlobalBundles.GlobalBundlesInstance.DLCModule.JustLoadTheAssetBundle( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle );

                    AssetBundleRequest _BundleRequest = CS_GlobalBundles.LoadedAssetBundles[CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle].LoadedAssetBundle.LoadAssetAsync<Sprite>( "newcampaignicon" );
                    yield return _BundleRequest;
                    if( _BundleRequest != null )
                        _PortraitSprite = _BundleRequest.asset as Sprite;
                }
                // Check for Gameset Templates
                else if( !CS_UtilitiesFileIO.FileExists( string.Format( CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID ) ) )
                {
                    yield return CS_GlobalData.GlobalDataInstance.GameSetsData.CopyFromBundleToTemplates( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID, "newcampaignicon", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, ".png" );
                    _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile( string.Format( CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID ) ).ConvertToSprite();
                }
                // Get the copied file
                else
                {
                    _PortraitSprite = CS_UtilitiesImages.LoadImageFromFile( string.Format( CS_GlobalConst.__JSON_GAMESET_TEMPLATES__ + "newcampaignicon.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID ) ).ConvertToSprite();
                }
            }
            // The sprite can still be null when none of the sources yields one, and the caller
            // passes it on to PopulatePortrait as it is.
            _PortraitAction( _PortraitSprite );
        }

        private void ResizeScroller()
        {
            // This also lays the portraits out from left to right, and the total width it returns
            // becomes the scroller's content width.
            float _WidthSize = _GetTrackHorizontalSizes(true);

            // The content width is made equal to the sum of the portrait widths, so the normalized
            // scroll range from 0 to 1 covers exactly the strip.
            CampaignLocationRootScroller.sizeDelta = new Vector2( _WidthSize, -60f );
        }
        private float _GetTrackHorizontalSizes( bool _ReOrder )
        {
            float _HorizontalSize = 0f;
            float _Total = 0f;

            // GetComponentsInChildren returns children in hierarchy order, which matches the order
            // of instantiation, so the layout follows DisplayOrder.
            foreach( BC_Portrait _TF in CampaignLocationRootScroller.GetComponentsInChildren<BC_Portrait>(true) )
            {
                _HorizontalSize += _TF.PortraitRectTransform.rect.width;

                if( _ReOrder )
                {
                    // The x positions accumulate the widths. Widths of 200, 200 and 250 give
                    // positions 0, 200 and 400, and a total of 650.
                    _TF.PortraitRectTransform.anchoredPosition = new Vector3( _Total, _TF.PortraitRectTransform.anchoredPosition.y );
                    // Only the height part of sizeDelta is set to zero. The width is kept, so the
                    // running total below adds the same width that was measured above.
                    _TF.PortraitRectTransform.sizeDelta = new Vector2( _TF.PortraitRectTransform.sizeDelta.x, 0f );
                    _Total += _TF.PortraitRectTransform.rect.width;
                }
            }
            return _HorizontalSize;
        }

        internal void SetDesignerMode( bool _SetDesignerMode )
        {
            IsDesignerMode = _SetDesignerMode;
            _SetDesignerModeDisplay();
        }
        internal void ToggleDesignerMode()
        {
            IsDesignerMode = !IsDesignerMode;
            _SetDesignerModeDisplay();
        }
        /// <summary>
        /// In designer mode each portrait shows its edit buttons and hides Information, and outside
        /// it the reverse. Rotate appears only for images loaded from disk.
        /// </summary>
        private void _SetDesignerModeDisplay()
        {
            foreach( BC_Portrait _Portrait in CampaignLocationRootScroller.GetComponentsInChildren<BC_Portrait>(true) )
            {
                _Portrait.MoveLeftButton.gameObject.SetActive( IsDesignerMode );
                _Portrait.DeleteButton.gameObject.SetActive( IsDesignerMode );
                _Portrait.DuplicateButton.gameObject.SetActive( IsDesignerMode );
                _Portrait.InformationButton.gameObject.SetActive( !IsDesignerMode );
                _Portrait.ChangeButton.gameObject.SetActive( IsDesignerMode );
                _Portrait.MoveRightButton.gameObject.SetActive( IsDesignerMode );
                _Portrait.RotateImageButton.gameObject.SetActive( IsDesignerMode && _Portrait.IsImageRotatable );
            }
            AddCampaignLocation.gameObject.SetActive( IsDesignerMode );
        }

        internal void RemoveCampaignLocation(DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocationData )
        {
            // Location and area records are removed by matching both ChapterID and LocationID.
            // Both lists are saved and then reloaded from disk before the validation coroutine
            // runs. The strip is rebuilt only when validation calls back.
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.RemoveAll( x => x.ChapterID == _CampaignLocationData.ChapterID && x.LocationID == _CampaignLocationData.LocationID );
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData.RemoveAll( x => x.ChapterID == _CampaignLocationData.ChapterID && x.LocationID == _CampaignLocationData.LocationID );
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.LoadJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.LoadJSON();

            StartCoroutine( CS_GlobalData.GlobalDataInstance.CampaignLocationsData.ValidateAllLocationFilesAndRecords( _CampaignLocationData, delegate
            {
                StartCoroutine( SetUpSelection( true, false, true ) );
            } ) );
        }
        internal void ChangeCampaignLocation( DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocationData )
        {
            // After the viewer calls back, the rebuild keeps the scroll position and leaves
            // designer mode on.
            CampaignLocationViewer.OpenViewer( false, _CampaignLocationData, delegate
            {
                StartCoroutine( SetUpSelection( true, false, true ) );
            } );
        }
        internal void AddNewCampaignLocation()
        {
            // Users below the GM subscription level get only a message, and no record is created.
            if( CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_GM__ )
            {
                CS_DialogModule.DialogController.DisplayInformationBox( "CAMPAIGNS ARE FOR THE GAMES MASTER AND ABOVE SUBSCRIPTION TIER" );
                return;
            }

            ModalPanelDetails _ModalDetails = new ModalPanelDetails( "Select a new Campaign Location Name", "" );
            _ModalDetails.Button1Details = new EventButtonDetails( "Cancel", delegate {} );
            // The second button's string callback receives the typed name. A blank or
            // whitespace-only name is rejected with a message.
            _ModalDetails.Button2Details = new EventButtonDetails( "Set New Name", delegate { }, delegate ( string x2 )
            {
                string _NewLocationName = x2;
                if( !string.IsNullOrWhiteSpace( x2 ) )
                {
                    _MakeTheNewCampaignLocation( _NewLocationName );
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox( "You cannot have a blank name" );
            } );

            CS_DialogModule.DialogController.GetInput( _ModalDetails, true );
        }
        private void _MakeTheNewCampaignLocation( string _NewName )
        {
            DS_CampaignLocationsJSON.DS_CampaignLocationData _NewRecord = new DS_CampaignLocationsJSON.DS_CampaignLocationData();
            _NewRecord.Status = CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment;
            _NewRecord.CardType = CS_GlobalCollections.ENUM_CampaignCardTypes.Normal;
            _NewRecord.ChapterID = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
            // The new ID comes from the chapters data, and the map label is that ID as text. The
            // DisplayOrder of 9999 sorts the record last, and SetUpSelection then renumbers it to
            // follow the existing ones.
            _NewRecord.LocationID = CS_GlobalData.GlobalDataInstance.CampaignChaptersData.GetNextLocationID();
            _NewRecord.Name = _NewName;
            _NewRecord.MapLabel = _NewRecord.LocationID.ToString();
            _NewRecord.CoordInfo = new Vector2Int( -9999, -9999 );
            _NewRecord.SizeInfo = new Vector2Int( 100, 100 );
            _NewRecord.DisplayOrder = 9999;
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData.Add( _NewRecord );
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            // The record is added and saved first, and then the lookup is rebuilt so it includes
            // the new record.
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.RebuildLookup();

            // The rebuild destroys the old portraits, turns designer mode on and scrolls to the
            // right end, where the new record appears.
            StartCoroutine( SetUpSelection( true, true, false ) );
        }

        internal void DuplicateCampaignLocation(DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocationData )
        {
            ModalPanelDetails _ModalDetails = new ModalPanelDetails( "Select a new Campaign Location Name", "" );
            _ModalDetails.Button1Details = new EventButtonDetails( "Cancel", delegate {} );
            _ModalDetails.Button2Details = new EventButtonDetails( "Set New Name", delegate { }, delegate ( string x2 )
            {
                if( !string.IsNullOrWhiteSpace( x2 ) )
                {
                    string _NewName = x2;

                    // The data layer copies the location's files and records under the new name.
                    // The strip is rebuilt, scrolled to the end, only when the copy calls back.
                    StartCoroutine( CS_GlobalData.GlobalDataInstance.CampaignLocationsData.DuplicateAndCopyAllLocationFilesAndRecords( null, _CampaignLocationData, _NewName, delegate
                    {
                        StartCoroutine( SetUpSelection( true, true, false ) );
                    } ) );
                }
                else
                    CS_DialogModule.DialogController.DisplayInformationBox( "You cannot have a blank Name" );
            } );
            CS_DialogModule.DialogController.GetInput( _ModalDetails, true );
        }

        internal void InformationCampaignLocation( DS_CampaignLocationsJSON.DS_CampaignLocationData _CampaignLocationData )
        {
            // Even this information path rebuilds with the change flag, so designer mode is on
            // after the viewer closes.
            CampaignLocationViewer.OpenViewer( true, _CampaignLocationData, delegate
            {
                StartCoroutine( SetUpSelection( true, false, true ) );
            } );
        }
    }
}
