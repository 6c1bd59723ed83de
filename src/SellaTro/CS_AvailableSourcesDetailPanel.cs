/*
 * Shows one content source entry from the rules reference data and lets the user add, duplicate,
 * delete or edit it. PopulatePanel stores the entry in MainData and writes a rich-text summary of
 * its name, lookup, enabled state, display style and description. It attaches the button listeners
 * only on its first call, and ClearPanel resets the text and disables the record-specific buttons.
 * Add, duplicate and delete are confirmed in a modal dialog first. Add, duplicate and edit open a
 * spawned editor whose callback destroys it and refreshes the owning window's search on success,
 * while delete finds the entry by Lookup, removes it, then saves, reloads and refreshes.
 */
using SellaTro.Data;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_AvailableSourcesDetailPanel : MonoBehaviour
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

		[System.NonSerialized] public CS_CompendiumRulesEditorAvailableSources MainEditorWindow = null;

		/// <summary>
		/// The entry shown now; the handlers read it when clicked, so a later PopulatePanel call
		/// points them at the new entry without rewiring.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData MainData = null;
		/// <summary>
		/// Set after the first PopulatePanel so repeated selections do not stack duplicate
		/// listeners on the same buttons.
		/// </summary>
		private bool ListenersAssigned = false;
		private CS_AvailableSourcesEditor AvailableSourcesEditor = null;
		[SerializeField] private GameObject AvailableSourcesEditorPrefab = null;

		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceSourceLookupData _AvailableSourcesData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
		{
			MainData = _AvailableSourcesData;

			// Main Data
			Title.text = MainData.Name;

			// Controls
			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);

			// Description Block
			StringBuilder _Builder = new StringBuilder();
			// The heading pairs Name with Lookup, e.g. "Core Rules (CORE)", and is skipped when
			// Name is empty even if Lookup is set.
			if(!string.IsNullOrEmpty(MainData.Name))
				_Builder.AppendFormat("<style=GMGold>{0} ({1})</style><br>", MainData.Name, MainData.Lookup);

			// Enabled
			if (MainData.Enabled) { _Builder.AppendLine("<color=green>CONTENT SOURCE CURRENTLY ENABLED</color>"); }
			else { _Builder.AppendLine("<color=grey>CONTENT SOURCE IS DISABLED</color>"); }

			// The enabled line always appears, green when Enabled is true and grey otherwise, and
			// ends with AppendLine's plain newline rather than <br>; DisplayStyle follows as raw
			// text only when non-empty.
			if(!string.IsNullOrEmpty(MainData.DisplayStyle))
				_Builder.AppendFormat("{0}<br>", MainData.DisplayStyle);

			if (!string.IsNullOrEmpty(MainData.Description))
				_Builder.AppendFormat("<br><style=Description>{0}</style><br><br>", MainData.Description);

			Description.text = _Builder.ToString();

			// Reset View
			if (DialogScrollRect != null) { DialogScrollRect.verticalNormalizedPosition = 1.0f; }

			// Assign Events
			if (!ListenersAssigned)
			{
				// Each confirm dialog runs its action only from the second button; the first is
				// Cancel with an empty handler.
				AddButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to add a new content source?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Add New Source", ()=>
					{
						AddData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DuplicateButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to duplicate the selected content source?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Duplicate Source", () =>
					{
						DuplicateData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DeleteButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to remove the selected content source?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Remove Source", () =>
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
			// Re-enabled because ClearPanel turns them off; a NOTHING FOUND placeholder then hides
			// the whole control group regardless of _ExposeControls.
			EditButton.interactable = true;

			// Nothing selected
			if (MainData.Name == "NOTHING FOUND") { EditorControls.SetActive(false); }
		}

		/// <summary>
		/// Leaves MainData and the Add button as they were, so adding stays possible while nothing
		/// is selected.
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

			AvailableSourcesEditor = Instantiate(AvailableSourcesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AvailableSourcesEditor>();

			AvailableSourcesEditor.SetData(null);
			AvailableSourcesEditor.PopulatePanel("New Content Source", CS_GlobalCollections.ENUM_EditMode.Add, (_Success, _ID) =>
			{
				// Runs whether or not the edit succeeded; Unity's null check treats a destroyed
				// editor as null. Only success refreshes the search to the returned ID.
				if (AvailableSourcesEditor != null) { Destroy(AvailableSourcesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}

		private void DuplicateData()
		{
			AvailableSourcesEditor = Instantiate(AvailableSourcesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AvailableSourcesEditor>();

			AvailableSourcesEditor.SetData(MainData);
			AvailableSourcesEditor.PopulatePanel("Duplicate Content Source", CS_GlobalCollections.ENUM_EditMode.Duplicate, (_Success, _ID) =>
			{
				if (AvailableSourcesEditor != null) { Destroy(AvailableSourcesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}

		private void DeleteData()
		{
			// Matches on Lookup, not Name, ignoring case, scanning from the end and returning
			// after the first hit; e.g. with "core" at index 2 and "CORE" at index 5, only index 5
			// is removed.
			for (int i = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.Count - 1; i >= 0; i--)
			{
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources[i].Lookup.Equals(MainData.Lookup, System.StringComparison.OrdinalIgnoreCase))
				{
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AvailableSources.RemoveAt(i);
					// The change is saved and reloaded before the window refreshes with the
					// NOTHING FOUND placeholder; with no match nothing is saved.
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.SaveJSON();
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.LoadJSON();

					MainEditorWindow.RefreshSearch("NOTHING FOUND");
					return;
				}
			}
		}

		private void EditData()
		{
			AvailableSourcesEditor = Instantiate(AvailableSourcesEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_AvailableSourcesEditor>();

			AvailableSourcesEditor.SetData(MainData);
			AvailableSourcesEditor.PopulatePanel("Change Content Source", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
			{
				if (AvailableSourcesEditor != null) { Destroy(AvailableSourcesEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}
	}
}
