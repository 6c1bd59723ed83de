/*
 * Edits one background record: its name, description, action script and source. SetData stores the
 * record and wires each field's button to a text input dialog, whose confirm callback writes the
 * typed text back into that field's editor. The source button opens a source selection dialog
 * instead. PopulateDisplay fills the editors from the stored record and ClearDisplay resets them.
 * SaveData validates the editor values, then either updates the stored record or appends a new
 * one, saves and reloads the backgrounds JSON, and reports the saved name through Finished.
 */
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;
using UnityEngine.Events;
using System;
using DS_BackgroundsJSON = SellaTro.Data.DS_BackgroundsJSON;


namespace SellaTro
{
    public class CS_BackgroundEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record handed to SetData, null before that. PopulateDisplay reads it, the Edit-mode name
        /// check compares against its name, and in Edit mode SaveData writes into this same object.
        /// </summary>
        private DS_BackgroundsJSON.DS_BackgroundData OriginalData = null;

        [Header("Background Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        /// <summary>
        /// Only keeps the reference and registers button listeners; the editors are not filled
        /// until PopulateDisplay runs, which needs OriginalData to be set first.
        /// </summary>
        public void SetData(DS_BackgroundsJSON.DS_BackgroundData _TableData)
        {
            OriginalData = _TableData;

            #region "Assign Button Events"
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails selectText = new ModalPanelDetails("Change Background Name", NameEditor.GetDisplayText());
                selectText.Button1Details = new EventButtonDetails("Cancel", () => { });
                // The string callback receives the text entered in the dialog. It only updates the
                // editor; the record itself changes when SaveData copies editor values across.
                selectText.Button2Details = new EventButtonDetails("Update Name", () => { },
                    (string _NewName) => NameEditor.AssignValues(_NewName));
                // The name is single-line, while description and action script use
                // MultiLineNewline so Enter adds a line break rather than ending input.
                CS_DialogModule.DialogController.GetInput(selectText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails selectText = new ModalPanelDetails("Change Background Description", DescriptionEditor.GetDisplayText());
                selectText.Button1Details = new EventButtonDetails("Cancel", () => { });
                selectText.Button2Details = new EventButtonDetails("Update Description", () => { },
                    (string _NewValue) => DescriptionEditor.AssignValues(_NewValue));
                CS_DialogModule.DialogController.GetInput(selectText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });
            ActionScriptEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails selectText = new ModalPanelDetails("Change Background Action Script", ActionScriptEditor.GetDisplayText());
                selectText.Button1Details = new EventButtonDetails("Cancel", () => { });
                selectText.Button2Details = new EventButtonDetails("Update Action Script", () => { },
                    (string _NewValue) => ActionScriptEditor.AssignValues(_NewValue));
                CS_DialogModule.DialogController.GetInput(selectText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });
            SourceButton.onClick.AddListener(() =>
            {
                var source = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                source.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", new UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>(_Source => { }));
                source.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source",
                    new UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>(_Source =>
                    {
                        // Only the first selected source is kept; an empty selection leaves both
                        // SourceText and SourceID as they were. For example, choosing two sources
                        // stores the Lookup of the first only.
                        if (_Source.Count > 0)
                        {
                            SourceText.text = _Source[0].DisplayStyle;
                            SourceID = _Source[0].Lookup;
                        }
                    }));
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(source, false, null, null, false);
            });
            #endregion
        }

        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Duplicate mode appends " (Copy)", so "Sailor" shows as "Sailor (Copy)". That name
            // must still pass the Add/Duplicate uniqueness check in ValidateData.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);
        }

        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // Asks the lookup for the display it gives a null source and clears the stored
            // SourceID to match.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
        }

        #region "Data Validation and Saving"

        /// <summary>
        /// Does nothing for backgrounds.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Rules are checked in order and the first failure shows a message box and returns false.
        /// A name is required. Add and Duplicate reject any name that GetBackground already finds.
        /// Edit rejects a found name only when it differs from the original name ignoring case, so
        /// keeping "Sailor" or changing it to "SAILOR" passes.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Background", "Background Name cannot be blank.", 0f);
                return false;
            }

            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.BackgroundsData.GetBackground(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Background", "Background name already exists.  Either create a new background or change the existing one.", 0f);
                return false;
            }

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.BackgroundsData.GetBackground(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Background", "Background name already exists.  Either create a new background or change the existing one.", 0f);
                return false;
            }

            return true;
        }

        protected override void SaveData()
        {
            // Validation runs here as well, and on failure the method returns without calling
            // Finished.
            if (!ValidateData()) return;

            DS_BackgroundsJSON.DS_BackgroundData BackgroundData = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit updates the stored record in place, so the collection already holding it is
                // what SaveJSON writes out.
                BackgroundData = OriginalData;

                if (BackgroundData != null)
                {
                    PopulateDataForSaving(BackgroundData);
                    CS_GlobalData.GlobalDataInstance.BackgroundsData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                BackgroundData = new DS_BackgroundsJSON.DS_BackgroundData();
                PopulateDataForSaving(BackgroundData);
                    
                // Add and Duplicate build a fresh record and append it to the loaded collection
                // before saving.
                CS_GlobalData.GlobalDataInstance.BackgroundsData.BackgroundsJSON.BackgroundData.Add(BackgroundData);
                CS_GlobalData.GlobalDataInstance.BackgroundsData.SaveJSON();
            }

            // Reloads after saving, then reports success with the name taken from the record that
            // was saved.
            CS_GlobalData.GlobalDataInstance.BackgroundsData.LoadJSON();
            Finished?.Invoke(true, BackgroundData.Name);
        }

        /// <summary>
        /// Overwrites all four fields with the editors' stored values and the current SourceID,
        /// which comes from PopulateDisplay or from the source dialog.
        /// </summary>
        protected void PopulateDataForSaving(DS_BackgroundsJSON.DS_BackgroundData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
        }

        #endregion
    }
}
