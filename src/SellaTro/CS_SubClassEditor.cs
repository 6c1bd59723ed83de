using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Data;

namespace SellaTro
{
	/// <summary>
	/// Editor for one sub class record; it edits the live record in the list for Edit mode and
	/// appends a new record for Add and Duplicate, then writes the JSON file and reloads it.
	/// </summary>
	public class CS_SubClassEditor : BC_CompendiumDataEditor
	{
		/// <summary>
		/// The subclass original data
		/// </summary>
		DS_SubClassesJSON.DS_SubClassData OriginalData = null;

		//Class-Specific Fields
		[Header("Sub Class Specific Fields")]

		//Input Field and Button for Sub Class Name
		[SerializeField]
		CS_EditWithButton SubClassNameEditor = null;

		//Input Field and Button for Class Name
		[SerializeField]
		CS_EditWithButton ClassNameEditor = null;

		//Input Field and Button for Type
		[SerializeField]
		CS_EditWithButton TypeEditor = null;

		//Input Field and Button for Description
		[SerializeField]
		CS_EditWithButton DescriptionEditor = null;

		//Input Field and Button for Action Script
		[SerializeField]
		CS_EditWithButton ActionScriptEditor = null;

		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="_TableData">The table data.</param>
		public void SetData(DS_SubClassesJSON.DS_SubClassData _TableData)
		{
			// The record is kept by reference, so in Edit mode saving writes straight into the
			// object held by the sub class list.
			OriginalData = _TableData;

			//Set Up Sub Class Name Dialogue Box
			SubClassNameEditor.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails details = new ModalPanelDetails("Change Sub Class Name", SubClassNameEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) =>
				{
					SubClassNameEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			//Set Up Class Name Dialogue Box
			ClassNameEditor.InputFieldButton.onClick.AddListener(() =>
			{
				// The class picker can return several classes, but only the first one is kept as
				// the parent class name.
				ModalPanelDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>> details = new ModalPanelDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>>("Class Compendium", "Class Compendium");
				details.Button1Details = new EventButtonDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>>("Close", (List<DS_ClassesJSON.DS_ClassData> x) => { });
				details.Button2Details = new EventButtonDetails<UnityAction<List<DS_ClassesJSON.DS_ClassData>>>("Save Classes", (List<DS_ClassesJSON.DS_ClassData> x) =>
				{
					//Update records
					if (x.Count > 0) ClassNameEditor.AssignValues(x[0].Name);
				});

				//Set up class dialog box
				CS_DialogGameModule.DialogController.ClassMultiSelectDialog(details, false, ClassNameEditor.GetDBValue(), null, false);
			});

			//Set Up Type Dialogue Box
			TypeEditor.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails details = new ModalPanelDetails("Change Sub Class Type", TypeEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) =>
				{
					TypeEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

			//Set Up Description Dialogue Box
			DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails details = new ModalPanelDetails("Change Sub Class Description", DescriptionEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update Description", () => { }, (x) =>
				{
					DescriptionEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			ActionScriptEditor.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails details = new ModalPanelDetails("Change Sub Class Action Script", ActionScriptEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update Action Script", () => { }, (x) =>
				{
					ActionScriptEditor.AssignValues(x);
				});

				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			//Set Up Source Dialogue Box
			SourceButton.onClick.AddListener(() =>
			{
				ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> details = new ModalPanelDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
				details.Button1Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) => { });
				details.Button2Details = new EventButtonDetails<UnityAction<List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", (List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) =>
				{
					//Update records
					if (_Source.Count > 0)
					{
						SourceText.text = _Source[0].DisplayStyle;
						SourceID = _Source[0].Lookup;
					}
				});

				//Set up source dialog box
				CS_DialogGameModule.DialogController.SourceMultiSelectDialog(details, false, null, null, false);
			});
		}

		/// <summary>
		/// Populates the display.
		/// </summary>
		protected override void PopulateDisplay()
		{
			// OriginalData must be set before this runs; a null record would throw here.
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
			SourceID = OriginalData.SourceID;
			//Duplicating
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
				SubClassNameEditor.AssignValues(OriginalData.SubClassName + " (Copy)");
			else
				SubClassNameEditor.AssignValues(OriginalData.SubClassName);
			// Duplicate mode keeps the parent class, so the "(Copy)" suffix is what keeps the
			// name/class pair unique (e.g. "Champion" becomes "Champion (Copy)").
			ClassNameEditor.AssignValues(OriginalData.ClassName);
			TypeEditor.AssignValues(OriginalData.SubClassType);
			DescriptionEditor.AssignValues(OriginalData.Description);
			ActionScriptEditor.AssignValues(OriginalData.ActionScript);
		}

		/// <summary>
		/// Clears the display.
		/// </summary>
		protected override void ClearDisplay()
		{
			SubClassNameEditor.Clear();
			ClassNameEditor.Clear();
			TypeEditor.Clear();
			// Passing null asks the reference data for its display text when no source is set,
			// matching the empty SourceID below.
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";
			DescriptionEditor.Clear();
			ActionScriptEditor.Clear();
		}

		/// <summary>
		/// Sets the what is available for this game set.
		/// </summary>
		protected override void SetWhatIsAvailableForThisGameSet()
		{
		}

		/// <summary>
		/// Validates the data.
		/// </summary>
		protected override bool ValidateData()
		{

			//Does sub class have name and class
			if (string.IsNullOrEmpty(SubClassNameEditor.GetDBValue()) || string.IsNullOrEmpty(ClassNameEditor.GetDBValue()))
			{
				// Both values are needed because a sub class is looked up by its class name
				// together with its sub class name.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub Class", "Sub Class Name and class name cannot be blank.", 0f);
				return false;
			}

			//Duplicate check for add
			if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.SubClassListData.GetSubClass(ClassNameEditor.GetDBValue(), SubClassNameEditor.GetDBValue()) != null)
			{
				// Add and Duplicate reject any existing record with the same class and sub class
				// name.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub Class", "Sub Class name in this class already exists.  Either create a new sub class or change the existing one.", 0f);
				return false;
			}

			//Duplicate check for edit
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.SubClassListData.GetSubClass(ClassNameEditor.GetDBValue(), SubClassNameEditor.GetDBValue()) != null && OriginalData != null && !(OriginalData.SubClassName.Equals(SubClassNameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase) && OriginalData.ClassName.Equals(ClassNameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase)))
			{
				// In Edit mode a match is allowed only when the class and name are unchanged apart
				// from letter case, since that match is the record being edited.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub Class", "Sub Class name already exists.  Either create a new sub class or change the existing one.", 0f);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Saves the data.
		/// </summary>
		protected override void SaveData()
		{
			//Check if data is valid
			if (!ValidateData()) return;

			// Stays null if the mode is none of Edit, Add or Duplicate, or if OriginalData is null
			// in Edit mode.
			DS_SubClassesJSON.DS_SubClassData UpdatedData = null;

			//Edit Mode
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
			{
				//Set to the current record
				UpdatedData = OriginalData;
				
				//Populate Data
				if (UpdatedData != null)
				{
					// Overwrites the shared record in place, so nothing is added to the list.
					PopulateDataForSaving(UpdatedData);
					CS_GlobalData.GlobalDataInstance.SubClassListData.SaveJSON();
				}
			}
			else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
			{
				//Create new record
				UpdatedData = new DS_SubClassesJSON.DS_SubClassData();

				//Populate Data
				PopulateDataForSaving(UpdatedData);

				//Save to JSON
				CS_GlobalData.GlobalDataInstance.SubClassListData.SubClassesJSON.SubClassData.Add(UpdatedData);
				// Saves before the reload below so the reload reads back the new record instead of
				// dropping it.
				CS_GlobalData.GlobalDataInstance.SubClassListData.SaveJSON();
			}

			//Reload data
			CS_GlobalData.GlobalDataInstance.SubClassListData.LoadJSON();

			//Call Event of Finished
			Finished?.Invoke(true, UpdatedData.SubClassName);
		}

		/// <summary>
		/// Populates the data for saving.
		/// </summary>
		/// <param name="_UpdateData">The update data.</param>
		protected void PopulateDataForSaving(DS_SubClassesJSON.DS_SubClassData _UpdateData)
		{
			// Every field is copied from the editors, so a field the user never touched is saved
			// with its displayed value.
			_UpdateData.SubClassName = SubClassNameEditor.GetDBValue();

			_UpdateData.ClassName = ClassNameEditor.GetDBValue();

			_UpdateData.SubClassType = TypeEditor.GetDBValue();

			_UpdateData.SourceID = SourceID;

			_UpdateData.Description = DescriptionEditor.GetDBValue();

			_UpdateData.ActionScript = ActionScriptEditor.GetDBValue();
		}
	}
}
