/*
 * Runs a modal picker that lets the user choose campaign NPCs, either one at a time or several by
 * ticking rows. OpenBuilder stores the caller's dialog details and options, wires up to four
 * buttons and the search field, seeds the tick state from the caller's list of names, fills the
 * virtual scroll list and opens. Each search keystroke rebuilds TempList as a filtered,
 * ordinal-sorted copy of the campaign data and selects its first entry. Clicking a row selects
 * that character, and a coroutine loads and shows its details and image. Pressing any configured
 * button builds ReturnList, passes it to that button's action and closes the dialog.
 */
using SuperScrollView;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using static SellaTro.CS_DialogModule;
using SellaTro.UI;
using SellaTro.Utilities.ImageUtils;
using SellaTro.Utilities;

namespace SellaTro
{
    /// <summary>
    /// TempList, CurrentlySelectedItem, ScrollListView, SearchInput and the four buttons come from
    /// BC_BuilderDialog. Every row index used here refers to TempList, not to the full campaign
    /// data.
    /// </summary>
    public class CS_NPCMultiSelect : BC_BuilderDialog<SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterData>
    {
        private ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterData>>> ThisDialog;
        /// <summary>
        /// Rebuilt from scratch on every button press.
        /// </summary>
        private List<SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterData> ReturnList;
        /// <summary>
        /// Names of the characters that start ticked; it is only read to seed ActiveItems.
        /// </summary>
        private List<string> OriginalList;
        /// <summary>
        /// Tick state keyed by CharacterName and built only in multi-select mode, so characters
        /// that share a name are ticked and returned together.
        /// </summary>
        private Dictionary<string, bool> ActiveItems;
        private bool MultiSelect = false;
        /// <summary>
        /// When true, the list shows characters that can be playable; otherwise it shows every
        /// character that is not pre-rolled only.
        /// </summary>
        bool ShowPlayableOnly = false;

        [SerializeField]
        GameObject ScrollListViewItemPrefabNoBool = null;

        [Header("Main Fields")]
        [SerializeField]
        CS_SpectatorCharacterPanel CharacterPanel = null;


