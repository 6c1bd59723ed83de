/*
 * Shows one special roll in a detail panel, with a test roll and actions to add, duplicate, delete
 * and edit rolls in the global rules-reference data. PopulatePanel must run first. It stores the
 * roll in MainData, fills the title, source line and rich-text description, sets which controls
 * are visible, and on its first call wires the five button listeners. Those listeners read
 * MainData only when clicked. Add, duplicate and edit open a CS_SpecialRollsEditor whose close
 * callback destroys it and refreshes the search on success. Delete removes the roll and any
 * references to its name from main roll entries, then saves and reloads the JSON data.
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
	/// CS_SpecialRollsDetailPanel : a consolidated class for containing a SpecialRolls object
	/// </summary>
	public class CS_SpecialRollsDetailPanel : MonoBehaviour
	{
		#region Declarations
		[Header("Dialog Specific")]
		public ScrollRect DialogScrollRect = null;
		public GameObject EditorControls = null;
		public Button AddButton = null;
		public Button DuplicateButton = null;
		public Button DeleteButton = null;
		public Button EditButton = null;
		/// <summary>
		/// Runs the roll's value expression through the rolling utility, without an editor.
		/// </summary>
		public Button TestRollButton = null;

		[Header("Rule Specific Fields")]
		public TextMeshProUGUI Title = null;
		/// <summary>
		/// Filled from the roll's SourceID and cleared by ClearPanel.
		/// </summary>
		public TextMeshProUGUI Source = null;
		public Image Portrait = null;
		public TextMeshProUGUI Description = null;
		
		[NonSerialized] public CS_CompendiumRulesEditorSpecialRolls MainEditorWindow = null;
		/// <summary>
		/// Stays null until the first PopulatePanel call, and every action and the test roll read
		/// it.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup MainData = null;
		private bool ListenersAssigned = false;
		
		private CS_SpecialRollsEditor SpecialRollsEditor = null;
		[SerializeField] private GameObject SpecialRollsEditorPrefab = null;
		#endregion

		#region Populate
		/// <summary>
		/// Every flag defaults to true, so a caller passing only the data gets full details, the
		/// editing controls and the Add button.
		/// </summary>
		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceRollsSpecialSetup _SpecialRollsData, bool _ShowAllDetails = true, bool _ExposeControls = true, bool _ExposeAddButton = true)
		{
			MainData = _SpecialRollsData;

			// Setup Text
			Title.text = MainData.Name;

			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);

			// The global rules data turns SourceID into the text shown here.
			Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

			// Set Common Styling
			StringBuilder _NewDescription = new StringBuilder();

			// The Value line is skipped when Value is empty. A value of "2d6" would show "Value:
			// 2d6".
			if (!string.IsNullOrEmpty(MainData.Value)) _NewDescription.AppendFormat("<style=GMGold>Value: {0}</style><br>", MainData.Value);
			// Always adds exactly one of these two lines, so custom-roll visibility is stated
			// either way.
			_NewDescription.Append((MainData.ShowInCustomRolls) ? "<style=GMGold>Shown in Custom Rolls Dialog</style><br><br>" : "<style=GMGold>Hidden from Custom Rolls Dialog</style><br><br>" );

			// A double break leaves a blank line after the description.
			if (!string.IsNullOrEmpty(MainData.Description)) _NewDescription.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);
			// Shows only a centred green marker, not the script text.
			if (!string.IsNullOrEmpty(MainData.ActionScript)) _NewDescription.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

			Description.text = _NewDescription.ToString();

			// Attemtps to scroll the dialog to the top
			if (DialogScrollRect != null)
			{
				DialogScrollRect.verticalNormalizedPosition = 1f;  
			}

			// Assign the Listeners Once Only!
			if (!ListenersAssigned)
			{
				AddButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to add a new special roll?");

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
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to duplicate the selected special roll?");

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
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to remove the selected special roll?");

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

				// The test handler is wired once, together with the others.
				TestRollButton.onClick.AddListener(() =>
				{
					TestRoll();
				}
				);

				EditButton.onClick.AddListener(() =>
				{
					EditData();
				}
				);

				ListenersAssigned = true;
			}

			// TestRollButton is re-enabled here along with the others, because ClearPanel disables
			// all four.
			DuplicateButton.interactable = true;
			DeleteButton.interactable = true;
			TestRollButton.interactable = true;
			EditButton.interactable = true;

			// To cope with a missing reference
			if (MainData.Name == "NOTHING FOUND") EditorControls.SetActive(false);
		}

		/// <summary>
		/// Resets the panel when no roll is selected. MainData keeps the previous roll.
		/// </summary>
		public void ClearPanel()
		{
			Title.text = "Nothing Selected";
			Source.text = "";
			Description.text = "";
			DuplicateButton.interactable = false;
			DeleteButton.interactable = false;
			TestRollButton.interactable = false;
			EditButton.interactable = false;
		}

		//*************
		// Modal Actions
		//*************
		private void AddData()
		{
			// Clears the search text before a new special roll is added.
			MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

			// Get the Panels going...
			SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();

			// Null data with Add mode gives the editor an empty form.
			SpecialRollsEditor.SetData(null);
			SpecialRollsEditor.PopulatePanel("New Special Roll", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
			{
				if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}

		private void DuplicateData()
		{
			// Get the Panels going...
			SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();

			// Passes the current roll with Duplicate mode, so the editor starts from a copy of its
			// values.
			SpecialRollsEditor.SetData(MainData);
			SpecialRollsEditor.PopulatePanel("Duplicate Special Roll", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
			{
				if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}

		/// <summary>
		/// Removes the roll, then clears its name from every main roll entry, so that no entry
		/// still lists a roll that was deleted.
		/// </summary>
		private void DeleteData()
		{
			// Walks backward so that RemoveAt cannot shift entries that are still to be checked.
			// The name match below ignores case.
			for (int _Index = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.Count - 1; _Index >= 0; _Index--)
			{
				if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial[_Index].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
				{
					// Only the first match found from the end is removed, because the method
					// returns after cleanup.
					CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsSpecial.RemoveAt(_Index);

					// Clean out Roll Mains
					for (int _Outer = 0; _Outer < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain.Count; _Outer++)
					{
						// Checks each main entry's SpecialRolls list from the end and removes at
						// most one occurrence per entry because of the break.
						for (int _Inner = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[_Outer].SpecialRolls.Count - 1; _Inner >= 0; _Inner--)
						{
							// This test uses ==, so only names with exactly the same case are
							// removed here.
							if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[_Outer].SpecialRolls[_Inner] == MainData.Name)
							{
								CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[_Outer].SpecialRolls.RemoveAt(_Inner);
								break;
							}
						}
					}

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

		// Test this special roll is working
		private void TestRoll()
		{
			// Passes the roll's name and value expression with a fixed set of flags and no
			// callback.
			CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(MainData.Name, MainData.Value, false, false, false, true, false, null);
		}

		private void EditData()
		{
			// Get the Panels going...
			SpecialRollsEditor = Instantiate(SpecialRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpecialRollsEditor>();

			// Passes the current roll with Edit mode. The callback follows the same
			// destroy-then-refresh steps as add and duplicate.
			SpecialRollsEditor.SetData(MainData);
			SpecialRollsEditor.PopulatePanel("Change Special Roll", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
			{
				if (SpecialRollsEditor != null) Destroy(SpecialRollsEditor.gameObject);
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}
		#endregion
	}
}
