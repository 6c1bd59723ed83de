/*
 * Edits one location record, including the list of monster names it holds. SetData stores the
 * record and wires the name, description, action script, source and monster-list buttons to
 * dialogs. PopulateDisplay fills the widgets, resolving the stored monster names against the
 * global monster compendium, and ClearDisplay empties them. SaveData runs ValidateData (the name
 * must be non-blank and unused), then either updates the stored record in place or appends a new
 * one to the location list. It then saves and reloads that list and passes the name to Finished.
 * PopulateDataForSaving reads every widget back, taking the monster list from the scroller's IDs.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.Data;

using static SellaTro.CS_DialogModule;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.Data.DS_RulesReferencesJSON;
using static SellaTro.Data.DS_MonstersJSON;
using System.Linq;

namespace SellaTro
{
    public class CS_LocationsEditor : BC_CompendiumDataEditor
    {
        //Compendium Info
        private DS_LocationsJSON.DS_LocationData OriginalData = null;

        //Compendium UI
        [HeaderAttribute("Location Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        /// <summary>
        /// Shows the location's monsters as rows whose ID is the monster name. SaveData stores the
        /// ID list from these rows as the location's Monsters.
        /// </summary>
        [SerializeField] private CS_ListScroller MonstersScrollList = null;

        //Core
        public void SetData(DS_LocationsJSON.DS_LocationData _TableData)
        {
            // Handlers are added, never removed, so each further call on the same instance
            // attaches another listener to every button. In the name dialog, Cancel does nothing
            // and only the second button's string callback writes the value.
            OriginalData = _TableData;
            //Setup Value Event Handling
            NameEditor.InputFieldButton.onClick.AddListener(delegate ()
            { DialogController.GetInput(new ModalPanelDetails("Change Location Name", NameEditor.GetDisplayText()) { Button1Details = new EventButtonDetails("Cancel", delegate () { }), Button2Details = new EventButtonDetails("Update Name", delegate () { }, delegate (string x) { NameEditor.AssignValues(x); }) }, true, TMP_InputField.ContentType.Standard); });
            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate ()
            { DialogController.GetInput(new ModalPanelDetails("Change Location Description", DescriptionEditor.GetDisplayText()) { Button1Details = new EventButtonDetails("Cancel", delegate () { }), Button2Details = new EventButtonDetails("Update Description", delegate () { }, delegate (string x) { DescriptionEditor.AssignValues(x); }) }, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); });
            // Both description and action script use MultiLineNewline here, so Enter adds a line
            // break in either field.
            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate ()
            { DialogController.GetInput(new ModalPanelDetails("Change Location Action Script", ActionScriptEditor.GetDisplayText()) { Button1Details = new EventButtonDetails("Cancel", delegate () { }), Button2Details = new EventButtonDetails("Update Action Script", delegate () { }, delegate (string x) { ActionScriptEditor.AssignValues(x); }) }, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); });
            // Keeps only the first source from the multi-select result. An empty selection or
            // Close leaves the current source unchanged.
            SourceButton.onClick.AddListener(delegate ()
            { CS_DialogGameModule.DialogController.SourceMultiSelectDialog(new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium") { Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferenceSourceLookupData> x) { }), Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferenceSourceLookupData> _Source) { if (_Source.Count > 0) { SourceText.text = _Source[0].DisplayStyle; SourceID = _Source[0].Lookup; } }) }, false); });
            // The list's current IDs are read before the dialog opens and passed into it along
            // with the other arguments.
            MonstersScrollList.AddButton.onClick.AddListener(delegate ()
            { var _SelectedMonsters = MonstersScrollList.GetIDs();
                // On confirm the list is cleared and rebuilt from the returned monsters, so the
                // result replaces the old selection rather than adding to it. Each row uses the
                // monster's Name as both ID and title and its Notes as description. Cancel leaves
                // the list untouched.
                CS_DialogGameModule.DialogController.MonsterMultiSelectDialog(new ModalPanelDetails<UnityAction<List<DS_MonsterData>>>("Monster Compendium", "Monster Compendium") { Button1Details = new EventButtonDetails<UnityAction<List<DS_MonsterData>>>("Cancel", delegate (List<DS_MonsterData> _) { }), Button2Details = new EventButtonDetails<UnityAction<List<DS_MonsterData>>>("Select Equipment", delegate (List<DS_MonsterData> _MonsterList) { MonstersScrollList.Clear(); for (int i = 0; i < _MonsterList.Count; i++) { MonstersScrollList.AddItem(new GenericMultiSelect(_MonsterList[i].Name, _MonsterList[i].Name, _MonsterList[i].Notes)); } }) }
                , false, null, _SelectedMonsters, true, true); });
        }

        /// <summary>
        /// Copies OriginalData into the widgets. In Duplicate mode "Harbor" shows as "Harbor
        /// (Copy)", so an unchanged duplicate passes the name-exists check unless that name is also
        /// taken.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            if (EditMode == ENUM_EditMode.Duplicate) { NameEditor.AssignValues(OriginalData.Name + " (Copy)"); }
            else { NameEditor.AssignValues(OriginalData.Name); }

            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);
            
            // Inner join on an exact, case-sensitive name match, in the stored order. For example,
            // Monsters ["Goblin", "Wyrm"] with only "Goblin" in the compendium yields one row. Two
            // compendium monsters sharing a name yield two rows. Saving writes the list's IDs, not
            // OriginalData.Monsters.
            MonstersScrollList.GenerateListView((from _MonstersList in OriginalData.Monsters
                                                  join _MonsterLookup in CS_GlobalData.GlobalDataInstance.MonsterListData.MonstersJSON.MonsterData on _MonstersList equals _MonsterLookup.Name
                                                  select new GenericMultiSelect() { ID = _MonstersList, Title = _MonsterLookup.Name, Description = _MonsterLookup.Notes }).ToList());
        }

        /// <summary>
        /// Resets every widget, including the monster list, and empties SourceID. The source label
        /// comes from GetSourceDisplay(null).
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            MonstersScrollList.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet() { }

        /// <summary>
        /// Shows a message box and returns false at the first failing rule.
        /// </summary>
        protected override bool ValidateData()
        {
            //If there is no name, go no further
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                DialogController.DisplayInformationBox("Invalid Location", "Location Name cannot be blank.", 0);
                return false;
            }

            //Check to see if name exists on Add/Duplicate
            if ((EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.LocationListData.GetLocation(NameEditor.GetDBValue()) != null)
            {
                DialogController.DisplayInformationBox("Invalid Location", "Location name already exists.  Either create a new location or change the existing one.", 0);
                return false;
            }
            else if (EditMode == ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.LocationListData.GetLocation(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                // In Edit mode an existing name is rejected only when it differs from the original
                // ignoring case, so keeping the same name or changing only its case passes.
                DialogController.DisplayInformationBox("Invalid Location", "Location name already exists.  Either create a new location or change the existing one.", 0);
                return false;
            }

            return true;
        }

        protected override void SaveData()
        {
            // Validation is repeated here, so nothing is written on failure.
            if (!ValidateData()) { return; }

            DS_LocationsJSON.DS_LocationData UpdateData = null;


            // Edit writes into OriginalData and saves. Add and Duplicate append a new record to
            // LocationJSON.LocationData before saving.
            if (EditMode == ENUM_EditMode.Edit)
            {
                //Update the changes in DataDisplay
                UpdateData = OriginalData;
                if (UpdateData != null)
                {
                    PopulateDataForSaving(UpdateData);

                    //Save changes to DataSet
                    CS_GlobalData.GlobalDataInstance.LocationListData.SaveJSON();
                }
            }
            else if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                UpdateData = new DS_LocationsJSON.DS_LocationData();
                PopulateDataForSaving(UpdateData);

                //Add to JSON list and resave
                CS_GlobalData.GlobalDataInstance.LocationListData.LocationJSON.LocationData.Add(UpdateData);
                CS_GlobalData.GlobalDataInstance.LocationListData.SaveJSON();
            }

            // The reload follows the save in both branches, and then Finished gets true and the
            // name.
            CS_GlobalData.GlobalDataInstance.LocationListData.LoadJSON();
            Finished?.Invoke(true, UpdateData.Name);
        }

        /// <summary>
        /// Both save branches use this, so new and edited records get identical fields. Monsters is
        /// replaced wholesale by the scroller's current IDs.
        /// </summary>
        protected void PopulateDataForSaving(DS_LocationsJSON.DS_LocationData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
            _UpdateData.Monsters = MonstersScrollList.GetIDs();
        }
    }
}
