/*
 * Edits one generator record in a form. SetData stores the record and wires the category, type,
 * description, action-script, source and add-item controls. PopulateDisplay then fills the form
 * from that record, or ClearDisplay blanks it. Items are list rows whose ID, title and data all
 * hold the item's string, and AddEditItem picks a text dialog or the CS_GeneratorsItemEditor popup
 * according to the selected type. SaveData validates the form, writes it into the stored record
 * (Edit) or into a new record appended to the shared generator list (Add, Duplicate), saves and
 * reloads the generator JSON, then reports the category through Finished.
 */
namespace SellaTro {
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using TMPro;
	using SellaTro.Data;

	/// <summary>
	/// Editor for the generator tables, such as names, places, quests and hooks.
	/// </summary>
	public class CS_GeneratorsEditor : BC_CompendiumDataEditor {

		#region Variables

		/// <summary>
		/// Original Data model this editor is editing
		/// </summary>
		private DS_GeneratorsJSON.DS_GeneratorData OriginalData = null;

		#region UI Elements

		/// <summary>
		/// The item popup prefab must carry a CS_GeneratorsItemEditor component, because
		/// AddEditItem instantiates it under this editor and fetches that component for quest and
		/// hook items.
		/// </summary>
		[Header("Generator Specific Fields")]
		[SerializeField] private GameObject ItemPopupPrefab = null;
		[SerializeField] private CS_EditWithButton CategoryEditor = null;
		[SerializeField] private CS_DropDownWithButtonNew CategoryTypeDropDown = null;
		[SerializeField] private CS_EditWithButton DescriptionEditor = null;
		/// <summary>
		/// The rows of this list are the working copy of the generator's items, because
		/// PopulateDataForSaving rebuilds the record's Items from them.
		/// </summary>
		[SerializeField] private CS_ListScroller GeneratorItemsScrollList = null;
		[SerializeField] private CS_EditWithButton ActionScriptEditor = null;

		#endregion

		#endregion


		/// <summary>
		/// Set up the initial display for editing the table
		/// </summary>
		/// <param name="_TableData"></param>
		public void SetData(DS_GeneratorsJSON.DS_GeneratorData _TableData) {
			// PopulateDisplay reads this record and SaveData writes into it in Edit mode, so it
			// must be set before the display is filled.
			OriginalData = _TableData;

			// Each field button opens a text dialog seeded with the field's current display text.
			// Only the second button's string callback writes the result back, so Cancel leaves
			// the field unchanged.
			CategoryEditor.InputFieldButton.onClick.AddListener(delegate () {
				ModalPanelDetails modalDetails = new ModalPanelDetails("Change Generator Category", CategoryEditor.GetDisplayText());

				modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
				modalDetails.Button2Details = new EventButtonDetails("Update Category", delegate () { }, delegate (string d) { CategoryEditor.AssignValues(d); });

				CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			// Set up the category type list box
			CategoryTypeDropDown.SetUpDropdown(new List<string>() { "Please Choose A Category Type", "First Names", "Surnames", "Place Names", "Place Descriptions", "Quests", "Hooks" }, null, null, new List<int>() { -1, 0, 1, 2, 3, 4, 5 });

			DescriptionEditor.InputFieldButton.onClick.AddListener(delegate () {
				ModalPanelDetails modalDetails = new ModalPanelDetails("Change Generator Description", DescriptionEditor.GetDisplayText());

				modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
				modalDetails.Button2Details = new EventButtonDetails("Update Description", delegate () { }, delegate (string d) { DescriptionEditor.AssignValues(d); });

				// Description and action script take multi-line input, while the category is
				// single-line.
				CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate () {
				ModalPanelDetails modalDetails = new ModalPanelDetails("Change Generator Action Script", ActionScriptEditor.GetDisplayText());

				modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
				modalDetails.Button2Details = new EventButtonDetails("Update Action Script", delegate () { }, delegate (string d) { ActionScriptEditor.AssignValues(d); });

				CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			// Only the first chosen source is kept: its display text goes to the label and its
			// lookup becomes SourceID. An empty selection changes neither.
			SourceButton.onClick.AddListener(delegate () {
				ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> modalDetails = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");

				modalDetails.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) { });
				modalDetails.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) {
					if (_Source.Count > 0) {
						SourceText.text = _Source[0].DisplayStyle;

						SourceID = _Source[0].Lookup;
					}
				});

				CS_DialogGameModule.DialogController.SourceMultiSelectDialog(modalDetails, false, null, null, false);
			});

			// Passing a null item tells AddEditItem to add a new row rather than edit one.
			GeneratorItemsScrollList.AddButton.onClick.AddListener(delegate () {
				AddEditItem(null, GeneratorItemsScrollList);
			});
		}

		/// <summary>
		/// Populate the display with the existing data for editing
		/// </summary>
		protected override void PopulateDisplay() {

			// Populate the screen
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
			// SourceID is kept beside the label because PopulateDataForSaving stores SourceID, not
			// the label text.
			SourceID = OriginalData.SourceID;

			// A duplicate gets " (Copy)" appended, so "Elves" becomes "Elves (Copy)". That lets it
			// pass the already-exists check in ValidateData, unless that name is also taken.
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) {
				CategoryEditor.AssignValues(OriginalData.Category + " (Copy)");
			} else {
				CategoryEditor.AssignValues(OriginalData.Category);
			}
			// CategoryTypes holds one of the values given to the dropdown rows in SetData: -1 for
			// the placeholder, 0 to 5 for the types. GetIndex turns the stored value back into a
			// row position.
			CategoryTypeDropDown.DropDownField.value = CategoryTypeDropDown.GetIndex(OriginalData.CategoryTypes);
			DescriptionEditor.AssignValues(OriginalData.Description);
			ActionScriptEditor.AssignValues(OriginalData.ActionScript);

			// Each stored string becomes a row whose ID, title, description and data are that same
			// string. Clicking a row passes its item to AddEditItem for editing.
			GeneratorItemsScrollList.GenerateListView(OriginalData.Items.Select(_GeneratorList => new GenericMultiSelect() { ID = _GeneratorList, Title = _GeneratorList, Description = _GeneratorList, Data = _GeneratorList }).ToList(), delegate (string x, CS_ListScrollerItem y) {
				AddEditItem(y.ItemData, GeneratorItemsScrollList);
			}, null);
		}

