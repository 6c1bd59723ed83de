/*
 * Drives a Unity panel for creating or editing one poison entry wrapped in a GenericMultiSelect. A
 * caller starts it with NewLinkData for a blank entry or EditLinkData for an existing one. Both
 * store the wrapper, its poison record and a callback, wire the buttons, then fill the editors.
 * Each field button opens a modal dialog whose confirm handler writes back into that editor, while
 * source and cost are also held in SourceID and Cost. Save checks the name, copies the fields onto
 * the record and passes the wrapper to the callback with true; Cancel passes false and null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_PoisonsItemEditor : MonoBehaviour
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
        [SerializeField] private CS_EditWithButton EffectEditor = null;
        [SerializeField] private CS_EditWithButton DurationEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;


        /// <summary>
        /// Lookup key of the chosen source; SourceText only shows its display form, and only this
        /// key is written to the record on save.
        /// </summary>
        protected string SourceID = "";

        /// <summary>
        /// Wrapper handed back through SaveAction; its Data member carries the poison record that
        /// SaveData fills in.
        /// </summary>
        private GenericMultiSelect ItemData = null;
        /// <summary>
        /// Typed view of ItemData.Data, set when loading and taken from the wrapper again in
        /// SaveData.
        /// </summary>
        private Data.DS_PoisonsJSON.DS_PoisonDataItemData ItemLink = null;
        /// <summary>
        /// Working cost, replaced only by the cost dialog's Update handler and assigned to the
        /// record on save.
        /// </summary>
        private CS_Cost Cost = null;
        /// <summary>
        /// Receives (true, wrapper) after a save that passes validation, or (false, null) on
        /// cancel.
        /// </summary>
        private UnityAction<bool,GenericMultiSelect> SaveAction = null;


        /// <summary>
        /// Adds one click listener per button; each dialog listener builds its modal details at
        /// click time, so the prompt opens prefilled with the editor's current display text.
        /// </summary>
        private void SetUpComponents()
        {
            // Source picker: confirm receives a list of selections, only the first is used, and an
            // empty list leaves both the label and SourceID unchanged.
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

            // The Update button's third constructor argument receives the typed string and stores
            // it in the editor; name input is single-line.
            NameEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Poison Name", NameEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update", delegate {}, delegate (string x){
                    NameEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Poison Description", DescriptionEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update", delegate {}, delegate (string x){
                    DescriptionEditor.AssignValues(x);
                });
                // Description, effect and duration take multi-line input; name and action script
                // are single-line, and cost has its own dialog.
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            EffectEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Poison Effect Description", EffectEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update", delegate {}, delegate (string x){
                    EffectEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            DurationEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Poison Duration Description", DurationEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update", delegate {}, delegate (string x){
                    DurationEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            // Cost uses its own dialog seeded with the working Cost; on Update the returned cost
            // replaces Cost and its DisplayCost text becomes the editor label.
            CostEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<CS_Cost>> dDetails = new ModalPanelDetails<UnityAction<CS_Cost>>("Change Poison Cost", "Change Poison Cost");
                dDetails.Button1Details = new EventButtonDetails<UnityAction<CS_Cost>>("Cancel", delegate (CS_Cost x) { });
                dDetails.Button2Details = new EventButtonDetails<UnityAction<CS_Cost>>("Update", delegate (CS_Cost x) {
                    Cost = x;
                    CostEditor.AssignValues(x.DisplayCost());
                });
                CS_DialogGameModule.DialogController.CostEntryDialog(dDetails, Cost);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails dDetails = new ModalPanelDetails("Change Poison Action Script", ActionScriptEditor.GetDisplayText());
                dDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                dDetails.Button2Details = new EventButtonDetails("Update", delegate {}, delegate (string x){
                    ActionScriptEditor.AssignValues(x);
                });
                CS_DialogModule.DialogController.GetInput(dDetails, true, TMP_InputField.ContentType.Standard);
            });

            // Save reaches SaveAction only after validation passes, while Cancel reaches it on
            // every click.
            SaveButton.onClick.AddListener(() => SaveData());
            CancelButton.onClick.AddListener(() => Cancel());
        }


        /// <summary>
        /// Starts a new entry: a fresh poison record is attached to a fresh wrapper before the
        /// editors are reset, so SaveData later fills that new record. The cost starts as
        /// CS_Cost(0, "") with an empty label.
        /// </summary>
        public void NewLinkData( string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            ItemData = new GenericMultiSelect();
            ItemLink = new Data.DS_PoisonsJSON.DS_PoisonDataItemData();
            // SaveData reads the record back out of ItemData.Data, so the wrapper has to carry it
            // from the start.
            ItemData.Data = ItemLink;
            SaveAction = _SaveAction;

            SetUpComponents();

            TitleText.text = _Header;

            // Shows the label GetSourceDisplay gives for a null id, while SourceID is cleared to
            // match.
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
            SourceID = "";
            NameEditor.AssignValues("");
            DescriptionEditor.AssignValues("");
            EffectEditor.AssignValues("");
            DurationEditor.AssignValues("");
            CostEditor.AssignValues("");
            Cost = new CS_Cost(0, "");
            ActionScriptEditor.AssignValues("");
        }

        /// <summary>
        /// Loads an existing wrapper and fills every editor from its record. _ItemData.Data must be
        /// a poison record: the as-cast gives null for any other type and the field reads below
        /// then throw. The record is the caller's own object, and SaveData writes onto it in place.
        /// </summary>
        public void EditLinkData(GenericMultiSelect _ItemData, string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction)
        {
            ItemLink = _ItemData.Data as Data.DS_PoisonsJSON.DS_PoisonDataItemData;
            ItemData = _ItemData;
            SaveAction = _SaveAction;

            SetUpComponents();

            TitleText.text = _Header;

            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(ItemLink.SourceID);
            SourceID = ItemLink.SourceID;
            NameEditor.AssignValues(ItemLink.Name);
            DescriptionEditor.AssignValues(ItemLink.Description);
            EffectEditor.AssignValues(ItemLink.Effect);
            DurationEditor.AssignValues(ItemLink.Duration);
            // The editor shows the cost's display text; the cost itself is kept in Cost, which only
            // the cost dialog replaces.
            CostEditor.AssignValues(ItemLink.Cost.DisplayCost());
            Cost = ItemLink.Cost;
            ActionScriptEditor.AssignValues(ItemLink.ActionScript);
        }

        /// <summary>
        /// The name is the only required field; every other field may stay empty.
        /// </summary>
        private bool ValidateData()
        {
            return !string.IsNullOrEmpty(NameEditor.GetDBValue());
        }

        private void Cancel()
        {
            // Reports a cancel with no wrapper; the record's fields are assigned only in SaveData.
            SaveAction?.Invoke(false, null);
        }


        private void SaveData()
        {
            // A blank name shows a message and returns without touching the record or calling
            // SaveAction.
            if(!ValidateData())
            {
                CS_DialogModule.DialogController.DisplayInformationBox("You must select a name.", 0);
                return;
            }

            // Re-reads the record from the wrapper so the values land on the object the caller
            // holds.
            ItemLink = ItemData.Data as Data.DS_PoisonsJSON.DS_PoisonDataItemData;
            ItemLink.SourceID = SourceID;
            ItemLink.Name = NameEditor.GetDBValue();
            ItemLink.Description = DescriptionEditor.GetDBValue();
            ItemLink.Effect = EffectEditor.GetDBValue();
            ItemLink.Duration = DurationEditor.GetDBValue();
            // Assigns the working Cost object itself, not the editor's display text.
            ItemLink.Cost = Cost;
            ItemLink.ActionScript = ActionScriptEditor.GetDBValue();
            
            // Hands back the same wrapper that was created or passed in, now carrying the updated
            // record.
            SaveAction?.Invoke(true, ItemData);
        }
    }
}
