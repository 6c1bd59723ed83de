/*
 * Edits one service item in a popup. NewLinkData or EditLinkData binds the item, wires the buttons
 * and fills the fields. The field buttons open input, source and cost dialogs that update the
 * shown values and the SourceID and Cost fields. Save copies those values into the bound data
 * object and reports the row through SaveAction, while Cancel reports false with no item. One of
 * the two entry points has to run before any button is used, since SaveData reads ItemData and
 * both outcomes go through SaveAction.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Popup for a single service item. EditLinkData edits the given item's data object in place,
    /// while NewLinkData builds a fresh one; either way the result goes back through SaveAction.
    /// </summary>
    public class CS_ServicesItemEditor : MonoBehaviour
    {
        [Header("Main")]
        [SerializeField] private TextMeshProUGUI TitleText = null;
        [SerializeField] private Button SaveButton = null;
        [SerializeField] private Button CancelButton = null;

        [Header("Fields")]
        [SerializeField] private TextMeshProUGUI SourceText = null;
        [SerializeField] private Button SourceButton = null;
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton CostEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;


        /// <summary>
        /// Lookup of the chosen source. It is set when the popup loads and by the source dialog,
        /// and it is copied into the item only on save.
        /// </summary>
        protected string SourceID = "";

        /// <summary>
        /// ItemData is the row handed back to the caller, and ItemLink is its Data cast to the
        /// service item type, so both refer to the same item object.
        /// </summary>
        private GenericMultiSelect ItemData = null;
        private DS_ServicesJSON.DS_ServiceDataItemData ItemLink = null;
        /// <summary>
        /// Working cost behind CostEditor's text. The cost dialog replaces it, and it is written to
        /// the item on save.
        /// </summary>
        private CS_Cost Cost = null;
        /// <summary>
        /// Caller's callback, run with true and the row on save or with false and null on cancel.
        /// </summary>
        private UnityEngine.Events.UnityAction<bool, GenericMultiSelect> SaveAction = null;

        /// <summary>
        /// Each text field follows one pattern: the dialog opens with the current display text and
        /// its Update callback assigns the entered text, so nothing reaches ItemLink until
        /// SaveData.
        /// </summary>
        private void SetUpComponents()
        {
            SourceButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> listDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
                listDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", new UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>((x) =>
                {
                }));
                listDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", new UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>((_Source) =>
                {
                    // An empty selection leaves the shown source and SourceID unchanged, and only
                    // the first selected source is used, so picking two keeps the first.
                    if (_Source.Count > 0)
                    {
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                }));
                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(listDetails, false, null, null, false);
            });



            NameEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Service Name", NameEditor.GetDisplayText());
                details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                });
                details.Button2Details = new EventButtonDetails("Update", () =>
                {
                }, (x) =>
                {
                    NameEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Service Description", DescriptionEditor.GetDisplayText());
                details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                });
                details.Button2Details = new EventButtonDetails("Update", () =>
                {
                }, (x) =>
                {
                    DescriptionEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Cost is held as a CS_Cost object rather than text: the dialog is given the working
            // Cost, and Update stores the returned object and shows its DisplayCost text.
            CostEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<CS_Cost>> details = new ModalPanelDetails<UnityEngine.Events.UnityAction<CS_Cost>>("Change Service Cost", "Change Service Cost");
                details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<CS_Cost>>("Cancel", (x) =>
                {
                });
                details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<CS_Cost>>("Update", (x) =>
                {
                    Cost = x;
                    CostEditor.AssignValues(x.DisplayCost());
                });
                CS_DialogGameModule.DialogController.CostEntryDialog(details, Cost);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(() =>
            {
                ModalPanelDetails details = new ModalPanelDetails("Change Service Action Script", ActionScriptEditor.GetDisplayText());
                details.Button1Details = new EventButtonDetails("Cancel", () =>
                {
                });
                details.Button2Details = new EventButtonDetails("Update", () =>
                {
                }, (x) =>
                {
                    ActionScriptEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard);
            });

            SaveButton.onClick.AddListener(() => SaveData());
            CancelButton.onClick.AddListener(() => Cancel());
        }

        public void NewLinkData(string _Header, UnityEngine.Events.UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            // A new item gets a fresh data object wrapped in a new row, and no ID is set here.
            ItemData = new GenericMultiSelect();
            ItemLink = new DS_ServicesJSON.DS_ServiceDataItemData();
            ItemData.Data = ItemLink;
            SaveAction = _SaveAction;
            // Call NewLinkData or EditLinkData only once per instance; each call runs
            // SetUpComponents again and stacks another set of listeners.
            SetUpComponents();

            TitleText.text = _Header;
            // A new item starts blank, and the source label shows the display for a null source,
            // matching the empty SourceID below.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            NameEditor.AssignValues("");
            DescriptionEditor.AssignValues("");
            CostEditor.AssignValues("");
            // Cost starts as a CS_Cost built from 0 and an empty string, so the cost dialog and a
            // save both have an object even if the cost is never edited.
            Cost = new CS_Cost(0, "");
            ActionScriptEditor.AssignValues("");
        }

        public void EditLinkData(GenericMultiSelect _ItemData, string _Header, UnityEngine.Events.UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            // _ItemData.Data must be a DS_ServiceDataItemData. Any other type makes ItemLink null,
            // and the reads below then throw.
            ItemLink = _ItemData.Data as DS_ServicesJSON.DS_ServiceDataItemData;
            ItemData = _ItemData;
            SaveAction = _SaveAction;
            SetUpComponents();
            TitleText.text = _Header;
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(ItemLink.SourceID);
            SourceID = ItemLink.SourceID;
            NameEditor.AssignValues(ItemLink.Name);
            DescriptionEditor.AssignValues(ItemLink.Description);
            // Cost now refers to the item's own cost object, and only the cost dialog's Update
            // replaces it, so an untouched cost is saved back as that same object.
            CostEditor.AssignValues(ItemLink.Cost.DisplayCost());
            Cost = ItemLink.Cost;
            ActionScriptEditor.AssignValues(ItemLink.ActionScript);
        }



        /// <summary>
        /// Called only from SaveData, before any value is written to the item.
        /// </summary>
        private bool ValidateData()
        {
            // Only the name is required; the cost, description, action script and source may all
            // be empty.
            if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
                return false;

            else
                return true;
        }

        private void Cancel()
        {
            // A cancel reports false with no item, so the caller only has to destroy the popup.
            SaveAction?.Invoke(false, null);
        }

        private void SaveData()
        {
            if (!ValidateData())
            {
                // A failed check keeps the popup open and does not call SaveAction.
                CS_DialogModule.DialogController.DisplayInformationBox("You must select a name.");
                return;
            }

            // Writes straight into the object held by ItemData, so with EditLinkData the caller's
            // data changes even before SaveAction runs.
            ItemLink = ItemData.Data as DS_ServicesJSON.DS_ServiceDataItemData;
            // Every field is overwritten from the editors, including unchanged ones; a source that
            // was never reopened keeps the SourceID set when the popup loaded.
            ItemLink.SourceID = SourceID;
            ItemLink.Name = NameEditor.GetDBValue();
            ItemLink.Description = DescriptionEditor.GetDBValue();
            // The cost is the one the cost dialog last returned, or the item's own when unchanged.
            ItemLink.Cost = Cost;
            ItemLink.ActionScript = ActionScriptEditor.GetDBValue();
            // The same ItemData row is passed back, so the caller reads the new Name from its Data
            // and uses it for the row title, and for the ID when the item is new.
            SaveAction?.Invoke(true, ItemData);
        }
    }
}
