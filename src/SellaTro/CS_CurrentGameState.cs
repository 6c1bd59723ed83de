using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TNet;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SellaTro.Utilities.FileIO;
using SellaTro.Data;

namespace SellaTro
{
	public class CS_CurrentGameState : MonoBehaviour
	{
		#region Variable Declarations
		#region Singleton
		/////////////////////////////////////////////////////////////////////////////////////////
		//	Public singleton instance of the item
		public static CS_CurrentGameState CurrentGameStateInstance;

		//	End Singleton
		/////////////////////////////////////////////////////////////////////////////////////////
		#endregion

		// Whether the detail panel is currently showing
		private static bool IsShowing;

		#region RectTransforms
		// The details actual panel
		[SerializeField] private RectTransform DetailPanel = null;
		#endregion

		#region Editor Accessible Buttons
		[SerializeField] private Button CurrentGameSetButton = null;
		[SerializeField] private Button DetailPanelButton = null;

		[SerializeField] private Button OpenAboutMenu = null;
		[SerializeField] private Button ReturnToMainMenu = null;
		[SerializeField] private Button OpenSettingsMenu = null;
		[SerializeField] private Button RefreshNetworkButton = null;
		[SerializeField] private Button TakePhotoButton = null;
		[SerializeField] private Button TakeScreenieButton = null;
		#endregion

		#region Editor accessible TMPro items

		[Space(10)]
		[SerializeField] private TextMeshProUGUI NetworkDetails = null;
		[SerializeField] private TextMeshProUGUI RightColumn = null;
		[SerializeField] private TextMeshProUGUI LeftColumn = null;

		[Space(10)]
		[SerializeField] private RectTransform NetworkPanel = null;
		[SerializeField] private TextMeshProUGUI VersionDetail = null;
		[SerializeField] private TextMeshProUGUI AuthenticationDetail = null;

		[SerializeField] private Sprite ToggleActive = null;
		[SerializeField] private Sprite ToggleNotActive = null;
		[SerializeField] private Image NetworkActiveImage = null;
		[SerializeField] private Image UGMServerImage = null;
		[SerializeField] private Image RegServerImage = null;
		#endregion
		#endregion

		#region Start, Awake, and Destroy
		//////////////////////////////////////////////////////////////////////////////////
		//	Level Awake function stub - declare it so you can see how the game
		//	level is going to start
		//
		private void Awake ()
		{
			// Only the first instance becomes the singleton. Any later copy destroys its own
			// GameObject, but the rest of Awake still runs on it before that destroy takes effect.
			if ( CurrentGameStateInstance == null ) CurrentGameStateInstance = this;
			else
				if ( CurrentGameStateInstance != this )
					Destroy ( gameObject );

			DetailPanel.gameObject.SetActive ( false );
			NetworkPanel.gameObject.SetActive ( false );
			// -50 is the hidden Y position of the network panel. Showing the panel tweens it to
			// -185, and hiding it snaps it back here.
			NetworkPanel.localPosition = new Vector3 ( NetworkPanel.localPosition.x, -50 );
			AuthenticationDetail.text = "Not Authenticated";
		}

		//	End of level awake
		//
		/////////////////////////////////////////////////////////////////////////////////
		/// 