        public void OpenBuilder(ModalPanelDetails<UnityAction<List<SellaTro.Data.DS_CharacterSingleJSON.DS_CharacterData>>> _DialogDetail, string _Prompt, bool _AllowEditing, string _CurrentlySelected, List<string> _CurrentList, bool _MultiSelect, bool _ShowPlayableOnly)
        {
            ThisDialog = _DialogDetail;
            OriginalList = _CurrentList;
            MultiSelect = _MultiSelect;
            ShowPlayableOnly = _ShowPlayableOnly;

            // The row prefab is swapped before the list is initialised, so single-select rows are
            // built without a toggle.
            if (!MultiSelect)
                ScrollListViewItemPrefab = ScrollListViewItemPrefabNoBool;

            DialogHeader.SetText(ThisDialog.Header);
            PlaceholderText.text = _Prompt;
            // With no auto-close and no click-to-close, only the configured buttons can dismiss
            // the dialog.
            AutoCloseAfterSeconds = 0;
            DisplayBeforeAllowClose = 0;
            DialogAlpha = 0.9F;
            ClickToClose = false;

            // All four buttons are hidden first, and only those with details are shown again.
            // Button1 to Button4 map to Close, Select, CancelAll and SaveAll in that order, and
            // each takes its title from the details.
            CloseButton.gameObject.SetActive(false);
            SelectButton.gameObject.SetActive(false);
            CancelAllButton.gameObject.SetActive(false);
            SaveAllButton.gameObject.SetActive(false);


            if (ThisDialog.Button1Details != null)
            {
                // Clearing listeners first stops a reopened dialog from calling a handler twice.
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

            // ActiveItems must exist before the list is populated, because multi-select rows read
            // it when they are bound. The later search replaces the first-row selection made by
            // PopulateScrollSelect, and it clears the selection if that name is not in TempList.
            InitSelecteditems(OriginalList);
            PopulateScrollSelect();
            if (!string.IsNullOrEmpty(_CurrentlySelected))
                PeformSearch(_CurrentlySelected);

            Open(false);

            CS_UtilitiesUI.AutoSelectInput(SearchInput);

            // This check runs after Open. If the filter leaves no characters, an information box
            // is shown and the dialog closes straight away.
            if (TempList.Count == 0)
            {
                DialogController.DisplayInformationBox("No NPC's Available", "There are no NPC's to select.", 0);
                Close();
            }
        }

        /// <summary>
        /// The four press handlers differ only in which button's action receives ReturnList. The
        /// list is built at the moment of the press.
        /// </summary>
        void PressButton1()
        {
            BuildReturnValue();
            ThisDialog.Button1Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton2()
        {
            BuildReturnValue();
            ThisDialog.Button2Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton3()
        {
            BuildReturnValue();
            ThisDialog.Button3Details.Action.Invoke(ReturnList);
            Close();
        }

        void PressButton4()
        {
            BuildReturnValue();
            ThisDialog.Button4Details.Action.Invoke(ReturnList);
            Close();
        }

        /// <summary>
        /// In single-select mode ActiveItems is left as it is, because it is never read there. For
        /// example, with campaign names A, B, B and a current list of ["B", "Z"], the result is {A:
        /// false, B: true}, and Z is ignored.
        /// </summary>
        void InitSelecteditems(List<string> _CurrentList)
        {
            if (!MultiSelect)
                return;

            if (ActiveItems == null)
                ActiveItems = new Dictionary<string, bool>(CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Count);
            else
                ActiveItems.Clear();

            // This replaces the dictionary made above, so the pre-sized instance and the Clear
            // call have no lasting effect. Duplicate character names in the campaign share one
            // entry.
            ActiveItems = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.GroupBy(x => x.CharacterName).ToDictionary(g => g.Key, g => false);

            if (_CurrentList is not null)
            {
                for (int i = 0; i < _CurrentList.Count; i++)
                    if (ActiveItems.ContainsKey(_CurrentList[i]))
                        ActiveItems[_CurrentList[i]] = true;
            }
        }

        /// <summary>
        /// Multi-select walks the full campaign list rather than TempList, so ticked characters
        /// hidden by the current search are still returned, in campaign order. Single-select maps
        /// the selected CharacterID through LookUpID to an index in NPCAllData, and it returns an
        /// empty list if nothing is selected or the ID is unknown.
        /// </summary>
        void BuildReturnValue()
        {
            ReturnList = new List<Data.DS_CharacterSingleJSON.DS_CharacterData>();

            if (MultiSelect)
            {
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Count; i++)
                {
                    if (ActiveItems.ContainsKey(CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[i].CharacterName) && ActiveItems[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[i].CharacterName])
                    {
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[i]);
                    }
                }
            }
            else
            {
                if (CurrentlySelectedItem != null)
                    if (CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID.ContainsKey(CurrentlySelectedItem.CharacterID))
                        ReturnList.Add(CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData[CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.LookUpID[CurrentlySelectedItem.CharacterID]]);
            }
        }

        void PopulateScrollSelect()
        {
            if (ShowPlayableOnly)
                TempList = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.IsCanBePlayableCharacter == true).ToList();
            else
                TempList = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.IsPreRolledOnlyCharacter == false).ToList();

            // Ordinal comparison orders names by character code, so it is case-sensitive and "Zed"
            // sorts before "abe".
            TempList.Sort((x, y) => string.Compare(x.CharacterName, y.CharacterName, StringComparison.Ordinal));

            int FoundIndex = 0;

            ScrollListView.enabled = true;
            // Rows are created lazily through OnGetItemByIndex as they scroll into view.
            ScrollListView.InitListView(TempList.Count, OnGetItemByIndex);

            if (TempList != null && TempList.Count > 0)
            {
                // FoundIndex is always 0 here, so the list scrolls to the top and the first
                // character is selected.
                ScrollListView.MovePanelToItemIndex(FoundIndex, 0);
                PeformSearch(TempList[0].CharacterName);
            }
            else
            {
                SelectButton.gameObject.SetActive(false);
                ClearDisplay();
            }
        }

