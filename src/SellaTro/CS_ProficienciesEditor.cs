/*
 * Edits a proficiency record on top of the shared compendium editor base, adding name,
 * description, action script, source and an equipment list. SetData stores the record and wires
 * the buttons; the overrides then supply the base class's display, clearing, validation and save
 * steps, with EditMode choosing between editing in place and adding a new record. Equipment is
 * kept as a list of names: on display they are joined against the global equipment data, and on
 * save the list's IDs are written back. Saving writes the global proficiency JSON, reloads it and
 * reports the saved name through Finished.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Linq;

namespace SellaTro
{

    public class CS_ProficienciesEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record being edited or copied; in Edit mode SaveData writes straight onto it, while in
        /// Add and Duplicate it only seeds the display.
        /// </summary>
        private Data.DS_ProficiencyJSON.DS_ProficiencyData OriginalData = null;


        [Header("Proficiency Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        [SerializeField] private CS_ListScroller EquipmentScrollList = null;


        /// <summary>
        /// PopulateDisplay reads OriginalData without a null check, so this has to store a record
        /// before the display is filled. Each button handler opens a modal dialog whose confirm
        /// action writes into its editor.
        /// </summary>
        public void SetData(Data.DS_ProficiencyJSON.DS_ProficiencyData _TableData)
        {
            OriginalData = _TableData;

            NameEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Proficiency Name", NameEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update Name", delegate { }, delegate (string x){
                    NameEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Proficiency Description", DescriptionEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update Description", delegate { }, delegate (string x){
                    DescriptionEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // The action script takes multi-line input here, like the description.
            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Proficiency Action Script", ActionScriptEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update Action Script", delegate { }, delegate (string x){
                    ActionScriptEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Only the first selected source is kept; an empty selection changes neither the label
            // nor SourceID.
            SourceButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> dDetails = new ModalPanelDetails<UnityAction<List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                dDetails.Button1Details = new EventButtonDetails<UnityAction<List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) { });
                dDetails.Button2Details = new EventButtonDetails<UnityAction<List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) {
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(dDetails, false, null, null, false);
            });

            // Passes the current IDs to the equipment picker; on confirm the whole list is
            // replaced by the picked items rather than appended to.
            EquipmentScrollList.AddButton.onClick.AddListener(delegate {
                List<string> eItems = EquipmentScrollList.GetIDs();

                ModalPanelDetails<UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>> dDetails = new ModalPanelDetails<UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Equipment Compendium", "Equipment Compendium");
                dDetails.Button1Details = new EventButtonDetails<UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Cancel", delegate (List<Data.DS_EquipmentJSON.DS_EquipmentItemData> _) { });
                dDetails.Button2Details = new EventButtonDetails<UnityAction<List<Data.DS_EquipmentJSON.DS_EquipmentItemData>>>("Select Equipment", delegate (List<Data.DS_EquipmentJSON.DS_EquipmentItemData> _EquipmentList) {
                    EquipmentScrollList.Clear();
                    // Items are built from the equipment Name, the same key PopulateDisplay joins
                    // stored entries on.
                    for (int i = 0; i < _EquipmentList.Count; i++)
                        EquipmentScrollList.AddItem( new GenericMultiSelect( _EquipmentList[i].Name, _EquipmentList[i].Name, _EquipmentList[i].Description, 0, null));
                });

                CS_DialogGameModule.DialogController.EquipmentMultiSelectDialog(dDetails, false, null, eItems, true);
            });
        }


        /// <summary>
        /// Fills the editors from OriginalData. The equipment view is an inner join of the stored
        /// names with the global equipment data on Name, so a stored name with no matching
        /// equipment does not appear, and each row's ID is the stored name.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // Duplicate appends " (Copy)" so the copy does not collide with the original in
            // ValidateData's name check; for example "Shields" becomes "Shields (Copy)".
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);

            //EquipmentScrollList
            EquipmentScrollList.GenerateListView(OriginalData.ProficiencyItems.Join(CS_GlobalData.GlobalDataInstance.EquipmentListData.EquipmentJSON.EquipmentData, _ProficientItems => _ProficientItems, _EquipmentLookup => _EquipmentLookup.Name, (_ProficientItems, _EquipmentLookup) => new GenericMultiSelect { ID = _ProficientItems, Title = _EquipmentLookup.Name, Description = _EquipmentLookup.Description }).ToList());

        }

        /// <summary>
        /// Resets every field, including the equipment list, and shows the source label that
        /// GetSourceDisplay gives for a null id.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            EquipmentScrollList.Clear();
        }

        /// <summary>
        /// Does nothing for proficiencies.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
   
        }

        /// <summary>
        /// Checks in order, showing a message and returning false at the first failure: a blank
        /// name; in Add or Duplicate, any proficiency already found under the name; in Edit, a
        /// proficiency found under the name unless that name equals the record's own, ignoring
        /// case. So renaming "Axe" to "AXE" passes, while renaming it to another existing name
        /// fails.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Proficiency", "Proficiency Name cannot be blank.");
                return false;
            }
            else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.ProficiencyData.GetProficiency(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Proficiency", "Proficiency name already exists.  Either create a new proficiency or change the existing one.");
                return false;
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.ProficiencyData.GetProficiency(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Proficiency", "Proficiency name already exists.  Either create a new proficiency or change the existing one.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Edit writes into OriginalData in place; Add and Duplicate build a new record and append
        /// it to the global list. Both modes save the JSON before reporting the saved name through
        /// Finished.
        /// </summary>
        protected override void SaveData()
        {
            if (!ValidateData())
                return;

            Data.DS_ProficiencyJSON.DS_ProficiencyData UpdateData = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                UpdateData = OriginalData;
                if (UpdateData != null)
                {
                    PopulateDataForSaving(UpdateData);
                    CS_GlobalData.GlobalDataInstance.ProficiencyData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                UpdateData = new Data.DS_ProficiencyJSON.DS_ProficiencyData();
                PopulateDataForSaving(UpdateData);
                CS_GlobalData.GlobalDataInstance.ProficiencyData.ProficiencyJSON.ProficiencyData.Add(UpdateData);
                CS_GlobalData.GlobalDataInstance.ProficiencyData.SaveJSON();
            }

            // Reloads the proficiency data after the write, whatever the mode.
            CS_GlobalData.GlobalDataInstance.ProficiencyData.LoadJSON();

            Finished?.Invoke(true, UpdateData.Name);
        }


        /// <summary>
        /// Copies every editor onto the record; the equipment list's IDs become ProficiencyItems,
        /// the names that PopulateDisplay joins against.
        /// </summary>
        protected void PopulateDataForSaving(Data.DS_ProficiencyJSON.DS_ProficiencyData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
            _UpdateData.ProficiencyItems = EquipmentScrollList.GetIDs();
        }




    }
}
