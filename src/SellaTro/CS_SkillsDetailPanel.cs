/*
 * Shows one skill rule in a detail panel and handles adding, duplicating, deleting and editing
 * skills in the global rules-reference data. PopulatePanel must run first. It stores the skill in
 * MainData, builds a styled rich-text description, sets which controls are visible, and on its
 * first call wires the button listeners. Those listeners read MainData only when clicked. Add,
 * duplicate and edit each create a CS_SkillsEditor in a different edit mode, and when it closes it
 * is destroyed and the search is refreshed on success. Delete removes the matching skill directly,
 * then saves and reloads the JSON data.
 */
using SellaTro.Data;
using SellaTro.UI;
using SellaTro.Utilities;
using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	/// <summary>
	/// CS_SkillsDetailPanel : a consolidated class for containing a SkillsData object
	/// </summary>
	public class CS_SkillsDetailPanel : MonoBehaviour
	{
		#region Declarations
		[Header("Dialog Specific")]
		public ScrollRect DialogScrollRect = null;
		public GameObject EditorControls = null;
		public Button AddButton = null;
		public Button DuplicateButton = null;
		public Button DeleteButton = null;
		public Button EditButton = null;

		[Header("Rule Specific Fields")]
		public TextMeshProUGUI Title = null;
		public Image Portrait = null;
		public TextMeshProUGUI Description = null;
		
		[NonSerialized] public CS_CompendiumRulesEditorSkills MainEditorWindow = null;
		/// <summary>
		/// Stays null until the first PopulatePanel call, and every action reads it.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData MainData = null;
		private bool ListenersAssigned = false;

		private CS_SkillsEditor SkillsEditor = null;
		[SerializeField] private GameObject SkillsEditorPrefab = null;
		#endregion

		#region Populate
		/// <summary>
		/// The description uses TextMeshPro style tags, with &lt;br&gt; for line breaks.
		/// </summary>
		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceSkillStatsData _SkillsData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
		{
			MainData = _SkillsData;

			// Setup Text
			Title.text = MainData.Name;
			
			// Set before the "NOTHING FOUND" check at the end, which can override it.
			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);

			// Do Special Stuff
			StringBuilder _NewDescription = new StringBuilder();

			// Important Information Up Top!
			if (!string.IsNullOrEmpty(MainData.Name)) _NewDescription.AppendFormat("<style=GMGold>{0} ({1})</style><br>", MainData.Name, MainData.Abbr);
			// Resolves the ability code to its display name, or shows "None" when the lookup
			// returns null. The lookup runs twice when it succeeds.
			if (!string.IsNullOrEmpty(MainData.BaseAbility)) _NewDescription.AppendFormat("<style=GMGold>Uses \"{0}\" Ability</style><br>", (CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(MainData.BaseAbility) == null) ? "None" : CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(MainData.BaseAbility).Name);
			// Always added, even when the name is empty. Limits 0 and 10 give "Limits: 0 to 10".
			_NewDescription.AppendFormat("<style=GMGold>Limits: {0} to {1}</style><br>", MainData.LowerLimit, MainData.UpperLimit);

			// A double break leaves a blank line after the description.
			if (!string.IsNullOrEmpty(MainData.Description)) _NewDescription.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

			Description.text = _NewDescription.ToString();

			// Attemtps to scroll the dialog to the top
			if (DialogScrollRect != null)
			{
				// In a ScrollRect, a normalized vertical position of 1 is the top of the content.
				DialogScrollRect.verticalNormalizedPosition = 1f;  
			}

			// Assign the Listeners Once Only!
			if (!ListenersAssigned)
			{
				// Each confirmation offers Cancel, whose action does nothing, and a second button
				// that runs the matching private action.
				AddButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to add a new skill?");

					_NewModalInfo.Button1Details = new EventButtonDetails("Cancel", () =>
					{
					}
					);

					_NewModalInfo.Button2Details = new EventButtonDetails("Add New Rule", () =>
					{
						AddData();
					}
					);

					CS_DialogModule.DialogController.AskQuestion(_NewModalInfo, true);
				}
				);

				DuplicateButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to duplicate the selected skill?");

					_NewModalInfo.Button1Details = new EventButtonDetails("Cancel", () =>
					{
					}
					);

					_NewModalInfo.Button2Details = new EventButtonDetails("Duplicate Rule", () =>
					{
						DuplicateData();
					}
					);

					CS_DialogModule.DialogController.AskQuestion(_NewModalInfo, true);
				}
				);

				DeleteButton.onClick.AddListener(() =>
				{
					// CONFIRM DELETING THE STUFF!
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to remove the selected skill?");

					_NewModalInfo.Button1Details = new EventButtonDetails("Cancel", () =>
					{
					}
					);

					_NewModalInfo.Button2Details = new EventButtonDetails("Remove Rule", () =>
					{
						DeleteData();
					}
					);

					CS_DialogModule.DialogController.AskQuestion(_NewModalInfo, true);
				}
				);

				EditButton.onClick.AddListener(() =>
				{
					EditData();
				}
				);

				// Set once, so later calls only refresh the text and the button states.
				ListenersAssigned = true;
			}

			// Turned back on here because ClearPanel disables them.
			DuplicateButton.interactable = true;
			DeleteButton.interactable = true;
			EditButton.interactable = true;

			// To cope with a missing reference
			if (MainData.Name == "NOTHING FOUND") EditorControls.SetActive(false);
		}

		/// <summary>
		/// Resets the panel when no skill is selected. MainData keeps the previous skill.
		/// </summary>
		public void ClearPanel()
		{
			Title.text = "Nothing Selected";
			Description.text = "";
			DuplicateButton.interactable = false;
			DeleteButton.interactable = false;
			EditButton.interactable = false;
		}

		//*************
		// Modal Actions
		//*************
		private void AddData()
		{
			// Clears the search text before a new skill is added.
			MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

			// Get the Panels going...
			SkillsEditor = Instantiate(SkillsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SkillsEditor>();

			// Null data with Add mode gives the editor an empty form.
			SkillsEditor.SetData(null);
			SkillsEditor.PopulatePanel("New Skill", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
			{
				// Unity's overloaded null test also treats an already destroyed editor as null.
				if (SkillsEditor != null) Destroy(SkillsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}

		/// <summary>
		/// Passes the current skill with Duplicate mode, so the editor starts from a copy of its
		/// values.
		/// </summary>
		private void DuplicateData()
		{
			// Get the Panels going...
			SkillsEditor = Instantiate(SkillsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SkillsEditor>();

			SkillsEditor.SetData(MainData);
			SkillsEditor.PopulatePanel("Duplicate Skill", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
			{
				if (SkillsEditor != null) Destroy(SkillsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}
		
		/// <summary>
		/// Deletes by name, not by reference, so the match is found in the stored list.
		/// </summary>
		private void DeleteData()
		{
			// Walks backward so that RemoveAt cannot shift entries that are still to be checked.
			for (int _Index = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.Count - 1; _Index >= 0; _Index--)
			{
				// The match ignores case, so "Stealth" also matches "stealth".
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData[_Index].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
				{
					// Only the first match found from the end is removed, because the method
					// returns right after it.
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SkillStatData.RemoveAt(_Index);

					// The list is saved first and then reloaded, so the in-memory data is rebuilt
					// from the saved file.
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

					// Passes the same "NOTHING FOUND" string that PopulatePanel checks for to hide
					// the controls.
					MainEditorWindow.RefreshSearch("NOTHING FOUND");

					return;
				}
			}
		}

		private void EditData()
		{
			// Get the Panels going...
			SkillsEditor = Instantiate(SkillsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SkillsEditor>();

			// Passes the current skill with Edit mode. The callback follows the same
			// destroy-then-refresh steps as add and duplicate.
			SkillsEditor.SetData(MainData);
			SkillsEditor.PopulatePanel("Change Skill", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
			{
				if (SkillsEditor != null) Destroy(SkillsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}
		#endregion
	}
}
