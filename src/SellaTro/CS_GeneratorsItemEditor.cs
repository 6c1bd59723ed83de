/*
 * Pop-up form for one generator item whose fields depend on the generator type. Names and place
 * names use only the name field, place descriptions only the description, and quests and hooks
 * both, stored in the item's Data as "name|description". NewLinkData or EditLinkData sets the
 * type, callback and field values, and also wires the buttons. Save writes Data into the item
 * object and calls back with true; Cancel calls back with false and no item, leaving the caller to
 * close the popup.
 */
namespace SellaTro {
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	/// <summary>
	/// Pop-up editor for a single generator item.
	/// </summary>
	public class CS_GeneratorsItemEditor : MonoBehaviour {
		#region Variables

		#region UI Elements

		[Header("Main")]
		[SerializeField] private TextMeshProUGUI TitleText = null;
		[SerializeField] private Button SaveButton = null;
		[SerializeField] private Button CancelButton = null;

		[Header("Fields")]
		[SerializeField] private CS_EditWithButton NameEditor = null;
		[SerializeField] private CS_EditWithButton DescriptionEditor = null;

		#endregion

		/// <summary>
		/// Decides which fields are enabled and how Data is read and written; NewLinkData or
		/// EditLinkData sets it.
		/// </summary>
		private CS_GlobalCollections.ENUM_GeneratorType CategoryType = CS_GlobalCollections.ENUM_GeneratorType.FirstName;

		/// <summary>
		/// In edit mode this is the caller's own object, so saving changes it in place before the
		/// callback runs.
		/// </summary>
		private GenericMultiSelect ItemData = null;
		private UnityEngine.Events.UnityAction<bool, GenericMultiSelect> SaveAction = null;

		#endregion

		/// <summary>
		/// Enables each field only for the types that use it and wires its edit dialog; disabled
		/// fields get no listener. Listeners are added, not replaced, on each call.
		/// </summary>
		private void SetUpComponents() {
			if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.FirstName) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Surname) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceName) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Quest) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Hooks)) {
				NameEditor.InputFieldButton.onClick.AddListener(delegate () {
					ModalPanelDetails modalDetails = new ModalPanelDetails("Change Generator Name", NameEditor.GetDisplayText());

					modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
					modalDetails.Button2Details = new EventButtonDetails("Update", delegate () { }, delegate (string d) { NameEditor.AssignValues(d); });

					CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
				});

				NameEditor.SetEnabled(true, true);
			} else {
				NameEditor.SetEnabled(false, false);
			}

			if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Quest) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Hooks)) {
				DescriptionEditor.InputFieldButton.onClick.AddListener(delegate () {
					ModalPanelDetails modalDetails = new ModalPanelDetails("Change Generator Description", DescriptionEditor.GetDisplayText());

					modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
					modalDetails.Button2Details = new EventButtonDetails("Update", delegate () { }, delegate (string d) { DescriptionEditor.AssignValues(d); });

					CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
				});

				DescriptionEditor.SetEnabled(true, true);
			} else {
				DescriptionEditor.SetEnabled(false, false);
			}

			SaveButton.onClick.AddListener(delegate () { SaveData(); });
			CancelButton.onClick.AddListener(delegate () { Cancel(); });
		}

		/// <summary>
		/// Starts a blank item object, which is handed back through the callback on save.
		/// </summary>
		public void NewLinkData(string _Header, CS_GlobalCollections.ENUM_GeneratorType _CategoryType, UnityEngine.Events.UnityAction<bool, GenericMultiSelect> _SaveAction) {
			ItemData = new GenericMultiSelect();

			CategoryType = _CategoryType;
			SaveAction = _SaveAction;

			SetUpComponents();

			TitleText.text = _Header;

			NameEditor.AssignValues("");
			DescriptionEditor.AssignValues("");
		}

		public void EditLinkData(GenericMultiSelect _ItemData, string _Header, CS_GlobalCollections.ENUM_GeneratorType _CategoryType, UnityEngine.Events.UnityAction<bool, GenericMultiSelect> _SaveAction) {
			ItemData = _ItemData;

			CategoryType = _CategoryType;
			SaveAction = _SaveAction;

			SetUpComponents();

			TitleText.text = _Header;

			if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.FirstName) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Surname) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceName)) {
				NameEditor.AssignValues(_ItemData.Data as string);
			} else if (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription) {
				DescriptionEditor.AssignValues(_ItemData.Data as string);
			} else if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Quest) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Hooks)) {
				// Quest and hook data splits on "|", so "Rescue|Find the child" gives the name
				// "Rescue" and the description "Find the child". With no "|" the description is
				// empty, and anything after a second "|" is dropped.
				string[] SearchTerms = (_ItemData.Data as string).Split('|');

				NameEditor.AssignValues(SearchTerms[0]);
				DescriptionEditor.AssignValues(SearchTerms.Length > 1 ? SearchTerms[1] : "");
			}
		}

		#region Validation and Saving

		/// <summary>
		/// Only one field is required: the description for place descriptions, the name for every
		/// other type. A quest or hook may have an empty description.
		/// </summary>
		private bool ValidateData() {
			bool retVal = true;

			// PlaceDescription keeps its text only in the description field, so that field is
			// checked for it instead of the name.
			CS_EditWithButton checkedEditor = (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription) ? DescriptionEditor : NameEditor;
			if (string.IsNullOrEmpty(checkedEditor.GetDBValue())) {
				return false;
			}

			return retVal;
		}

		private void Cancel() {
			// No item is passed back, so the caller only closes the popup.
			SaveAction?.Invoke(false, null);
		}

		/// <summary>
		/// Save the data to the actual database or wherever it needs to go
		/// </summary>
		private void SaveData() {
			if (!ValidateData()) {
				CS_DialogModule.DialogController.DisplayInformationBox("You must select a name.", 0f);

				return;
			}

			if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.FirstName) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Surname) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceName)) {
				ItemData.Data = NameEditor.GetDBValue();
			} else if (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription) {
				ItemData.Data = DescriptionEditor.GetDBValue();
			} else if ((CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Quest) || (CategoryType == CS_GlobalCollections.ENUM_GeneratorType.Hooks)) {
				// An empty description still adds the separator, so a lone name "Rescue" is saved
				// as "Rescue|". EditLinkData splits that back into "Rescue" and "".
				ItemData.Data = NameEditor.GetDBValue() + "|" + DescriptionEditor.GetDBValue();
			}
			
			SaveAction?.Invoke(true, ItemData);
		}

		#endregion
	}
}
