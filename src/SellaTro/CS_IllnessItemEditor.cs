/*
 * Popup that edits a single illness item. NewLinkData or EditLinkData must be called first: each
 * sets the data object and the callback, wires the buttons, and fills the fields. Field dialogs
 * change only the on-screen editors. The data object is written only when Save passes validation,
 * and the callback then gets (true, item). Cancel reports (false, null) and writes nothing. The
 * popup never destroys itself; the owner's callback does that.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using SellaTro.Data;

namespace SellaTro {
    public class CS_IllnessItemEditor : MonoBehaviour {
        [Header("Main")]
        [SerializeField] private TextMeshProUGUI TitleText = null;
        [SerializeField] private Button SaveButton = null;
        [SerializeField] private Button CancelButton = null;
        [Header("Fields")]
        [SerializeField] private TextMeshProUGUI SourceText = null;
        [SerializeField] private Button SourceButton = null;
        [SerializeField] private CS_EditWithButton NameEditor = null;
        [SerializeField] private CS_EditWithButton DescriptionEditor = null;
        [SerializeField] private CS_EditWithButton EffectEditor = null;
        [SerializeField] private CS_EditWithButton DurationEditor = null;
        [SerializeField] private CS_EditWithButton ActionScriptEditor = null;

        /// <summary>
        /// The selected source lookup, empty when none is chosen. It is copied to the item only on
        /// save.
        /// </summary>
        protected string SourceID = "";

        /// <summary>
        /// The wrapper handed back to the caller. When editing it is the caller's own list entry,
        /// so saving changes that entry in place.
        /// </summary>
        private GenericMultiSelect ItemData = null;
        private DS_IllnessJSON.DS_IllnessDataItemData ItemLink = null;
        /// <summary>
        /// Invoked with true and the item after a valid save, or with false and null on cancel.
        /// </summary>
        private UnityAction<bool, GenericMultiSelect> SaveAction = null;

        /// <summary>
        /// This is called from both NewLinkData and EditLinkData, so calling either one twice on
        /// the same instance registers every handler again.
        /// </summary>
        private void SetUpComponents() {
            SourceButton.onClick.AddListener(delegate () {
                ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> _Details = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");

                _Details.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) {
                });

                _Details.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) {
                    // Only the first selected source is kept. An empty selection leaves the
                    // previous source in place.
                    if (_Source.Count > 0) {
                        // Populate our Source UI
                        SourceText.text = _Source[0].DisplayStyle;
                        SourceID = _Source[0].Lookup;
                    }
                });

                CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_Details);
            });

            NameEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Name", NameEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update", delegate () {
                }, delegate (string _Confirmed) {
                    NameEditor.AssignValues(_Confirmed);
                });

                CS_DialogModule.DialogController.GetInput(_Details);
            });

            DescriptionEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Description", DescriptionEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update", delegate () {
                }, delegate (string _Confirmed) {
                    DescriptionEditor.AssignValues(_Confirmed);
                });

                // Description, effect and duration use multi-line input. Name and action script
                // use the single-line default.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            EffectEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Effect", EffectEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update", delegate () {
                }, delegate (string _Confirmed) {
                    EffectEditor.AssignValues(_Confirmed);
                });

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            DurationEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Duration", DurationEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update", delegate () {
                }, delegate (string _Confirmed) {
                    DurationEditor.AssignValues(_Confirmed);
                });

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
            });

            ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate () {
                ModalPanelDetails _Details = new ModalPanelDetails("Change Illness Action Script", ActionScriptEditor.GetDisplayText());

                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () {
                });

                _Details.Button2Details = new EventButtonDetails("Update", delegate () {
                }, delegate (string _Confirmed) {
                    ActionScriptEditor.AssignValues(_Confirmed);
                });

                CS_DialogModule.DialogController.GetInput(_Details);
            });


            // Save and Cancel buttons
            SaveButton.onClick.AddListener(delegate () {
                // If validation fails, the popup stays open and SaveAction is not called.
                SaveData();
            });

            CancelButton.onClick.AddListener(delegate () {
                Cancel();
            });
        }

        /// <summary>
        /// The new empty item is set as ItemData.Data, so SaveData's cast later returns this same
        /// object. All fields start blank and SourceID starts empty.
        /// </summary>
        public void NewLinkData(string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction) {
            ItemData = new GenericMultiSelect();
            ItemLink = new DS_IllnessJSON.DS_IllnessDataItemData();
            ItemData.Data = ItemLink;
            SaveAction = _SaveAction;

            SetUpComponents();

            TitleText.text = _Header;

            // Populate our Source UI
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay();
            SourceID = "";
            NameEditor.AssignValues("");
            DescriptionEditor.AssignValues("");
            EffectEditor.AssignValues("");
            DurationEditor.AssignValues("");
            ActionScriptEditor.AssignValues("");
        }

        public void EditLinkData(GenericMultiSelect _ItemData, string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction) {
            // Precondition: Data must be a DS_IllnessDataItemData, or ItemLink is null and the
            // field reads below throw.
            ItemLink = _ItemData.Data as DS_IllnessJSON.DS_IllnessDataItemData;
            ItemData = _ItemData;
            SaveAction = _SaveAction;

            SetUpComponents();
            TitleText.text = _Header;

            // Populate our Source UI
            SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(ItemLink.SourceID);
            SourceID = ItemLink.SourceID;
            NameEditor.AssignValues(ItemLink.Name);
            DescriptionEditor.AssignValues(ItemLink.Description);
            EffectEditor.AssignValues(ItemLink.Effect);
            DurationEditor.AssignValues(ItemLink.Duration);
            ActionScriptEditor.AssignValues(ItemLink.ActionScript);
        }

        /// <summary>
        /// Only the name is required. Every other field may be saved blank.
        /// </summary>
        private bool ValidateData() {
            if (string.IsNullOrEmpty(NameEditor.GetDBValue())) {
                return false;
            } else {
                return true;
            }
        }

        private void Cancel() {
            // No item is passed back, so the caller must not rely on the second argument here.
            SaveAction?.Invoke(false, null);
        }

        /// <summary>
        /// Writes all six editor values into the item's data object, then passes the same ItemData
        /// to the callback, so the caller sees the changes without copying them.
        /// </summary>
        private void SaveData() {
            if (!ValidateData()) {
                CS_DialogModule.DialogController.DisplayInformationBox("You must select a name.");
            } else {
                // The object is taken from ItemData.Data again, so the write goes to the exact
                // object the caller holds.
                ItemLink = ItemData.Data as DS_IllnessJSON.DS_IllnessDataItemData;
                ItemLink.SourceID = SourceID;
                ItemLink.Name = NameEditor.GetDBValue();
                ItemLink.Description = DescriptionEditor.GetDBValue();
                ItemLink.Effect = EffectEditor.GetDBValue();
                ItemLink.Duration = DurationEditor.GetDBValue();
                ItemLink.ActionScript = ActionScriptEditor.GetDBValue();

                // Return for options
                SaveAction?.Invoke(true, ItemData);
            }
        }
    }
}