		/// <summary>
		/// Clear all the displayed data for a new version
		/// </summary>
		protected override void ClearDisplay() {
			CategoryEditor.Clear();
			// Row 0 is the "Please Choose" placeholder, which ValidateData rejects until a type is
			// picked.
			CategoryTypeDropDown.DropDownField.value = 0;
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";
			DescriptionEditor.Clear();
			ActionScriptEditor.Clear();
		}

		/// <summary>
		/// Mix and match hides the tabs based on which game you are working on
		/// </summary>
		protected override void SetWhatIsAvailableForThisGameSet() {
			// We don't need to do anything at the moment
		}

		/// <summary>
		/// Rewrites an existing row in place: data, ID and title all take the new string, then the
		/// list redraws that row's text by its new ID.
		/// </summary>
		private void UpdateItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, string _NewItem) {
			_ItemData.Data = _NewItem;
			_ItemData.ID = _NewItem;
			_ItemData.Title = _NewItem;

			_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title, null);
		}

		/// <summary>
		/// Adds a row unless duplicates are barred and an existing row's ID matches the new data
		/// string ignoring case. For example, adding "bob" while "Bob" is listed shows a notice
		/// instead. The passed _ItemData is replaced by _NewItemData, whose ID and title are then
		/// set from its data string.
		/// </summary>
		private void AddItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller, GenericMultiSelect _NewItemData, bool AllowDuplicates) {
			bool isDuplicate = false;

			if (AllowDuplicates == false) {
				foreach (CS_ListScrollerItem li in _ListScroller.ListItemData) {
					if (li.ItemData.ID.Equals(_NewItemData.Data as string, System.StringComparison.OrdinalIgnoreCase)) {
						isDuplicate = true;

						break;
					}
				}
			}

			if (isDuplicate == false) {
				_ItemData = _NewItemData;
				string y = (string)_ItemData.Data;
				_ItemData.ID = (_NewItemData.Data as string);
				_ItemData.Title = y;

				_ListScroller.AddItem(_ItemData);
			} else {
				CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.", 0f);
			}
		}

		/// <summary>
		/// The selected row's int value is cast to the generator type. Names and place names get a
		/// single-line dialog, place descriptions a multi-line one, and quests and hooks the popup
		/// editor. A value matching none of these branches opens nothing.
		/// </summary>
		private void AddEditItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller) {
			CS_GlobalCollections.ENUM_GeneratorType rt = (CS_GlobalCollections.ENUM_GeneratorType)CategoryTypeDropDown.GetIntValueByIndex(CategoryTypeDropDown.DropDownField.value);

			if (rt == CS_GlobalCollections.ENUM_GeneratorType.FirstName || rt == CS_GlobalCollections.ENUM_GeneratorType.Surname || rt == CS_GlobalCollections.ENUM_GeneratorType.PlaceName) {
				ModalPanelDetails modalDetails;

				if (_ItemData != null) {
					modalDetails = new ModalPanelDetails("Change Generator Item", _ItemData.Data == null ? "" : (string)_ItemData.Data);
				} else {
					modalDetails = new ModalPanelDetails("Add Generator Item", "");
				}

				modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
				modalDetails.Button2Details = new EventButtonDetails(_ItemData == null ? "Add Item" : "Update Item", delegate () { }, delegate (string d) {
					if (_ItemData != null) {
						UpdateItem(_ItemData, _ListScroller, d);
					} else {
						// Plain text items refuse duplicates, unlike quest and hook items, which
						// AddItem is told to allow.
						AddItem(_ItemData, _ListScroller, new GenericMultiSelect() { ID = d, Title = d, Data = d }, false);
					}
				});

				CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			} else if (rt == CS_GlobalCollections.ENUM_GeneratorType.PlaceDescription) {
				ModalPanelDetails modalDetails;

				if (_ItemData != null) {
					modalDetails = new ModalPanelDetails("Change Generator Item", _ItemData.Data == null ? "" : (string)_ItemData.Data);
				} else {
					modalDetails = new ModalPanelDetails("Add Generator Item", "");
				}

				modalDetails.Button1Details = new EventButtonDetails("Cancel", delegate () { });
				modalDetails.Button2Details = new EventButtonDetails(_ItemData == null ? "Add Item" : "Update Item", delegate () { }, delegate (string d) {
					if (_ItemData != null) {
						UpdateItem(_ItemData, _ListScroller, d);
					} else {
						AddItem(_ItemData, _ListScroller, new GenericMultiSelect() { ID = d, Title = d, Data = d }, false);
					}
				});

				CS_DialogModule.DialogController.GetInput(modalDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			} else if (rt == CS_GlobalCollections.ENUM_GeneratorType.Quest || rt == CS_GlobalCollections.ENUM_GeneratorType.Hooks) {
				// A fresh popup is made for each add or edit, and its callback destroys it on both
				// save and cancel.
				CS_GeneratorsItemEditor _GeneratorItemEditor = Instantiate(ItemPopupPrefab, gameObject.transform).GetComponent<CS_GeneratorsItemEditor>();

				if (_ItemData != null) {
					// The popup keeps this same item object and writes its new "name|description"
					// string into Data before calling back. UpdateItem here therefore only copies
					// that Data into the ID and title and refreshes the row.
					_GeneratorItemEditor.EditLinkData(_ItemData, "Edit " + CategoryEditor.GetDisplayText(), rt, delegate (bool success, GenericMultiSelect _) {
						if (success) {
							UpdateItem(_ItemData, _ListScroller, (string)_ItemData.Data);
						}

						if (_GeneratorItemEditor != null) {
							Destroy(_GeneratorItemEditor.gameObject);
						}
					});
				} else {
					_GeneratorItemEditor.NewLinkData("New Generator", rt, delegate (bool success, GenericMultiSelect _Return) {
						if (success) {
							// Quest and hook items may repeat. The popup's new item supplies Data,
							// and AddItem fills its ID and title.
							AddItem(_ItemData, _ListScroller, _Return, true);
						}

						if (_GeneratorItemEditor != null) {
							Destroy(_GeneratorItemEditor.gameObject);
						}
					});
				}
			}
		}



		/// <summary>
		/// Validate the data to make sure that we have all the minimum amount of information
		/// </summary>
		/// <returns></returns>
		protected override bool ValidateData() {
			// Checks run in order and stop at the first failure, each showing its own message box.
			bool retVal = true;

			if (string.IsNullOrEmpty(CategoryEditor.GetDBValue())) {
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Generator", "Generator Category cannot be blank.", 0f);
				retVal = false;

				return retVal;
			}

			// New and duplicated generators must not reuse a category name that already exists.
			if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add) || (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)) {
				if (CS_GlobalData.GlobalDataInstance.GeneratorsData.GetGeneratorCategory(CategoryEditor.GetDBValue()) != null) {
					CS_DialogModule.DialogController.DisplayInformationBox("Invalid Generator", "Generator Category already exists.  Either create a new generator or change the existing one.", 0f);
					retVal = false;

					return retVal;
				}
			}

			// An edit may keep its own category, compared ignoring case, so renaming "Elves" to
			// "elves" passes. Renaming to a different existing category fails.
			if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Edit) && (CS_GlobalData.GlobalDataInstance.GeneratorsData.GetGeneratorCategory(CategoryEditor.GetDBValue()) != null) && (OriginalData != null) && (!OriginalData.Category.Equals(CategoryEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))) {
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Generator", "Generator Category already exists.  Either create a new generator or change the existing one.", 0f);
				retVal = false;

				return retVal;
			}

			// Row 0 is the placeholder, so a real generator type must be chosen.
			if (CategoryTypeDropDown.DropDownField.value == 0) {
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Generator", "You must choose a generator type.", 0f);
				retVal = false;

				return retVal;
			}

			return retVal;
		}

		/// <summary>
		/// Save the data to the actual database or wherever its supposed to go 
		/// </summary>
		protected override void SaveData() {
			// Nothing is written if validation fails; the failing check has already shown its
			// message.
			if (!ValidateData()) {
				return;
			}

			DS_GeneratorsJSON.DS_GeneratorData _GeneratorsData = null;
			// Edit writes straight into the record given to SetData and saves. Add and Duplicate
			// build a new record and append it to the generator list before saving.
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit) {
				_GeneratorsData = OriginalData;

				if (_GeneratorsData != null) {
					PopulateDataForSaving(_GeneratorsData);

					CS_GlobalData.GlobalDataInstance.GeneratorsData.SaveJSON();
				}
			} else if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add) || (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)) {
				_GeneratorsData = new DS_GeneratorsJSON.DS_GeneratorData();

				PopulateDataForSaving(_GeneratorsData);

				CS_GlobalData.GlobalDataInstance.GeneratorsData.GeneratorsJSON.GeneratorData.Add(_GeneratorsData);
				CS_GlobalData.GlobalDataInstance.GeneratorsData.SaveJSON();
			}

			// The generator data is reloaded after any save, before Finished reports the saved
			// category to the caller.
			CS_GlobalData.GlobalDataInstance.GeneratorsData.LoadJSON();

			Finished?.Invoke(true, _GeneratorsData.Category);
		}

		/// <summary>
		/// Populate the data in the input model ready for saving
		/// </summary>
		/// <param name="_UpdateData"></param>
		protected void PopulateDataForSaving(DS_GeneratorsJSON.DS_GeneratorData _UpdateData) {
			_UpdateData.Category = CategoryEditor.GetDBValue();
			// The value stored is the selected row's int value, not its row position, matching
			// what PopulateDisplay feeds to GetIndex.
			_UpdateData.CategoryTypes = CategoryTypeDropDown.GetIntValueByIndex(CategoryTypeDropDown.DropDownField.value);
			_UpdateData.SourceID = SourceID;
			_UpdateData.Description = DescriptionEditor.GetDBValue();
			_UpdateData.ActionScript = ActionScriptEditor.GetDBValue();

			// The old items are replaced wholesale by the list rows in their shown order, each
			// row's Data string becoming one stored item.
			_UpdateData.Items.Clear();

			foreach (CS_ListScrollerItem li in GeneratorItemsScrollList.ListItemData) {
				_UpdateData.Items.Add(li.ItemData.Data as string);
			}
		}
	}
}
