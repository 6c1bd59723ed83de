/*
 * Edits one spell record through a form of text fields, drop-downs and numeric pickers, then
 * checks the result and writes it back into the global spell list. SetData must run first. It
 * stores the record, fills every drop-down's option and value lists, and wires each field's button
 * to an input dialog whose confirm callback writes into that field. PopulateDisplay then copies
 * the record into the form, or ClearDisplay blanks it. SaveData checks the form with ValidateData,
 * copies it into a record through PopulateDataForSaving, saves and reloads the list, and reports
 * through Finished. The area-of-effect type choice decides whether the other area fields can be
 * edited.
 */
using static SellaTro.Data.DS_SpellsJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace SellaTro
{
    /// <summary>
    /// Relies on BC_CompendiumDataEditor for EditMode, the source controls SourceButton, SourceText
    /// and SourceID, and the Finished callback, and overrides its display, validation and save
    /// steps.
    /// </summary>
    public class CS_SpellEditor : BC_CompendiumDataEditor
    {
        //------------------------------------------------------------------------------------------------------------------------------------
        // Variables

        private DS_SpellData OriginalData = null;

        /// <summary>
        /// Text fields open a dialog from their button and keep both a display text and a stored
        /// value. Drop-downs map each visible option index to a stored string or int through the
        /// lists given to SetUpDropdown in SetData.
        /// </summary>
        [Header("Spell Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew TypeEditor = null;
        /// <summary>
        /// Ritual is stored as an int: "No Ritual" maps to 0 and "Is Ritual" to 1, so the record
        /// value and the option index happen to match.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew RitualEditor = null;
        [SerializeField] private CS_EditWithButton CastTimeEditor = null;
        [SerializeField] private CS_EditWithButton DurationEditor = null;
        [SerializeField] private CS_EditWithButton ComponentEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew ConcentrationEditor = null;
        [SerializeField] private CS_EditWithButton RangeEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton HigherLevelEditor = null;

        /// <summary>
        /// The selected index here drives SetAreaOfEffectType, which enables or disables the seven
        /// area fields below it and can reset their values.
        /// </summary>
        [SerializeField] private CS_DropDownWithButtonNew AreaOfEffectTypeDropDown = null;
        [SerializeField] private CS_EditWithButton AOETargetsEditor = null;
        [SerializeField] private CS_EditWithButton AOERangeEditor = null;
        [SerializeField] private CS_EditWithButton AOESizeXEditor = null;
        [SerializeField] private CS_EditWithButton AOESizeYEditor = null;
        [SerializeField] private CS_EditWithButton AOESizeZEditor = null;
        [SerializeField] private CS_DropDownWithButtonNew AOERayTypeDropDown = null;
        [SerializeField] private CS_DropDownWithButtonNew AOEEffectTypeDropDown = null;

        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        //------------------------------------------------------------------------------------------------------------------------------------
        // Functions

        // Call this as soon as the data is loaded
        public void SetData(DS_SpellData _TableData)
        {
            // Stored before any listener is added, so PopulateDisplay, which reads it, can run
            // once SetData has returned.
            OriginalData = _TableData;

            // Name
            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                // Each free-text field follows this pattern. The dialog opens with the field's
                // current text and Cancel leaves the field unchanged. The second button's string
                // callback receives the typed text and assigns it to the field.
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Spell Name", NameEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Name", () => { }, (string x) => { NameEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel);
            });

            // Type
            TypeEditor.SetUpDropdown(
                _OptionText: CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Select(_SpellTypes => _SpellTypes.Name).Prepend("No Spell Type").ToList(),
                _StringList: CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Select(_SpellTypes => _SpellTypes.Name).Prepend("").ToList());

            // Ritual
            RitualEditor.SetUpDropdown(
                _OptionText: new List<string> { "No Ritual", "Is Ritual" },
                _DropDownValues: new List<int> { 0, 1 });

            // Cast Time
            CastTimeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Cast Time", CastTimeEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Time", () => { }, (string x) => { CastTimeEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel);
            });

            // Duration
            DurationEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Duration", DurationEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Duration", () => { }, (string x) => { DurationEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel);
            });

            // Instantaneous
            DurationEditor.AdditionalButton.onClick.AddListener(() =>
            {
                // The duration field's second button sets this fixed text directly without opening
                // a dialog.
                DurationEditor.AssignValues("Instantaneous");
            });

            // Component
            ComponentEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Components", ComponentEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Components", () => { }, (string x) => { ComponentEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel);
            });

            // Concentration
            ConcentrationEditor.SetUpDropdown(
                _OptionText: new List<string> { "No Concentration", "Requires Concentration" },
                _DropDownValues: new List<int> { 0, 1 });

            // Range
            RangeEditor.SetTitleText(string.Format("Range ({0}):", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]));
            RangeEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Range", RangeEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Range", () => { }, (string x) => { RangeEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel);
            });

            // Details
            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Spell Description", DescriptionEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update Description", () => { }, (string x) => { DescriptionEditor.AssignValues(x); });

                // The description and higher-level dialogs pass multi-line options so Enter
                // inserts a newline in the text. The other text dialogs call GetInput with only
                // the panel.
                CS_DialogModule.DialogController.GetInput(ModalPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // High Level
            HigherLevelEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails ModalPanel = new ModalPanelDetails("Change Higher Level Details", HigherLevelEditor.GetDisplayText());
                ModalPanel.Button1Details = new EventButtonDetails("Cancel", () => { });
                ModalPanel.Button2Details = new EventButtonDetails("Update HL Details", () => { }, (string x) => { HigherLevelEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(ModalPanel, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Area of Effect
            AreaOfEffectTypeDropDown.SetUpDropdown(
                _OptionText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.Detail).Prepend("No Area of Effect").ToList(),
                _DropDownValues: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOETypes.Select(_AOETypes => _AOETypes.ID).Prepend(0).ToList());
            
            // The listener receives the drop-down index, not the stored area ID. Index 0 is the
            // prepended "No Area of Effect" entry, whose value is also 0, so SetAreaOfEffectType
            // can test the index alone.
            AreaOfEffectTypeDropDown.DropDownField.onValueChanged.AddListener((int _Index) =>
                {
                    SetAreaOfEffectType(_Index);
                });                

            AOETargetsEditor.InputFieldButton.onClick.AddListener(() =>
                {
                    // Every numeric area field follows this pattern. A quick integer dialog starts
                    // at the field's current stored integer, and its OK callback writes the chosen
                    // number back as text.
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "How many targets can this enhancement have?");
                    ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>(
                        "OK",
                        (int _PlayerCount) =>
                        {
                            AOETargetsEditor.AssignValues(_PlayerCount.ToString());
                        });

                    // The 0 to 500 bound applies to targets, range and all three size axes alike.
                    // It is enforced only in this dialog, because PopulateDisplay assigns loaded
                    // values as text directly.
                    CS_DialogModule.DialogController.GetQuickInt(ModalPanel, 0, 500, AOETargetsEditor.GetDBValueInt());
                });

            // Uses the same rules reference entry as the spell range title, so both range labels
            // show the same bracketed text.
            AOERangeEditor.SetTitleText(string.Format("Range ({0}):", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[28]));
            AOERangeEditor.InputFieldButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What is the range of this enhancement?");
                    ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>(
                        "OK",
                        (int _PlayerCount) =>
                        {
                            AOERangeEditor.AssignValues(_PlayerCount.ToString());
                        });

                    CS_DialogModule.DialogController.GetQuickInt(ModalPanel, 0, 500, AOERangeEditor.GetDBValueInt());
                });

            AOESizeXEditor.InputFieldButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What is the width (X) of this enhancement?");
                    ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>(
                        "OK",
                        (int _PlayerCount) =>
                        {
                            AOESizeXEditor.AssignValues(_PlayerCount.ToString());
                        });

                    CS_DialogModule.DialogController.GetQuickInt(ModalPanel, 0, 500, AOESizeXEditor.GetDBValueInt());
                });

            AOESizeYEditor.InputFieldButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What is the length (Y) of this enhancement?");
                    ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>(
                        "OK",
                        (int _PlayerCount) =>
                        {
                            AOESizeYEditor.AssignValues(_PlayerCount.ToString());
                        });

                    CS_DialogModule.DialogController.GetQuickInt(ModalPanel, 0, 500, AOESizeYEditor.GetDBValueInt());
                });

            AOESizeZEditor.InputFieldButton.onClick.AddListener(() =>
                {
                    ModalPanelDetails<UnityEngine.Events.UnityAction<int>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What is the height (Z) of this enhancement?");
                    ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>(
                        "OK",
                        (int _PlayerCount) =>
                        {
                            AOESizeZEditor.AssignValues(_PlayerCount.ToString());
                        });

                    CS_DialogModule.DialogController.GetQuickInt(ModalPanel, 0, 500, AOESizeZEditor.GetDBValueInt());
                });

            // Ray and effect drop-downs follow the area type pattern. Each visible detail text is
            // paired with its record ID, and a leading entry with value 0 stands for none.
            AOERayTypeDropDown.SetUpDropdown(
                _OptionText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.Detail).Prepend("No Ray").ToList(),
                _DropDownValues: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOERays.Select(_AOERays => _AOERays.ID).Prepend(0).ToList());

            AOEEffectTypeDropDown.SetUpDropdown(
                _OptionText: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.Detail).Prepend("No Effect").ToList(),
                _DropDownValues: CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AOEEffects.Select(_AOEEffects => _AOEEffects.ID).Prepend(0).ToList());

            // Source
            SourceButton.onClick.AddListener(() =>
            {
                // The source dialog returns a list of chosen sources. Only the first entry is
                // used, and an empty list leaves the current source text and ID as they were.
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferenceSourceLookupData>>> ModalPanel = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                ModalPanel.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Close", (List<DS_RulesReferenceSourceLookupData> x) => { });
                ModalPanel.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferenceSourceLookupData>>>("Save Source", (List<DS_RulesReferenceSourceLookupData> _Source) => {
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(ModalPanel, false);
            });
        }

        /// <summary>
        /// Copies OriginalData into the form. It needs SetData to have run, because GetIndex looks
        /// values up in the option lists built there.
        /// </summary>
        protected override void PopulateDisplay()
        {
            // The display text comes from the rules reference lookup for the stored ID. The ID
            // itself is kept in SourceID, so saving writes it back unchanged unless the source
            // dialog replaces it.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            // Duplicate appends " (Copy)" so the name differs from the original and passes the
            // duplicate-name check in ValidateData, unless a spell with that copied name already
            // exists. For example, "Shield" becomes "Shield (Copy)".
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else
                NameEditor.AssignValues(OriginalData.Name);

            // GetIndex turns a stored value back into an option index. An empty stored type
            // matches the prepended "" value and shows index 0, "No Spell Type".
            TypeEditor.DropDownField.value = TypeEditor.GetIndex(OriginalData.Type);
            RitualEditor.DropDownField.value = RitualEditor.GetIndex(OriginalData.Ritual);
            CastTimeEditor.AssignValues(OriginalData.CastTime);
            DurationEditor.AssignValues(OriginalData.Duration);
            ComponentEditor.AssignValues(OriginalData.Components);
            // Concentration is a bool in the record but the drop-down holds ints, so true maps to
            // value 1 and false to 0 before the index lookup.
            ConcentrationEditor.DropDownField.value = ConcentrationEditor.GetIndex((OriginalData.Concentration == true) ? 1 : 0);

            RangeEditor.AssignValues(OriginalData.Range);

            DescriptionEditor.AssignValues(OriginalData.Details);
            HigherLevelEditor.AssignValues(OriginalData.HigherLevel);

            // The type is loaded first and the other area values after it, so the explicit call at
            // the end applies the enable state once every area field holds its loaded value.
            AreaOfEffectTypeDropDown.DropDownField.value = AreaOfEffectTypeDropDown.GetIndex(OriginalData.AOE.Type);
            AOETargetsEditor.AssignValues(OriginalData.AOE.Targets.ToString());
            AOERangeEditor.AssignValues(OriginalData.AOE.Range.ToString());
            AOESizeXEditor.AssignValues(OriginalData.AOE.Size.x.ToString());
            AOESizeYEditor.AssignValues(OriginalData.AOE.Size.y.ToString());
            AOESizeZEditor.AssignValues(OriginalData.AOE.Size.z.ToString());
            AOERayTypeDropDown.DropDownField.value = AOERayTypeDropDown.GetIndex(OriginalData.AOE.Ray);
            AOEEffectTypeDropDown.DropDownField.value = AOEEffectTypeDropDown.GetIndex(OriginalData.AOE.Effect);

            // When the type index is 0, this call also resets every other area field to zero and
            // sets ray and effect to their "none" entries. Stored area values on a record without
            // an area type are therefore shown, and later saved, as zeros.
            SetAreaOfEffectType(AreaOfEffectTypeDropDown.DropDownField.value);
        }

        /// <summary>
        /// Returns the form to the blank state used when adding. Text fields are emptied, the
        /// source shows the null lookup, every drop-down goes to index 0 (its leading "no" option),
        /// and the numeric area fields read "0".
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            TypeEditor.DropDownField.value = 0;
            RitualEditor.DropDownField.value = 0;
            CastTimeEditor.Clear();
            DurationEditor.Clear();
            ComponentEditor.Clear();
            ConcentrationEditor.DropDownField.value = 0;
            RangeEditor.Clear();
            DescriptionEditor.Clear();
            HigherLevelEditor.Clear();
            // Area type index 0 means no area of effect. The area fields are set to "0" directly
            // below rather than through SetAreaOfEffectType.
            AreaOfEffectTypeDropDown.DropDownField.value = 0;
            AOETargetsEditor.AssignValues("0");
            AOERangeEditor.AssignValues("0");
            AOESizeXEditor.AssignValues("0");
            AOESizeYEditor.AssignValues("0");
            AOESizeZEditor.AssignValues("0");
            AOERayTypeDropDown.DropDownField.value = 0;
            AOEEffectTypeDropDown.DropDownField.value = 0;

            ActionScriptEditor.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
            
        }

        /// <summary>
        /// Checks only the name. On the first failure it shows a message and returns false, so
        /// callers just stop.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Spell", "Spell Name cannot be blank.", 0f);
                return false;
            }

            // In Add and Duplicate modes, any spell already found under the entered name blocks
            // the save.
            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
                && CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Spell", "Spell name already exists.  Either create a new spell or change the existing one.", 0f);
                return false;
            }

            // In Edit mode, a found name is rejected only when it differs from the record's own
            // name ignoring case. Keeping the name, or changing only its letter case such as
            // "shield" to "Shield", still passes.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit
                && CS_GlobalData.GlobalDataInstance.SpellListData.GetSpell(NameEditor.GetDBValue()) != null
                && OriginalData != null
                && !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid Spell", "Spell name already exists.  Either create a new spell or change the existing one.", 0f);
                return false;
            }

            return true;
        }

        protected override void SaveData()
        {
            // Validation runs again here, so SaveData stays guarded even when called directly. On
            // failure the message has already been shown, and nothing is saved or reloaded.
            if (!ValidateData())
                return;

            DS_SpellData SpellData = null;
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                // Editing writes into the object given to SetData instead of creating a new one,
                // then saves the whole spell list.
                SpellData = OriginalData;
                if (SpellData != null)
                {
                    PopulateDataForSaving(SpellData);

                    // Write the updated data to the JSON file
                    CS_GlobalData.GlobalDataInstance.SpellListData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                // Add and Duplicate build a fresh record and append it to the list before saving,
                // so duplicating leaves the source record untouched.
                SpellData = new DS_SpellData();
                PopulateDataForSaving(SpellData);

                // Assign the data to the collection
                CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Add(SpellData);

                // Write the updated data to the JSON file
                CS_GlobalData.GlobalDataInstance.SpellListData.SaveJSON();
            }

            // Reload the data for compendium so new or updated item shows up
            CS_GlobalData.GlobalDataInstance.SpellListData.LoadJSON();
            // Runs after the list has been reloaded from JSON, reporting success together with the
            // name just saved.
            Finished?.Invoke(true, SpellData.Name);
        }

        /// <summary>
        /// Mirrors PopulateDisplay. Each text field gives its stored value, and each drop-down's
        /// selected index is mapped back through the value list built in SetData.
        /// </summary>
        protected void PopulateDataForSaving(DS_SpellData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            // Index 0 maps to the prepended empty string, so "No Spell Type" saves an empty type.
            // Index n maps to the name of school n minus one.
            _UpdateData.Type = TypeEditor.GetStringValueByIndex(TypeEditor.DropDownField.value);
            _UpdateData.Ritual = RitualEditor.GetIntValueByIndex(RitualEditor.DropDownField.value);
            _UpdateData.CastTime = CastTimeEditor.GetDBValue();
            _UpdateData.Duration = DurationEditor.GetDBValue();
            _UpdateData.Components = ComponentEditor.GetDBValue();
            // Value 1 becomes true and anything else false, reversing the mapping used when
            // loading.
            _UpdateData.Concentration = (ConcentrationEditor.GetIntValueByIndex(ConcentrationEditor.DropDownField.value) == 1) ? true : false;
            _UpdateData.Range = RangeEditor.GetDBValue();
            _UpdateData.Details = DescriptionEditor.GetDBValue();
            _UpdateData.HigherLevel = HigherLevelEditor.GetDBValue();
            // Stores the area ID taken from the value list, not the drop-down index.
            _UpdateData.AOE.Type = AreaOfEffectTypeDropDown.GetIntValueByIndex(AreaOfEffectTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Targets = AOETargetsEditor.GetDBValueInt();
            _UpdateData.AOE.Range = AOERangeEditor.GetDBValueInt();
            _UpdateData.AOE.Size.x = AOESizeXEditor.GetDBValueInt();
            _UpdateData.AOE.Size.y = AOESizeYEditor.GetDBValueInt();
            _UpdateData.AOE.Size.z = AOESizeZEditor.GetDBValueInt();
            // For example, if the ray list held IDs 3 and 7, the values would be 0, 3 and 7. Index
            // 2 would then save 7, and index 0 would save 0.
            _UpdateData.AOE.Ray = AOERayTypeDropDown.GetIntValueByIndex(AOERayTypeDropDown.DropDownField.value);
            _UpdateData.AOE.Effect = AOEEffectTypeDropDown.GetIntValueByIndex(AOEEffectTypeDropDown.DropDownField.value);
        }

        /// <summary>
        /// Takes a drop-down index, and any index at or below 0 counts as no area of effect.
        /// </summary>
        private void SetAreaOfEffectType(int _Index)
        {
            if (_Index <= 0)    // No Area of Effect
            {
                // The area fields are disabled and then zeroed, so a record with no area type
                // saves no leftover targets, range, sizes, ray or effect.
                AOETargetsEditor.SetEnabled(false, true);
                AOERangeEditor.SetEnabled(false, true);
                AOESizeXEditor.SetEnabled(false, true);
                AOESizeYEditor.SetEnabled(false, true);
                AOESizeZEditor.SetEnabled(false, true);
                AOERayTypeDropDown.SetEnabled(false, true);
                AOEEffectTypeDropDown.SetEnabled(false, true);

                AOETargetsEditor.AssignValues("0");
                AOERangeEditor.AssignValues("0");
                AOESizeXEditor.AssignValues("0");
                AOESizeYEditor.AssignValues("0");
                AOESizeZEditor.AssignValues("0");
                AOERayTypeDropDown.DropDownField.value = 0;
                AOEEffectTypeDropDown.DropDownField.value = 0;
            }
            else                // Areas of Effect valid.
            {
                // Choosing a real type only re-enables the fields and keeps their current values.
                // After switching from none, they stay at zero until edited.
                AOETargetsEditor.SetEnabled(true, true);
                AOERangeEditor.SetEnabled(true, true);
                AOESizeXEditor.SetEnabled(true, true);
                AOESizeYEditor.SetEnabled(true, true);
                AOESizeZEditor.SetEnabled(true, true);
                AOERayTypeDropDown.SetEnabled(true, true);
                AOEEffectTypeDropDown.SetEnabled(true, true);
            }
        }
    }
}