		private IEnumerator Start ()
		{
			while ( CS_GlobalData.GlobalDataInstance.DataIsLoading ) yield return null;

			// One more frame is waited after data loading finishes before the listeners and button
			// states read global data and networking state.
			yield return null;

			// Set up the onclick listeners
			OpenAboutMenu.onClick.AddListener ( () => CS_SceneLoader.SceneLoaderInstance.LoadScene ( "SC__About", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Normal, true ) );
			RefreshNetworkButton.onClick.AddListener ( () => 
			{
				
				ModalPanelDetails mpd = new("", "System Functions");

				// Decision button
				mpd.Button1Details = new EventButtonDetails ( "Refresh Connections", () =>
				{
					StartCoroutine ( CS_GlobalNetworking.GlobalNetworkingInstance.CheckConnection () );
				} );

				// Ping refresh is offered only with a real server connection, not in GoAlone mode.
				if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone )
				{
					mpd.Button2Details = new EventButtonDetails ( "Refresh Ping", () =>
					{
						SetNetworkAndVersionLabel ();
					} );
				}

				mpd.Button3Details = new EventButtonDetails ( "Data Folder", () =>
				{
					// Copy the Data Directory to the clipboard
					CS_GeneralExtensions.CopyToClipboard ( CS_GlobalConst.__JSON_ROOT__ );
					// Display it on the screen
					CS_DialogModule.DialogController.DisplayInformationScroller ( "UGM Data Folder", CS_GlobalConst.__JSON_ROOT__, 0 );
				} );

				// Show the details dialog
				CS_DialogModule.DialogController.AskQuestion ( mpd, false );

			} );
			ReturnToMainMenu.onClick.AddListener (() =>
			{
				// Save the current GameStates, just to be sure
				CS_GlobalData.GlobalDataInstance.GameStatesData.SaveJSON ();
                ModalPanelDetails mpd;
                // A hosting GM goes back to the GM lobby through the save-and-return path. A
                // non-hosting GM goes to the campaign menu. Everyone else resets the game states
                // and goes to the main menu.
                if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone &&
						CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting)
				{
					mpd = new ( "", "Return to the GM Lobby?" );
					mpd.Button1Details = new ( "YES PLEASE", () =>
					{
						if ( CS_EncounterEngine.EncounterEngineInstance != null ) CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter ();
						// The campaign state is saved only after the player picks a choice here.
						// Cancel leaves the scene unchanged.
						if ( BC_CampaignPlayerElement.IsDirty )
						{
                            ModalPanelDetails mpd2 = new ( "", "You have some unsaved campaign changes. Do you want to save them?" );
							mpd2.Button1Details = new ( "Cancel", () =>
							{

							} );
							mpd2.Button2Details = new ( "Lose Changes", () =>
							{
								// Reloading from JSON throws away the in-memory campaign edits
								// before the state is saved.
								CS_GlobalData.GlobalDataInstance.CampaignElementsData.LoadJSON ();
								CS_GlobalData.GlobalDataInstance.CampaignLootData.LoadJSON ();
								CS_GlobalData.GlobalDataInstance.CampaignEncountersData.LoadJSON ();
								BC_CampaignPlayerElement.IsDirty = false;
								SaveCampaignState ();
							} );
							mpd2.Button3Details = new ( "Save", () =>
							{
								CS_GlobalData.GlobalDataInstance.CampaignElementsData.SaveJSON ();
								CS_GlobalData.GlobalDataInstance.CampaignLootData.SaveJSON ();
								CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveJSON ();
								BC_CampaignPlayerElement.IsDirty = false;
								SaveCampaignState ();
							} );
							CS_DialogModule.DialogController.AskQuestion ( mpd2, true );
						}
						else
							SaveCampaignState ();

					} );
					mpd.Button2Details = new ( "NO THANKS", () =>
					{

					} );
				}
				else if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone &&
						CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting == false)
				{
					mpd = new ( "", "Return to the Campaign Menu?" );
					mpd.Button1Details = new ( "YES PLEASE", () =>
					{
						if ( CS_EncounterEngine.EncounterEngineInstance != null ) CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter ();

						CS_SceneLoader.SceneLoaderInstance.LoadScene ( "SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
					} );
					mpd.Button2Details = new ( "NO THANKS", () =>
					{

					} );
				}
				else
				{
					mpd = new ( "", "Return to the Main Menu?" );
					mpd.Button1Details = new ( "YES PLEASE", () =>
					{
						if ( CS_EncounterEngine.EncounterEngineInstance != null ) CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter ();

						CS_GlobalData.GlobalDataInstance.GameStatesData.ResetGameStates ( CS_GlobalCollections.ENUM_ResetGameStateMode.All );

						// Shutdown the server if we are in GoAlone Mode
						if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone == true )
						{
							// In GoAlone mode, the code disconnects, deactivates the local server,
							// clears the player list and sets the network type to None before
							// leaving, in that order.
							if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true ) CS_GlobalNetworking.GlobalNetworkingInstance.DisconnectFromServer ();
							CS_GlobalNetworking.GlobalNetworkingInstance.DeactivateTheServer ();
							CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Clear ();
							CS_GlobalNetworking.GlobalNetworkingInstance.NetworkConnection = CS_GlobalCollections.ENUM_NetworkType.None;
						}

						CS_SceneLoader.SceneLoaderInstance.LoadScene ( "SC__MainMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
					} );
					mpd.Button2Details = new ( "NO THANKS", () =>
					{

					} );
				}
				// The dialog is shown first, and then the detail panel is hidden with a one-second
				// slide.
				CS_DialogModule.DialogController.AskQuestion ( mpd, true );

