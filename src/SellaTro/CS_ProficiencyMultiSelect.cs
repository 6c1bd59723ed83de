/*
 * Shows the global proficiency data in a searchable modal list sorted by name, and passes the
 * chosen proficiencies to the action of whichever of up to four configured buttons is pressed.
 * OpenBuilder must run first. It seeds checkbox state from the caller's names, fills the scroll
 * view from the global list and selects an entry. Typing refilters TempList, which the scroll view
 * reads through OnGetItemByIndex. Row clicks and toggles go through PeformSearch to show the name
 * and description, and, in multi-select mode, they record ticks in ActiveItems. Every lookup reads
 * the global list directly, so it must not change while the dialog is open.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using SellaTro.UI;
using SuperScrollView;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_ProficiencyMultiSelect : BC_BuilderDialog<DS_ProficiencyJSON.DS_ProficiencyData>
	{
		private ModalPanelDetails<UnityAction<List<DS_ProficiencyJSON.DS_ProficiencyData>>> ThisDialog;
		/// <summary>
		/// Rebuilt from scratch by BuildReturnValue on every button press, so each action receives
		/// a new list.
		/// </summary>
		private List<DS_ProficiencyJSON.DS_ProficiencyData> ReturnList;
		private List<string> OriginalList;
		/// <summary>
		/// Maps proficiency name to ticked state. It is built only in multi-select mode and stays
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

		public void OpenBuilder(ModalPanelDetails<UnityAction<List<DS_ProficiencyJSON.DS_ProficiencyData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect)
		{
			ThisDialog = _DialogDetail;

			OriginalList = _CurrentList;

			MultiSelect = _MultiSelect;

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

			// With no proficiency data, the dialog opens, shows an information box and closes at
			// once.
			if (TempList.Count == 0)
			{
				CS_DialogModule.DialogController.DisplayInformationBox("No Proficiencies Available", "There are no proficiencies to select.", 0f);
				Close();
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

		/// <summary>
		/// The dictionary prepared just before is filled in place further down.
		/// Proficiencies that share a name share one entry.
		/// </summary>
		private void InitSelecteditems (List<string> _CurrentList)
		{
			// Single-select mode never touches ActiveItems.
			if (!MultiSelect) return;

			if (ActiveItems == null) ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Count);
			else ActiveItems.Clear();

			//Add the data with a false bool value
			foreach (DS_ProficiencyJSON.DS_ProficiencyData p in CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData) ActiveItems[p.Name] = false;

			//switch to true for ones already added
			if (_CurrentList != null)
			{
				for (int w = 0; w < _CurrentList.Count; w++)
				{
					// Names the caller passes that match no proficiency are ignored.
					if (ActiveItems.ContainsKey(_CurrentList[w])) ActiveItems[_CurrentList[w]] = true;
				}
			}
		}

		/// <summary>
		/// In multi-select mode, every proficiency whose name is ticked is returned in global-list
		/// order, so two entries that share a ticked name both come back. In single-select mode
		/// only the first entry with the highlighted name is returned, or an empty list when
		/// nothing is highlighted.
		/// </summary>
		private void BuildReturnValue ()
		{
			ReturnList = new List<DS_ProficiencyJSON.DS_ProficiencyData>();

			if (MultiSelect)
			{
				for (int v = 0; v < CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Count; v++)
				{
					if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[v].Name) && ActiveItems[CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[v].Name])
					{
						ReturnList.Add(CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[v]);
					}
				}
			}
			else
			{
				if (CurrentlySelectedItem != null)
				{
					for (int p = 0; p < CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Count; p++)
					{
						if (CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[p].Name == CurrentlySelectedItem.Name)
						{
							ReturnList.Add(CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData[p]);
							break;
						}
					}
				}
			}
		}

		private void PopulateScrollSelect()
		{
			// Resets TempList to the full global list sorted by name, which drops any earlier
			// filter.
			TempList = CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.OrderBy(_Order => _Order.Name).ToList();

			int idx = 0;

			ScrollListView.enabled = true;
			ScrollListView.InitListView(TempList.Count, OnGetItemByIndex, null);
			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(idx, 0);
				PeformSearch(TempList[0].Name);
			}
			else
            {
				// An empty list hides the select button and leaves no selection.
				SelectButton.gameObject.SetActive(false);
				ClearDisplay();
            }
		}


		/// <summary>
		/// Keeps the proficiencies whose name contains the input, ignoring case, sorted by name.
		/// For example, typing "st" over [Stealth, Athletics, Arcana] gives [Stealth], and Stealth
		/// becomes selected. Empty input restores the full list.
		/// </summary>
		public void IncrementSearch(string _InputSearch)
		{
			TempList =
				string.IsNullOrEmpty(_InputSearch)
					? CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.OrderBy(_Order => _Order.Name).ToList()
					: CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Where(_Proficiency => _Proficiency.Name.ContainsIgnoreCase(_InputSearch)).OrderBy(_Order => _Order.Name).ToList();

			ScrollListView.SetListItemCount(TempList.Count, false);
			// Visible rows are rebound because the same index now refers to a different
			// proficiency.
			ScrollListView.RefreshAllShownItem();

			if (TempList != null && TempList.Count > 0)
			{
				ScrollListView.MovePanelToItemIndex(0, 0);
				PeformSearch(TempList[0].Name);
			}
			else ClearDisplay();
		}

		/// <summary>
		/// When editing ends, the first filtered entry is selected. If nothing matches, focus
		/// returns to the search field.
		/// </summary>
		public void CheckForCR(string _InputSearch)
		{
			if (TempList != null && TempList.Count > 0) PeformSearch(TempList[0].Name);
			else SearchInput.ActivateInputField();
		}

		/// <summary>
		/// The list view recycles row objects, so each call rebinds a pooled row to the proficiency
		/// at this index in TempList.
		/// </summary>
		LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
		{
			if (index < 0 || index >= TempList.Count) return null;

			DS_ProficiencyJSON.DS_ProficiencyData itemData = TempList[index];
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
			// proficiency.
			UnityAction action = () =>
			{
				PeformSearch(itemData.Name);
			};

			if (MultiSelect)
			{
				UnityAction<bool> BoolAction = (x) =>
				{
					PeformSearch(itemData.Name);

					// Ticked state lives in ActiveItems, not in the row, so it survives scrolling
					// and refiltering.
					if (ActiveItems.ContainsKey(itemData.Name)) ActiveItems[itemData.Name] = x;
				};

				itemScript.SetItemData(itemData.Name, index, action, BoolAction, ActiveItems.ContainsKey(itemData.Name) ? ActiveItems[itemData.Name] : false);
			}
			else itemScript.SetItemData(itemData.Name, index, action);

			return item;
		}

		/// <summary>
		/// Selects the first filtered entry whose name matches exactly. When nothing matches, Find
		/// gives null, the display is cleared and IndexOf returns -1.
		/// </summary>
		public int PeformSearch(string _SearchString)
		{
			CurrentlySelectedItem = TempList.Find(x => x.Name == _SearchString);
			PopulateGameSetDisplay();

			return TempList.IndexOf(CurrentlySelectedItem);
		}

		private void PopulateGameSetDisplay()
		{
			if (CurrentlySelectedItem != null)
			{
				PopulateItemDetails();
				// A normalized position of 1 scrolls the detail panel to its top, so a long
				// description starts from its beginning.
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
			FieldName.SetText(CurrentlySelectedItem.Name);
			FieldDescription.SetText(CurrentlySelectedItem.Description);
		}
	}
}
