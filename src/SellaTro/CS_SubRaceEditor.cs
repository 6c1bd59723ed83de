/*
 * Edits one sub-race record through a form of field editors, a race dropdown and a source picker.
 * SetData stores the record, hooks each button to a dialog whose confirm action writes the result
 * back into its editor, and fills the race dropdown with race names sorted by name.
 * PopulateDisplay copies the stored record into the form, or ClearDisplay resets it. SaveData
 * checks the form with ValidateData, then either updates the stored record or appends a new one,
 * writes and reloads the sub-race JSON, and raises Finished with the saved name.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using SellaTro.Data;

namespace SellaTro
{
	public class CS_SubRaceEditor : BC_CompendiumDataEditor
	{
		/// <summary>
		/// Record given to SetData. In Edit mode SaveData overwrites its fields and saves it, while
		/// in Duplicate mode it only supplies starting values for the form.
		/// </summary>
		private DS_SubRacesJSON.DS_SubRaceData OriginalData = null;

		//subrace-Specific Fields
		[Header("Sub-Race Specific Fields")]

		//Input Field and Button for Name
		[SerializeField]
		private CS_EditWithButton NameEditor = null;

		//Input Field and Button for Race
		[SerializeField]
		private CS_DropDownWithButtonNew RaceEditor = null;

		//Input Field and Button for Ability Score Increase
		[SerializeField]
		private CS_EditWithButton AbilityScoreIncreaseEditor = null;

		//Input Field and Button for Description
		[SerializeField]
		private CS_EditWithButton DescriptionEditor = null;

		//Action Script
		[SerializeField]
		private CS_EditWithButton ActionScriptEditor = null;

		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="_TableData">The table data.</param>
		public void SetData(DS_SubRacesJSON.DS_SubRaceData _TableData)
		{
			// PopulateDisplay reads OriginalData.SourceID with no null check, so SetData must run
			// first and receive a non-null record.
			OriginalData = _TableData;

			//Set Up Name Dialogue Box
			NameEditor.InputFieldButton.onClick.AddListener(() =>
			{
				// The dialog opens with the editor's current display text so the user edits the
				// existing value.
				ModalPanelDetails details = new ModalPanelDetails("Change Sub-Race Name", NameEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				// Only the third argument reacts to the entered string x, writing it back into the
				// name editor; the second argument does nothing.
				details.Button2Details = new EventButtonDetails("Update Name", () => { }, (x) =>
				{
					NameEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
			});

            //Set up dropdown options
            RaceEditor.SetUpDropdown(CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_RaceList => _RaceList.Name).Select(_RaceList => _RaceList.Name).ToList(), (Sprite[])null, CS_GlobalData.GlobalDataInstance.RaceListData.RacesJSON.RaceData.OrderBy(_RaceList => _RaceList.Name).Select(_RaceList => _RaceList.Name).ToList(), (System.Collections.Generic.List<int>)null);

            //Set Up Race Dialogue Box
            RaceEditor.DropDownFieldButton.onClick.AddListener(() =>
			{
				// The race picker returns a single race record instead of a list, so there is no
				// empty-list case to guard.
				ModalPanelDetails<UnityAction<DS_RacesJSON.DS_RaceData>> details = new ModalPanelDetails<UnityAction<DS_RacesJSON.DS_RaceData>>("Race Selection", "Races");
				details.Button1Details = new EventButtonDetails<UnityAction<DS_RacesJSON.DS_RaceData>>("Close", (DS_RacesJSON.DS_RaceData _) => { });
				details.Button2Details = new EventButtonDetails<UnityAction<DS_RacesJSON.DS_RaceData>>("Choose Race", (DS_RacesJSON.DS_RaceData x) =>
				{
					// A null choice means no race was picked, so the dropdown keeps its current
					// value.
					if (x == null) return;
					// The dropdown changes only when the picked name differs. A name missing from
					// the list built in SetData gives GetIndex -1, which falls back to index 0.
					if (x.Name != RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value))
						RaceEditor.DropDownField.value = RaceEditor.GetIndex(x.Name) == -1 ? 0 : RaceEditor.GetIndex(x.Name);
				});

				//Set up race dialog box
				CS_DialogGameModule.DialogController.RaceBuilderDialog(details, false, RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value));
			});

			//Set Up Ability Score Increase Dialogue Box
			AbilityScoreIncreaseEditor.InputFieldButton.onClick.AddListener(() =>
			{
				// Multi-line input is allowed here, so the text can hold line breaks.
				ModalPanelDetails details = new ModalPanelDetails("Change Sub-Race Ability Score Increase Details", AbilityScoreIncreaseEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update", () => { }, (x) =>
				{
					AbilityScoreIncreaseEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			//Set Up Description Dialogue Box
			DescriptionEditor.InputFieldButton.onClick.AddListener(() =>
			{
				ModalPanelDetails details = new ModalPanelDetails("Change Sub-Race Description", DescriptionEditor.GetDisplayText());
				details.Button1Details = new EventButtonDetails("Cancel", () => { });
				details.Button2Details = new EventButtonDetails("Update Description", () => { }, (x) =>
				{
					DescriptionEditor.AssignValues(x);
				});

				//Set up to input value
				CS_DialogModule.DialogController.GetInput(details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline);
			});

			//Set Up Source Dialogue Box
			SourceButton.onClick.AddListener(() =>
			{
				// The source dialog returns a list, but the confirm action uses only its first
				// item.
				ModalPanelDetails<UnityAction<System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>> details = new ModalPanelDetails<UnityAction<System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Source Compendium", "Source Compendium");
				details.Button1Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Close", (System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> x) => { });
				details.Button2Details = new EventButtonDetails<UnityAction<System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData>>>("Save Source", (System.Collections.Generic.List<DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData> _Source) =>
				{
					//Update records
					if (_Source.Count > 0)
					{
						// SourceText shows the display form, while SourceID keeps the lookup key
						// that PopulateDataForSaving writes to the record.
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
			// The label is rebuilt from the stored ID through the global rules reference data
			// rather than read from the record.
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(OriginalData.SourceID);
			SourceID = OriginalData.SourceID;
			//Duplicating
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
				NameEditor.AssignValues(OriginalData.Name + " (Copy)");
			else
				NameEditor.AssignValues(OriginalData.Name);
			// The race is selected by matching the stored BaseRace name against the dropdown's
			// name list.
			RaceEditor.DropDownField.value = RaceEditor.GetIndex(OriginalData.BaseRace);
			AbilityScoreIncreaseEditor.AssignValues(OriginalData.AbilityScoreIncrease);
			// DescriptionEditor holds the record's Note field.
			DescriptionEditor.AssignValues(OriginalData.Note);
		}

		/// <summary>
		/// Clears the display.
		/// </summary>
		protected override void ClearDisplay()
		{
			NameEditor.Clear();

			// The display text for a null source is paired with an empty SourceID, so a save
			// without picking a source stores an empty ID.
			SourceText.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(null);
			SourceID = "";

			//Empty the Race
			RaceEditor.DropDownField.value = 0;

			AbilityScoreIncreaseEditor.Clear();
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
		/// The checks run in order; the first failure shows an information box and returns false,
		/// so only one message appears at a time.
		/// </summary>
		protected override bool ValidateData()
		{
			//The name has to have something
			if (string.IsNullOrEmpty(NameEditor.GetDBValue()))
			{
				// Only the name is required. The other fields may be empty.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub-Race", "Sub-Race Name cannot be blank.", 0f);
				return false;
			}

			//Duplicate check for add
			if ((EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate) && CS_GlobalData.GlobalDataInstance.SubRaceListData.GetSubRace(NameEditor.GetDBValue()) != null)
			{
				// The lookup takes only the name, so in Add or Duplicate mode a name already used
				// by any stored sub-race is rejected.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub-Race", "Sub-Race name already exists.  Either create a new sub-race or change the existing one.", 0f);
				return false;
			}

			//Duplicate check for edit
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit && CS_GlobalData.GlobalDataInstance.SubRaceListData.GetSubRace(NameEditor.GetDBValue()) != null && OriginalData != null && !OriginalData.Name.Equals(NameEditor.GetDBValue(), System.StringComparison.OrdinalIgnoreCase))
			{
				// A match is allowed when the new name equals the original ignoring case, since
				// that match is the record being edited. For example, renaming "Hill" to "HILL"
				// passes, but renaming it to an existing "Mountain" fails.
				CS_DialogModule.DialogController.DisplayInformationBox("Invalid Sub-Race", "Sub-Race name already exists.  Either create a new sub-race or change the existing one.", 0f);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Validation runs again here, so a failed save changes nothing: nothing is saved or
		/// reloaded and Finished is not raised.
		/// </summary>
		protected override void SaveData()
		{
			//Check if data is valid
			if (!ValidateData()) return;

			// Holds whichever record was written, and its Name is passed to Finished.
			DS_SubRacesJSON.DS_SubRaceData UpdatedData = null;

			//Edit Mode
			if (EditMode == CS_GlobalCollections.ENUM_EditMode.Edit)
			{
				//Set to the current record
				UpdatedData = OriginalData;

				//Populate Data
				if (UpdatedData != null)
				{
					// Edit mode changes OriginalData in place and adds nothing, so SaveJSON writes
					// the changed fields without creating a second entry.
					PopulateDataForSaving(UpdatedData);
					CS_GlobalData.GlobalDataInstance.SubRaceListData.SaveJSON();
				}
			}
			else if (EditMode == CS_GlobalCollections.ENUM_EditMode.Add || EditMode == CS_GlobalCollections.ENUM_EditMode.Duplicate)
			{
				//Create new record
				UpdatedData = new DS_SubRacesJSON.DS_SubRaceData();

				//Populate Data
				PopulateDataForSaving(UpdatedData);

				//Save to JSON
				CS_GlobalData.GlobalDataInstance.SubRaceListData.SubRacesJSON.SubRaceData.Add(UpdatedData);
				// The new record is appended to the list before SaveJSON so it is included in the
				// saved file.
				CS_GlobalData.GlobalDataInstance.SubRaceListData.SaveJSON();
			}

			//Reload data
			CS_GlobalData.GlobalDataInstance.SubRaceListData.LoadJSON();

			//Call Event of Finished
			Finished?.Invoke(true, UpdatedData.Name);
		}

		/// <summary>
		/// Populates the data for saving.
		/// </summary>
		/// <param name="_UpdateData">The update data.</param>
		protected void PopulateDataForSaving(DS_SubRacesJSON.DS_SubRaceData _UpdateData)
		{
			// Each field is read from its editor's DB value rather than its display text.
			_UpdateData.Name = NameEditor.GetDBValue();

            // SourceID is the lookup key set by PopulateDisplay, ClearDisplay or the source
            // dialog.
            _UpdateData.SourceID = SourceID;

            // BaseRace is stored as the race name at the selected dropdown index, not as the
            // index.
            _UpdateData.BaseRace = RaceEditor.GetStringValueByIndex(RaceEditor.DropDownField.value);

			// The ability score increase is saved as the editor's free text.
			_UpdateData.AbilityScoreIncrease = AbilityScoreIncreaseEditor.GetDBValue();

			// Note is taken from DescriptionEditor, matching how PopulateDisplay fills that
			// editor.
			_UpdateData.Note = DescriptionEditor.GetDBValue();
		}
	}
}
