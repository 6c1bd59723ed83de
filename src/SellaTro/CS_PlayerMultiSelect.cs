/*
 * Shows connected players in a searchable modal list sorted by name, and passes the chosen players
 * to the action of whichever of up to four configured buttons is pressed. OpenBuilder must run
 * first. It builds a copy of the player list with duplicate names removed, seeds checkbox state
 * from the caller's names, fills the scroll view and selects an entry. Typing refilters TempList,
 * which the scroll view reads through OnGetItemByIndex. Row clicks and toggles go through
 * PeformSearch to update the detail panel and, in multi-select mode, ActiveItems. A button press
 * turns the ticked names, or the single highlighted player, into the list that button's action
 * receives.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
	public class CS_PlayerMultiSelect : BC_BuilderDialog<CS_ConnectedPlayerData>
	{
		private ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> ThisDialog;
		/// <summary>
		/// Rebuilt from scratch by BuildReturnValue on every button press, so each action receives
		/// a new list.
		/// </summary>
		private List<CS_ConnectedPlayerData> ReturnList;
		private List<string> OriginalList;
		/// <summary>
		/// Maps broadcast name to ticked state. It is built only in multi-select mode and stays
		/// null otherwise.
		/// </summary>
		private Dictionary<string, bool> ActiveItems;

		private bool MultiSelect = false;

		[SerializeField]
		private GameObject ScrollListViewItemPrefabNoBool = null;

		[Header("Main Fields")]
		[SerializeField]
		private CS_TMPThemeable FieldName = null;
		[SerializeField] 
		private CS_TMPLinkable FieldDescription = null;

		/// <summary>
		/// Name-sorted working copy with duplicate names removed. Filtering, ticking and return
		/// values all read this list, not the source list.
		/// </summary>
		private List<CS_ConnectedPlayerData> ConnectedPlayerOverride = null;

		public void OpenBuilder(ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, List<CS_ConnectedPlayerData> _ConnectedPlayerOverride)
		{
			ThisDialog = _DialogDetail;

			OriginalList = _CurrentList;

			MultiSelect = _MultiSelect;

			// A caller-supplied list takes precedence over the global connected-player list.
			if (_ConnectedPlayerOverride != null)
			{
				CreateOverride(_ConnectedPlayerOverride);
			}
			else
			{
				CreateOverride(CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList);
			}

			// Single-select mode swaps in the row prefab without a checkbox.
			if (!MultiSelect) ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;
			
			DialogHeader.SetText(ThisDialog.Header);
			PlaceholderText.text = _Prompt;
			AutoCloseAfterSeconds = 0;
			DisplayBeforeAllowClose = 0;
			DialogAlpha = 0.9f;
			ClickToClose = false;
			// Every button is hidden first, and only buttons whose details were supplied are shown
			// again. RemoveAllListeners keeps handlers from an earlier open from firing too.
			CloseButton.gameObject.SetActive(false);
			SelectButton.gameObject.SetActive(false);
			CancelAllButton.gameObject.SetActive(false);
			SaveAllButton.gameObject.SetActive(false);

			if (ThisDialog.Button1Details != null)
			{
				CloseButton.onClick.RemoveAllListeners();
				CloseButton.onClick.AddListener(PressButton1);

				CloseButtonText.SetText(ThisDialog.Button1Details.ButtonTitle);
				CloseButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button2Details != null)
			{
				SelectButton.onClick.RemoveAllListeners();
				SelectButton.onClick.AddListener(PressButton2);

				SelectButtonText.SetText(ThisDialog.Button2Details.ButtonTitle);
				SelectButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button3Details != null)
			{
				CancelAllButton.onClick.RemoveAllListeners();
				CancelAllButton.onClick.AddListener(PressButton3);

				CancelAllButtonText.SetText(ThisDialog.Button3Details.ButtonTitle);
				CancelAllButton.gameObject.SetActive(true);
			}
			if (ThisDialog.Button4Details != null)
			{
				SaveAllButton.onClick.RemoveAllListeners();
				SaveAllButton.onClick.AddListener(PressButton4);

				SaveAllButtonText.SetText(ThisDialog.Button4Details.ButtonTitle);
				SaveAllButton.gameObject.SetActive(true);
			}

			SearchInput.onValueChanged.AddListener(IncrementSearch);
			SearchInput.onEndEdit.AddListener(CheckForCR);

			// ActiveItems must exist before the rows are built, because OnGetItemByIndex reads it
			// in multi-select mode.
			InitSelecteditems(OriginalList);
			PopulateScrollSelect();
			// Replaces the first-entry selection made by PopulateScrollSelect. A name that is not
			// in TempList leaves nothing selected.
			if (!string.IsNullOrEmpty(_CurrentlySelected)) PeformSearch(_CurrentlySelected);

			Open(false);

			CS_UtilitiesUI.AutoSelectInput(SearchInput);

			// When no players are left after deduplication, the dialog opens, shows an information
			// box and closes at once.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Players Available", "There are no connected players to select.", 0f);
				Close();
			}
		}

		/// <summary>
		/// Sorts by name and keeps only the first entry of each run of equal names, so [Bo, Al, Bo]
		/// becomes [Al, Bo]. Because check starts as null, entries with a null name are dropped as
		/// well. Unique names let InitSelecteditems use Add without a duplicate-key exception.
		/// </summary>
		private void CreateOverride(List<CS_ConnectedPlayerData> _ConnectedPlayerOverride)
		{
			ConnectedPlayerOverride = new List<CS_ConnectedPlayerData>();

			string check = null;
			foreach (CS_ConnectedPlayerData data in _ConnectedPlayerOverride.OrderBy(s => s.PlayerBroadcastName))
			{
				if (check == data.PlayerBroadcastName) continue;
				ConnectedPlayerOverride.Add(data);
				check = data.PlayerBroadcastName;
			}
		}

        /// <summary>
        /// All four handlers build the list, invoke that button's action, and only then close the
        /// dialog.
        /// </summary>
        private void PressButton1()
        {
			BuildReturnValue();
			ThisDialog.Button1Details.Action.Invoke(ReturnList);
			Close();
        }
        private void PressButton2()
        {
			BuildReturnValue();
			ThisDialog.Button2Details.Action.Invoke(ReturnList);
            Close();
        }
        private void PressButton3()
        {
			BuildReturnValue();
			ThisDialog.Button3Details.Action.Invoke(ReturnList);
			Close();
        }
        private void PressButton4()
        {
			BuildReturnValue();
			ThisDialog.Button4Details.Action.Invoke(ReturnList);
            Close();
        }

		private void InitSelecteditems (List<string> _CurrentList)
		{
			// Single-select mode never touches ActiveItems.
			if (!MultiSelect) return;

			if (ActiveItems == null) ActiveItems = new Dictionary<string, bool>(ConnectedPlayerOverride.Count);
			else ActiveItems.Clear();

			//Add the data with a false bool value
			foreach (CS_ConnectedPlayerData data in ConnectedPlayerOverride) ActiveItems.Add(data.PlayerBroadcastName, false);

			//switch to true for ones already added
			if (_CurrentList != null)
			{
				for (int w = 0; w < _CurrentList.Count; w++)
				{
					// Names the caller passes that match no listed player are ignored.
					if (ActiveItems.ContainsKey(_CurrentList[w])) ActiveItems[_CurrentList[w]] = true;
				}
			}
		}

		/// <summary>
		/// In multi-select mode the ticked players come back in name order, whatever the current
		/// search filter. In single-select mode the result is the first player whose
		/// CharacterUniqueID equals that of the highlighted entry, or an empty list when nothing is
		/// highlighted.
		/// </summary>
		private void BuildReturnValue ()
		{
			ReturnList = new List<CS_ConnectedPlayerData>();

			if (MultiSelect)
			{
				for (int v = 0; v < ConnectedPlayerOverride.Count; v++)
				{
					if (ActiveItems.ContainsKey(ConnectedPlayerOverride[v].PlayerBroadcastName) && ActiveItems[ConnectedPlayerOverride[v].PlayerBroadcastName])
					{
						ReturnList.Add(ConnectedPlayerOverride[v]);
					}
				}
			}
			else
			{
				if (CurrentlySelectedItem != null)
				{
					foreach (CS_ConnectedPlayerData c in ConnectedPlayerOverride)
					{
						if (c.CharacterUniqueID == CurrentlySelectedItem.CharacterUniqueID)
						{
							ReturnList.Add(c);
							break;
						}
					}
				}
			}
		}

		private void PopulateScrollSelect()
		{
			// Resets TempList to the full sorted list and drops any earlier filter.
			TempList = ConnectedPlayerOverride.OrderBy(s => s.PlayerBroadcastName).ToList();

			int idx = 0;

			ScrollListView.enabled = true;
			ScrollListView.InitListView(TempList.Count, OnGetItemByIndex, null);
			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(idx, 0);
				PeformSearch(TempList[0].PlayerBroadcastName);
			}
			else
            {
				// An empty list hides the select button and leaves no selection.
				SelectButton.gameObject.SetActive(false);
				ClearDisplay();
            }
		}


		/// <summary>
		/// Keeps the names that contain the input, ignoring case, sorted by name. For example,
		/// typing "an" over [Dana, Andre, Bo] gives [Andre, Dana], and Andre becomes selected.
		/// Empty input restores the full list.
		/// </summary>
		public void IncrementSearch(string _InputSearch)
		{
			TempList =
				string.IsNullOrEmpty(_InputSearch)
					? ConnectedPlayerOverride.OrderBy(s => s.PlayerBroadcastName).ToList()
					: ConnectedPlayerOverride.Where(s => s.PlayerBroadcastName.ContainsIgnoreCase(_InputSearch)).OrderBy(s => s.PlayerBroadcastName).ToList();

			ScrollListView.SetListItemCount(TempList.Count, false);
			// Visible rows are rebound because the same index now refers to a different player.
			ScrollListView.RefreshAllShownItem();

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				PeformSearch(TempList[0].PlayerBroadcastName);
			}
			else ClearDisplay();
		}

		/// <summary>
		/// When editing ends, the first filtered entry is selected. If nothing matches, focus
		/// returns to the search field.
		/// </summary>
		public void CheckForCR(string _InputSearch)
		{
			if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].PlayerBroadcastName);
			else SearchInput.ActivateInputField();
		}

		/// <summary>
		/// The list view recycles row objects, so each call rebinds a pooled row to the player at
		/// this index in TempList.
		/// </summary>
		LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			if (index < 0 || index >= TempList.Count) return null;

			CS_ConnectedPlayerData itemData = TempList[index];
			if (itemData == null) return null;

			LoopListViewItem2 item;

			if (MultiSelect) item = listView.NewListViewItem("ListItemWithBool");
			else item = listView.NewListViewItem("ListItem");
			
			CS_ListItem itemScript = item.GetComponent<CS_ListItem>();
			// A recycled row keeps its flag, so Init runs only once per pooled object.
			if (item.IsInitHandlerCalled == false)
			{
				item.IsInitHandlerCalled = true;
				itemScript.Init(false);
			}

			// The closures capture this row's data, so clicks on a reused row refer to its current
			// player.
			UnityAction action = () =>
			{
				PeformSearch(itemData.PlayerBroadcastName);
			};

			if (MultiSelect)
			{
				UnityAction<bool> BoolAction = (x) =>
				{
					PeformSearch(itemData.PlayerBroadcastName);

					// Ticked state lives in ActiveItems, not in the row, so it survives scrolling
					// and refiltering.
					if (ActiveItems.ContainsKey(itemData.PlayerBroadcastName)) ActiveItems[itemData.PlayerBroadcastName] = x;
				};

				itemScript.SetItemData(itemData.PlayerBroadcastName, index, action, BoolAction, ActiveItems.ContainsKey(itemData.PlayerBroadcastName) ? ActiveItems[itemData.PlayerBroadcastName] : false);
			}
			else itemScript.SetItemData(itemData.PlayerBroadcastName, index, action);

			return item;
		}

		/// <summary>
		/// Selects by exact name, and only within the filtered TempList. When nothing matches, Find
		/// gives null, the display is cleared and IndexOf returns -1.
		/// </summary>
		public int PeformSearch(string _SearchString)
		{
			CurrentlySelectedItem = TempList.Find(x => x.PlayerBroadcastName == _SearchString);
			PopulateGameSetDisplay();

			return TempList.IndexOf(CurrentlySelectedItem);
		}

		private void PopulateGameSetDisplay()
		{
			if (CurrentlySelectedItem != null)
			{
				PopulateItemDetails();
				// A normalized position of 1 scrolls the detail panel to its top.
				DetailScroll.verticalNormalizedPosition = 1;
			}
			else
			{
				ClearDisplay();
			}

			DetailScroll.verticalNormalizedPosition = 1;
		}

		private void ClearDisplay()
		{
			FieldName.ClearText();
			FieldDescription.ClearText();

			// Clearing the selection makes a single-select press return an empty list.
			CurrentlySelectedItem = null;
		}
		private void PopulateItemDetails()
		{
			FieldName.SetText(CurrentlySelectedItem.PlayerBroadcastName);
			FieldDescription.SetText("This is a player.");
		}
	}
}