				// Hide the Detail Panel
				_ToggleDetailPanel ( 1 );
			} );
			OpenSettingsMenu.onClick.AddListener ( () => CS_SceneLoader.SceneLoaderInstance.LoadScene ( "SC__Settings", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true ) );

			CurrentGameSetButton.onClick.AddListener ( () => _ToggleDetailPanel ( 1 ) );
			DetailPanelButton.onClick.AddListener ( () => _ToggleDetailPanel ( 1 ) );

			TakeScreenieButton.onClick.AddListener ( () => StartCoroutine ( TakeAScreenie () ) );

			// In the three lobby scenes, the navigation buttons are hidden whatever the network
			// state is.
			if ( SceneManager.GetActiveScene ().name == "SC_GamesMasterLobby" || SceneManager.GetActiveScene ().name == "SC_PlayerLobby" || SceneManager.GetActiveScene ().name == "SC_SpectatorLobby" )
            {
				ReturnToMainMenu.gameObject.SetActive ( false );
				OpenAboutMenu.gameObject.SetActive ( false );
				OpenSettingsMenu.gameObject.SetActive ( false );
			}
			else if ( OpenSettingsMenu.gameObject.activeSelf == false )
				ReturnToMainMenu.gameObject.SetActive ( false );
			else
			{
				// If we are connected to the server and we are the host show the Return Button
				if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone &&
					CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting == true )
					ReturnToMainMenu.gameObject.SetActive ( true );
				// If we are connected to the server but we are not the host but are in the GM mode and NOT in the campaign selection menu
				// Then we show the Return Button
				// The campaign selection menu is named SC_CampaignMenu
				else if ( ( SceneManager.GetActiveScene ().name != "SC_CampaignMenu" ) &&
					( CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == true && !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone &&
					CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster && CS_GlobalNetworking.GlobalNetworkingInstance.IsHosting == false) )
					ReturnToMainMenu.gameObject.SetActive ( true );
				else
					ReturnToMainMenu.gameObject.SetActive ( (CS_GlobalNetworking.GlobalNetworkingInstance.IsConnectedToServer == false ||
						CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone == true) &&
						SceneManager.GetActiveScene ().name != "SC__MainMenu" );
			}

			HandleCloudIsAvailable ();
			HandleCloudIsAuthenticated ();
			RefreshStatuses ();

			// IsShowing is static and survives scene loads. If the panel was open, it is reopened
			// instantly (transition 0) in the new scene. The startup scene always starts with it
			// closed.
			if ( SceneManager.GetActiveScene ().name == "SC___StartUp" ) IsShowing = false;
			else
				if ( IsShowing ) _ToggleDetailPanel ( 0 );

			// The photo button is always hidden, and no listener is attached to it.
			TakePhotoButton.gameObject.SetActive ( false );
		}

		//	End of Start
		//
		/////////////////////////////////////////////////////////////////////////////////
		#endregion

		#region OnEnable and OnDisable
		void OnEnable ()
		{
			// These are subscribed in OnEnable and unsubscribed in OnDisable in matching pairs, so
			// a disabled or destroyed panel receives no static TNManager callbacks.
			TNManager.onConnect += OnConnect;
			TNManager.onDisconnect += OnDisconnect;
			TNManager.onJoinChannel += OnJoinChannel;
			TNManager.onLeaveChannel += OnLeaveChannel;
			TNManager.onPlayerJoin += OnPlayerJoin;
			TNManager.onPlayerLeave += OnPlayerLeave;
		}

		void OnDisable ()
		{
			TNManager.onConnect -= OnConnect;
			TNManager.onDisconnect -= OnDisconnect;
			TNManager.onJoinChannel -= OnJoinChannel;
			TNManager.onLeaveChannel -= OnLeaveChannel;
			TNManager.onPlayerJoin -= OnPlayerJoin;
			TNManager.onPlayerLeave -= OnPlayerLeave;
		}
		#endregion

		#region Custom Functions
		/// <summary>
		/// Stops the global timers, writes the scene, chapter, location, area and timer list to the
		/// campaign state file, then loads the GM lobby. ReloadGameState reads this same file back.
		/// </summary>
		public void SaveGameStateAndReturnToLobby ()
		{
			// Make sure that the timers are all reset (Just in case)
			CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive ( false, false );

			DS_CampaignGameState gameState = new DS_CampaignGameState ();

			// Copy the game state information into this object
			gameState.CurrentScene = SceneManager.GetActiveScene ().name;
			gameState.CurrentChapter = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID;
			gameState.CurrentLocation = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID;
			gameState.CurrentArea = CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID;
			// This stores the live global timer list itself, so the serialized timers are whatever
			// that list holds when GenerateData runs.
			gameState.CampaignTimers = CS_GlobalTimers.GlobalTimersInstance.GlobalTimerList;

			// First copy all of the game data to a byte array
			byte[] dataArray = gameState.GenerateData ();

			// Check to see if the file exists and write the byte array to the file
			if ( CS_UtilitiesFileIO.FileExists ( string.Format ( CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) ) )
				CS_UtilitiesFileIO.FileDelete ( string.Format ( CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) );

			// Any existing file was deleted just above, so the file on disk holds only this save.
			CS_UtilitiesFileIO.FileWriteAllBytes ( string.Format ( CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__,
					CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
					CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ), dataArray );

			// Notice that the GameState has focus in this function...
			CS_SceneLoader.SceneLoaderInstance.LoadScene ( "SC_GamesMasterLobby", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true );
		}

		/// <summary>
		/// Leaving the game state goes through here. When an encounter engine exists, its encounter
		/// is saved and time-spliced timers are paused before the instance is cleared, so the save
		/// below runs without an active engine.
		/// </summary>
		private void SaveCampaignState ()
		{
			// If the campaign player is in designer mode, set it back to false
			if ( CS_CampaignPlayerController.DesignerMode == true ) CS_CampaignPlayerController.DesignerMode = false;

			// We want to stop any in progress timers if we are leaving the game state
			if ( CS_EncounterEngine.EncounterEngineInstance != null )
			{
				CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter ();
				CS_GlobalTimers.GlobalTimersInstance.PauseTimeSplicedTimers ( false );
				// This is cleared before the save and scene change, so later code sees no active
				// encounter engine.
				CS_EncounterEngine.EncounterEngineInstance = null;
				SaveGameStateAndReturnToLobby ();
			}
			else
				SaveGameStateAndReturnToLobby ();
		}

		/// <summary>
		/// The panel is hidden instantly so it does not appear in the screenshot taken next.
		/// </summary>
		IEnumerator TakeAScreenie ()
		{
			// Hide the detail panel
			_ToggleDetailPanel( 0 );

			yield return CS_UtilitiesModule.UtilitiesModuleInstance.TakeScreenShot ( 1 );
		}

		// Check to see if we can access the Cloud server
		public void HandleCloudIsAvailable ()
        {
			// This check tolerates an unassigned image, unlike the other status images.
			if ( RegServerImage != null ) RegServerImage.sprite = CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible == true ? ToggleActive : ToggleNotActive;
		}

		public void HandleCloudIsAuthenticated ()
        {
			AuthenticationDetail.text = "Support ID: " + CS_GlobalNetworking.GlobalNetworkingInstance.UserID;
		}

		// This function refreshes all of the current switches and the Version Number
		public void RefreshStatuses ()
        {
			// Get the network connection status
			NetworkActiveImage.sprite = CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessTheInternet == true ? ToggleActive : ToggleNotActive;

			// Get the UGM Server Connection status
			UGMServerImage.sprite = CS_GlobalNetworking.GlobalNetworkingInstance.WeCanAccessUGMServer == true ? ToggleActive : ToggleNotActive;

			// Show the compiler and UGM versions
			VersionDetail.text = "<color=#260B00>UGM Version:  " + CS_Globals.GetVersionNumber ();
			VersionDetail.text += "<br><color=#260B00>Compiler Version:  " + Application.unityVersion;

			// Show the battery status
			VersionDetail.text += "<br>" + GetBatteryStatus () + "</color>";
		}

		/// <summary>
		/// Builds the two aligned columns. Each present item adds one line to both columns, with
		/// codes on the left and names on the right, so the rows stay paired. String IDs count as
		/// present when they are non-empty, and numeric IDs count as present when they are
		/// non-zero.
		/// </summary>
		private void _GetItemsToDisplay ()
		{
			// Get the network and version numbers
			SetNetworkAndVersionLabel ();

			// Clear the left and right columns
			LeftColumn.text = ""; RightColumn.text = "";

			// If there is a valid Game Set
			if ( !string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID ) )
			{
				// Add the Game Set ID and Name
				LeftColumn.text += string.Format ( "GS: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID );
				// The first row has no leading newline. Later rows prepend "\n", so the first
				// present item always starts the columns.
				RightColumn.text += ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetName ) ? "The Anonymous Game Set" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetName );
			}

			// If there is a valid Notable Character
			if ( !string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterID ) )
			{
				// Add the Notable Character ID and Name
				LeftColumn.text += string.Format ( "\nCH: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterName ) ? "The Faceless and Nameless Guy" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCharacterName );
			}

			// If there is a valid Campaign
			if ( !string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) )
			{
				// Add the Campaign ID and Name
				LeftColumn.text += string.Format ( "\nCP: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignName ) ? "The Campaign with no name" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignName );
			}

			// If there is a valid Campaign Chapter
			if ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID != 0 )
			{
				// Add the Campaign Chapter ID and Name
				LeftColumn.text += string.Format ( "\nCPC: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterName ) ? "The Chapter with no name" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterName );
			}

			// If there is a valid Campaign Location
			if ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID != 0 )
			{
				// Add the Campaign Location ID and Name
				LeftColumn.text += string.Format ( "\nCPL: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationName ) ? "The Location with no name" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationName );
			}

			// If there is a valid Campaign Area
			if ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID != 0 )
			{
				// Add the Campaign Area ID and Name
				LeftColumn.text += string.Format ( "\nCPA: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName ) ? "The Area with no name" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaName );
			}

			// If there is a valid Campaign NPC
			if ( !string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentNPCID ) )
			{
				// Add the Campaign NPC ID and Name
				LeftColumn.text += string.Format ( "\nNPC: {0}", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentNPCID );
				RightColumn.text += "\n" + ( string.IsNullOrEmpty ( CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentNPCName ) ? "The Unknown NPC" : CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentNPCName );
			}

			if ( string.IsNullOrEmpty ( LeftColumn.text ) )
			{
				LeftColumn.text = "";
				RightColumn.text = "";
			}
		}

		/// <summary>
		/// A non-zero time animates the slide. A time of 0 snaps the panel, which is used when it
		/// must be hidden before a screenshot or restored on scene load.
		/// </summary>
		private void _ToggleDetailPanel ( float _TransitionTime = 1 )
		{
			// If the panel is active, we want to hide it
			if ( DetailPanel.gameObject.activeSelf == true )
			{
				// The panel is deactivated only when the slide-out completes, so it stays visible
				// during the animation.
				LeanTween.moveX ( DetailPanel, 350, _TransitionTime )
					.setOnCompleteParam ( false )
					.setOnComplete ( ( object x ) => { DetailPanel.gameObject.SetActive ( (bool)x ); } )
					.setEaseInOutCubic ();
				LeanTween.moveX ( NetworkPanel, 300, _TransitionTime )
					.setOnCompleteParam ( false )
					.setOnComplete ( ( object x ) => { NetworkPanel.gameObject.SetActive ( (bool)x );
							// The Y position is reset after hiding, so the next show starts its
							// delayed vertical tween from -50.
							NetworkPanel.localPosition = new Vector3 ( NetworkPanel.localPosition.x, -50 );
					} )
					.setEaseInOutCubic ();
				IsShowing = false;
			}
			// We want to show it
			else
			{
				// Set the items to display
				_GetItemsToDisplay ();

				// The panels are activated before the tweens start so the movement is visible.
				DetailPanel.gameObject.SetActive ( true );
				NetworkPanel.gameObject.SetActive ( true );
				LeanTween.moveX ( DetailPanel, 22, _TransitionTime ).setEaseInOutCubic ();
				LeanTween.moveX ( NetworkPanel, -28, _TransitionTime ).setEaseInOutCubic ();
				// The vertical move starts 0.5 seconds after the horizontal one, so the panel
				// slides in first and then drops.
				LeanTween.moveY ( NetworkPanel, -185, _TransitionTime ).setEaseInOutCubic ().setDelay ( 0.5f );
				IsShowing = true;
			}
		}

		/// <summary>
		/// Restores chapter, location, area, timers and scene from the campaign state file for the
		/// current game set and campaign. It returns false when no file exists.
		/// </summary>
		public bool ReloadGameState ()
        {
			// IF there is a CampaignState file on disk, load it and move to the appropriate scene
			if ( CS_UtilitiesFileIO.FileExists ( string.Format ( CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) ) )
			{
				// If the CampaignState is in a binary file then read the data from it and copy to the DS_CampaignGameState
				byte[] data = CS_UtilitiesFileIO.FileReadAllBytes ( string.Format ( CS_GlobalConst.__JSON_GAMESET_CAMPAIGNSTATE__,
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) );
				DS_CampaignGameState diskState = new DS_CampaignGameState ();
				diskState.GetData ( data );

				// Check that the Chapter found in diskState is valid
				bool chapterFound = false;
				// A chapter is valid only if its ID appears in the loaded chapter list. These
				// checks only decide which data is loaded. The IDs from disk are copied into
				// GameStatesJSON even when they are not found.
				foreach ( DS_CampaignChapterJSON.DS_CampaignChapterData chapterData in CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData )
					if ( chapterData.ChapterID == diskState.CurrentChapter )
					{
						chapterFound = true;
						break;
					}

				// Check that the Location found in diskState is valid
				bool locationFound = false;
				// A location counts only if both its chapter and its location ID match, so the
				// same location ID under another chapter is rejected.
				foreach ( DS_CampaignLocationsJSON.DS_CampaignLocationData chapterData in CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData )
					if ( chapterData.ChapterID == diskState.CurrentChapter && chapterData.LocationID == diskState.CurrentLocation )
					{
						locationFound = true;
						break;
					}

				// Check that the Area found in diskState is valid
				bool areaFound = false;
				// An area must match chapter, location and area together, giving the same nesting
				// as the loads below.
				foreach ( DS_CampaignAreasJSON.DS_CampaignAreaData chapterData in CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData )
					if ( chapterData.ChapterID == diskState.CurrentChapter && chapterData.LocationID == diskState.CurrentLocation && chapterData.AreaID == diskState.CurrentArea )
					{
						areaFound = true;
						break;
					}

				// Set the previous scene so the SceneLoader will load it
				CS_SceneLoader.SceneLoaderInstance.PreviousScene = diskState.CurrentScene;

				// Set the ChapterID, CurrentLocationId, CurrentAreaId
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID = diskState.CurrentChapter;
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID = diskState.CurrentLocation;
				CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID = diskState.CurrentArea;

				// Load the appropriate chapter data (This will cascade down to Location if one is current)
				if ( chapterFound == true )
				{
					// Load the current campaign chapter from disk
					StartCoroutine ( CS_GlobalData.GlobalDataInstance.LoadCampaignChapterData ( diskState.CurrentChapter ) );
					// Each load starts only when every level above it was found. The three
					// coroutines are started back to back, and none waits for the previous one to
					// finish.
					if ( locationFound == true )
					{
						// Load the current campaign location from disk
						StartCoroutine ( CS_GlobalData.GlobalDataInstance.LoadCampaignLocationData ( diskState.CurrentLocation ) );
						if ( areaFound == true )
						{
							// Load the current campaign area from disk
							StartCoroutine ( CS_GlobalData.GlobalDataInstance.LoadCampaignAreaData ( diskState.CurrentArea ) );
						}
					}
				}

				// Set the active state for the GameStates
				CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive ( true, false );

				// Load the correct scene using either LoadPreviousScene or LoadScene
				CS_SceneLoader.SceneLoaderInstance.ReloadPreviousLevel ( "SC_CampaignChapterSelection" );

				// True means a saved state file existed and a scene load has started. False means
				// no file was found and nothing was changed.
				return true;
			}
			else
				return false;
		}
		#endregion

		#region Event Functions

		// Notice that this is called after OpenNetwork/ConnectToServer
		void OnConnect ( bool success, string message )
		{
			SetNetworkAndVersionLabel ();
	}

		// Notice that this is called after CloseNetwork
		void OnDisconnect ()
		{
			SetNetworkAndVersionLabel ();
		}

		// Called when the player joins a channel.
		void OnJoinChannel ( int channelID, bool success, string msg )
		{
			SetNetworkAndVersionLabel ();
		}

		// Called when the player leaves a channel channel.
		void OnLeaveChannel ( int channelID )
		{
			SetNetworkAndVersionLabel ();
		}

		// This function is called when another player leaves a joined channel
		void OnPlayerLeave ( int channelID, Player p )
		{
			SetNetworkAndVersionLabel ();
		}

		// This function is called when another player joins a joined channel
		void OnPlayerJoin ( int channelID, Player p )
		{
			SetNetworkAndVersionLabel ();
		}

		/// <summary>
		/// Rebuilds the user and network text and the version text. Every TNet connect, disconnect,
		/// channel and player event calls it, as does the ping refresh.
		/// </summary>
		private void SetNetworkAndVersionLabel ()
		{
			// Store the username and mode here
			if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsUserCloudAuthenticated == true )
			{
				// If the Sub Mode is in Developer or above, show the N3 designation
				if ( CS_Globals.SubMode > CS_GlobalConst.___SUBMODE_DEVELOPER__ )
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (N3)";
				// Or the submode is TI
				else if ( CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_TOTALIMMERSION__ )
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (TI)";
				// Or the submode is GM
				else if ( CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_GM__ )
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (GM)";
				// Or the submode is PLAYER
				else if ( CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_PLAYER__ )
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (PL)";
				// Or the submode is DEVELOPER
				else if ( CS_Globals.SubMode == CS_GlobalConst.___SUBMODE_DEVELOPER__ )
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (DEV)";
				else
					NetworkDetails.text = ( string ) CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.UGMLoginUserName + " (FREE)";
			}
			else
			{
				// Without a cloud login, the label tells apart a reachable cloud server that has
				// no login from an unreachable one.
				if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsCloudServerAccessible == true )
					NetworkDetails.text = "NOT LOGGED IN (FREE)";
				else
					NetworkDetails.text = "SERVER NOT AVAILABLE (FREE)";
			}

			// If we are in GoAlone server mode then we want to indicate that it's an UNNETWORKED MODE
			if ( CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone == true )
			{
				NetworkDetails.text += "\nNo Network \"GO ALONE\" Mode Selected";
			}
			else
            {
				NetworkDetails.text += "\n" + CS_GlobalNetworking.GlobalNetworkingInstance.GetConnectionInfo( true );
            }

			// This rebuilds the same version text that RefreshStatuses writes, so the two must be
			// changed together.
			VersionDetail.text = "<color=#260B00>UGM Version:  " + CS_Globals.GetVersionNumber ();
			VersionDetail.text += "<br><color=#260B00>Compiler Version:  " + Application.unityVersion;
			VersionDetail.text += "<br>" + GetBatteryStatus() + "</color>";
		}
		#endregion

		#region Additional Functions

		private string GetBatteryStatus ()
		{
			string returnVal = "";

			// Check to see if the battery level is set or if it is on mains power
			if ( SystemInfo.batteryLevel > -0.0f )
			{
				// A level of 1.0 is shown as Full whatever batteryStatus says. Only levels below
				// 1.0 reach the status switch.
				if ( SystemInfo.batteryLevel < 1.0f )
				{
					switch ( SystemInfo.batteryStatus )
					{
						// Level is a fraction from 0 to 1, so 0.4235 is shown as "42.35%".
						case BatteryStatus.Charging: returnVal = string.Format ( "Battery Status: Charging ({0:0.00}%)", ( SystemInfo.batteryLevel * 100 ) ); break;
						case BatteryStatus.Discharging: returnVal = string.Format ( "Battery Status: {0:0.00}% Remaining", ( SystemInfo.batteryLevel * 100 ) ); break;
						case BatteryStatus.NotCharging: returnVal = string.Format ( "Battery Status: Not charging ({0:0.00}%)", ( SystemInfo.batteryLevel * 100 ) ); break;
						case BatteryStatus.Full: returnVal = "Battery Status: <color=#00BC00>Full</color>"; break;
						// Any BatteryStatus value not listed falls through to the Unknown text.
						default:
						case BatteryStatus.Unknown: returnVal = "Battery Status: Unknown"; break;
					}
				}
				else
					returnVal = "Battery Status: <color=#00BC00>Full</color>";
			}
			else
				returnVal = "Battery Status: <color=#00BC00>On Mains Power</color>";

			return returnVal;
		}

		#endregion

		#region Class Helper (DS_) Definitions
		#region DS_MainObject Class
		// This is the campaign game state class
		public class DS_CampaignGameState : BC_BinaryFileImportExport
		{
			#region Variable Declarations
			// This scene is the current scene that the CampaignState file was saved in
			public string CurrentScene = "";

			// The CampaignChapter ID that the CampaignState file was saved in
			public uint CurrentChapter = 0;

			// The CampaignLocation ID that the CampaignState file was saved in
			public uint CurrentLocation = 0;

			// The CampaignArea ID that the CampaignState file was saved in
			public uint CurrentArea = 0;

			// This is the list of the Campaign wide timers
			public System.Collections.Generic.List<CS_GlobalTimers.TimerEntry> CampaignTimers;
			#endregion

			#region Serialize and Deserialize Functions
			/// <summary>
			/// Serialize the DS_CampaignGameState data and write it to the output stream
			/// </summary>
			/// <param name="_Writer"></param>
			/// <returns>TRUE if the data is valid</returns>
			protected override bool Serialize ( BinaryWriter _Writer )
			{
				// Write the version out
				_Writer.Write ( DataVersion );

				// Write out the current scene, chapter, location, and area of the game state
				_Writer.Write ( CurrentScene );
				// The reader consumes these three values with ReadUInt32 in this same order, so
				// they must stay uint and keep this sequence, or every later field in the file
				// shifts.
				_Writer.Write ( CurrentChapter );
				_Writer.Write ( CurrentLocation );
				_Writer.Write ( CurrentArea );

				// Write out the number of timers in the global timer list
				_Writer.Write ( CampaignTimers.Count );
				// Each timer is written as three strings, five booleans, two floats and four ints.
				// Deserialize reads them back one for one, so any change to the field list or its
				// order here must be made identically there.
				for ( int loop = 0; loop < CampaignTimers.Count; loop++ )
				{
					// Write each item of the timer entry to disk
					_Writer.Write ( CampaignTimers[loop].ID );
					_Writer.Write ( CampaignTimers[loop].Title );
					_Writer.Write ( CampaignTimers[loop].Description );
					_Writer.Write ( CampaignTimers[loop].TimerRunning );
					_Writer.Write ( CampaignTimers[loop].TimeSpliced );
					_Writer.Write ( CampaignTimers[loop].IsRoundsTimer );
					_Writer.Write ( CampaignTimers[loop].IsGlobalTimer );
					_Writer.Write ( CampaignTimers[loop].IsContinuous );
					_Writer.Write ( CampaignTimers[loop].TimeLeft );
					_Writer.Write ( CampaignTimers[loop].TimeTotal );
					_Writer.Write ( CampaignTimers[loop].MinutesRoundsLeft );
					_Writer.Write ( CampaignTimers[loop].SecondsTurnsLeft );
					// This repeats the value written two lines above. The reader reads both slots,
					// so removing either one here without removing the matching read would
					// misalign every following timer.
					_Writer.Write ( CampaignTimers[loop].MinutesRoundsLeft );
					_Writer.Write ( CampaignTimers[loop].MinutesRoundsTotal );
				}
				return true;
			}

			/// <summary>
			/// Deserialize the _Reader stream and write it to the DS_CampaignGameState data
			/// </summary>
			/// <param name="_Reader"></param>
			protected override void Deserialize ( BinaryReader _Reader )
			{
				// read the data version from the input stream
				byte version = _Reader.ReadByte ();

				// Read out the current scene, chapter, location, and area of the game state
				CurrentScene = _Reader.ReadString ();
				// The chapter, location and area are read as uint to match the writer. A file
				// shorter than this layout makes BinaryReader throw EndOfStreamException, and
				// nothing here catches it.
				CurrentChapter = _Reader.ReadUInt32 ();
				CurrentLocation = _Reader.ReadUInt32 ();
				CurrentArea = _Reader.ReadUInt32 ();

				// Read the Timer count out of the stream, then read in that many items
				int timerCount = _Reader.ReadInt32 ();
				// Timers are turned off before the loop, and each loaded timer is then added
				// straight into the global list rather than into CampaignTimers on this object.
				// The restored timers therefore end up in that global list after GetData returns.
				CS_GlobalTimers.GlobalTimersInstance.SetGlobalTimerActive ( false, true );
				for ( int loop = 0; loop < timerCount; loop++ )
				{
					// Read the items into the temp timer data
					CS_GlobalTimers.TimerEntry tempTimer = new ();
					tempTimer.ID = _Reader.ReadString ();
					tempTimer.Title = _Reader.ReadString ();
					tempTimer.Description = _Reader.ReadString ();
					tempTimer.TimerRunning = _Reader.ReadBoolean ();
					tempTimer.TimeSpliced = _Reader.ReadBoolean ();
					tempTimer.IsRoundsTimer = _Reader.ReadBoolean ();
					tempTimer.IsGlobalTimer = _Reader.ReadBoolean ();
					tempTimer.IsContinuous = _Reader.ReadBoolean ();
					tempTimer.TimeLeft = _Reader.ReadSingle ();
					tempTimer.TimeTotal = _Reader.ReadSingle ();
					tempTimer.MinutesRoundsLeft = _Reader.ReadInt32 ();
					tempTimer.SecondsTurnsLeft = _Reader.ReadInt32 ();
					// This is read twice to match the two writes of the same field in Serialize.
					// The second read overwrites the first, so both reads are needed to keep the
					// stream aligned.
					tempTimer.MinutesRoundsLeft = _Reader.ReadInt32 ();
					tempTimer.MinutesRoundsTotal = _Reader.ReadInt32 ();

					// Add the timer back into the timer list
					CS_GlobalTimers.GlobalTimersInstance.GlobalTimerList.Add ( tempTimer );
				}
			}
			#endregion
		}
		#endregion
		#endregion
	}
}
