/*
 * Lets the user pick another chapter, location, area and encounter from cascading dropdowns,
 * choose how many of that encounter's rows to take, and move them into the encounter currently
 * running in CS_EncounterEngine. A change in the chapter, location or area dropdown rebuilds the
 * next dropdown down the chain, and picking an encounter fills a LoopListView2 with its rows.
 * TempHeader and TempWorking are parallel lists shared by the list callbacks and the save path:
 * row i's data and the count chosen for row i. Saving adds monsters or NPCs to the running
 * encounter and subtracts them from the source rows. It then drops exhausted rows, writes both
 * encounters and calls the return action with true.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SuperScrollView;
using SellaTro.Logic;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Panel component that needs OpenBringFromAnotherArea to be called with a return callback
    /// before Cancel or Save is pressed.
    /// </summary>
    public class CS_EncounterBringFromAnotherArea : MonoBehaviour
    {
        //Chapter/Location/Area/Encounter
        [Header("Area Selection")]
        [SerializeField] private CS_DropDownWithButtonNew JumpToChapterDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToLocationDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToAreaDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew JumpToEncounterDropDown = null;

        //Scroll View Details
        [Header("Scroll List View Setup")]
        [SerializeField] private LoopListView2 ScrollListView = null;

        [Header("Buttons")]
        [SerializeField] private Button SaveAndAddButton = null;
        [SerializeField] private Button CancelButton = null;

        //Generator
        [SerializeField] private Button GenerateButton = null;
        [SerializeField] private Button RegenerateButton = null;

        /// <summary>
        /// Set by OpenBringFromAnotherArea; invoked with false by Cancel and with true after
        /// AddSelectedEncounter has saved.
        /// </summary>
        private UnityAction<bool> ReturnAction = null;

        //Trackers
        private DS_CampaignEncountersJSON SelectedCampaignEncounters = null;
        /// <summary>
        /// Element picked in the encounter dropdown; its ElementID is used to find the matching
        /// record in SelectedCampaignEncounters.
        /// </summary>
        private DS_CampaignElementsJSON.DS_CampaignElementData SelectedEncounter = null;
        /// <summary>
        /// Encounter record whose EncounterItems feed the list; null when nothing valid is
        /// selected, which hides both generate buttons.
        /// </summary>
        private DS_CampaignEncountersJSON.DS_CampaignEncounterData SelectedEncounterData = null;

        //Trackers
        private List<DS_CampaignEncountersJSON.DS_CampaignEncounterItemData> TempHeader = null;
        /// <summary>
        /// InitListView must run only once, so later refreshes go through SetListItemCount instead.
        /// </summary>
        private bool ScrollIsAssigned = false;

        /// <summary>
        /// Row highlighted in the list, toggled by clicking; compared by reference through
        /// TempHeader.IndexOf.
        /// </summary>
        private DS_CampaignEncountersJSON.DS_CampaignEncounterItemData CurrentlySelectedItem = null;
        /// <summary>
        /// Chosen quantity per row, index-aligned with TempHeader and kept between 0 and that row's
        /// QtyLeft by the add and subtract actions.
        /// </summary>
        private List<int> TempWorking = null;            

        private void Start()
        {
            // Lower dropdowns stay disabled until their parent has a real (non-None) selection.
            JumpToLocationDropDown.SetEnabled(false);
            JumpToAreaDropDown.SetEnabled(false);
            JumpToEncounterDropDown.SetEnabled(false);

            // Runs before any listener exists; this first call creates TempWorking and initialises
            // the list view with zero rows, so every later call takes the SetListItemCount path.
            EncounterUnselected();

            // Each listener ignores the passed index and re-reads DropDownField.value, so the
            // cascade always works from what the dropdowns currently show.
            JumpToChapterDropDown.DropDownField.onValueChanged.AddListener((int _) => { GenerateAvailableLocations(); });
            JumpToLocationDropDown.DropDownField.onValueChanged.AddListener((int _) => { GenerateAvailableAreas(); });
            JumpToAreaDropDown.DropDownField.onValueChanged.AddListener((int _) => { GenerateAvailableEncounters(); });
            JumpToEncounterDropDown.DropDownField.onValueChanged.AddListener((int _) => { EncounterSelected(); });

            SaveAndAddButton.onClick.AddListener(() => { StartCoroutine(AddSelectedEncounter()); });
            CancelButton.onClick.AddListener(() => { ReturnAction(false); });
            GenerateButton.onClick.AddListener(() => { StartCoroutine(GenerateSelectedEncounter(false)); });
            RegenerateButton.onClick.AddListener(() => { StartCoroutine(GenerateSelectedEncounter(true)); });

            // Preselects the game state's current chapter and location, where an ID of 0 means
            // none is set.
            GenerateAvailableChapters();
            if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID != 0u)
            {
                // Assigning a different value raises onValueChanged, which runs
                // GenerateAvailableLocations; the location dropdown must be filled this way before
                // its index can be looked up below.
                JumpToChapterDropDown.DropDownField.value = JumpToChapterDropDown.GetIndex(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID);
                
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID != 0u)
                    JumpToLocationDropDown.DropDownField.value = JumpToLocationDropDown.GetIndex(CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID);            
            }
        }

        public void OpenBringFromAnotherArea(UnityAction<bool> _Return) { ReturnAction = _Return; }

        #region Campaign Selection Interactions

        /// <summary>
        /// Generate a list of Chapters
        /// </summary>
        private void GenerateAvailableChapters()
        {
            // ID 0 is paired with the prepended "None" text, so index 0 maps to ID 0. Both queries
            // sort by the same DisplayOrder, so text index i and ID index i name the same chapter;
            // e.g. with two chapters the lists become None, A, B and 0, idA, idB.
            uint enumerator = 0;

            //Populate the Chapter Selection Drop Down
            JumpToChapterDropDown.SetUpDropdown(
                _Text : CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(_Chapters => _Chapters.DisplayOrder).Select(_Chapters => string.Format("{0} ({1})", _Chapters.Name, _Chapters.MapLabel)).Prepend("None").ToList(),
                _IDs    : CS_GlobalData.GlobalDataInstance.CampaignChaptersData.CampaignChaptersJSON.CampaignChapterData.OrderBy(_Chapters => _Chapters.DisplayOrder).Select(_Chapters => _Chapters.ChapterID).Prepend(enumerator).ToArray());
        }

        /// <summary>
        /// Generates a list of Locations
        /// </summary>
        private void GenerateAvailableLocations()
        {
            // Index 0 is "None", so there is no chapter to filter locations by.
            if (JumpToChapterDropDown.DropDownField.value > 0)
            {
                uint enumerator = 0;

                JumpToLocationDropDown.SetUpDropdown(
                    _Text : CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData
                        .Where(_Locations => _Locations.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value)
                        .OrderBy(_Locations => _Locations.DisplayOrder).Select(_Locations => string.Format("{0} ({1})", _Locations.Name, _Locations.MapLabel)).Prepend("None").ToList(),
                    _IDs    : CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.CampaignLocationData
                        .Where(_Locations => _Locations.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value)
                        .OrderBy(_Locations => _Locations.DisplayOrder).Select(_Locations => _Locations.LocationID).Prepend(enumerator).ToArray());
                // Enabled only when at least one real location exists beyond "None".
                JumpToLocationDropDown.SetEnabled(JumpToLocationDropDown.DropDownField.options.Count > 1, false);
            }
            else
            {
                // Setting the value back to 0 raises onValueChanged when it changes, which clears
                // the area dropdown and, through it, the encounter dropdown.
                JumpToLocationDropDown.DropDownField.value = 0;
                JumpToLocationDropDown.SetEnabled(false);
            }
        }

        /// <summary>
        /// Generates a list of Areas
        /// </summary>
        private void GenerateAvailableAreas()
        {
            // Areas are filtered by both the chapter ID and the location ID looked up from the
            // selected indices.
            if (JumpToChapterDropDown.DropDownField.value > 0 && JumpToLocationDropDown.DropDownField.value > 0)
            {
                uint enumerator = 0;

                JumpToAreaDropDown.SetUpDropdown(
                    _Text : CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData
                        .Where(_Areas => _Areas.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value
                        && _Areas.LocationID == JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value)
                        .OrderBy(_Areas => _Areas.DisplayOrder).Select(_Areas => string.Format("{0} ({1})", _Areas.Name, _Areas.MapLabel)).Prepend("None").ToList(),
                    _IDs    : CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.CampaignAreaData
                        .Where(_Areas => _Areas.ChapterID == JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value
                        && _Areas.LocationID == JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value)
                        .OrderBy(_Areas => _Areas.DisplayOrder).Select(_Areas => _Areas.AreaID).Prepend(enumerator).ToArray());
                // As with locations, enabled only when the chapter and location have at least one
                // area.
                JumpToAreaDropDown.SetEnabled(JumpToAreaDropDown.DropDownField.options.Count > 1, false);
            }
            else
            {
                JumpToAreaDropDown.DropDownField.value = 0;
                JumpToAreaDropDown.SetEnabled(false);
            }
        }

        /// <summary>
        /// Generates a list of Encounters
        /// </summary>
        private void GenerateAvailableEncounters()
        {
            // All three parent dropdowns need a real selection before any encounters can be
            // listed.
            if (JumpToChapterDropDown.DropDownField.value > 0 && JumpToLocationDropDown.DropDownField.value > 0 && JumpToAreaDropDown.DropDownField.value > 0)
            {
                DS_CampaignElementsJSON _Encounters = CS_GlobalData.GlobalDataInstance.CampaignElementsData.GetElementData(JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value,
                        JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value, JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value).Value);

                // Encounters are offered only when the area has both element data and encounter
                // data; otherwise the dropdown and list are cleared.
                if (_Encounters != null && CS_GlobalData.GlobalDataInstance.CampaignEncountersData.GetEncounterDataExists(JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value,
                        JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value, JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value).Value))
                {
                    if (_Encounters.CampaignElementData != null && _Encounters.CampaignElementData.Count > 0)
                    {
                        // Parallel lists, with null and "None" at index 0, so a dropdown index
                        // later maps straight to its element object.
                        List<object> _Objects = new List<object>();
                        List<string> _Strings = new List<string>();

                        _Objects.Add(null);
                        _Strings.Add("None");

                        // Only elements of type Encounter are offered, in their Order.
                        foreach (DS_CampaignElementsJSON.DS_CampaignElementData _Encounter in _Encounters.CampaignElementData
                            .Where(_Encounters => _Encounters.ElementType == CS_GlobalCollections.ENUM_ElementType.Encounter).OrderBy(_Encounters => _Encounters.Order))
                        {
                            // The encounter now running in the engine is the destination, so it is
                            // left out of the sources it could bring from.
                            if (_Encounter.ChapterID == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID &&
                                _Encounter.LocationID == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID &&
                                _Encounter.AreaID == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID &&
                                _Encounter.ElementID == CS_EncounterEngine.EncounterEngineInstance.EncounterModule.CampaignEncounterData.ElementID) continue;
                            else
                            {
                                _Objects.Add(_Encounter);
                                _Strings.Add(_Encounter.Title);
                            }
                        }

                        JumpToEncounterDropDown.SetUpDropdownObject(_Strings, null, _Objects.ToArray());
                        JumpToEncounterDropDown.SetEnabled(JumpToEncounterDropDown.DropDownField.options.Count > 1, false);
                    }
                    else
                    {
                        // The area has no elements, so the encounter dropdown and list are
                        // cleared.
                        JumpToEncounterDropDown.DropDownField.value = 0;
                        JumpToEncounterDropDown.SetEnabled(false);

                        EncounterUnselected();
                    }
                }
                else
                {
                    JumpToEncounterDropDown.DropDownField.value = 0;
                    JumpToEncounterDropDown.SetEnabled(false);

                    EncounterUnselected();
                }
            }
            else
            {
                JumpToEncounterDropDown.DropDownField.value = 0;
                JumpToEncounterDropDown.SetEnabled(false);

                EncounterUnselected();
            }
        }       

        /// <summary>
        /// Encounter was Selected
        /// </summary>
        private void EncounterSelected()
        {
            if (JumpToEncounterDropDown.DropDownField.value > 0)
            {
                // The cast holds because index 0 is the only non-element entry and it was excluded
                // by the check above.
                SelectedEncounter = (DS_CampaignElementsJSON.DS_CampaignElementData)JumpToEncounterDropDown.GetObjectValueByIndex(JumpToEncounterDropDown.DropDownField.value);
                // Loads the whole area's encounter list; AddSelectedEncounter later saves this
                // same object back for the selected area.
                SelectedCampaignEncounters = CS_GlobalData.GlobalDataInstance.CampaignEncountersData.GetEncounterData(JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value,
                    JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value, JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value).Value);
                // Cleared so a match from an earlier selection cannot survive when the new one has
                // no record.
                SelectedEncounterData = null;

                for (int _E = 0; _E < SelectedCampaignEncounters.CampaignEncounterData.Count; _E++)
                {
                    if (SelectedCampaignEncounters.CampaignEncounterData[_E].ElementID == SelectedEncounter.ElementID) SelectedEncounterData = SelectedCampaignEncounters.CampaignEncounterData[_E];
                    else
                    {
                        // When the selected area is the current one, the entry for the running
                        // encounter is swapped for the engine's live object; saving
                        // SelectedCampaignEncounters then writes that live object for this entry
                        // rather than the copy just loaded.
                        if (JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterID &&
                            JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationID &&
                            JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value).Value == CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaID &&
                            SelectedCampaignEncounters.CampaignEncounterData[_E].ElementID == CS_EncounterEngine.EncounterEngineInstance.EncounterModule.CampaignEncounterData.ElementID)
                        {
                            SelectedCampaignEncounters.CampaignEncounterData[_E] = CS_EncounterEngine.EncounterEngineInstance.EncounterModule.CampaignEncounterData;
                        }
                    }
                }

                // A record with no items is treated like no selection, giving an empty list and
                // hidden buttons.
                if (SelectedEncounterData != null && SelectedEncounterData.EncounterItems != null && SelectedEncounterData.EncounterItems.Count > 0) PopulateScrollSelect(false);
                else EncounterUnselected();
            }
            else EncounterUnselected();

        }

        /// <summary>
        /// Clear the list and hide the Buttons
        /// </summary>
        private void EncounterUnselected()
        {
            // Passing true empties the rows and hides Generate and Regenerate, which also leaves
            // Save not interactable.
            PopulateScrollSelect(true);
        }

        #endregion

        /// <summary>
        /// Generates The List between the Selections
        /// </summary>
        private void PopulateScrollSelect(bool _HideDisplay)
        {
            // Hidden gives an empty list; a generated encounter shows only its IsTemporary items
            // as a new list; otherwise TempHeader is the same list instance as EncounterItems, so
            // changes to one appear in the other.
            if (_HideDisplay) TempHeader = new List<DS_CampaignEncountersJSON.DS_CampaignEncounterItemData>();
            else if (SelectedEncounterData.IsGenerated) TempHeader = SelectedEncounterData.EncounterItems.Where(x => x.IsTemporary).ToList();
            else TempHeader = SelectedEncounterData.EncounterItems;

            // The List constructor argument is only capacity, so the first call leaves TempWorking
            // empty; later calls refill it with one zero per row, resetting every chosen count.
            if (TempWorking == null) TempWorking = new List<int>(TempHeader.Count);
            else
            {
                TempWorking.Clear();
                TempWorking.AddRange(Enumerable.Repeat(0, TempHeader.Count));
            }

            // Always 0, so a filled list scrolls back to its first row.
            int _Index = 0;

            //Turn on the list
            ScrollListView.enabled = true;

            if (!ScrollIsAssigned)
            {
                ScrollListView.InitListView(TempHeader?.Count ?? 0, OnGetItemByIndex);
                ScrollIsAssigned = true;
            }
            else
            {
                ScrollListView.SetListItemCount(TempHeader.Count, false);
                ScrollListView.RefreshAllShownItem();
            }

            // An empty list also drops the highlighted row.
            if (TempHeader != null && TempHeader.Count > 0) ScrollListView.MovePanelToItemIndex(_Index, 0);
            else CurrentlySelectedItem = null;

            // Generate is shown for a selected encounter not yet generated, Regenerate for one
            // already generated; both hide when the display is hidden.
            GenerateButton.gameObject.SetActive(SelectedEncounterData != null && !SelectedEncounterData.IsGenerated && !_HideDisplay);
            RegenerateButton.gameObject.SetActive(SelectedEncounterData != null && SelectedEncounterData.IsGenerated && !_HideDisplay);
            // Save is usable only while Regenerate is shown, that is only for a generated
            // encounter with the display visible.
            SaveAndAddButton.interactable = RegenerateButton.gameObject.activeSelf;
        }

        /// <summary>
        /// Item provider for LoopListView2, called for each row index that comes into view; returns
        /// null for an index outside TempHeader or a null row.
        /// </summary>
        private LoopListViewItem2 OnGetItemByIndex(LoopListView2 listView, int index)
        {
            if (index < 0 || index >= TempHeader.Count) return null;
            DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _Data = TempHeader[index];
            if (_Data == null) return null;

            LoopListViewItem2 _Item1 = null;

            // The highlighted state reaches the row through the flag passed to SetItemData below.
            if (CurrentlySelectedItem != null && index == TempHeader.IndexOf(CurrentlySelectedItem))
                _Item1 = listView.NewListViewItem("ListItemEncounterOtherAreaSelected");
            else
                _Item1 = listView.NewListViewItem("ListItemEncounterOtherAreaSelected");

            CS_ListItemEncounterOtherArea _Item = _Item1.GetComponent<CS_ListItemEncounterOtherArea>();

            // List items are pooled and reused, so Init runs once per item object and SetItemData
            // runs on every fetch.
            if (!_Item1.IsInitHandlerCalled)
            {
                _Item1.IsInitHandlerCalled = true;
                _Item.Init();
            }

            // Clicking toggles the highlight: with row 2 highlighted, clicking row 5 highlights 5
            // and refreshes rows 5 and 2, and clicking row 5 again sets the selection to null.
            UnityAction<DS_CampaignEncountersJSON.DS_CampaignEncounterItemData> _OnClick = (DS_CampaignEncountersJSON.DS_CampaignEncounterItemData x) =>
            {
                int _OldIndex = TempHeader.IndexOf(CurrentlySelectedItem);

                //Check if its the same thing... if it is deselect it
                if (_OldIndex == TempHeader.IndexOf(x)) CurrentlySelectedItem = null;
                else CurrentlySelectedItem = x;

                //Update this item
                ScrollListView.RefreshItemByItemIndex(TempHeader.IndexOf(CurrentlySelectedItem));
                //Update the last item
                ScrollListView.RefreshItemByItemIndex(_OldIndex);
            };

            // Increments and then clamps to QtyLeft: with QtyLeft 3 and a count of 3 the increment
            // gives 4, which is clamped back to 3.
            UnityAction _OnAddAction = () =>
            {
                TempWorking[index] = Mathf.Clamp(++TempWorking[index], 0, TempHeader[index].QtyLeft);
                ScrollListView.RefreshItemByItemIndex(index);
            };

            // Decrementing a count of 0 gives -1, which the clamp lifts back to 0.
            UnityAction _OnSubtractAction = () =>
            {
                TempWorking[index] = Mathf.Clamp(--TempWorking[index], 0, TempHeader[index].QtyLeft);
                ScrollListView.RefreshItemByItemIndex(index);
            };

            // The closures capture this index and are rebuilt on every fetch, so a reused item
            // always acts on the row it currently shows.
            if (CurrentlySelectedItem != null && index == TempHeader.IndexOf(CurrentlySelectedItem)) _Item.SetItemData(_Data, TempWorking[index], _OnClick, _OnAddAction, _OnSubtractAction, true, index);
            else _Item.SetItemData(_Data, TempWorking[index], _OnClick, _OnAddAction, _OnSubtractAction, false, index);

            return _Item1;
        }
        #region Encounter Generation

        /// <summary>
        /// Generates or regenerates the selected encounter.
        /// </summary>
        private IEnumerator GenerateSelectedEncounter(bool _Regenerate)
        {
            CS_DebugModule.Debug((_Regenerate ? "Regenerated!" : "Generated!"));

            // Builds a separate module around the selected encounter, so resetting and
            // regenerating do not go through the engine's running module.
            CS_EncounterModule OtherEncounterModule = new CS_EncounterModule(SelectedEncounterData, true, () => { });

            //Reseting the current encounter
            yield return OtherEncounterModule.ResetCurrentEncounter(true);

            //Regenerate the other encounter
            yield return OtherEncounterModule.RegenerateTheEncounter();

            // The regenerated encounter is saved before the list is rebuilt from
            // SelectedEncounterData, which re-reads IsGenerated to pick the rows and buttons.
            OtherEncounterModule.SaveCampaignEncounter();

            //Reset this
            PopulateScrollSelect(false);
        }

        #endregion

        #region Encounter Selected Stuff

        private IEnumerator AddSelectedEncounter()
        {
            DS_CharacterSingleJSON.DS_CharacterData _NPCData = null;

            // Rows are visited in order and any row with a chosen count of 0 is skipped.
            for (int i = 0; i < TempHeader.Count; i++)
            {
                if (TempWorking[i] > 0)
                {
                    _NPCData = null;

                    // A row with an NPCName is an NPC; it is added only if the running encounter
                    // does not already hold a temporary item for that character.
                    if (!string.IsNullOrEmpty(TempHeader[i].NPCName))
                    {
                        //Now check if this is an NPC... and if they are already present in the saved list...                        
                        _NPCData = CS_GlobalData.GlobalDataInstance.CampaignNPCsData.GetNPCWithID(TempHeader[i].NPCName);

                        //Check if this NPC is already saved
                        foreach (DS_CampaignEncountersJSON.DS_CampaignEncounterItemData _EncounterItem in CS_EncounterEngine.EncounterEngineInstance.EncounterModule.CampaignEncounterData.EncounterItems)
                        {
                            // Matches the running encounter's temporary items against the NPC's
                            // CharacterID and clears _NPCData when it is already there.
                            if (_EncounterItem.IsTemporary && _EncounterItem.NPCName == _NPCData.CharacterID)
                            {
                                _NPCData = null;
                                break;
                            }
                        }

                        // An NPC already present is skipped, so neither encounter changes for that
                        // row.
                        if (_NPCData == null) continue;
                    }

                    // The running encounter is updated first while the row still holds its
                    // original QtyLeft and chosen count; the source row is decremented only
                    // afterwards.
                    yield return UpdateThisEncounter(i, _NPCData);
                    UpdateOtherEncounter(i, _NPCData);
                }
            }

            // Exhausted rows are removed only after the loop, so the indices used inside it stay
            // aligned between TempHeader and TempWorking.
            UpdateOtherEncounterRemoval();

            CS_EncounterEngine.EncounterEngineInstance.EncounterModule.RefreshAllLists();
            CS_EncounterEngine.EncounterEngineInstance.EncounterModule.SaveCampaignEncounter();

            // Writes the source area's encounter list, including the swapped-in live running
            // encounter when both are in the same area, then reloads the encounter JSON.
            CS_GlobalData.GlobalDataInstance.CampaignEncountersData.SaveEncounterData(SelectedCampaignEncounters, JumpToChapterDropDown.GetUIntValueByIndex(JumpToChapterDropDown.DropDownField.value).Value,
                    JumpToLocationDropDown.GetUIntValueByIndex(JumpToLocationDropDown.DropDownField.value).Value, JumpToAreaDropDown.GetUIntValueByIndex(JumpToAreaDropDown.DropDownField.value).Value);
            CS_GlobalData.GlobalDataInstance.CampaignEncountersData.LoadJSON();

            // Reports success to the opener only after both encounters are saved.
            ReturnAction(true);
        }


        /// <summary>
        /// A row without NPC data is treated as a monster looked up by ItemName and added with the
        /// chosen quantity and the row's HP, status, name and grouping; nothing is added when no
        /// monster matches.
        /// </summary>
        private IEnumerator UpdateThisEncounter(int _Index, DS_CharacterSingleJSON.DS_CharacterData _NPCData)
        {
            if (_NPCData == null)
            {
                CS_DebugModule.Debug(string.Format("This Encounter Item: {0} = Quantity : {1}", TempHeader[_Index].ItemName, TempWorking[_Index]));
                DS_MonstersJSON.DS_MonsterData _MonsterData = CS_GlobalData.GlobalDataInstance.MonsterListData.GetMonsterByName(TempHeader[_Index].ItemName);

                if (_MonsterData != null)
                    yield return CS_EncounterEngine.EncounterEngineInstance.EncounterModule.AddMonsterInitiative(_MonsterData, CS_EncounterEngine.EncounterEngineInstance.EncounterModule.RoundNo, TempWorking[_Index], TempHeader[_Index].HPLeft,
                        TempHeader[_Index].FriendlyStatus, TempHeader[_Index].OverrideName, TempHeader[_Index].GroupTogether, CS_EncounterEngine.EncounterEngineInstance.CurrentlySelectedInitiative);
            }
            else
            {
                CS_DebugModule.Debug(string.Format("This Encounter NPC: {0}", TempHeader[_Index].NPCName));
                yield return CS_EncounterEngine.EncounterEngineInstance.EncounterModule.AddNPC(_NPCData, CS_EncounterEngine.EncounterEngineInstance.EncounterModule.RoundNo, TempHeader[_Index].FriendlyStatus, CS_EncounterEngine.EncounterEngineInstance.CurrentlySelectedInitiative);
            }

            // Waits one frame before the next row is processed.
            yield return null;
        }

        private void UpdateOtherEncounter(int _Index, DS_CharacterSingleJSON.DS_CharacterData _NPCData)
        {
            if (_NPCData == null)
            {
                CS_DebugModule.Debug(string.Format("Other Encounter Item: {0} = Quantity : {1}", TempHeader[_Index].ItemName, (TempWorking[_Index] * -1)));
                // The source loses the quantity moved: QtyLeft 5 with 2 chosen leaves 3.
                TempHeader[_Index].QtyLeft -= TempWorking[_Index];
            }
            else
            {
                CS_DebugModule.Debug(string.Format("Other Encounter NPC: {0}", TempHeader[_Index].NPCName));
                // An NPC is added once, so the source loses exactly one, whatever count was
                // chosen.
                TempHeader[_Index].QtyLeft -= 1;
            }
        }

        private void UpdateOtherEncounterRemoval()
        {
            // Walks backwards so RemoveAt does not shift rows that are still to be checked.
            for (int i = TempHeader.Count - 1; i >= 0; i--)
            {
                if (TempHeader[i].QtyLeft <= 0)
                {
                    // The row leaves the encounter record and both parallel lists together; e.g.
                    // QtyLeft 3 with all 3 taken reaches 0 and is removed.
                    SelectedEncounterData.EncounterItems.Remove(TempHeader[i]);
                    TempHeader.RemoveAt(i);
                    TempWorking.RemoveAt(i);
                }
            }
        }

        #endregion
    }
}
