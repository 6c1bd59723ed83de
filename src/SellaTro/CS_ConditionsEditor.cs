/*
 * Builds a form for one condition record: SetData keeps the record and wires the text-edit
 * buttons, the source picker and three dropdowns, then PopulateDisplay or ClearDisplay fills the
 * form, and SaveData validates it and writes it back. Text fields change only through modal input
 * dialogs whose confirm callbacks push the entered text into the matching editor. Saving updates
 * the kept record in place for Edit, or appends a new record for Add and Duplicate, then writes
 * the conditions JSON, reloads it and reports the saved name through Finished. Dropdown positions
 * map directly to stored values, so the option order set up in SetData must match the stored
 * encodings.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_ConditionsEditor : BC_CompendiumDataEditor
    {
        [Header("Background Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew HasValueEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ConditionTypeEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ImageIDEditor = null;

        /// <summary>
        /// One sprite per selectable image; a condition's ImageIndex is a position in this array,
        /// and the image dropdown is built from it in the same order.
        /// </summary>
        [SerializeField] private Sprite[] Conditions = null;

        /// <summary>
        /// Record handed to SetData; PopulateDisplay reads from it, and in Edit mode SaveData
        /// writes the form back into this same object rather than a copy.
        /// </summary>
        private DS_ConditionsJSON.DS_ConditionData OriginalData = null;

        public void SetData(DS_ConditionsJSON.DS_ConditionData _TableData)
        {
            OriginalData = _TableData;

            // Name
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails NamePanel = new ModalPanelDetails("Change Condition Name", NameEditor.GetDisplayText());
                NamePanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                // The third argument receives the text typed into the dialog, which becomes the
                // editor's new value; Cancel does nothing, so the old value stays.
                NamePanel.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) => { NameEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(NamePanel);
            });

            // Description
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DescriptionPanel = new ModalPanelDetails("Change Condition Description", DescriptionEditor.GetDisplayText());
                DescriptionPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                DescriptionPanel.Button2Details = new EventButtonDetails("Update Description", () => { }, (x) => { DescriptionEditor.AssignValues(x); });

                // Description is opened as a multi-line input where Enter inserts a newline,
                // unlike the single-line name dialog.
                CS_DialogModule.DialogController.GetInput(DescriptionPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ActionScriptPanel = new ModalPanelDetails("Change Condition Action Script", ActionScriptEditor.GetDisplayText());
                ActionScriptPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ActionScriptPanel.Button2Details = new EventButtonDetails("Update Action Script", () => { }, (x) => { ActionScriptEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ActionScriptPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Need a special Source dialog for editing 
            SourceButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> LCSourcePanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                LCSourcePanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", (x) => { });
                LCSourcePanel.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", (_Source) =>
                {
                    // An empty selection leaves the current source untouched; when several sources
                    // come back, only the first one is kept.
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                }
                );

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(LCSourcePanel);
            });

            HasValueEditor.SetUpDropdown(new List<string>() { "Doesn't Have a Value", "Condition Has a Value" },
                null,
                null,
                new List<int>() { 0, 1 });

            ConditionTypeEditor.SetUpDropdown(new List<string>() { "Negative Condition", "Positive Condition" },
                null,
                null,
                new List<int>() { 0, 1 });

            List<string> BoxArtText = new List<string>();
            List<int> BoxArtValues = new List<int>();
            // Builds one label and one value per sprite, e.g. index 3 gives the label "Image ID
            // 03" with value 3, so dropdown position, value and sprite index all match.
            for (int i = 0; i < Conditions.Length; i++)
            {
                BoxArtText.Add("Image ID " + i.ToString("00"));
                BoxArtValues.Add(i);
            }
            ImageIDEditor.SetUpDropdown(BoxArtText,
                Conditions,
                null,
                BoxArtValues);

        }

        protected override void PopulateDisplay()
        {
            // SourceID is set alongside the label because PopulateDataForSaving saves SourceID,
            // not the displayed text.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Duplicate appends " (Copy)", e.g. "Blinded" becomes "Blinded (Copy)", so the
            // duplicate-name check in ValidateData passes unless that copy already exists.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);
            // HasValue true maps to value 1, and GetIndex turns that value into its dropdown
            // position, which is 1 with the {0, 1} list built in SetData.
            HasValueEditor.DropDownField.value = HasValueEditor.GetIndex(OriginalData.HasValue ? 1 : 0);
            // The enum is used directly as the dropdown position, so its integer values have to
            // line up with Negative at 0 and Positive at 1 in the list from SetData.
            ConditionTypeEditor.DropDownField.value = (int)OriginalData.ConditionType;
            ImageIDEditor.DropDownField.value = OriginalData.ImageIndex;
        }

        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // Passing null asks for the display used when no source is chosen, matching the empty
            // SourceID set next.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
            HasValueEditor.DropDownField.value = 0;
            ConditionTypeEditor.DropDownField.value = 0;
            ImageIDEditor.DropDownField.value = 0;
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Returns false after showing a message on the first failed rule; the name is required,
        /// and no other condition may already use it.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Condition", "Condition Name cannot be blank.");
                return false;
            }
            // New records (Add and Duplicate) are rejected whenever the lookup finds any condition
            // with this name.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) &&
                CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Condition", "Condition name already exists.  Either create a new condition or change the existing one.");
                return false;
            }
            // In Edit mode a name found by the lookup is allowed only when it equals the record's
            // own original name ignoring case, so saving without renaming, or only changing letter
            // case, still passes.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit &&
                CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(NameEditor.GetDBValue()) != null
                && OriginalData != null
                && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Condition", "Condition name already exists.  Either create a new condition or change the existing one.");
                return false;
            }

            return true;
        }

        protected override void SaveData()
        {
            // Validation runs again here so no path can write a record that failed the name rules.
            if (!ValidateData()) return;

            DS_ConditionsJSON.DS_ConditionData SaveData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // The edited object is the one already in the loaded list, so filling it in and
                // saving the JSON is enough; nothing is added.
                SaveData = OriginalData;
                if (SaveData != null)
                {
                    PopulateDataForSaving(SaveData);
                    CS_GlobalData.GlobalDataInstance.ConditionsData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add ||
                EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                SaveData = new DS_ConditionsJSON.DS_ConditionData();
                PopulateDataForSaving(SaveData);
                // The new record must be appended to the in-memory list before SaveJSON, or it
                // would not be written out.
                CS_GlobalData.GlobalDataInstance.ConditionsData.ConditionsJSON.ConditionData.Add(SaveData);
                CS_GlobalData.GlobalDataInstance.ConditionsData.SaveJSON();
            }
            // Reloading after the write refreshes the in-memory conditions from what was just
            // saved before the caller is told the name.
            CS_GlobalData.GlobalDataInstance.ConditionsData.LoadJSON();
            Finished?.Invoke(true, SaveData.Name);
        }

        protected void PopulateDataForSaving(DS_ConditionsJSON.DS_ConditionData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
            // Turns the selected position back into its stored value; only value 1 means the
            // condition has a value.
            _UpdateData.HasValue = HasValueEditor.GetIntValueByIndex(HasValueEditor.DropDownField.value) == 1 ? true : false;
            _UpdateData.ConditionType = (CS_GlobalCollections.ENUM_ConditionType)ConditionTypeEditor.DropDownField.value;
            // The dropdown position is stored as the sprite index, which holds because SetData
            // built the options in sprite order.
            _UpdateData.ImageIndex = ImageIDEditor.DropDownField.value;
        }
    }
}
