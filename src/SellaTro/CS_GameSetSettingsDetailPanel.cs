/*
 * Shows one game-set settings record in a detail panel and sends its Edit button to one of four
 * editor prefabs, picked by the record's ID. PopulatePanel must run first. It stores the record in
 * MainData, fills the title and description, sets which controls are visible, and on its first
 * call wires the button listeners. Those listeners read MainData only when clicked, so they act on
 * the most recently shown record. EditData creates the matching editor under the dialog controller
 * and passes it the record through SetUpEditors. When that editor closes, it is destroyed, and
 * MainEditorWindow refreshes its search at the returned ID if the edit succeeded.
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
	/// CS_GameSetSettingsDetailPanel : a consolidated class for containing a Game Set Settings object
	/// </summary>
	public class CS_GameSetSettingsDetailPanel : MonoBehaviour
	{
		#region Declarations
		[Header("Dialog Specific")]
		public ScrollRect DialogScrollRect = null;
		/// <summary>
		/// Parent of the editing buttons. It follows _ExposeControls, but it is forced off when the
		/// record's Detail is the "NOTHING FOUND" placeholder.
		/// </summary>
		public GameObject EditorControls = null;
		public Button AddButton = null;
		public Button DuplicateButton = null;
		public Button DeleteButton = null;
		public Button EditButton = null;

		[Header("Rule Specific Fields")]
		public TextMeshProUGUI Title = null;
		public Image Portrait = null;
		public TextMeshProUGUI Description = null;
		
		/// <summary>
		/// Not serialized, so code must assign it before an editor closes successfully, because the
		/// close callback calls RefreshSearch on it.
		/// </summary>
		[NonSerialized] public CS_CompendiumRulesEditorGameSetSettings MainEditorWindow = null;
		/// <summary>
		/// Stays null until the first PopulatePanel call, and both EditData and GetPanelDescription
		/// dereference it.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData MainData = null;
		/// <summary>
		/// Guards the listener wiring so that repeated PopulatePanel calls for new selections don't
		/// stack extra handlers; stacked handlers would open several dialogs from one click.
		/// </summary>
		private bool ListenersAssigned = false;

		/// <summary>
		/// Holds whichever editor EditData last created. All four editor components are stored
		/// through this shared base type so that SetUpEditors can drive any of them.
		/// </summary>
		private BC_GameSetSettingsEditor GameSetSettingsMainEditor = null;

		[Header("Editor Prefabs")]
		[SerializeField] private GameObject GameSetSettingsMainEditorPrefab = null;
		[SerializeField] private GameObject GameSetSettingsTitlesAndHeadersEditorPrefab = null;
		[SerializeField] private GameObject GameSetSettingsButtonTextEditorPrefab = null;
		[SerializeField] private GameObject GameSetSettingsMainTextEditorPrefab = null;
		#endregion

		#region Populate
		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceIDIntDetailData _GameSetSettingsData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
		{
			MainData = _GameSetSettingsData;

			// Setup Text
			Title.text = MainData.Detail;
			
			// Set before the "NOTHING FOUND" check at the end, which can override it.
			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);
			// Duplicate and Delete follow the add flag, not their own flag, so they show and hide
			// together with Add.
			DuplicateButton.gameObject.SetActive(_ExposeAddButton);
			DeleteButton.gameObject.SetActive(_ExposeAddButton);

			// Set Common Styling
			Description.text = GetPanelDescription();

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
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to add a new Game Set Settings?");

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
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to duplicate the selected Game Set Settings?");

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
					ModalPanelDetails _NewModalInfo = new ModalPanelDetails("", "Do you want to remove the selected Game Set Settings?");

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

				// Set only after all four handlers are attached.
				ListenersAssigned = true;
			}

			// Turned back on here because ClearPanel disables them.
			DuplicateButton.interactable = true;
			DeleteButton.interactable = true;
			EditButton.interactable = true;

			// To cope with a missing reference
			if (MainData.Detail == "NOTHING FOUND") EditorControls.SetActive(false);
		}

		/// <summary>
		/// Resets the panel when no record is selected. MainData keeps the previous record.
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
		}

		private void DuplicateData()
		{
		}

		private void DeleteData()
		{
		}

		// EDIT DATA
		// Get the Panels going...
		private void SetUpEditors(string _Title)
		{
			// The record goes in before PopulatePanel so the editor has its data when it builds
			// its fields.
			GameSetSettingsMainEditor.SetData(MainData);
			GameSetSettingsMainEditor.PopulatePanel(_Title, CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
			{
				// Unity's overloaded null test also treats an already destroyed editor as null,
				// which stops a second Destroy call on it.
				if (GameSetSettingsMainEditor != null) Destroy(GameSetSettingsMainEditor.gameObject);
				// The editor reports the ID of the saved record, which the search window uses to
				// reselect it.
				if (_Success) MainEditorWindow.RefreshSearch(_ID);
			}
			);
		}

		private void EditData()
		{
			// IDs outside 1–4 create no editor. For example, ID 3 instantiates the button-text
			// prefab and opens it with the title "Change Rules Reference Button Text".
			if (MainData.ID == 1)
			{
				GameSetSettingsMainEditor = Instantiate(GameSetSettingsMainEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_GameSetSettingsMainEditor>();

				SetUpEditors("Change Game Set Main Settings");
			}
			else if (MainData.ID == 2)
			{
				GameSetSettingsMainEditor = Instantiate(GameSetSettingsTitlesAndHeadersEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_GameSetSettingsTitlesAndHeadersEditor>();

				SetUpEditors("Change Rules Reference Titles and Headers");
			}
			else if (MainData.ID == 3)
			{
				GameSetSettingsMainEditor = Instantiate(GameSetSettingsButtonTextEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_GameSetSettingsButtonTextEditor>();

				SetUpEditors("Change Rules Reference Button Text");
			}
			else if (MainData.ID == 4)
			{
				GameSetSettingsMainEditor = Instantiate(GameSetSettingsMainTextEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_GameSetSettingsMainTextEditor>();

				SetUpEditors("Change Rules Reference Main Text");
			}
		}

		/// <summary>
		/// Builds a fixed explanation for each ID. For example, ID 2 gives the titles-and-headers
		/// sentence followed by a line break, and any other ID returns an empty string because
		/// nothing is appended.
		/// </summary>
		private string GetPanelDescription()
		{
			StringBuilder _NewDescription = new StringBuilder();

			if (MainData.ID == 1)
			{
				_NewDescription.AppendLine("This holds all the main gameset details such as the game set name and descriptions.");
			}
			else if (MainData.ID == 2)
			{
				_NewDescription.AppendLine("This holds all the titles and headers for the character sheets for this game set.");
			}
			else if (MainData.ID == 3)
			{
				_NewDescription.AppendLine("This holds all the button text for this game set.");
			}
			else if (MainData.ID == 4)
			{
				_NewDescription.AppendLine("This holds all the main text for everything else for this game set.");
			}

			return _NewDescription.ToString();
		}
		#endregion
	}
}
