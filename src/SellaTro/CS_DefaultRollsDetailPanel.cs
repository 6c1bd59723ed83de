/*
 * Shows one default roll record with its value, description, any assigned special rolls and
 * whether an action script is attached, and offers edit and test-roll actions. PopulatePanel
 * stores the record, builds the rich-text summary and wires the buttons on its first call. It then
 * hides the add, duplicate and delete buttons and the source label, leaving edit and test roll as
 * the visible actions. Edit spawns an editor whose callback destroys it and refreshes the owning
 * window's search on success. Test roll hands the record's Name and Value to the shared rolling
 * utility.
 */
using SellaTro.Data;
using SellaTro.Utilities;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_DefaultRollsDetailPanel : MonoBehaviour
	{
		[Header("Dialog Specific")]
		public ScrollRect DialogScrollRect = null;
		public GameObject EditorControls = null;
		public Button AddButton = null;
		public Button DuplicateButton = null;
		public Button DeleteButton = null;
		public Button EditButton = null;
		public Button TestRollButton = null;

		[Header("Rule Specific Fields")]
		public TextMeshProUGUI Title = null;
		public TextMeshProUGUI Source = null;
		public Image Portrait = null;
		public TextMeshProUGUI Description = null;

		[System.NonSerialized] public CS_CompendiumRulesEditorDefaultRolls MainEditorWindow = null;

		/// <summary>
		/// Read by TestRoll and EditData when clicked, so both act on the record most recently
		/// passed to PopulatePanel.
		/// </summary>
		private DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup MainData = null;
		/// <summary>
		/// Ensures listeners are added once even though PopulatePanel runs for every selection.
		/// </summary>
		private bool ListenersAssigned = false;
		private CS_DefaultRollsEditor DefaultRollsEditor = null;
		[SerializeField] private GameObject DefaultRollsEditorPrefab = null;

		public void PopulatePanel(DS_RulesReferencesJSON.DS_RulesReferenceRollsMainSetup _DefaultRollsData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
		{
			MainData = _DefaultRollsData;

			// Main Data
			Title.text = MainData.Name;

			// Controls
			EditorControls.SetActive(_ExposeControls);
			AddButton.gameObject.SetActive(_ExposeAddButton);

			// Source
			Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

			// Description Block
			StringBuilder _Builder = new StringBuilder();
			// Value comes first, then the description; each block is skipped when its string is
			// empty.
			if(!string.IsNullOrEmpty(MainData.Value))
				_Builder.AppendFormat("<style=GMGold>Value: {0}</style><br><br>", MainData.Value);

			if (!string.IsNullOrEmpty(MainData.Description))
				_Builder.AppendFormat("<style=Description>{0}</style><br><br>", MainData.Description);

			// Special Rolls
			if (MainData.SpecialRolls.Count > 0)
			{
				_Builder.Append("<style=GMGold>ASSIGNED SPECIAL ROLLS</style><br>");
				// Each special roll becomes its own centred green line; e.g. a list of two entries
				// yields two such lines under the ASSIGNED SPECIAL ROLLS heading, then a newline.
				// SpecialRolls must not be null, since Count is read without a check.
				for (int i = 0; i < MainData.SpecialRolls.Count; i++) { _Builder.AppendFormat("<align=center><color=green>{0}</color></align><br>", MainData.SpecialRolls[i]); }
				_Builder.AppendLine();
			}

			// Script Preview
			if (!string.IsNullOrEmpty(MainData.ActionScript))
				_Builder.Append("<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

			// Only a notice of an attached action script is shown, not the script itself, before
			// the assembled text replaces the description.
			Description.text = _Builder.ToString();

			// Reset View
			if (DialogScrollRect != null) { DialogScrollRect.verticalNormalizedPosition = 1.0f; }

			// Assign Events
			if (!ListenersAssigned)
			{
				AddButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to add a new default roll?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Add New Rule", ()=>
					{
						AddData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DuplicateButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to duplicate the selected default roll?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Duplicate Rule", () =>
					{
						DuplicateData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				DeleteButton.onClick.AddListener(() =>
				{
					ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to remove the selected default roll?");
					_Details.Button1Details = new EventButtonDetails("Cancel", () => { });
					_Details.Button2Details = new EventButtonDetails("Remove Rule", () =>
					{
						DeleteData();
					});
					CS_DialogModule.DialogController.AskQuestion(_Details, true);
				});

				// Test roll needs no confirmation and runs straight away.
				TestRollButton.onClick.AddListener(() =>
				{
					TestRoll();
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
			TestRollButton.interactable = true;
			// Re-enables what ClearPanel disabled; the following lines then hide add, duplicate,
			// delete and the source label whatever the caller's flags say.
			EditButton.interactable = true;

			// Unused
			DuplicateButton.gameObject.SetActive(false);
			DeleteButton.gameObject.SetActive(false);
			AddButton.gameObject.SetActive(false);
			Source.gameObject.SetActive(false);

			// Nothing selected
			if (MainData.Name == "NOTHING FOUND") { EditorControls.SetActive(false); }
		}

		/// <summary>
		/// Also empties the source label and disables test roll along with edit, duplicate and
		/// delete until the next PopulatePanel.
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

		private void AddData()
		{
		}

		private void DuplicateData()
		{
		}

		private void DeleteData()
		{
		}

		private void TestRoll()
		{
			// Passes the record's Name and Value with fixed flags and a null final argument to the
			// shared rolling instance; nothing is saved or refreshed.
			CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(MainData.Name, MainData.Value, false, false, false, true, false, null);
		}

		private void EditData()
		{
			// The editor is created under the dialog controller's transform, not inside this
			// panel.
			DefaultRollsEditor = Instantiate(DefaultRollsEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_DefaultRollsEditor>();

			DefaultRollsEditor.SetData(MainData);
			// Edit is the only editor mode this panel opens; the callback destroys the editor
			// either way and refreshes the search to the returned ID only on success.
			DefaultRollsEditor.PopulatePanel("Change Default Roll", CS_GlobalCollections.ENUM_EditMode.Edit, (_Success, _ID) =>
			{
				if (DefaultRollsEditor != null) { Destroy(DefaultRollsEditor.gameObject); }
				if (_Success) { MainEditorWindow.RefreshSearch(_ID); }
			});
		}
	}
}
