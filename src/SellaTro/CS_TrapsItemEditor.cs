/*
 * A popup form for one trap item, covering source, name, description, disarm text, damage, damage
 * roll and action script. The caller opens it with NewLinkData, which links a fresh item object,
 * or with EditLinkData, which links the row object it is given. Both methods wire the buttons
 * through SetUpComponents before filling the fields. Save writes the form into the linked object
 * and passes true with the row to the callback, Cancel passes false and null, and the caller
 * destroys the popup.
 */
using System.Collections.Generic;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_TrapsItemEditor : MonoBehaviour
	{
		//- Variables
		
		#region Interface Variables
		[SerializeField, Header("Main")]
		private TextMeshProUGUI TitleText = null;
		
		[SerializeField]
		private Button SaveButton = null;
		
		[SerializeField]
		private Button CancelButton = null;
		
		[SerializeField, Header("Fields")]
		private TextMeshProUGUI SourceText = null;
		
		[SerializeField]
		private Button SourceButton = null;
		
		[SerializeField]
		private CS_EditWithButton NameEditor = null;
		
		[SerializeField]
		private CS_EditWithButton DescriptionEditor = null;
		
		[SerializeField]
		private CS_EditWithButton DisarmEditor = null;
		
		[SerializeField]
		private CS_EditWithButton DamageEditor = null;
		
		[SerializeField]
		private CS_EditWithButton DamRollEditor = null;

		[SerializeField]
		private CS_EditWithButton ActionScriptEditor = null;
		#endregion
		
		#region Editor Variables
		/// <summary>
		/// Lookup id of the chosen source, kept apart from SourceText so that SaveData stores the
		/// id while the label shows its display form.
		/// </summary>
		protected string SourceID = "";
		
		private GenericMultiSelect ItemData = null;
		/// <summary>
		/// Same object as ItemData.Data, so writing to it updates the row the caller holds.
		/// </summary>
		private DS_TrapsJSON.DS_TrapDataItemData ItemLink = null;
		/// <summary>
		/// Callback supplied by the opener, and the only way results leave the popup.
		/// </summary>
		private UnityAction<bool, GenericMultiSelect> SaveAction = null;
		#endregion
		
		/// <summary>
		/// Adds one listener per button. Each text field opens an input dialog that starts with its
		/// current text, and only the Update callback changes it. Name, damage roll and action
		/// script use single-line input, while description, disarm and damage accept newlines.
		/// </summary>
		private void SetUpComponents()
		{
			// Source Section 
			SourceButton.onClick.AddListener(delegate
			{
				ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> _DialogInfo = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
				_DialogInfo.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", delegate(List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x){});
				_DialogInfo.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", delegate(List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source)
				{
					// Only the first selected source is used, and an empty selection keeps the
					// current one.
					if (_Source.Count > 0)
					{
						SourceText.text = _Source[0].DisplayStyle;
						SourceID = _Source[0].Lookup;
					}
				});
				CS_DialogGameModule.DialogController.SourceMultiSelectDialog(_DialogInfo, false);
			});

			// Name Section 
			NameEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Name", NameEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {NameEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			// Description Section 
			DescriptionEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Description", DescriptionEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {DescriptionEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			// Disarm Section 
			DisarmEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Disarm Description", DisarmEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {DisarmEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			// Damage Section 
			DamageEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Damage Description", DamageEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {DamageEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});
			
			// DamageRoll Section 
			DamRollEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Damage Roll", DamRollEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {DamRollEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			// Action Script Section 
			ActionScriptEditor.InputFieldButton.onClick.AddListener(delegate
			{
				ModalPanelDetails _ModalData = new ModalPanelDetails("Change Trap Action Script", ActionScriptEditor.GetDisplayText());
				_ModalData.Button1Details = new EventButtonDetails("Cancel", delegate {});
				_ModalData.Button2Details = new EventButtonDetails("Update", delegate{}, delegate(string _NewName) {ActionScriptEditor.AssignValues(_NewName);});
				CS_DialogModule.DialogController.GetInput(_ModalData, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			// Save Section 
			SaveButton.onClick.AddListener(delegate {SaveData();});

			// Cancel Section 
			CancelButton.onClick.AddListener(delegate {Cancel();});
		}

		/// <summary>
		/// Creates the empty data object and sets it as ItemData.Data before anything else, so
		/// SaveData has a target. Every field starts blank, and the source shows the display for no
		/// source.
		/// </summary>
		public void NewLinkData(string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction)
		{
			ItemData = new GenericMultiSelect();
			ItemLink = new DS_TrapsJSON.DS_TrapDataItemData();
			ItemData.Data = ItemLink;
			SaveAction = _SaveAction;
			
			SetUpComponents();
			TitleText.text = _Header;
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";
			NameEditor.AssignValues("");
			DescriptionEditor.AssignValues("");
			DisarmEditor.AssignValues("");
			DamageEditor.AssignValues("");
			DamRollEditor.AssignValues("");
			ActionScriptEditor.AssignValues("");
		}

		public void EditLinkData(GenericMultiSelect _ItemData, string _Header, UnityAction<bool, GenericMultiSelect> _SaveAction)
		{
			// Data must be a DS_TrapDataItemData. With this cast, anything else gives a null
			// ItemLink and the reads below fail. No copy is made, so a save edits the caller's
			// object directly.
			ItemLink = _ItemData.Data as DS_TrapsJSON.DS_TrapDataItemData;
			ItemData = _ItemData;
			SaveAction = _SaveAction;
			
			SetUpComponents();
			TitleText.text = _Header;
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(ItemLink.SourceID);
			SourceID = ItemLink.SourceID;
			NameEditor.AssignValues(ItemLink.Name);
			DescriptionEditor.AssignValues(ItemLink.Description);
			DisarmEditor.AssignValues(ItemLink.Disarm);
			DamageEditor.AssignValues(ItemLink.Damage);
			DamRollEditor.AssignValues(ItemLink.DamRoll);
			ActionScriptEditor.AssignValues(ItemLink.ActionScript);
		}

		/// <summary>
		/// Only the name is required, and every other field may be empty.
		/// </summary>
		private bool ValidateData()
		{
			return (!string.IsNullOrEmpty(NameEditor.GetDBValue()));
		}
		
		private void Cancel()
		{
			// Null goes out instead of the row, and AddEditItem reads the result only when the
			// flag is true.
			SaveAction?.Invoke(false, null);
		}
		
		private void SaveData()
		{
			if ((!ValidateData()))
			{
				CS_DialogModule.DialogController.DisplayInformationBox("You must select a name.");
				return;
			}
			
			// Both open methods set ItemData.Data to the linked object, so re-reading it here
			// sends the writes below to the object the opener holds in that row.
			ItemLink = ItemData.Data as DS_TrapsJSON.DS_TrapDataItemData;
			ItemLink.SourceID = SourceID;
			ItemLink.Name = NameEditor.GetDBValue();
			ItemLink.Description = DescriptionEditor.GetDBValue();
			ItemLink.Disarm = DisarmEditor.GetDBValue();
			ItemLink.Damage = DamageEditor.GetDBValue();
			ItemLink.DamRoll = DamRollEditor.GetDBValue();
			ItemLink.ActionScript = ActionScriptEditor.GetDBValue();
			// The same ItemData goes back. For new items, AddEditItem then sets its ID and Title
			// from the saved name.
			SaveAction?.Invoke(true, ItemData);
		}
	}
}
