/*
 * Runs a modal dialog that splits an experience pool, or a milestone level-up, among the active
 * connected player characters and any party NPCs the user adds, then writes the results back.
 * OpenXPAwardEngine must be called first: it stores the pool values, picks XP or milestone mode
 * from MilestoneLevelUp, builds TempList from the connected players and wires the buttons. The
 * reset, balance and per-row edit handlers all change XPAwarded on TempList entries, keep XPLeft
 * in step and then refresh the LoopListView2 rows and the total texts. Saving runs a coroutine
 * that rewrites the campaign element's option string and then applies each award to NPC data,
 * connected player sheets, network messages and traditional character files.
 */
using SellaTro.Data;
using SellaTro.Utilities.ImageUtils;
using SuperScrollView;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	/// <summary>
	/// Only one instance is kept in the static field; Awake destroys any extra copy, and each
	/// closing button handler sets the field back to null.
	/// </summary>
	public class CS_ExperienceAwardEngine : BC_DialogBox
	{
		// Singleton
		public static CS_ExperienceAwardEngine ExperienceAwardEngineInstance;

		[Header("Dialog Fields")]
		[SerializeField] private Button button1 = null;
		[SerializeField] private Button button2 = null;
		[SerializeField] private Button button3 = null;
		[SerializeField] private Button button4 = null;

		[SerializeField] private TextMeshProUGUI button1Text = null;
		[SerializeField] private TextMeshProUGUI button2Text = null;
		[SerializeField] private TextMeshProUGUI button3Text = null;
		[SerializeField] private TextMeshProUGUI button4Text = null;

		[Header("XP Specific Fields")]
		[SerializeField] private TextMeshProUGUI HeaderText = null;
		[SerializeField] private TextMeshProUGUI PanelHeaderText = null;
		[SerializeField] private TextMeshProUGUI XPTotalText = null;
		[SerializeField] private TextMeshProUGUI XPLeftText = null;

		[Header("XP Specific Controls")]
		[SerializeField] private Button ResetXPButton = null;
		[SerializeField] private TextMeshProUGUI ResetXPText = null;
		[SerializeField] private Button BalanceXPTotalButton = null;
		[SerializeField] private Button BalanceXPLeftButton = null;
		[SerializeField] private Button AddPartyButton = null;

		[Header("Enc Scroll List View Setup")]
		[SerializeField] private LoopListView2 ScrollListView = null;

		//----------
		
		private ModalPanelDetails ThisDialog;
		/// <summary>
		/// Id of the campaign element being awarded, stored on open.
		/// </summary>
		private uint ElementID;
		/// <summary>
		/// XP still unawarded when the dialog opened; reset and balance recompute XPLeft against
		/// this value, not against OriginalXPValue.
		/// </summary>
		private int XPValueLeftFromOpen;
		/// <summary>
		/// Full pool of the element; written back as XP: on save and compared with
		/// XPValueLeftFromOpen to show how much was already awarded.
		/// </summary>
		private int OriginalXPValue;
		/// <summary>
		/// Running unassigned amount in XP mode; in milestone mode it acts as a flag, 0 once every
		/// entry is marked and 1 once every entry is unmarked.
		/// </summary>
		private int XPLeft;

		/// <summary>
		/// One entry per character in the award, in list-view order; rows and selection are
		/// addressed by index into this list.
		/// </summary>
		private List<XPDistributionData> TempList;
		/// <summary>
		/// Entry the change handler acts on; null when nothing is selected.
		/// </summary>
		private XPDistributionData CurrentlySelectedItem;
		/// <summary>
		/// Element whose Options string gets rewritten on save.
		/// </summary>
		private DS_CampaignElementsJSON. DS_CampaignElementData CampaignElementData;
		/// <summary>
		/// -1 selects XP-pool mode; any other value is milestone mode, where 0 means one level
		/// above the current total and a positive value is the target level.
		/// </summary>
		private int MilestoneLevelUp = -1; 

		//----------

		public class XPDistributionData
		{
			/// <summary>
			/// -1 by default, 0 for NPC entries built by AddNPC, otherwise the connected player's
			/// id that addresses the network message.
			/// </summary>
			public int NetworkID = -1;
			public string PlayerBroadcastName = "";
			public string PlayerUser = "";
			public Texture2D CharacterImage = null;

			public string CharacterID = "";
			public string CharacterName = "";
			/// <summary>
			/// Experience when the entry was built; XP mode saves CharacterXP + XPAwarded for
			/// players rather than adding to the live value.
			/// </summary>
			public int CharacterXP = 0;
			/// <summary>
			/// In XP mode the amount to add; in milestone mode 1 marks the character for level-up
			/// and 0 leaves them out.
			/// </summary>
			public int XPAwarded = 0;
			public bool IsNPC = false;
			/// <summary>
			/// Null for NPC entries, which the save step tells apart through IsNPC.
			/// </summary>
			public CS_ConnectedPlayerData ConnectedPlayerData = null;
		}

		//----------

		private void Awake()
		{
			// Setup the singleton instance
			if (ExperienceAwardEngineInstance == null)
			{
				ExperienceAwardEngineInstance = this;
			} 
			else if (ExperienceAwardEngineInstance != this)
			{
				// A second copy removes its own GameObject so the static field keeps pointing at
				// the first one.
				Destroy(gameObject);
			}
		}
		
		/// <summary>
		/// Resets all per-session state and rebuilds TempList, so awards entered during an earlier
		/// open are discarded.
		/// </summary>
		public void OpenXPAwardEngine(ModalPanelDetails _DialogDetail, uint _ElementID, int _XPValue, int _XPValueLeft, string _MilestoneLevelUp, DS_CampaignElementsJSON.DS_CampaignElementData _CampaignElementData)
		{
			// Pushes the quick controls canvas behind this dialog; every closing handler brings it
			// back to the front.
			CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(false);

			ThisDialog = _DialogDetail;
			CampaignElementData = _CampaignElementData;
			ElementID = _ElementID;
			OriginalXPValue = _XPValue;
			XPLeft = _XPValueLeft;
			XPValueLeftFromOpen = _XPValueLeft;
			// A null string keeps XP mode; a non-numeric string makes TryParse write 0, which
			// selects milestone mode to the next level, so "abc" gives MilestoneLevelUp 0.
			if (_MilestoneLevelUp == null)
				MilestoneLevelUp = -1;
			else
				int.TryParse (_MilestoneLevelUp, out MilestoneLevelUp);
			
			if (MilestoneLevelUp == -1)
			{
				HeaderText.text = "EXPERIENCE AWARD";
				PanelHeaderText.text = "XP DISTRIBUTION";
				ResetXPText.text = "Reset XP";
				BalanceXPTotalButton.gameObject.SetActive (true);
				BalanceXPLeftButton.gameObject.SetActive (true);
			}
			else
			{
				HeaderText.text = "MILESTONE LEVEL UP AWARD";
				PanelHeaderText.text = "MILESTONE DISTRIBUTION";
				// An XPLeft of 0 on open in milestone mode is shown as already awarded, matching
				// the 0 that a fully marked save writes.
				if (XPLeft == 0)
					ResetXPText.text = "Awarded";
				else
					ResetXPText.text = "Level Up All";
				BalanceXPTotalButton.gameObject.SetActive (false);
				BalanceXPLeftButton.gameObject.SetActive (false);
			}

			DialogDescription.SetText(ThisDialog.Message);

			// Keeps the dialog up until a button closes it: no timer, no delay and no
			// click-to-close.
			AutoCloseAfterSeconds = 0;
			DisplayBeforeAllowClose = 0;
			DialogAlpha = 0.9f;
			ClickToClose = false;

			// Hide all four first so only buttons with details end up visible.
			button1.gameObject.SetActive(false);
			button2.gameObject.SetActive(false);
			button3.gameObject.SetActive(false);
			button4.gameObject.SetActive(false);

			// Builds TempList before the texts and buttons are set, so the list view callbacks
			// have data to read.
			PopulateScrollSelect();

			if (ThisDialog.Button1Details != null)
			{
				button1.onClick.RemoveAllListeners();
				button1.onClick.AddListener(PressButton1Cancel);
				button1Text.text = ThisDialog.Button1Details.ButtonTitle;
				button1.gameObject.SetActive(true);
			}
			if (ThisDialog.Button2Details != null)
			{
				button2.onClick.RemoveAllListeners();
				button2.onClick.AddListener(PressButton2Save);
				button2Text.text = ThisDialog.Button2Details.ButtonTitle;
				button2.gameObject.SetActive(true);
			}
			if (ThisDialog.Button3Details != null)
			{
				button3.onClick.RemoveAllListeners();
				button3.onClick.AddListener(PressButton3Custom);
				button3Text.text = ThisDialog.Button3Details.ButtonTitle;
				button3.gameObject.SetActive(true);
			}
			if (ThisDialog.Button4Details != null)
			{
				button4.onClick.RemoveAllListeners();
				button4.onClick.AddListener(PressButton4Custom);
				button4Text.text = ThisDialog.Button4Details.ButtonTitle;
				button4.gameObject.SetActive(true);
			}

			//--------

			ResetXPButton.onClick.AddListener(() => {
				_ResetXPOrLevelUpAll ();
			});

			// Reachable only in XP mode, since this button is hidden otherwise.
			BalanceXPTotalButton.onClick.AddListener(() => {
				_BalanceXPUsingTotal();
			});

			BalanceXPLeftButton.onClick.AddListener(() => {
				_BalanceXPUsingLeft();
			});

			AddPartyButton.onClick.AddListener(() => {
				AddPartyToXPAward();
			});

			// Runs after XPLeft and the mode are set, because the texts read both.
			SetXPTexts();

			//--------

			Open(false);
		}

		/// <summary>
		/// Runs the caller's cancel action and closes without saving; the awards in TempList are
		/// dropped.
		/// </summary>
		private void PressButton1Cancel()
		{
			ThisDialog.Button1Details.Action.Invoke();
			ExperienceAwardEngineInstance = null;

			CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
			Close();
		}

		private void PressButton2Save()
		{
			// Saving waits on data loads, so it runs as a coroutine; the caller's action and Close
			// run only after every entry has been processed.
			StartCoroutine(PressButton2IEnum());
		}

		private IEnumerator PressButton2IEnum()
		{
			// Perform the awarding of XP via the network
			yield return _PerformNetworkXPUpdateAndSave();

			//--------

			ThisDialog.Button2Details.Action.Invoke();
			ExperienceAwardEngineInstance = null;

			CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
			Close();
		}

		/// <summary>
		/// Like cancel, this closes without running the save step.
		/// </summary>
		private void PressButton3Custom()
		{
			ThisDialog.Button3Details.Action.Invoke();
			ExperienceAwardEngineInstance = null;

			CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
			Close();
		}

		/// <summary>
		/// Same close sequence as button 3, also without saving.
		/// </summary>
		private void PressButton4Custom()
		{
			ThisDialog.Button4Details.Action.Invoke();
			ExperienceAwardEngineInstance = null;

			CS_CampaignQuickControls.CampaignQuickControlsInstance?.SetCanvasOrderToFront(true);
			Close();
		}

		/// <summary>
		/// Takes only Player or Traditional clients with an active character; NPCs join later
		/// through the party picker.
		/// </summary>
		private void PopulateScrollSelect()
		{
			TempList = new List<XPDistributionData>();

			// Add all connected Players and Connected NPCS that are in Adventure mode
	
			foreach (CS_ConnectedPlayerData CPD in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
			{
				if ((CPD.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || CPD.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) && CPD.CharacterIsActive)
				{
					XPDistributionData XPD = new XPDistributionData ();

					XPD.NetworkID = CPD.NetworkID;
					XPD.PlayerBroadcastName = CPD.PlayerBroadcastName;
					XPD.PlayerUser = CPD.PlayerUser;
					XPD.CharacterImage = CPD.CharacterImage;

					// Values are copied at open time; later sheet changes reach the entry only
					// through PlayerHasBeenSwitched.
					XPD.CharacterID = CPD.CharacterSheet.CharacterID;
					XPD.CharacterName = CPD.CharacterSheet.CharacterName;
					XPD.CharacterXP = CPD.CharacterSheet.PersonalDetails.Experience;
					XPD.IsNPC = false;

					XPD.ConnectedPlayerData = CPD;

					TempList.Add (XPD);
				}
			}

			int NewIndex = 0;

			// InitListView takes the row count and the row factory; the view then calls
			// OnGetItemByIndex for each visible index.
			ScrollListView.enabled = true;
			ScrollListView.InitListView(TempList != null ? TempList.Count : 0, OnGetItemByIndex, null);

			if (TempList != null && TempList.Count > 0)
			{
				// Scrolls to the first row; selection stays unset until a row is tapped.
				ScrollListView.MovePanelToItemIndex(NewIndex, 0);
			} else {
				CurrentlySelectedItem = null;
			}
		}

		/// <summary>
		/// Offers four fixed parties; the chosen number is matched against PartyID in the campaign
		/// party data.
		/// </summary>
		private void AddPartyToXPAward()
		{
			ModalPanelDetails PartyDetails = new ModalPanelDetails ("Add Party Members", "Which party to you want to add to the xp award?");

			// Closing the picker does nothing.
			PartyDetails.CloseDetails = new EventButtonDetails ("", () => {});
			PartyDetails.Button1Details = new EventButtonDetails ("Party 1", () => StartCoroutine (AddParty (1)));
			PartyDetails.Button2Details = new EventButtonDetails ("Party 2", () => StartCoroutine (AddParty (2)));
			PartyDetails.Button3Details = new EventButtonDetails ("Party 3", () => StartCoroutine (AddParty (3)));
			PartyDetails.Button4Details = new EventButtonDetails ("Party 4", () => StartCoroutine (AddParty (4)));

			CS_DialogModule.DialogController.AskQuestion (PartyDetails, false);
		}

		/// <summary>
		/// Members are added one at a time, each waiting for its load, because AddNPC reads the
		/// shared ActiveCharacterNPCSingle that every load overwrites.
		/// </summary>
		private IEnumerator AddParty(int _PartyID)
		{
			foreach (DS_CampaignPartyJSON.DS_CampaignPartyData _Party in CS_GlobalData.GlobalDataInstance.CampaignPartyData.CampaignPartyJSON.CampaignPartyData)
			{
				if (_Party.PartyID == _PartyID)
				{
					foreach (string _PartyMember in _Party.NPCs)
					{
						// Party members are stored by name and looked up by name.
						DS_CharacterSingleJSON.DS_CharacterData _NPCData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.GetNPCWithName(_PartyMember);
						yield return AddNPC (_NPCData);
					}
				}
			}
		}

		/// <summary>
		/// Duplicates are detected by character name among NPC entries only, so adding the same
		/// party twice leaves the list unchanged.
		/// </summary>
		private IEnumerator AddNPC(DS_CharacterSingleJSON.DS_CharacterData _NPCData)
		{
			// Ensure that the NPC we want to add hasn't been added yet
			foreach(XPDistributionData _XPItem in TempList)
			{
				if (_XPItem.IsNPC && _XPItem.CharacterName == _NPCData.CharacterName)
					yield break;
			}

			// Load the NPC in
			yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_NPCData.CharacterID, _NPCData.CharacterName);

			// Produce a new XP Distribution object for the NPC
			XPDistributionData _NewXPDistribution = new XPDistributionData();
			_NewXPDistribution.NetworkID = 0;
			_NewXPDistribution.PlayerBroadcastName = "";
			_NewXPDistribution.PlayerUser = "";
			// Builds the image path by formatting the NPC path constant with the current game set
			// and campaign ids, then replacing the npc_ prefix with img_.
			string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + _NPCData.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID).ReplaceIgnoreCase("npc_", "img_");
			_NewXPDistribution.CharacterImage = CS_UtilitiesImages.LoadImageFromFile(_ImageFileName);
			_NewXPDistribution.CharacterID = _NPCData.CharacterID;
			_NewXPDistribution.CharacterName = _NPCData.CharacterName;
			// Reads XP from ActiveCharacterNPCSingle, which the LoadNPCData call above just
			// filled; reading it before the load finished would give the previous NPC's value.
			_NewXPDistribution.CharacterXP = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
			_NewXPDistribution.IsNPC = true;
			_NewXPDistribution.ConnectedPlayerData = null;

			TempList.Add(_NewXPDistribution);

			// Update the List View
			ScrollListView.SetListItemCount (TempList.Count, true);
			// The item count grows the view by the new row; this redraws the visible rows with
			// current data.
			ScrollListView.RefreshAllShownItem ();
		}

		/// <summary>
		/// Row factory for the list view: uses the selected prefab for the selected entry and the
		/// plain prefab otherwise, then binds the entry and its callbacks.
		/// </summary>
		private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			if (index < 0 || index >= TempList.Count) return null;

			XPDistributionData _XPObject = TempList[index];
			if (_XPObject == null) return null;

			LoopListViewItem2 item;
			CS_ListItemExperienceAward Item;
			// IndexOf compares by reference, so the selected row is the one holding the same entry
			// object.
			if (CurrentlySelectedItem != null && index == TempList.IndexOf(CurrentlySelectedItem)) 
			{
				item = listView.NewListViewItem ("ListItemExperienceAwardSelected");
				Item = item.GetComponent<CS_ListItemExperienceAward>();
				// Row objects are pooled and reused, so Init runs once per row instance.
				if (!item.IsInitHandlerCalled)
				{
					item.IsInitHandlerCalled = true;
					Item.Init ();
				}

				// Invoked from the prefab when the item gets selected by the player
				UnityEngine.Events.UnityAction<XPDistributionData> UIOnSelectListItem = delegate (XPDistributionData x) {
					// Tapping another row moves the selection, tapping the selected row clears it;
					// both the new and old indices are refreshed so each swaps prefab. Clearing
					// gives IndexOf(null), which is -1.
					int OldIndex = TempList.IndexOf(CurrentlySelectedItem);

					if (OldIndex != TempList.IndexOf(x))
						CurrentlySelectedItem = x;
					else
						CurrentlySelectedItem = null;

					ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
					ScrollListView.RefreshItemByItemIndex(OldIndex);
				};

				// Invoked from the prefab when items details are requested for this item
				UnityEngine.Events.UnityAction UIOnChange = delegate () {
					// Opens the editor for CurrentlySelectedItem rather than for the row that
					// raised the event.
					_ChangePlayerXPAward ();
				};

				// The true flag tells the prefab this row is selected; MilestoneLevelUp lets it
				// show milestone state instead of XP.
				Item.SetItemData(_XPObject, UIOnSelectListItem, UIOnChange, true, index, MilestoneLevelUp);

			} else {
				item = listView.NewListViewItem ("ListItemExperienceAward");
				Item = item.GetComponent<CS_ListItemExperienceAward>();
				if (!item.IsInitHandlerCalled)
				{
					item.IsInitHandlerCalled = true;
					Item.Init ();
				}

				// Invoked from the prefab when the item gets selected by the player
				UnityEngine.Events.UnityAction<XPDistributionData> UIOnSelectListItem = delegate (XPDistributionData x) {
					int OldIndex = TempList.IndexOf(CurrentlySelectedItem);

					if (OldIndex != TempList.IndexOf(x))
						CurrentlySelectedItem = x;
					else
						CurrentlySelectedItem = null;

					ScrollListView.RefreshItemByItemIndex(TempList.IndexOf(CurrentlySelectedItem));
					ScrollListView.RefreshItemByItemIndex(OldIndex);
				};

				// Invoked from the prefab when items details are requested for this item
				UnityEngine.Events.UnityAction UIOnChange = delegate () {
					_ChangePlayerXPAward ();
				};

				// Same binding as above, with the row flagged as not selected.
				Item.SetItemData(_XPObject, UIOnSelectListItem, UIOnChange, false, index, MilestoneLevelUp);
			}

			return item;
		}

		/// <summary>
		/// Milestone mode blanks both totals; XP mode shows the pool and the amount still
		/// unassigned.
		/// </summary>
		private void SetXPTexts()
		{
			if (MilestoneLevelUp == -1) {
				// With a pool of 1000 and 400 left at open, the total shows 1000 XP with 600
				// already awarded, both with digit grouping.
				if (XPValueLeftFromOpen < OriginalXPValue)
					XPTotalText.text = string.Format ("Total ({1:n0} already awarded)<br><size=28>{0:n0} XP</size>", OriginalXPValue, OriginalXPValue - XPValueLeftFromOpen);
				else
					XPTotalText.text = string.Format ("Total<br><size=28>{0:n0} XP</size>", OriginalXPValue);
				
				XPLeftText.text = string.Format ("Left<br><size=28>{0:n0} XP</size>", XPLeft);
			} else {
				XPTotalText.text = "";
				XPLeftText.text = "";
			}
		}

		/// <summary>
		/// XP mode clears all awards and restores XPLeft to the amount left at open; milestone mode
		/// marks every entry with 1 and sets XPLeft to 0.
		/// </summary>
		private void _ResetXPOrLevelUpAll()
		{
			if (MilestoneLevelUp == -1) {
				foreach (XPDistributionData _XPItem in TempList) {
					_XPItem.XPAwarded = 0;
				}
				XPLeft = XPValueLeftFromOpen;
			} else {
				foreach (XPDistributionData _XPItem in TempList) {
					_XPItem.XPAwarded = 1;
				}
				XPLeft = 0;
			}

			ScrollListView.RefreshAllShownItem ();
			SetXPTexts();
		}

		/// <summary>
		/// Discards existing awards and splits the amount left at open evenly; the remainder of the
		/// integer division stays in XPLeft. Example: 100 left across 3 characters gives 33 each
		/// and XPLeft 1.
		/// </summary>
		private void _BalanceXPUsingTotal()
		{
			// Also prevents dividing by zero below.
			if (TempList.Count == 0)
				return;

			XPLeft = XPValueLeftFromOpen;
			// The int division already truncates, so FloorToInt receives a whole number.
			int _SplitValue = Mathf.FloorToInt (XPValueLeftFromOpen / TempList.Count);

			foreach (XPDistributionData _XPItem in TempList) {
				_XPItem.XPAwarded = _SplitValue;
			}
			XPLeft -= _SplitValue * TempList.Count;

			ScrollListView.RefreshAllShownItem ();
			SetXPTexts();
		}

		/// <summary>
		/// Adds the current XPLeft on top of existing awards, to all, unassigned or already
		/// assigned characters; each option recomputes XPLeft as the amount left at open minus the
		/// sum of all awards.
		/// </summary>
		private void _BalanceXPUsingLeft()
		{
			ModalPanelDetails BalanceDetails = new ModalPanelDetails ("Distribute Remaining Experience", "You can choose to either:<br>1) Distribute XP to all characters evenly.<br>2) Distribute to characters that have no XP assigned yet.<br>3) Distribute to characters that have already have an assigned XP value.");

			BalanceDetails.Button1Details = new EventButtonDetails ("All Characters", () => {
				if (TempList.Count == 0)
					return;

				int _RunningTotal = 0;
				// With 100 left at open and awards 20, 20, 10, XPLeft is 50; 50 / 3 gives 16 each,
				// awards become 36, 36, 26, total 98, so XPLeft becomes 2.
				int _SplitValue = Mathf.FloorToInt (XPLeft / TempList.Count);
				foreach (XPDistributionData _XPItem in TempList) {
					_XPItem.XPAwarded += _SplitValue;
					_RunningTotal += _XPItem.XPAwarded;
				}
				XPLeft = XPValueLeftFromOpen - _RunningTotal;

				ScrollListView.RefreshAllShownItem ();
				SetXPTexts();
			});

			BalanceDetails.Button2Details = new EventButtonDetails ("With No XP", () => {
				// Entries still at 0 share the remainder; with none, nothing changes.
				int _UnAssignedCount = 0;
				foreach (XPDistributionData _XPItem in TempList) {
					if (_XPItem.XPAwarded == 0)
						_UnAssignedCount++;
				}

				if (_UnAssignedCount > 0) {
					int _RunningTotal = 0;
					// Example: XPLeft 50 with two unassigned entries gives each of them 25.
					int _SplitValue = Mathf.FloorToInt (XPLeft / _UnAssignedCount);
					foreach (XPDistributionData _XPItem in TempList) {
						if (_XPItem.XPAwarded == 0)
							_XPItem.XPAwarded += _SplitValue;

						// The total covers every entry, not just the ones changed, so XPLeft stays
						// consistent with all awards.
						_RunningTotal += _XPItem.XPAwarded;
					}
					XPLeft = XPValueLeftFromOpen - _RunningTotal;

					ScrollListView.RefreshAllShownItem ();
					SetXPTexts();
				}
			});

			BalanceDetails.Button3Details = new EventButtonDetails ("With XP", () => {
				// Entries that already hold a nonzero award share the remainder; with none,
				// nothing changes.
				int _AssignedCount = 0;
				foreach (XPDistributionData _XPItem in TempList) {
					if (_XPItem.XPAwarded != 0)
						_AssignedCount++;
				}

				if (_AssignedCount > 0) {
					int _RunningTotal = 0;
					int _SplitValue = Mathf.FloorToInt (XPLeft / _AssignedCount);
					foreach (XPDistributionData _XPItem in TempList) {
						if (_XPItem.XPAwarded != 0)
							_XPItem.XPAwarded += _SplitValue;

						_RunningTotal += _XPItem.XPAwarded;
					}
					XPLeft = XPValueLeftFromOpen - _RunningTotal;

					ScrollListView.RefreshAllShownItem ();
					SetXPTexts();
				}
			});

			// Cancel leaves all awards as they are.
			BalanceDetails.Button4Details = new EventButtonDetails ("Cancel", () => {
			});

			// Each option runs only when chosen in this question dialog.
			CS_DialogModule.DialogController.AskQuestionScroller (BalanceDetails, true);
		}

		/// <summary>
		/// Acts on CurrentlySelectedItem, so a row must be selected first.
		/// </summary>
		private void _ChangePlayerXPAward()
		{
			if (MilestoneLevelUp == -1) {
				// The {0} and {1} markers are not formatted here; the message is passed as is to
				// GetQuickIntAdv.
				ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ChangeDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ("Change \"" + CurrentlySelectedItem.CharacterName + "\" XP", "Update awarded experience for \"" + CurrentlySelectedItem.CharacterName + "\" from:\n<color=yellow>{1}</color> to <color=yellow>{0}</color>?");

				ChangeDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>> ("Cancel", (int x) => {
				});

				ChangeDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>> ("Save XP", (int x) => {
					int OldXP = CurrentlySelectedItem.XPAwarded;
					CurrentlySelectedItem.XPAwarded = x;
					// XPLeft moves by the difference: raising an award from 10 to 30 takes 20 from
					// XPLeft.
					XPLeft += (OldXP - x);
					ScrollListView.RefreshItemByItemIndex (TempList.IndexOf (CurrentlySelectedItem));
					SetXPTexts();
				});

				// The upper bound is XPLeft plus the current award, so an entry can take
				// everything left but no more. Example: 40 left and 10 awarded allows up to 50.
				CS_DialogModule.DialogController.GetQuickIntAdv (ChangeDetails, CurrentlySelectedItem.XPAwarded, 0, XPLeft + CurrentlySelectedItem.XPAwarded);
			}
			else {
				ModalPanelDetails ChangeDetails = new ModalPanelDetails ("Level Up Character?", "Do you want to level up this character?");

				ChangeDetails.Button1Details = new EventButtonDetails ("Cancel", () => {
				});

				// Toggles the mark: an unmarked character is marked with 1, a marked one is reset
				// to 0.
				ChangeDetails.Button2Details = new EventButtonDetails (CurrentlySelectedItem.XPAwarded == 0 ? "Level Up" : "Remove", () => {
					if (CurrentlySelectedItem.XPAwarded == 0)
						CurrentlySelectedItem.XPAwarded = 1;
					else
						CurrentlySelectedItem.XPAwarded = 0;
					
					// After the toggle, if every entry matches, all marked sets XPLeft to 0 and
					// all unmarked sets it to 1; a mixed list leaves XPLeft unchanged.
					bool AllAreSame = true;
					for (int i = 0; i < TempList.Count; ++i)
					{
						if (TempList[i].XPAwarded != CurrentlySelectedItem.XPAwarded)
						{
							AllAreSame = false;
							break;
						}
					}
					
					if (AllAreSame && CurrentlySelectedItem.XPAwarded == 1)
						XPLeft = 0;
					else if (AllAreSame)
						XPLeft = 1;

					ScrollListView.RefreshItemByItemIndex (TempList.IndexOf (CurrentlySelectedItem));
					SetXPTexts();
				});

				CS_DialogModule.DialogController.AskQuestion (ChangeDetails, true);
			}
		}

		/// <summary>
		/// Writes the element's options first, then walks TempList and applies each award to NPC
		/// files, connected players' sheets, network messages and traditional character files,
		/// waiting on each data load in turn.
		/// </summary>
		private IEnumerator _PerformNetworkXPUpdateAndSave()
		{
			//--------
			// Update the Campaign Element Awarded Data

			string _CurrentDCName = "";
			string _CurrentXPMilestone = "";
			string[] _AllOptions;
			// Splits the pipe-separated options; an empty or single-option string still yields an
			// array for GetOption.
			if (string.IsNullOrEmpty(CampaignElementData.Options))
				_AllOptions = new string[] { "" };
			else if (CampaignElementData.Options.Contains("|"))
				_AllOptions = CampaignElementData.Options.Split ('|');
			else
				_AllOptions = new string[] { CampaignElementData.Options };
			
			// Keeps the existing XPDC and MILESTONE values so they survive the rewrite.
			CS_CampaignPlayerFunctions.GetOption (_AllOptions, "XPDC:", ref _CurrentDCName);
			CS_CampaignPlayerFunctions.GetOption (_AllOptions, "MILESTONE:", ref _CurrentXPMilestone);

			// Rebuilds Options from XP, XPLEFT and the two kept keys, each followed by a pipe; any
			// other option in the old string is dropped. Example: pool 500, 0 left and DC 12 gives
			// XP:500|XPLEFT:0|XPDC:12|.
			StringBuilder _StringBuilder = new StringBuilder ();
			_StringBuilder.Append ("XP:");
			_StringBuilder.Append (OriginalXPValue);
			_StringBuilder.Append ("|");

			_StringBuilder.Append ("XPLEFT:");
			_StringBuilder.Append (XPLeft);
			_StringBuilder.Append ("|");

			if (!string.IsNullOrEmpty(_CurrentDCName)) {
				_StringBuilder.Append ("XPDC:");
				_StringBuilder.Append (_CurrentDCName);
				_StringBuilder.Append ("|");
			}

			if (!string.IsNullOrEmpty (_CurrentXPMilestone)) {
				_StringBuilder.Append ("MILESTONE:");
				_StringBuilder.Append (_CurrentXPMilestone);
				_StringBuilder.Append ("|");
			}
				
			CampaignElementData.Options = _StringBuilder.ToString ();

			// Save the DS campaign JSON file
			CS_GlobalData.GlobalDataInstance.CampaignElementsData.SaveJSON ();

			//--------

			foreach (XPDistributionData _Player in TempList) {
				CS_DebugModule.Debug(string.Format("XP: {0:n0} XP Awarded to {1}", _Player.XPAwarded, _Player.CharacterName), false, false);
				// In milestone mode unmarked entries are skipped; in XP mode every entry is
				// processed, even one with 0 awarded.
				if (MilestoneLevelUp != -1 && _Player.XPAwarded == 0)
					continue;
				if (_Player.IsNPC) {
					// NPC Update
					yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(_Player.CharacterID, _Player.CharacterName);
					// NPC XP is added to the freshly loaded value rather than computed from
					// CharacterXP.
					if (MilestoneLevelUp == -1)
						CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience += _Player.XPAwarded;
					else
						GetMilestoneLevelUpXP (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails, true);
					
					// Find the NPC in the ALL NPC DS Data List and update it's XP level
					foreach (DS_CharacterSingleJSON.DS_CharacterData NPC in CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData) {
						// Matched by CharacterID, then the all-NPC list gets the same value the
						// loaded NPC now has.
						if (_Player.CharacterID == NPC.CharacterID) {
							if (MilestoneLevelUp == -1)
								NPC.PersonalDetails.Experience = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
							else
								GetMilestoneLevelUpXP (NPC.PersonalDetails, true);
							
							break;
						}
					}

					// Save The DS Campaign CharacterSheet Data List file
					CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON ();

					// Save The DS Campaign CharacterALL Data List file
					CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON ();
				} else if ((_Player.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Player || _Player.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) && _Player.ConnectedPlayerData.CharacterIsActive) {
					// If there are some network players connected then send them a message
					if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null &&
						CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0) {
						// Sent only while the server character functions exist and at least one
						// client is connected.
						CS_ConnectedInstructionData _ConnectedInstructionMessage = new CS_ConnectedInstructionData();
						
						// Which network player should get this message
						_ConnectedInstructionMessage.NetworkID = _Player.NetworkID;
						int _XPToAward = 0;
						
						//----------
						
						if (_Player.ConnectedPlayerData.CharacterSheet != null)
						{
							// Who is currently logged into the network we are asking to recieve this message
							_ConnectedInstructionMessage.CharacterUniqueID = _Player.ConnectedPlayerData.CharacterUniqueID;
							
							// What is the name and character ID of who we are asking to recieve this message
							_ConnectedInstructionMessage.CharacterID = _Player.ConnectedPlayerData.CharacterSheet.CharacterID;
							
							// The encounter type
							_ConnectedInstructionMessage.StringArray = new string[]{CampaignElementData.Title};
						
							// Called without changing the sheet, only to learn the milestone
							// target XP to send; XP mode does not use this value.
							_XPToAward = GetMilestoneLevelUpXP (_Player.ConnectedPlayerData.CharacterSheet.PersonalDetails, false);
						}
						
						//----------

						if (MilestoneLevelUp == -1)
							_ConnectedInstructionMessage.IntArray = new int[] { _Player.CharacterXP + _Player.XPAwarded };
						else
							_ConnectedInstructionMessage.IntArray = new int[] { _XPToAward };
						
						// Send it to the client player via the global character class for the specific character
						CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendExperienceChangeByGM (_ConnectedInstructionMessage);
					}

					// Find the player in the connected players list and update it's XP level
					foreach (CS_ConnectedPlayerData _ConnectedPlayer in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList) {
						// Updates the host's copy of the player's sheet, matched by unique
						// character id; an entry with no sheet is left alone.
						if (_ConnectedPlayer.CharacterUniqueID == _Player.ConnectedPlayerData.CharacterUniqueID) {
							if (_ConnectedPlayer.CharacterSheet == null)
								break;

							if (MilestoneLevelUp == -1)
								_ConnectedPlayer.CharacterSheet.PersonalDetails.Experience = _Player.CharacterXP + _Player.XPAwarded;
							else
								GetMilestoneLevelUpXP (_ConnectedPlayer.CharacterSheet.PersonalDetails, true);
							
							break;
						}
					}

					// Is the character a network player
					if (_Player.ConnectedPlayerData.ClientType == CS_GlobalCollections.ENUM_ClientType.Traditional) {
						// Traditional characters are also saved to character files; the load fills
						// ActiveCharacterNPCSingle, which is changed and then copied into the
						// all-characters list.
						yield return CS_GlobalData.GlobalDataInstance.LoadCharacterData(_Player.CharacterID, _Player.CharacterName);
						if (MilestoneLevelUp == -1)
							CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience = _Player.CharacterXP + _Player.XPAwarded;
						else
							GetMilestoneLevelUpXP (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails, true);
						
						// Find the trad player in the ALL trad Data List and update it's XP level
						foreach (DS_CharacterSingleJSON.DS_CharacterData TradChar in CS_GlobalData.GlobalDataInstance.CharactersData.CharactersAllJSON.CharacterAllData) {
							if (_Player.CharacterID == TradChar.CharacterID)
							{
								if (MilestoneLevelUp == -1)
									TradChar.PersonalDetails.Experience = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Experience;
								else
									GetMilestoneLevelUpXP (TradChar.PersonalDetails, true);
								
								break;
							}
						}		
						
						// Save The DS Campaign CharacterSheet Data List file
						CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON ();
						
						// Save The DS Campaign CharacterALL Data List file
						CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON ();
					}
				}
			}
		}

		/// <summary>
		/// Current level is the sum of all class levels. MilestoneLevelUp 0 targets the table
		/// experience for that level + 1, a positive value targets the table experience of that
		/// level. Experience is only raised, never lowered, and with _DoChange false nothing is
		/// written. Example: class levels 3 and 2 give level 5, so 0 targets level 6. If no table
		/// row matches, the target stays 0 and a non-negative experience is returned unchanged.
		/// </summary>
		int GetMilestoneLevelUpXP(DS_CharacterSingleJSON.DS_PersonalData _PersonalData, bool _DoChange)
		{
			// For level 0 this means to level up to level 1
			// For level 1 this means this is a chargen issue, so then to level up to level 2
			// For level 2 this means to level up to level 3, etc, etc

			int _CurrentLevel = 0, _NewLevel0Value = 0, _NewLevelOtherValue = 0;
			for (int i = 0; i < _PersonalData.ClassStats.Count; ++i)
			{
				_CurrentLevel += _PersonalData.ClassStats [i].Level;
			}

			for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData.Count; ++i)
			{
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData [i].Level == _CurrentLevel + 1)
					_NewLevel0Value = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData [i].Experience;

				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData [i].Level == MilestoneLevelUp)
					_NewLevelOtherValue = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.XPLevelData [i].Experience;
			}

			if (MilestoneLevelUp > 0 && _PersonalData.Experience < _NewLevelOtherValue)
			{
				if (_DoChange)
					_PersonalData.Experience = _NewLevelOtherValue;
				
				return _NewLevelOtherValue;
			}
			else if (MilestoneLevelUp == 0 && _PersonalData.Experience < _NewLevel0Value)
			{
				if (_DoChange)
					_PersonalData.Experience = _NewLevel0Value;
				
				return _NewLevel0Value;
			}
			else
				return _PersonalData.Experience;
		}

		/// <summary>
		/// Called when a connected client switches character: finds the connected player now
		/// holding the new unique id and repoints the entry that held the old id, refreshing its
		/// cached image, name, id and XP. Awards already entered for that entry are kept.
		/// </summary>
		public void PlayerHasBeenSwitched(CS_ConnectedInstructionData _ConnectedInstructionMessage, string _OldUniqueCharacterID)
		{
			CS_ConnectedPlayerData _NewConnectedPlayer = null;
			foreach (CS_ConnectedPlayerData PlayerData in CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList)
			{
				if (PlayerData != null &&
					PlayerData.CharacterUniqueID == _ConnectedInstructionMessage.CharacterUniqueID)
				{
					_NewConnectedPlayer = PlayerData;
					break;
				}
			}

			foreach (XPDistributionData _XPData in TempList) 
			{
				// Only the first entry holding the old id is updated.
				if (_XPData.ConnectedPlayerData != null &&
					_XPData.ConnectedPlayerData.CharacterUniqueID == _OldUniqueCharacterID)
				{
					// Update in case it has changed over to a different connected player
					_XPData.CharacterImage = _NewConnectedPlayer.CharacterImage;
					_XPData.CharacterName = _NewConnectedPlayer.CharacterSheet.CharacterName;
					_XPData.CharacterID = _NewConnectedPlayer.CharacterSheet.CharacterID;
					_XPData.CharacterXP = _NewConnectedPlayer.CharacterSheet.PersonalDetails.Experience;
					_XPData.ConnectedPlayerData = _NewConnectedPlayer;
					break;
				}
			}

			//--------

			ScrollListView.RefreshAllShownItem();
		}
	}
}
