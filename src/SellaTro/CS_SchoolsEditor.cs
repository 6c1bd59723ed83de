/*
 * Drives a school editing form in the same way as the race editor. SetData keeps the record and
 * wires the name, description and action script buttons to modal text dialogs, the source button
 * to a source picker, and the list's add button to a class picker. PopulateDisplay fills the
 * fields and builds the class list by joining the record's class names with the global class data,
 * and ClearDisplay blanks everything. SaveData validates, writes into the kept record (Edit) or
 * appends a new one (Add or Duplicate), saves and reloads the school list, then reports the name
 * through Finished.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Linq;


using static SellaTro.Data.DS_SchoolsJSON;
using static SellaTro.Data.DS_ClassesJSON;
using static SellaTro.Data.DS_RulesReferencesJSON;

namespace SellaTro
{
    public class CS_SchoolsEditor : BC_CompendiumDataEditor
    {
        /// <summary>
        /// Record passed to SetData. Edit mode saves into this same object, while Duplicate only
        /// reads from it to seed the form.
        /// </summary>
        private DS_SchoolsData OriginalData = null;

        [Header("School Specific Fields")]
        [SerializeField] private CS_EditWithButton NameEditor = null;

        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;
        /// <summary>
        /// Holds the school's classes. Item IDs are class names, and GetIDs returns them both to
        /// preselect the picker and to save with the record.
        /// </summary>
        [SerializeField] private CS_ListScroller ClassesScrollList = null;

        /// <summary>
        /// Registers click handlers only. PopulateDisplay reads OriginalData afterwards, so this
        /// has to be called first.
        /// </summary>
        public void SetData(DS_SchoolsData _TableData)
        {
            OriginalData = _TableData;

            // Each text field uses the same dialog pattern. It is seeded with the current display
            // text, Cancel does nothing, and confirm passes the typed string to AssignValues.
            NameEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change School Name", NameEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Name", delegate { }, delegate (string x) { NameEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change School Description", DescriptionEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Description", delegate { }, delegate (string x) { DescriptionEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Unlike the race form, the action script here has its own dialog and is saved with
            // the record.
            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails NEW_PANEL =
                    new ModalPanelDetails("Change School Action Script", ActionScriptEditor.GetDisplayText());
                NEW_PANEL.Button1Details =
                    new EventButtonDetails("Cancel", delegate { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails("Update Action Script", delegate { }, delegate (string x) { ActionScriptEditor.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput
                    (NEW_PANEL, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Only the first returned source is kept, setting both label and SourceID. An empty
            // selection leaves the current source unchanged.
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

            // The IDs already in the list are read when the button is clicked and passed to the
            // class picker as its last argument.
            ClassesScrollList.AddButton.onClick.AddListener(delegate
            {
                List<string> CURRENT_ITEMS = ClassesScrollList.GetIDs();
                
                ModalPanelDetails<UnityAction<List<DS_ClassData>>> NEW_PANEL =
                    new("Class Compendium", "Class Compendium");
                NEW_PANEL.Button1Details =
                    new EventButtonDetails<UnityAction<List<DS_ClassData>>>("Cancel", delegate (List<DS_ClassData> _) { });
                NEW_PANEL.Button2Details =
                    new EventButtonDetails<UnityAction<List<DS_ClassData>>>("Select Class", delegate (List<DS_ClassData> _ClassList) 
                    {
                        // Confirming replaces the whole list with the returned selection instead
                        // of merging. Classes absent from that selection are removed, and an empty
                        // selection leaves the list empty. Each new item gets the class name in
                        // its first two arguments plus the class description.
                        ClassesScrollList.Clear();
                        for (int i = 0; i < _ClassList.Count; i++)
                            ClassesScrollList.AddItem(new GenericMultiSelect(_ClassList[i].Name, _ClassList[i].Name, _ClassList[i].Description, 0, null));
                    });

                CS_DialogGameModule.DialogController.ClassMultiSelectDialog(NEW_PANEL, false, null, CURRENT_ITEMS);
            });
        }

        protected override void PopulateDisplay()
        {
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
            SourceID = OriginalData.SourceID;

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) NameEditor.AssignValues(OriginalData.Name + " (Copy)");
            else NameEditor.AssignValues(OriginalData.Name);
            
            DescriptionEditor.AssignValues(OriginalData.Description);
            ActionScriptEditor.AssignValues(OriginalData.ActionScript);

            // This is an inner join on exact, case-sensitive string equality of the stored name
            // and the class Name. A stored class with no match produces no row. For example,
            // Classes [Wizard, Bard] with only Wizard defined shows one row, and because
            // PopulateDataForSaving reads the list back, a save would then store only Wizard.
            ClassesScrollList.GenerateListView(
                (from _ in OriginalData.Classes
                    join _ClassLookup in CS_GlobalData.GlobalDataInstance.ClassListData.ClassesJSON.ClassData on _ equals _ClassLookup.Name
                    select new GenericMultiSelect { ID = _, Title = _ClassLookup.Name, Description = _ClassLookup.Description }).ToList());
        }

        /// <summary>
        /// Resets the form. SourceID becomes an empty string while the label shows
        /// GetSourceDisplay's text for null.
        /// </summary>
        protected override void ClearDisplay()
        {
            NameEditor.Clear();
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";

            DescriptionEditor.Clear();
            ActionScriptEditor.Clear();

            ClassesScrollList.Clear();
        }

        protected override void SetWhatIsAvailableForThisGameSet()
        {
        }

        /// <summary>
        /// Same rules as the race editor: the name must be non-empty, and new records may not reuse
        /// an existing name. In Edit mode a found school blocks saving only when the entered name
        /// differs from the original, ignoring case.
        /// </summary>
        protected override bool ValidateData()
        {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid School", "School Name cannot be blank.");
                return false;
            }

            if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) &&
                CS_GlobalData.GlobalDataInstance.SchoolListData.GetSchool(NameEditor.GetDBValue()) != null)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid School", "School name already exists.  Either create a new school or change the existing one.");
                return false;
            }

            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit &&
                CS_GlobalData.GlobalDataInstance.SchoolListData.GetSchool(NameEditor.GetDBValue()) != null &&
                OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), StringComparison.OrdinalIgnoreCase))
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Invalid School", "School name already exists.  Either create a new school or change the existing one.");
                return false;
            }
                
            return true;
        }

        protected override void SaveData()
        {
            // Validation is repeated so that a rejected form writes nothing, reloads nothing and
            // does not raise Finished.
            if (ValidateData() == false) return;

            DS_SchoolsData NEW_DATA = null;

            // Edit mutates the stored record in place. Add and Duplicate build a new record and
            // append it to the in-memory school list before SaveJSON.
            if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
            {
                NEW_DATA = OriginalData;

                if (NEW_DATA != null)
                {
                    PopulateDataForSaving(NEW_DATA);
                    CS_GlobalData.GlobalDataInstance.SchoolListData.SaveJSON();
                }
            }
            else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
            {
                NEW_DATA = new DS_SchoolsData();
                PopulateDataForSaving(NEW_DATA);
                CS_GlobalData.GlobalDataInstance.SchoolListData.SchoolsJSON.SchoolsData.Add(NEW_DATA);
                CS_GlobalData.GlobalDataInstance.SchoolListData.SaveJSON();
            }
            
            // The school list is reloaded after either branch, once the write has happened.
            CS_GlobalData.GlobalDataInstance.SchoolListData.LoadJSON();

            // Finished is optional and gets true plus the saved record's name.
            Finished?.Invoke(true, NEW_DATA.Name);
        }

        /// <summary>
        /// Copies stored field values onto the record, and replaces its class list with the
        /// scroller's current IDs, which are class names.
        /// </summary>
        protected void PopulateDataForSaving(DS_SchoolsData _UpdateData)
        {
            _UpdateData.Name = NameEditor.GetDBValue();
            _UpdateData.SourceID = SourceID;
            _UpdateData.Description = DescriptionEditor.GetDBValue();
            _UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
            _UpdateData.Classes = ClassesScrollList.GetIDs();
        }
    }
}
