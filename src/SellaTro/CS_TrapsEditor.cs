/*
 * Edits one trap category record: its category name, description, source and an ordered list of
 * trap items. SetData stores the record and wires the buttons, and PopulateDisplay reads that
 * record, so SetData must run before it. Each item opens in a CS_TrapsItemEditor popup, which
 * writes into the row's data object and reports back through a callback. SaveData validates the
 * form, copies it into the stored record (Edit) or a new one (Add, Duplicate), saves and reloads
 * the trap list, and then passes the category to Finished.
 */
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
	public class CS_TrapsEditor : BC_CompendiumDataEditor
	{
	   //- Variables

		#region Editor Variables
		private DS_TrapsJSON.DS_TrapData OriginalData = null;
		#endregion
		
		#region Interface Variables
		[SerializeField, Header("Trap Specific Fields")]
		private GameObject ItemPopupPrefab = null;
		
		[SerializeField]
		private CS_EditWithButton CategoryEditor = null;

		[SerializeField]
		private CS_EditWithButton DescriptionEditor = null;

		/// <summary>
		/// Each row holds one trap item. ID and Title are the item name, and Data is the item
		/// object that PopulateDataForSaving copies back in row order.
		/// </summary>
		[SerializeField]
		private CS_ListScroller TrapItemsScrollList = null;
		#endregion
		
		//- Functions

		#region Data Functions
		public void SetData(DS_TrapsJSON.DS_TrapData _TableData)
		{
			OriginalData = _TableData;

			// Category Section 
			CategoryEditor.InputFieldButton.onClick.AddListener(delegate
			{
				// The prompt starts with the current text, and only the second button's string
				// callback changes the field.
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Category", CategoryEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update Category", delegate{}, delegate(string _NewName) {CategoryEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			// Desctiption Section 
			DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Description", DescriptionEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update Description", delegate{}, delegate(string _NewName) {DescriptionEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			// Source Section 
			SourceButton.onClick.AddListener(delegate
			{
				ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> _DialogInfo = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
				_DialogInfo.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate(List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x){});
				_DialogInfo.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate(List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source)
				{
					// Only the first selected source is kept, and an empty selection leaves the
					// current one. The label and the lookup id are set together so that the saved
					// id matches what is shown.
					if (_Source.Count > 0)
					{
						SourceText.text = _Source[0].DisplayStyle;
						SourceID = _Source[0].Lookup;
					}
				});
				CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_DialogInfo, false);
			});

			// Trap List Section 
			TrapItemsScrollList.AddButton.onClick.AddListener(delegate{ AddEditItem(null, TrapItemsScrollList);});
		}

		protected override void PopulateDisplay()
		{
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
			SourceID = OriginalData.SourceID;
			// Duplicate renames "Pits" to "Pits (Copy)", so the copy passes the Add/Duplicate name
			// check unless that name is also taken.
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
				CategoryEditor.AssignValues(OriginalData.Category + " (Copy)"); 
			else
				CategoryEditor.AssignValues(OriginalData.Category);
			DescriptionEditor.AssignValues(OriginalData.Description);
			
			// Each row's ID and Title both come from the trap name, so the duplicate check in
			// AddEditItem compares new names against these IDs; a copy of the trap object rides
			// along in Data, so edits reach the stored trap only when it is saved.
			TrapItemsScrollList.GenerateListView(OriginalData.TrapItem.Select(_TrapList => new GenericMultiSelect() {ID = _TrapList.Name, Title = _TrapList.Name, Description = _TrapList.Description, Data = JsonUtility.FromJson<DS_TrapsJSON.DS_TrapDataItemData>(JsonUtility.ToJson(_TrapList))}).ToList(), (x,y) => AddEditItem(y.ItemData, TrapItemsScrollList));
		}

		protected override void ClearDisplay()
		{
			CategoryEditor.Clear();
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";
			DescriptionEditor.Clear();
			TrapItemsScrollList.GenerateListView(new List<GenericMultiSelect>(), (x,y) => AddEditItem(y.ItemData, TrapItemsScrollList));
		}
		
		protected override void SetWhatIsAvailableForThisGameSet() {		

		}
		#endregion

		#region Trap Functions
		/// <summary>
		/// Opens a trap item popup under this editor. A row is edited in place, while null starts a
		/// new item. The popup is destroyed whenever its callback fires, on both save and cancel.
		/// </summary>
		private void AddEditItem(GenericMultiSelect _ItemData, CS_ListScroller _ListScroller)
		{
			GameObject _TrapEditorPrefab = Instantiate(ItemPopupPrefab, gameObject.transform);
			CS_TrapsItemEditor _TrapItemEditor = _TrapEditorPrefab.GetComponent<CS_TrapsItemEditor>();
			if (_ItemData != null)
			{
				_TrapItemEditor.EditLinkData(_ItemData, "Edit " + CategoryEditor.GetDisplayText(), delegate(bool _Success, GenericMultiSelect _Return)
				{
					if (_Success)
					{
						// The popup has already written the new values into this row's Data, so
						// only the Title and the shown text change. The ID keeps the old name, and
						// EditItemDisplayText finds the row by that ID.
						DS_TrapsJSON.DS_TrapDataItemData _Data = (DS_TrapsJSON.DS_TrapDataItemData) _ItemData.Data;
						_ItemData.Title = _Data.Name;
						_ListScroller.EditItemDisplayText(_ItemData.ID, _ItemData.Title, null); 
					}
					if (_TrapItemEditor != null)
						Destroy(_TrapItemEditor.gameObject); 
				});
			}
			else
			{
				_TrapItemEditor.NewLinkData("New Trap", delegate(bool _Success, GenericMultiSelect _Return)
				{
					if (_Success)
					{
						bool _Found = false;
						foreach (CS_ListScrollerItem _ListItem in _ListScroller.ListItemData)
						{
							if (_ListItem.ItemData.ID == (_Return.Data as DS_TrapsJSON.DS_TrapDataItemData).Name)
							{
								_Found = true;
								break;
							}
						}
						// A row whose ID equals the new name blocks the add: a message is shown
						// and the new item is dropped.
						if (!_Found)
						{
							_ItemData = _Return;
							DS_TrapsJSON.DS_TrapDataItemData _Data = (DS_TrapsJSON.DS_TrapDataItemData) _ItemData.Data;
							// The name becomes both ID and Title, the same scheme PopulateDisplay
							// uses for loaded rows.
							_ItemData.ID = (_Return.Data as DS_TrapsJSON.DS_TrapDataItemData).Name;
							_ItemData.Title = _Data.Name;
							_ListScroller.AddItem(_ItemData);
						}
						else
							CS_DialogModule.DialogController.DisplayInformationBox("This is already on the list.");
					}
					if (_TrapItemEditor != null)
						Destroy(_TrapItemEditor.gameObject); 
				});
			}
		}
		#endregion
		
		
		#region Data Validation
		/// <summary>
		/// A blank category fails first. Add and Duplicate fail when GetTrapCategory finds any trap
		/// with that category. Edit fails only when a match exists and the name differs from
		/// OriginalData.Category ignoring case. For example, keeping "Pits" or changing it to
		/// "PITS" passes, but renaming it to an existing "Darts" fails.
		/// </summary>
		protected override bool ValidateData()
		{
			CS_GlobalData _GlobalData = CS_GlobalData.GlobalDataInstance;
			if (string.IsNullOrEmpty(CategoryEditor.GetDBValue()))
			{
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Trap", "Trap Name cannot be blank.");
				return false;
			}
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
			{
				if (_GlobalData.TrapListData.GetTrapCategory(CategoryEditor.GetDBValue()) != null)
				{
					CS_DialogModule.DialogController.DisplayInformationBox("Invalid Trap", "Trap name already exists.  Either create a new trap or change the existing one.");
					return false;
				}
			}
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
			{
				if (_GlobalData.TrapListData.GetTrapCategory(CategoryEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Category.Equals(CategoryEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
				{
					CS_DialogModule.DialogController.DisplayInformationBox("Invalid Trap", "Trap name already exists.  Either create a new trap or change the existing one.");
					return false;
				}
			}
			return true;
		}
		#endregion
		
		#region Save Functions
		protected override void SaveData()
		{
			// A failed check has already shown its message, so nothing is saved and Finished is
			// not called.
			if (!ValidateData()) return;
			DS_TrapsJSON.DS_TrapData _UpdateData = null;
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
			{
				_UpdateData = OriginalData;
				if (_UpdateData != null)
				{
					PopulateDataForSaving(_UpdateData);
					CS_GlobalData.GlobalDataInstance.TrapListData.SaveJSON();
				}
			}
			else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
			{
				_UpdateData = new DS_TrapsJSON.DS_TrapData();
				// Add and Duplicate build a fresh record and append it to the loaded trap list
				// before saving, so the original record is left untouched.
				PopulateDataForSaving(_UpdateData);
				CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData.Add(_UpdateData);
				CS_GlobalData.GlobalDataInstance.TrapListData.SaveJSON();
			}
			CS_GlobalData.GlobalDataInstance.TrapListData.LoadJSON();
			Finished?.Invoke(true, _UpdateData.Category);
		}
		
		/// <summary>
		/// TrapItem is cleared and refilled in row order with the rows' own Data objects. For
		/// loaded rows these are the JSON copies made in PopulateDisplay, so a duplicated trap does
		/// not share item objects with its original.
		/// </summary>
		protected void PopulateDataForSaving(DS_TrapsJSON.DS_TrapData _UpdateData)
		{
			_UpdateData.Category = CategoryEditor.GetDBValue();
			_UpdateData.SourceID = SourceID;
			_UpdateData.Description = DescriptionEditor.GetDBValue();
			_UpdateData.TrapItem.Clear();
			foreach (CS_ListScrollerItem _TrapItem in TrapItemsScrollList.ListItemData)
				_UpdateData.TrapItem.Add(_TrapItem.ItemData.Data as DS_TrapsJSON.DS_TrapDataItemData);
		}
		#endregion
	}
}
