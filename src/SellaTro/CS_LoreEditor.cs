using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.Data;

using static SellaTro.CS_DialogModule;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    /// <summary>
    /// Editor for one lore category. It handles Add, Duplicate and Edit against the shared lore data and saves it as JSON. The category is the
    /// entry's key, so it must be set and unique; the headers and items beneath it are kept as they are (a duplicate takes the same list).
    /// </summary>
    public class CS_LoreEditor : BC_CompendiumDataEditor
    {
        //Compendium Info
        private DS_LoreJSON.DS_LoreData OriginalData = null;

        //Compendium UI
        [HeaderAttribute("Lore Specific Fields")]
        [SerializeField] private CS_EditWithButton CategoryEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;

        //Core
        public void SetData(DS_LoreJSON.DS_LoreData _TableData)
        {
            OriginalData = _TableData;
            //Setup Value Event Handling
            CategoryEditor.InputFieldButton.onClick.AddListener(delegate ()
            { DialogController.GetInput(new ModalPanelDetails("Change Lore Category", CategoryEditor.GetDisplayText()) { Button1Details = new EventButtonDetails("Cancel", delegate () { }), Button2Details = new EventButtonDetails("Update Category", delegate () { }, delegate (string x) { CategoryEditor.AssignValues(x); }) }, true, TMP_InputField.ContentType.Standard); });
            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate ()
            { DialogController.GetInput(new ModalPanelDetails("Change Lore Description", DescriptionEditor.GetDisplayText()) { Button1Details = new EventButtonDetails("Cancel", delegate () { }), Button2Details = new EventButtonDetails("Update Description", delegate () { }, delegate (string x) { DescriptionEditor.AssignValues(x); }) }, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); });
            // Only the first selected source is kept. An empty selection leaves SourceText and SourceID as they were.
            SourceButton.onClick.AddListener(delegate ()
            { CS_DialogGameModule.DialogController.SourceMultiSelectDialog(new ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium") { Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferenceSourceLookupData> x) { }), Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferenceSourceLookupData> _Source) { if (_Source.Count > 0) { SourceText.text = _Source[0].DisplayStyle; SourceID = _Source[0].Lookup; } }) }, false); });
        }

        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Duplicate appends " (Copy)" so the copy passes the duplicate-category check.
            if (EditMode == ENUM_EditMode.Duplicate) { CategoryEditor.AssignValues(OriginalData.Category + " (Copy)"); }
            else { CategoryEditor.AssignValues(OriginalData.Category); }

            DescriptionEditor.AssignValues(OriginalData.Description);
        }

        protected override void ClearDisplay()
        {
            CategoryEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet() { }

        protected override bool ValidateData()
        {
            //If there is no category, go no further
            if (string.IsNullOrEmpty(CategoryEditor.GetDBValue()))
            {
                DialogController.DisplayInformationBox("Invalid Lore", "Lore Category cannot be blank.", 0);
                return false;
            }

            // The category keys the lore lookup (ignoring case), so a clash is refused; in Edit mode the entry's own category is not a clash.
            DS_LoreJSON.DS_LoreData _Existing = CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Find(x => x.Category != null && x.Category.Equals(CategoryEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase));
            if (_Existing != null && (EditMode != ENUM_EditMode.Edit || _Existing != OriginalData))
            {
                DialogController.DisplayInformationBox("Invalid Lore", "Lore category already exists.  Either create a new category or change the existing one.", 0);
                return false;
            }

            return true;
        }

        protected override void SaveData()
        {
            if (!ValidateData()) { return; }

            DS_LoreJSON.DS_LoreData UpdateData = null;

            // Edit writes into OriginalData in place. Add and Duplicate build a new entry.
            if (EditMode == ENUM_EditMode.Edit)
            {
                UpdateData = OriginalData;
                PopulateDataForSaving(UpdateData);
            }
            else if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                UpdateData = new DS_LoreJSON.DS_LoreData();
                if (EditMode == ENUM_EditMode.Duplicate && OriginalData != null) UpdateData.LoreItems = new List<DS_LoreJSON.DS_LoreHeaderData>(OriginalData.LoreItems);
                PopulateDataForSaving(UpdateData);
                CS_GlobalData.GlobalDataInstance.LoreData.LoreJSON.LoreData.Add(UpdateData);
            }

            // The set is saved and reloaded so the in-memory data and lookup match the stored JSON before Finished reports the category.
            CS_GlobalData.GlobalDataInstance.LoreData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.LoreData.LoadJSON();
            Finished?.Invoke(true, UpdateData.Category);
        }

        protected void PopulateDataForSaving(DS_LoreJSON.DS_LoreData _UpdateData)
        {
            _UpdateData.Category = CategoryEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
        }
    }
}
