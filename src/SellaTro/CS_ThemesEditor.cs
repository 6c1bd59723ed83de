/*
 * Adds, duplicates and edits entries in the rules reference RollsSpecial list: name, source,
 * value, description and action script. SetData records the entry and wires dialogs that write
 * results into the editors or the inherited source fields. SaveData validates, then either updates
 * the entry in place (Edit) or appends a new one (Add or Duplicate), saves, reloads the rules data
 * from disk and reports the saved name through Finished. In Edit mode a rename is also carried
 * into every RollsMain group's SpecialRolls list, which refers to special rolls by name.
 */
namespace SellaTro
{

    /// <summary>
    /// Provides display of attribute
    /// </summary>
    public class CS_ThemesEditor : BC_CompendiumDataEditor
    {
        // STORED DATA

        private SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup OriginalData = null;
        /// <summary>
        /// Captured in SetData before any edit. In Edit mode PopulateDataForSaving writes into
        /// OriginalData itself, so OriginalData.Name already holds the new name when the rename
        /// sweep runs, and this copy keeps the old one.
        /// </summary>
        private string OriginalName = null;


        // CLASS VARIABLES


        // PRESENTATION


        [UnityEngine.Header("Rule Specific Fields")]
        [UnityEngine.SerializeField] private CS_EditWithButton NameEditor = null;
        /// <summary>
        /// Any text is accepted here; ValidateData only rejects a blank value.
        /// </summary>
        [UnityEngine.SerializeField] private CS_EditWithButton ValueEditor = null;
        [UnityEngine.SerializeField] private CS_EditWithButton DescriptionEditor = null;
        /// <summary>
        /// Filled and saved like the other editors, but SetData wires no input dialog to it.
        /// </summary>
        [UnityEngine.SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        // BUILD DISPLAYS --------------------------------------------------

        /// <summary>
        /// Opens the modal dialog
        /// </summary>
        /// <param name="_TableData">Any data only needed when creating a modal from a table</param>
        public void SetData(SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _TableData)
        {
            // OriginalData may be null, and then OriginalName stays null.
            OriginalData = _TableData;
            if (OriginalData != null)
                OriginalName = OriginalData.Name;

            // SETUP BUTTONS
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Rule Name", NameEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Name", () => { }, (string x) => { NameEditor.AssignValues(x); });
                // Standard single-line input, so the name is taken as typed without capitalization
                // changes.
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Rule Description", DescriptionEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Description", () => { }, (string x) => { DescriptionEditor.AssignValues(x); });
                // MultiLineNewline lets the user enter line breaks in the description, unlike the
                // other dialogs here.
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.MultiLineNewline);
            });

            ValueEditor.InputFieldButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails newDetails = new SellaTro.ModalPanelDetails("Change Rule Value", ValueEditor.GetDisplayText());
                newDetails.Button1Details = new SellaTro.EventButtonDetails("Cancel", () => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails("Update Value", () => { }, (string x) => { ValueEditor.AssignValues(x); });
                // Typed as free text, so a value like "2d6+1" is stored as the string entered.
                CS_DialogModule.DialogController.GetInput(newDetails, true, TMPro.TMP_InputField.ContentType.Standard, TMPro.TMP_InputField.LineType.SingleLine);
            });

            // SourceButton, SourceText and SourceID come from the base class. This dialog sets
            // them directly, and PopulateDataForSaving later reads SourceID.
            SourceButton.onClick.AddListener(() =>
            {
                SellaTro.ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> newDetails =
                    new SellaTro.ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>
                    ("Source Compendium", "Source Compendium");
                newDetails.Button1Details = new SellaTro.EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close",
                    (System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) => { });
                newDetails.Button2Details = new SellaTro.EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source",
                    (System.Collections.Generic.List<SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) =>
                    {
                        // Only the first selected source is used. An empty list leaves the current
                        // source and its display unchanged.
                        if (_Source.Count > 0)
                        {
                            SourceText.text = _Source[0].DisplayStyle;
                            // The Lookup value is what gets saved, while DisplayStyle is only
                            // shown.
                            SourceID = _Source[0].Lookup;
                        }
                    }
                    );
                SellaTro.CS_DialogGameModule.DialogController.SourceMultiSelectDialog(newDetails, false);
            }
            );
        }

        /// <summary>
        /// Populate display with data from the diplay model
        /// </summary>
        protected override void PopulateDisplay()
        {
            // SourceID is set along with the display text so saving without reselecting a source
            // keeps the existing one.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;
            // For example, "Backstab" becomes "Backstab (Copy)", so a duplicate does not fail the
            // name-exists check unless that name is also taken.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);
            ValueEditor.AssignValues(OriginalData.Value);
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);
        }

        /// <summary>
        /// Clear display
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            // Passing null gives the display text for no source, matching the empty SourceID set
            // next.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            ValueEditor.Clear();
            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();
        }

        /// <summary>
        /// This typically will disable GameSet and Source options
        /// that are not a part of the standard game set.
        /// IMPORTANT NOTE: DON'T CALL BASE METHOD
        /// </summary>
        protected override void SetWhatIsAvailableForThisGameSet()
        { }

        /// <summary>
        /// Validate controls
        /// </summary>
        protected override bool ValidateData()
        {
            // Checks run in order and stop at the first failure, each showing one information box.
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule Name cannot be blank.");
                return false;
            }

            // In Add and Duplicate modes any existing special roll found under the new name blocks
            // the save.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSpecialRoll(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                return false;
            }

            // In Edit mode a found name blocks only when it differs, ignoring case, from the
            // rule's original name. Keeping the name or changing only its case ("fireball" to
            // "Fireball") passes. OriginalData.Name still holds the old name here because nothing
            // has been written yet.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSpecialRoll(NameEditor.GetDBValue()) != null && OriginalData != null
                && !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.CurrentCultureIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Rule", "Rule name already exists.  Either create a new rule or change the existing one.");
                return false;
            }

            // A blank value is rejected even when the name is valid.
            if (string.IsNullOrEmpty(ValueEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Value", "Rule Value cannot be blank.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Save data from here
        /// </summary>
        protected override void SaveData()
        {
            // VALIDATE DATA
            if (!ValidateData())
                return;

            // UPDATE/SAVE
            SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup newNameData = null;
            // Edit mutates OriginalData in place. Because it is the same object held in the rules
            // data, saving writes the change without re-adding it.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                newNameData = OriginalData;
                if (newNameData != null)
                {
                    // SAVE
                    PopulateDataForSaving(newNameData);
                    // SAVE TO DISK
                    CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Add and Duplicate always create a new entry, so the duplicated source entry is
                // left untouched.
                newNameData = new SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup();
                PopulateDataForSaving(newNameData);
                // Appended before SaveJSON so the new entry is written out. The LoadJSON that
                // follows then replaces the in-memory data with what is on disk.
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Add(newNameData);
                // SAVE TO DISK
                CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
            }

            // REBUILD DATA
            CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

            // CALL DELEGATES
            Finished?.Invoke(true, newNameData.Name);
        }

        /// <summary>
        /// Populate data for saving.
        /// </summary>
        /// <param name="_UpdateData">Update data or new data</param>
        protected void PopulateDataForSaving(SellaTro.Data.DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _UpdateData)
        {
            // Editor values and the current SourceID overwrite every editable field of the target
            // entry.
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Value = ValueEditor.GetDBValue();
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();

            // UPDATE GROUPS COLLECTION IF NAME CHANGED .  There's no other way to update those groups.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && OriginalData != null && OriginalName != _UpdateData.Name)
            {
                // UPDATE LOCAL
                for (int j = 0; j < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count; j++)
                {
                    // Runs only in Edit mode when the name changed from OriginalName. It walks
                    // each RollsMain group's SpecialRolls, so renaming "Crit" to "Critical" turns
                    // "Crit" into "Critical" in every group that lists it.
                    for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls.Count; i++)
                    {
                        // String == is an exact, case-sensitive match, and the rename test uses !=
                        // as well, so a case-only rename also updates the groups.
                        if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls[i] == OriginalName)
                        {
                            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[j].SpecialRolls[i] = _UpdateData.Name;
                            // Stops after the first match in each group, then moves on to the next
                            // group.
                            break;
                        }
                    }
                }
            }
        }
    }
}