        /// <summary>
        /// Each change filters the full campaign data again instead of narrowing the previous
        /// result. An empty string gives the same set as PopulateScrollSelect. Any earlier click is
        /// replaced by the first match.
        /// </summary>
        public void IncrementSearch(string _InputSearch)
        {
            if (ShowPlayableOnly)
                TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.IsCanBePlayableCharacter == true).ToList()
                     : CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.CharacterName.ContainsIgnoreCase(_InputSearch) && s.IsCanBePlayableCharacter == true).ToList();
            else
                TempList = string.IsNullOrEmpty(_InputSearch) ? CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.IsPreRolledOnlyCharacter == false).ToList()
                     : CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.NPCAllData.Where(s => s.CharacterName.ContainsIgnoreCase(_InputSearch) && s.IsPreRolledOnlyCharacter == false).ToList();

            TempList.Sort((x, y) => string.Compare(x.CharacterName, y.CharacterName, StringComparison.Ordinal));

            // The count is updated and the visible rows are rebound, because after filtering the
            // same indexes point at different characters.
            ScrollListView.SetListItemCount(TempList.Count, false);
            ScrollListView.RefreshAllShownItem();

            if (TempList != null && TempList.Count > 0)
            {
                ScrollListView.MovePanelToItemIndex(0, 0);
                PeformSearch(TempList[0].CharacterName);
            }
            else
                ClearDisplay();
        }

        /// <summary>
        /// On end of edit, the first match is selected again; when there is none, focus returns to
        /// the search field.
        /// </summary>
        public void CheckForCR(string _InputSearch)
        {
            if (TempList != null && TempList.Count > 0)
                PeformSearch(TempList[0].CharacterName);
            else
                SearchInput.ActivateInputField();
        }

        LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            // The list view can ask for indexes outside TempList, and returning null tells it
            // there is no row to show.
            if (index < 0 || index >= TempList.Count)
                return null;

            var itemData = TempList[index];

            if (itemData == null)
                return null;

            LoopListViewItem2 item;

            if(MultiSelect)
                item = listView.NewListViewItem("ListItemWithBool");
            else
                item = listView.NewListViewItem("ListItem");

            CS_ListItem itemScript = item.GetComponent<CS_ListItem>();

            // Pooled items are reused, so Init runs only the first time an item is handed out.
            if (!item.IsInitHandlerCalled)
            {
                item.IsInitHandlerCalled = true;
                itemScript.Init(false);
            }

            // The closures capture the character itself, not the index, so a click still acts on
            // the right character after its row is rebound.
            UnityAction action = () =>
            {
                PeformSearch(itemData.CharacterName);
            };

            if (MultiSelect)
            {
                // A toggle also selects that character for display. A name missing from
                // ActiveItems is not recorded.
                UnityAction<bool> actionToggle = (x) =>
                {
                    PeformSearch(itemData.CharacterName);

                    if (ActiveItems.ContainsKey(itemData.CharacterName))
                        ActiveItems[itemData.CharacterName] = x;
                };

                // The stored tick state is applied on every bind, so recycled rows show the state
                // of the character they now hold.
                itemScript.SetItemData(itemData.CharacterName, index, action, actionToggle, ActiveItems.ContainsKey(itemData.CharacterName) ? ActiveItems[itemData.CharacterName] : false);
            }
            else
                itemScript.SetItemData(itemData.CharacterName, index, action);

            return item;
        }

        /// <summary>
        /// The match is exact and case-sensitive, and the first match wins, so with duplicate names
        /// the earliest in TempList is shown. It returns the match's index in TempList.
        /// </summary>
        public int PeformSearch(string _SearchString)
        {
            CurrentlySelectedItem = TempList.Find(x => x.CharacterName == _SearchString);
            PopulateGameSetDisplay();
            return TempList.IndexOf(CurrentlySelectedItem);
        }

        void PopulateGameSetDisplay()
        {
            if (CurrentlySelectedItem != null)
            {
                StartCoroutine(PopulateItemDetails());
                DetailScroll.verticalNormalizedPosition = 1;
            }
            else
                ClearDisplay();

            DetailScroll.verticalNormalizedPosition = 1;
        }

        /// <summary>
        /// Clearing also drops the selection, so single-select buttons then return an empty list.
        /// </summary>
        void ClearDisplay()
        {
            CharacterPanel.gameObject.SetActive(false);
            CurrentlySelectedItem = null;
        }

        /// <summary>
        /// It waits for LoadNPCData to finish before reading ActiveCharacterNPCSingle for the
        /// panel. The image path is formatted with the current game set and campaign IDs, and then
        /// "npc_" is replaced with "img_".
        /// </summary>
        IEnumerator PopulateItemDetails()
        {
            yield return CS_GlobalData.GlobalDataInstance.LoadNPCData(CurrentlySelectedItem.CharacterID, CurrentlySelectedItem.CharacterName);

            string _ImageFileName = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + CurrentlySelectedItem.CharacterID + ".png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            _ImageFileName = _ImageFileName.ReplaceIgnoreCase("npc_", "img_");
            CharacterPanel.PopulatePanel(-1, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, CS_UtilitiesImages.LoadImageFromFile(_ImageFileName));
            CharacterPanel.gameObject.SetActive(true);
        }
    }
}
