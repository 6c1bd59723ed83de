/*
 * Drives a race editing form. SetData keeps the record and wires each field button to a modal text
 * dialog, whose confirm callback writes the typed text back into that field. It also wires a
 * source picker that keeps the first chosen source. PopulateDisplay and ClearDisplay fill the
 * fields from the kept record or blank them. ValidateData rejects blank or clashing names.
 * SaveData validates again, copies the field values into the kept record (Edit) or into a new
 * record appended to the global race list (Add or Duplicate), then saves and reloads that list and
 * reports the saved name through Finished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;


using static SellaTro.Data.DS_RacesJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    public class CS_RaceEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record passed to SetData. In Edit mode SaveData writes the form values directly into
        /// this object. In Duplicate mode it only seeds the form.
        /// </summary>
        private DS_RaceData OriginalData = null;

        [Header("Race Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;

        [SerializeField] private CS_EditWithButton AgeEditor = null;
        [SerializeField] private CS_EditWithButton AbilityScoreIncreaseEditor = null;
        [SerializeField] private CS_EditWithButton AlignmentEditor = null;
        [SerializeField] private CS_EditWithButton SizeEditor = null;
        [SerializeField] private CS_EditWithButton SpeedEditor = null;
        [SerializeField] private CS_EditWithButton LanguagesEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        /// <summary>
        /// Only stores the record and registers click handlers; it does not fill the fields.
        /// PopulateDisplay reads OriginalData later, so this has to be called before the form is
        /// populated.
        /// </summary>
        public void SetData(DS_RaceData _TableData)
        {
            OriginalData = _TableData;

            // Every text field button follows one pattern. The dialog opens seeded with the
            // field's current display text, and Cancel does nothing. The confirm button's string
            // callback receives the typed text and hands it to AssignValues, so a field changes
            // only when the user confirms.
            NameEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Name", NameEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Name", delegate { }, delegate (string x) { NameEditor.AssignValues(x); });

                // The name dialog omits the content type and line type arguments that every other
                // field here passes, so it runs with GetInput's defaults.
                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true);
            });

            AbilityScoreIncreaseEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Ability Score Increase Details", AbilityScoreIncreaseEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update", delegate { }, delegate (string x) { AbilityScoreIncreaseEditor.AssignValues(x); });

                // MultiLineNewline makes Enter insert a line break instead of submitting, which
                // these free-text fields rely on for multi-line entries.
                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            AgeEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Age Details", AgeEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Age", delegate { }, delegate (string x) { AgeEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            AlignmentEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Alignment", AlignmentEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Alignment", delegate { }, delegate (string x) { AlignmentEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SizeEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Size Details", SizeEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Size", delegate { }, delegate (string x) { SizeEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            SpeedEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Speed Details", SpeedEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Speed", delegate { }, delegate (string x) { SpeedEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            LanguagesEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Languages", LanguagesEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Languages", delegate { }, delegate (string x) { LanguagesEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change Race Description", DescriptionEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Description", delegate { }, delegate (string x) { DescriptionEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // The source picker returns a list, and only its first entry is used. That entry sets
            // both the visible label and SourceID. An empty list leaves the current source as it
            // was.
            SourceButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>> NEW_PANEL =
                    new("Source Compendium", "Source Compendium");
                NEW_PANEL.Button1Details =
                    new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferenceSourceLookupData> x) { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails<UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferenceSourceLookupData> _Source)
                    {
                        if (_Source.Count > 0)
                        {
                            SourceText.text = _Source[0].DisplayStyle;
                            SourceID = _Source[0].Lookup;
                        }
                    });

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(NEW_PANEL, false);
            });
        }

        /// <summary>
        /// Fills the form from OriginalData. The stored source ID is turned into display text
        /// through the global rules reference data.
        /// </summary>
        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Duplicate mode appends " (Copy)" to the seeded name, so Elf starts out as Elf
            // (Copy). That gives the new record a different name for the Add/Duplicate clash check
            // in ValidateData.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);

            AbilityScoreIncreaseEditor.AssignValues(OriginalData.AbilityScoreIncrease);
            AgeEditor.AssignValues(OriginalData.Age);
            AlignmentEditor.AssignValues(OriginalData.Alignment);
            SizeEditor.AssignValues(OriginalData.Size);
            SpeedEditor.AssignValues(OriginalData.Speed);
            LanguagesEditor.AssignValues(OriginalData.Languages);
            // The description field is backed by the record's Note property, matching the mapping
            // in PopulateDataForSaving.
            DescriptionEditor.AssignValues(OriginalData.Note);
        }

        /// <summary>
        /// Resets every field for a new entry. The source label shows whatever GetSourceDisplay
        /// returns for null, while SourceID is set to an empty string.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";

            AbilityScoreIncreaseEditor.Clear();
            AgeEditor.Clear();
            AlignmentEditor.Clear();
            SizeEditor.Clear();
            SpeedEditor.Clear();
            LanguagesEditor.Clear();
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Checks run in order. The first failure shows an information box and returns false, so
        /// the user sees one message at a time. True lets SaveData write.
        /// </summary>
        protected override bool ValidateData()
        {
            // The check uses the field's stored value (GetDBValue), not its display text, which is
            // the same value PopulateDataForSaving later writes.
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Race", "Race Name cannot be blank.");
                return false;
            }

            // A new record (Add or Duplicate) is rejected whenever GetRace finds any race for the
            // entered name.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) &&
                CS_GlobalData.GlobalDataInstance.RaceListData.GetRace(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Race", "Race name already exists.  Either create a new race or change the existing one.");
                return false;
            }

            // In Edit mode a found race blocks saving only if the entered name differs from the
            // original name, ignoring case. For example, renaming Elf to ELF passes, while
            // renaming Elf to Dwarf fails when Dwarf exists. If OriginalData is null this check is
            // skipped.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit &&
                CS_GlobalData.GlobalDataInstance.RaceListData.GetRace(NameEditor.GetDBValue()) != null &&
                OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Race", "Race name already exists.  Either create a new race or change the existing one.");
                return false;
            }
                
            return true;
        }

        protected override void SaveData()
        {
            // Validation is repeated here, so a rejected form returns before anything is written
            // or reloaded and Finished is not raised.
            if (ValidateData() == false) return;

            DS_RaceData NEW_DATA = null;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Edit writes into the existing record object, so nothing is added to the list
                // before SaveJSON.
                NEW_DATA = OriginalData;

                if (NEW_DATA != null)
                {
                    PopulateDataForSaving(NEW_DATA);
                    CS_GlobalData.GlobalDataInstance.RaceListData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Add and Duplicate build a fresh record and append it to the in-memory race list
                // before SaveJSON, so the write includes it.
                NEW_DATA = new DS_RaceData();
                PopulateDataForSaving(NEW_DATA);
                CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.Add(NEW_DATA);
                CS_GlobalData.GlobalDataInstance.RaceListData.SaveJSON();
            }
            

            // LoadJSON runs after either branch, refreshing the global race list once the write
            // has happened.
            CS_GlobalData.GlobalDataInstance.RaceListData.LoadJSON();

            // Finished is invoked with ?. so the editor works without a subscriber. It passes true
            // and the saved record's name.
            Finished?.Invoke(true, NEW_DATA.Name);
        }

        /// <summary>
        /// Copies each field's stored value, not its display text, onto the given record. SaveData
        /// calls it for both the existing record (Edit) and a new one (Add or Duplicate).
        /// </summary>
        protected void PopulateDataForSaving(DS_RaceData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.AbilityScoreIncrease = AbilityScoreIncreaseEditor.GetDBValue();
            _UpdateData.Age = AgeEditor.GetDBValue();
            _UpdateData.Alignment = AlignmentEditor.GetDBValue();
            _UpdateData.Size = SizeEditor.GetDBValue();
            _UpdateData.Speed = SpeedEditor.GetDBValue();
            _UpdateData.Languages = LanguagesEditor.GetDBValue();
            _UpdateData.Note = DescriptionEditor.GetDBValue();
        }
    }
}
