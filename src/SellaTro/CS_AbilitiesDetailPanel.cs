/*
 * Shows one ability record from the rules reference data and offers add, duplicate, delete and
 * edit actions on it. The owning editor window calls PopulatePanel with the selected record, which
 * keeps it in MainData, builds the title and rich-text description and wires the buttons once;
 * ClearPanel blanks the view. Add, duplicate and delete ask for confirmation in a modal dialog
 * first, while edit opens at once. Add, duplicate and edit spawn an editor prefab whose callback
 * destroys it and, on success, refreshes the window's search to the returned ID. Delete removes
 * the record from the global list, saves, reloads and refreshes.
 */
using SellaTro.Data;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_AbilitiesDetailPanel : MonoBehaviour
	{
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

		[System.NonSerialized] public CS_CompendiumRulesEditorAbilities MainEditorWindow = null;

		/// <summary>
		/// The record last passed to PopulatePanel; the button handlers read it when clicked, so
		/// they always act on the ability currently shown.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData MainData = null;
		/// <summary>
		/// Guards the listener wiring in PopulatePanel, which runs on every selection; without it
		/// each call would add another listener and one click would open several dialogs.
		/// </summary>
		private bool ListenersAssigned = false;
		private CS_AbilitiesEditor AbilitiesEditor = null;
		[SerializeField] private GameObject AbilitiesEditorPrefab = null;

		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceBasicNameDescAbbrLimitsWithStrLookupData _AbilitiesData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
		{
			MainData = _AbilitiesData;

			// Main Data
			Title.text = MainData.Name;

			// Controls
			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);

			// Description Block
			StringBuilder _Builder = new StringBuilder();
			if(!string.IsNullOrEmpty(MainData.Name))
				_Builder.AppendFormat("<style=GMGold>{0} ({1})</style><br>", MainData.Name, MainData.Abbr);

			// Limits
			_Builder.AppendFormat("<style=GMGold>Limits: {0} to {1}</style><br>", MainData.LowerLimit, MainData.UpperLimit);

			if(!string.IsNullOrEmpty(MainData.Description))
				_Builder.AppendFormat("<style=Description>{0}</style><br>", MainData.Description);

			// Name and Abbr appear only when Name is set, but the limits line is always added;
			// e.g. Name "Strength", Abbr "STR" and limits 3 and 18 render "Strength (STR)" then
			// "Limits: 3 to 18".
			Description.text = _Builder.ToString();

			// Reset View
			if (DialogScrollRect != null) { DialogScrollRect.verticalNormalizedPosition = 1.0f; }

			// Assign Events
			if (!ListenersAssigned)
			{
				AddButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to add a new abilities?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Add New Rule", ()=>
					{
						AddData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DuplicateButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to duplicate the selected abilities?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Duplicate Rule", () =>
					{
						DuplicateData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DeleteButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to remove the selected abilities?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Remove Rule", () =>
					{
						DeleteData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				EditButton.onClick.AddListener(() =>
				{
					EditData();
				});

				ListenersAssigned = true;
			}

			// Always Show
			DuplicateButton.interactable = true;
			DeleteButton.interactable = true;
			// Re-enables the buttons that ClearPanel turns off; a record named NOTHING FOUND then
			// hides the whole control group, whatever _ExposeControls said.
			EditButton.interactable = true;

			// Nothing selected
			if (MainData.Name == "NOTHING FOUND") { EditorControls.SetActive(false); }
		}

		/// <summary>
		/// Leaves MainData and the Add button untouched, so adding stays possible while duplicate,
		/// delete and edit are greyed out until the next PopulatePanel.
		/// </summary>
		public void ClearPanel()
		{
			Title.text = "Nothing Selected";
			Description.text = "";

			DuplicateButton.interactable = false;
			DeleteButton.interactable = false;
			EditButton.interactable = false;
		}

		private void AddData()
		{
			MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

			AbilitiesEditor = Instantiate(AbilitiesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AbilitiesEditor>();

			// Null gives the editor no record to start from, unlike duplicate and edit, which hand
			// it MainData.
			AbilitiesEditor.SetData(null);
			AbilitiesEditor.PopulatePanel("New Ability", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) =>
			{
				// Runs on both success and failure; Unity's overloaded null check also treats an
				// already destroyed object as null. The search is refreshed to the returned ID
				// only on success.
				if (AbilitiesEditor != null) { Destroy(AbilitiesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}

		private void DuplicateData()
		{
			AbilitiesEditor = Instantiate(AbilitiesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AbilitiesEditor>();

			AbilitiesEditor.SetData(MainData);
			AbilitiesEditor.PopulatePanel("Duplicate Ability", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) =>
			{
				if (AbilitiesEditor != null) { Destroy(AbilitiesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}

		private void DeleteData()
		{
			// Scans from the end and returns after the first case-insensitive Name match, so at
			// most one entry is removed; e.g. with "Strength" at index 0 and "STRENGTH" at index
			// 1, only index 1 goes.
			for (int i = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.Count - 1; i >= 0; i--)
			{
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData[i].Name.Equals(MainData.Name, System.StringComparison.OrdinalIgnoreCase))
				{
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityStatData.RemoveAt(i);
					// The removal is saved and then reloaded before the window refreshes with the
					// NOTHING FOUND placeholder; if no entry matches, nothing is saved or
					// refreshed.
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

					MainEditorWindow.RefreshSearch("NOTHING FOUND");
					return;
				}
			}
		}

		private void EditData()
		{
			AbilitiesEditor = Instantiate(AbilitiesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AbilitiesEditor>();

			AbilitiesEditor.SetData(MainData);
			AbilitiesEditor.PopulatePanel("Change Ability", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
			{
				if (AbilitiesEditor != null) { Destroy(AbilitiesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}
	}
}
