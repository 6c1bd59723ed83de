/*
 * Edits one entry of the available-sources list in the rules reference data: its name, lookup,
 * display style, description and enabled flag. SetData stores the entry and attaches an input
 * dialog to each text field, and PopulateDisplay copies the entry into the fields and the toggle.
 * SaveData validates the fields and writes them into the entry, or into a new entry appended to
 * the list. It then saves and reloads the rules file and raises Finished with the saved name. No
 * other database is changed when a source is saved.
 */
using SellaTro.Data;

using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using static SellaTro.CS_GlobalCollections;

namespace SellaTro
{
    /// <summary>
    /// Available Sources List Editor Class
    /// </summary>
    /// <remarks>
    /// Handles locking the database and editing data in the Available Sources database.
    /// </remarks>
    public class CS_AvailableSourcesEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Entry passed to SetData. In Edit mode SaveData writes the new values straight into this
        /// same object.
        /// </summary>
        private DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData OriginalData = null;
        private string OriginalName = null;

        [Header("Rule Specific Fields")]

        [SerializeField]
        private CS_EditWithButton NameEditor = null;

        [SerializeField]
        private CS_EditWithButton LookupEditor = null;

        [SerializeField]
        private CS_EditWithButton DisplayStyleEditor = null;

        /// <summary>
        /// Shows the raw display-style text. It is set whenever the style is populated, cleared or
        /// confirmed in its dialog.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI DisplayFormatPreview = null;

        [SerializeField]
        private CS_EditWithButton DescriptionEditor = null;

        [SerializeField]
        private Toggle IsEnabledEditor = null;

        /// <summary>
        /// PopulateDisplay reads OriginalData's fields directly, so this has to run first. The name
        /// and lookup dialogs accept only alphanumeric single-line text.
        /// </summary>
        public void SetData(DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData _TableData)
        {
            //setup the class data object
            OriginalData = _TableData;
            if (OriginalData != null)
            {
                //this allows the names to be different when searching downstream data
                OriginalName = OriginalData.Name;
            }

            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Source Name", NameEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) => { NameEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Alphanumeric, TMPro.TMP_InputField.LineType.SingleLine);
            });

            LookupEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Source Lookup", LookupEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Lookup", () => { }, (x) => { LookupEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Alphanumeric, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // Confirming a new style also updates the preview immediately, so the preview reflects
            // the style before the entry is saved.
            DisplayStyleEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Display Style", DisplayStyleEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Style", () => { }, (x) => 
                { 
                    DisplayStyleEditor.AssignValues(x); 
                    DisplayFormatPreview.text = x; 
                });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // The description dialog is the only one in this editor that allows newlines.
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails DetailText = new ModalPanelDetails("Change Rule Description", DescriptionEditor.GetDisplayText());
                DetailText.Button1Details = new EventButtonDetails("Cancel", () => { });
                DetailText.Button2Details = new EventButtonDetails("Update Description", () => { }, (x) => { DescriptionEditor.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(DetailText, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });
        }

        /// <summary>
        /// Duplicate appends " (Copy)" to the name, but the lookup is copied unchanged, so the
        /// lookup clash check in ValidateData applies to it.
        /// </summary>
        protected override void PopulateDisplay()
        {
            if (EditMode == ENUM_EditMode.Duplicate)
            {
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            }
            else
            {
                NameEditor.AssignValues(OriginalData.Name);
            }

            LookupEditor.AssignValues(OriginalData.Lookup);
            DisplayStyleEditor.AssignValues(OriginalData.DisplayStyle);
            DisplayFormatPreview.text = OriginalData.DisplayStyle;
            IsEnabledEditor.isOn = OriginalData.Enabled;
            DescriptionEditor.AssignValues(OriginalData.Description);
        }

        /// <summary>
        /// Resets the preview to empty and the enabled toggle to off, along with the text fields.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            LookupEditor.Clear();
            DisplayStyleEditor.Clear();
            DisplayFormatPreview.text = "";
            IsEnabledEditor.isOn = false;
            DescriptionEditor.Clear();
        }

        /// <summary>
        /// Empty override: this editor changes no field availability per game set.
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        {
            return;
        }

        /// <summary>
        /// Stops at the first failure, showing one information dialog. A blank name or lookup is
        /// checked first. Name clashes are then found by scanning AvailableSources ignoring case.
        /// For lookup clashes, any non-null result from LookupSource counts as taken.
        /// </summary>
        protected override bool ValidateData()
        {
            //check you've at least entered a name
            if (String.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source Name cannot be blank.", 0f);
                return false;
            }

            //check you've at least entered a lookup
            if (String.IsNullOrEmpty(LookupEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source Lookup cannot be blank.", 0f);
                return false;
            }

            // For Add and Duplicate every existing source counts, including the one being copied.
            if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                //check for a name clash with an existing record
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources[i].Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source name already exists.  Either create a new source or change the existing one.", 0f);
                        return false;
                    }
                }
            }

            //check for a lookup clash on a new record
            if ((EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSource(LookupEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source lookup already exists.  Either create a new rule or change the existing one.", 0f);
                return false;
            }

            if (EditMode == ENUM_EditMode.Edit)
            {
                //check for a name clash that isn't this record
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count; i++)
                {
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources[i].Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase) && (OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase)))
                    {
                        CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source name already exists.  Either create a new source or change the existing one.", 0f);
                        return false;
                    }
                }
            }
            
            //check for a lookup clash if it's being changed on an edit
            if (EditMode == ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSource(LookupEditor.GetDBValue()) != null && (OriginalData != null && !OriginalData.Lookup.Equals(LookupEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase)))
            {
                // Changing the lookup only in case, such as "abc" to "ABC", never reaches this
                // point, because the two are equal ignoring case.
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Source", "Source lookup already exists.  Either create a new rule or change the existing one.", 0f);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns early if validation fails. Edit updates OriginalData in place, while Add and
        /// Duplicate append a new entry to AvailableSources. Either path saves and reloads the
        /// rules file before Finished receives true and the saved name.
        /// </summary>
        protected override void SaveData()
        {
            //validate
            if (!ValidateData()) return;

            //add the data to the list!
            DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData TempData = null;

            //update or add new
            if (EditMode == ENUM_EditMode.Edit)
            {
                TempData = OriginalData;

                if (TempData != null)
                {
                    //update the values
                    PopulateDataForSaving(TempData);

                    //save the file!
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == ENUM_EditMode.Add || EditMode == ENUM_EditMode.Duplicate)
            {
                //create a new record
                TempData = new DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData();

                //update the values
                PopulateDataForSaving(TempData);

                //add the record
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Add(TempData);

                //save the file!
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            //force reload
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            //send the event indicating we are done and pass back the new value
            Finished?.Invoke(true, TempData.Name);
        }

        /// <summary>
        /// Copies the four text fields and the toggle state into the entry. Unlike the ability
        /// editor, no downstream update is made.
        /// </summary>
        protected void PopulateDataForSaving(DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData _UpdateData)
        {
            //update the record
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.Lookup = LookupEditor.GetDBValue();
            _UpdateData.DisplayStyle = DisplayStyleEditor.GetDBValue();
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.Enabled = IsEnabledEditor.isOn;
        }
    }
}
