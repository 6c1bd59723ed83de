/*
 * Edits one organisation record, covering its name, description, action script, source and ranked
 * list of ranks, and writes it back into the global organisation store. SetData keeps the record
 * and attaches button listeners. Each listener opens a dialog whose confirm callback only updates
 * a widget or the rank list. PopulateDisplay and ClearDisplay fill or reset the widgets, and
 * PopulateDisplay reads OriginalData, so SetData has to run first. SaveData validates, copies
 * widget values into the original or a new record through PopulateDataForSaving, saves and reloads
 * the JSON, then reports the saved name through Finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using static SellaTro.Data.DS_OrganisationsJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    /// <summary>
    /// Organisation version of the base compendium editor. SourceButton, SourceText, SourceID,
    /// EditMode and Finished are used here but are not declared in this class.
    /// </summary>
    public class CS_OrganisationEditor : BC_CompendiumDataEditor
    {
        // Local Properties
        DS_OrganisationData OriginalData = null;


        [Header("Organisation Specific Fields")]
        [SerializeField] private CS_EditWithButton OrganisationNameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        /// <summary>
        /// Each rank is held as a list item whose ItemData.ID is the rank name and ItemData.Value
        /// its order number. Title only carries the display text.
        /// </summary>
        [SerializeField] private CS_ListScroller RankScrollList = null;

        // Input
        public void SetData(DS_OrganisationData _TableData)
        {
            // Setup the Locals
            OriginalData = _TableData;

            // Assign OnClicks
            
            // On Name Clicked
            OrganisationNameEditor.InputFieldButton.onClick.AddListener(delegate {
                // Setup Modal Parameters
                ModalPanelDetails _TextEditor = new ModalPanelDetails("Change Organisation Name", OrganisationNameEditor.GetDisplayText());
                _TextEditor.Button1Details = new EventButtonDetails("Cancel", () => { });
                // The string callback receives the entered text and updates only the widget. The
                // organisation record is not touched until SaveData copies the widget values
                // across.
                _TextEditor.Button2Details = new EventButtonDetails("Update Name", () => { }, (string x) => { OrganisationNameEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_TextEditor, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });
            
            // On Description Clicked
            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
            {
                // Setup Modal Parameters
                ModalPanelDetails _TextEditor = new ModalPanelDetails("Change Organisation Description", DescriptionEditor.GetDisplayText());
                _TextEditor.Button1Details = new EventButtonDetails("Cancel", () => { });
                _TextEditor.Button2Details = new EventButtonDetails("Update Description", () => { }, (string x) => { DescriptionEditor.AssignValues(x); });
                // Description takes multi-line text, unlike the single-line name prompt.
                CS_DialogModule.DialogController.GetInput(_TextEditor, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineSubmit);
            });

            // AddListener appends, so every call to SetData registers one more handler on each of
            // these buttons.
            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _TextEditor = new ModalPanelDetails("Change Organisation Action Script", ActionScriptEditor.GetDisplayText());
                _TextEditor.Button1Details = new EventButtonDetails("Cancel", () => { });
                _TextEditor.Button2Details = new EventButtonDetails("Update Action Script", () => { }, (string x) => { ActionScriptEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_TextEditor, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineSubmit);
            });

            // On Source Clicked
            SourceButton.onClick.AddListener(delegate
            {
                // Create Params
                ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>> _EditParams = new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                _EditParams.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", (List<DS_RulesReferenceSourceLookupData> x) => { });
                // Only the first selected source is kept. An empty selection leaves the current
                // source text and SourceID unchanged.
                _EditParams.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", (List<DS_RulesReferenceSourceLookupData> _Source) => { if (_Source.Count > 0) { SourceText.text = _Source[0].DisplayStyle; SourceID = _Source[0].Lookup; } });
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_EditParams, false, null, null, false);
            });

            // On Add Rank Button
            RankScrollList.AddButton.onClick.AddListener(delegate {
                // Setup Modal Parameters
                ModalPanelDetails _RankName = new ModalPanelDetails("Add Organisation Rank", "");
                _RankName.Button1Details = new EventButtonDetails("Cancel", () => { });
                _RankName.Button2Details = new EventButtonDetails("Add Rank", () => { }, (string _NewRank) => {
                    // A blank rank name ends the add here, without asking for an order.
                    if (!string.IsNullOrEmpty(_NewRank))
                    {
                        // The suggested order is one above the highest existing order, or 1 for an
                        // empty list. For example, ranks ordered 1, 3 and 2 suggest 4.
                        int _MaxOrderValue = RankScrollList.ListItemData.Count > 0 ? RankScrollList.ListItemData.Max(x => x.ItemData.Value) + 1 : 1;
                        ModalPanelDetails<UnityAction<int>> _IntegerPicker = new ModalPanelDetails<UnityAction<int>>("", "What order position should this rank be at?<br>New Value: {0}");
                        _IntegerPicker.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
                        // The new item takes the rank name as ID and the chosen order as Value,
                        // with the order shown in brackets at mid-row. Re-sorting by Value then
                        // moves it into place.
                        _IntegerPicker.Button2Details = new EventButtonDetails<UnityAction<int>>("Choose Order", (int _Order) => { RankScrollList.AddItem(new GenericMultiSelect() { ID = _NewRank, Title = string.Format("{0}<pos=50%>({1})", _NewRank, _Order), Value = _Order }); RankScrollList.SortByValue(true); });
                        // The picker starts at the suggested order and is limited to -1000 through
                        // 1000.
                        CS_DialogModule.DialogController.GetQuickIntAdv(_IntegerPicker, _MaxOrderValue, -1000, 1000);
                    }
                });
                CS_DialogModule.DialogController.GetInput(_RankName, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });
        }

        #region Abstracts
        /// <summary>
        /// Ranks are listed by ImportanceOrder and then by name, each with its order in brackets.
        /// Clicking a row opens EditRank for that row.
        /// </summary>
        protected override void PopulateDisplay()
        {
            // Set Display
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // In Duplicate mode " (Copy)" is appended because ValidateData rejects Add or
            // Duplicate saves whose name already exists. Without it, saving an unchanged duplicate
            // would always fail.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) OrganisationNameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else OrganisationNameEditor.AssignValues(OriginalData.Name);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);

            // Populate Ranks list
            RankScrollList.GenerateListView(OriginalData.Ranks.OrderBy(_Rank => _Rank.ImportanceOrder).ThenBy(_Rank => _Rank.Rank).Select(_Rank => new GenericMultiSelect() { ID = _Rank.Rank, Title = string.Format("{0}<pos=50%>({1})", _Rank.Rank, _Rank.ImportanceOrder), Value = _Rank.ImportanceOrder }).ToList(), (x, y) => { EditRank(y); });
        }
        // Edit an existing rank's name and order
        private void EditRank(CS_ListScrollerItem _ItemToAdd)
        {
            // Show Editor For Stuffs
            ModalPanelDetails _RankName = new ModalPanelDetails("Edit Organisation Rank", _ItemToAdd.ItemData.ID);
            _RankName.Button1Details = new EventButtonDetails("Cancel", () => { });
            // Same two-step flow as adding a rank, first the name and then the order. A blank name
            // ends the edit.
            _RankName.Button2Details = new EventButtonDetails("Edit Rank", () => { }, (string _NewRank) => {
                if (!string.IsNullOrEmpty(_NewRank))
                {
                    ModalPanelDetails<UnityAction<int>> _IntegerPicker = new ModalPanelDetails<UnityAction<int>>("", "What order position should this rank be at?<br>Old Order: {1} New Value: {0}");
                    _IntegerPicker.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", (int _) => { });
                    // The existing list item is changed in place and then re-sorted.
                    // ItemData.Title gets the bare name, while the visible text, set through
                    // ChangeTitleText, also shows the order.
                    _IntegerPicker.Button2Details = new EventButtonDetails<UnityAction<int>>("Choose Order", (int _Order) => { _ItemToAdd.ItemData.ID = _NewRank; _ItemToAdd.ItemData.Title = _NewRank; _ItemToAdd.ItemData.Value = _Order; _ItemToAdd.ChangeTitleText(string.Format("{0}<pos=50%>({1})", _NewRank, _Order)); RankScrollList.SortByValue(true); });
                    // The picker starts at the rank's current order, within -1000 to 1000.
                    CS_DialogModule.DialogController.GetQuickIntAdv(_IntegerPicker, _ItemToAdd.ItemData.Value, -1000, 1000);
                }
            });
            CS_DialogModule.DialogController.GetInput(_RankName, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
        }

        protected override void ClearDisplay()
        {
            OrganisationNameEditor.Clear();
            // Passing null asks the rules reference data for its display of having no source.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            RankScrollList.Clear();
        }

        /// <summary>
        /// Organisations have no game-set-specific fields to enable or hide.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Returns false after showing a message box for the first failed check. The checks are a
        /// blank name, a name already taken when adding or duplicating, and renaming an edited
        /// record to another organisation's name.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(OrganisationNameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Organisation", "Organisation Name cannot be blank.", 0);
                return false;
            }

            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.OrganisationData.GetOrganisation(OrganisationNameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Organisation", "Organisation name already exists.  Either create a new organisation or change the existing one.", 0);
                return false;
            }

            // Keeping the original name is allowed even when the lookup finds a match, because the
            // comparison ignores case. Editing "Guild" and saving as "guild" passes, but renaming
            // it to another existing name fails.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.OrganisationData.GetOrganisation(OrganisationNameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(OrganisationNameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Organisation", "Organisation name already exists.  Either create a new organisation or change the existing one.", 0);
                return false;
            }

            return true;
        }

        /// <summary>
        /// If validation fails it returns without calling Finished, so the editor stays open with
        /// its unsaved values.
        /// </summary>
        protected override void SaveData()
        {
            // Validate
            if (!ValidateData()) return;

            // Do Saving
            DS_OrganisationData _NewData = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit mode writes straight into the record passed to SetData, so the object
                // already in the store's list is what changes.
                _NewData = OriginalData;
                if (_NewData != null)
                {
                    PopulateDataForSaving(_NewData);
                    CS_GlobalData.GlobalDataInstance.OrganisationData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                _NewData = new DS_OrganisationData();
                PopulateDataForSaving(_NewData);
                // A new record is appended to the in-memory list before saving. LoadJSON
                // afterwards reloads the store from the saved file.
                CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData.Add(_NewData);
                CS_GlobalData.GlobalDataInstance.OrganisationData.SaveJSON();
            }

            // Reload items
            CS_GlobalData.GlobalDataInstance.OrganisationData.LoadJSON();

            // Return Information
            Finished?.Invoke(true, _NewData.Name);
        }

        /// <summary>
        /// Copies every widget value into the given record. The rank list is cleared and rebuilt,
        /// so ranks removed in the UI disappear from the record.
        /// </summary>
        protected void PopulateDataForSaving(DS_OrganisationData _UpdateData)
        {
            _UpdateData.Name = OrganisationNameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
            _UpdateData.Ranks.Clear();
            // Ranks are written by order, with ties broken by name. For example, (Captain, 2),
            // (Admiral, 1) and (Bosun, 2) are saved as Admiral 1, Bosun 2, Captain 2.
            foreach (CS_ListScrollerItem _RankOrder in RankScrollList.ListItemData.OrderBy(_RankOrder => _RankOrder.ItemData.Value).ThenBy(_RankOrder => _RankOrder.ItemData.ID))
                _UpdateData.Ranks.Add(new DS_OrganisationRankData() { Rank = _RankOrder.ItemData.ID, ImportanceOrder = _RankOrder.ItemData.Value });
        }

        #endregion
    }
}
