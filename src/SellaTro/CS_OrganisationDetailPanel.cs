/*
 * Shows one organisation's description in the compendium dialog and provides add, duplicate,
 * delete and edit actions on the shared organisation list. PopulatePanel stores the record in
 * MainData, writes the title, source and description text, and wires the button listeners once.
 * Add, duplicate and delete confirm through a dialog first, while edit opens the editor directly.
 * Each editor is a CS_OrganisationEditor instance whose close callback destroys it and refreshes
 * the search. ClearPanel disables the record buttons until the next PopulatePanel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;
using System.Text;
using System;

namespace SellaTro
{
    /// <summary>
    /// Details show inside the Modal Dialog when Organisation
    /// is selected for viewing in the Compendium
    /// </summary>
    public class CS_OrganisationDetailPanel : MonoBehaviour
    {
        #region Variables & Accesors
        /// <summary>
        /// PopulatePanel toggles EditorControls and AddButton independently from its two flags.
        /// </summary>
        [HeaderAttribute("Dialog Specific")]
        [SerializeField]
        public ScrollRect DialogScrollRect = default;
        [SerializeField]
        public GameObject EditorControls = default;
        [SerializeField]
        public Button AddButton = default;
        [SerializeField]
        public Button DuplicateButton = default;
        [SerializeField]
        public Button DeleteButton = default;
        [SerializeField]
        public Button EditButton = default;

        [HeaderAttribute("Organisation Specific Fields")]
        [SerializeField]
        public TextMeshProUGUI Title = default;
        [SerializeField]
        public TextMeshProUGUI Source = default;
        [SerializeField]
        public Image Portrait = default;
        [SerializeField]
        public CS_TMPLinkable Description = default;


        #region Public Variables & Accesors
        /// <summary>
        /// Assigned by code, not the Inspector. AddData, DeleteData and the editor callbacks
        /// dereference it.
        /// </summary>
        [System.NonSerialized]
        public CS_CompendiumDataEditorOrganisations MainEditorWindow = null;
        #endregion

        #region Private Variables & Accesors
        /// <summary>
        /// Read by the duplicate, edit and delete paths when they run, so they act on the record
        /// populated last.
        /// </summary>
        private DS_OrganisationsJSON.DS_OrganisationData MainData = null;
        /// <summary>
        /// Stops PopulatePanel from adding every listener again on each call, which would open
        /// several dialogs per click.
        /// </summary>
        private bool ListenersAssigned = false;

        /// <summary>
        /// The editor opened most recently. Its close callback destroys whatever this field holds
        /// at that time.
        /// </summary>
        private CS_OrganisationEditor OrganisationEditor = null;
        [SerializeField]
        private GameObject OrganisationEditorPrefab = null;
        #endregion
        #endregion

        #region Public Functions
        /// <summary>
        /// Populates the panel with the appropriate data
        /// </summary>
        /// <param name="_OrganisationData"></param>
        /// <param name="_ShowAllDetails"></param>
        /// <param name="_ExposeControls"></param>
        /// <param name="_ExposeAddButton"></param>
        public void PopulatePanel(DS_OrganisationsJSON.DS_OrganisationData _OrganisationData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            // The title always uses the record's own name; this panel has no override name.
            this.MainData = _OrganisationData;
            this.Title.text = MainData.Name;


            this.EditorControls.SetActive(_ExposeControls);
            this.AddButton.gameObject.SetActive(_ExposeAddButton);

            this.Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(this.MainData.SourceID);

            #region Main Display Text
            StringBuilder _StringBuilder = new StringBuilder();

            // The description is wrapped in the Description style and followed by two breaks. If
            // both the description and the action script are empty, the text is set to an empty
            // string.
            if (!string.IsNullOrEmpty(this.MainData.Description))
                _StringBuilder.AppendFormat("<style=Description>{0}</style><br><br>", this.MainData.Description);

            if (!string.IsNullOrEmpty(this.MainData.ActionScript))
                    _StringBuilder.Append(@"<align=center><color=green>HAS ACTION SCRIPT ASSIGNED</color></align>");

            this.Description.SetText(_StringBuilder.ToString());
            #endregion

            // A normalized position of 1 scrolls back to the top for each record shown.
            if (this.DialogScrollRect != null)
                this.DialogScrollRect.verticalNormalizedPosition = 1;

            #region Listeners
            if (this.ListenersAssigned == false)
            {
                // The confirm dialogs run the action only from their second button; Cancel runs an
                // empty delegate.
                this.AddButton.onClick.AddListener(
                    () =>
                    {
                        ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to add a new organisation?");
                        _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                        _Details.Button2Details = new EventButtonDetails("Add New Organisation", delegate { AddData(); });

                        CS_DialogModule.DialogController.AskQuestion(_Details, true);
                    }
                );

                this.DuplicateButton.onClick.AddListener(
                    () =>
                    {
                        ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to duplicate the selected organisation?");
                        _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                        _Details.Button2Details = new EventButtonDetails("Duplicate Organisation", delegate { DuplicateData(); });

                        CS_DialogModule.DialogController.AskQuestion(_Details, true);
                    }
                );
                this.DeleteButton.onClick.AddListener(
                () =>
                {
                    ModalPanelDetails _Details = new ModalPanelDetails("", "Do you want to remove the selected organisation?");
                    _Details.Button1Details = new EventButtonDetails("Cancel", delegate { });
                    _Details.Button2Details = new EventButtonDetails("Remove Organisation", delegate { DeleteData(); });

                    CS_DialogModule.DialogController.AskQuestion(_Details, true);
                }
            );

                this.EditButton.onClick.AddListener(
                    () =>
                    {
                        EditData();
                    }
                );

                this.ListenersAssigned = true;
            }
            #endregion

            #region Edit Areas
            // Re-enables what ClearPanel disabled. The name check then hides the controls for the
            // "NOTHING FOUND" record even when _ExposeControls was true.
            this.DuplicateButton.interactable = true;
            this.DeleteButton.interactable = true;
            this.EditButton.interactable = true;

            if (this.MainData.Name == "NOTHING FOUND")
                this.EditorControls.SetActive(false);
            #endregion
        }

        /// <summary>
        /// Clears the panel back to the default state
        /// </summary>
        public void ClearPanel()
        {
            // Only the texts and the three record buttons are reset; MainData is kept.
            this.Title.text = "Nothing Selected";
            this.Source.text = "";

            this.Description.ClearText();

            this.DuplicateButton.interactable = false;
            this.DeleteButton.interactable = false;
            this.EditButton.interactable = false;
        }
        #endregion

        #region Private Functions
        #region Main Functions

        #region For Edit Button
        /// <summary>
        /// Adds the data and then selects the new option
        /// </summary>
        private void AddData()
        {
            // Clears the search text, opens a blank editor, and on success refreshes the search
            // with the new record's ID.
            this.MainEditorWindow.CompendiumEditorController.SearchInput.text = "";
            this.OrganisationEditor = Instantiate(this.OrganisationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_OrganisationEditor>();
            this.OrganisationEditor.SetData(null);
            this.OrganisationEditor.PopulatePanel("New Organisation", CS_GlobalCollections.ENUM_EditMode.Add, delegate (bool _Success, string _ID)
            {
                if (OrganisationEditor != null)
                    Destroy(OrganisationEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Opens the clickable Duplicate dialog box
        /// </summary>
        private void DuplicateData()
        {
            // The editor is seeded with the current record in Duplicate mode, and the search text
            // is kept.
            this.OrganisationEditor = Instantiate(this.OrganisationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_OrganisationEditor>();
            this.OrganisationEditor.SetData(this.MainData);
            this.OrganisationEditor.PopulatePanel("Duplicate Organisation", CS_GlobalCollections.ENUM_EditMode.Duplicate, delegate (bool _Success, string _ID)
            {
                if (OrganisationEditor != null)
                    Destroy(OrganisationEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }

        /// <summary>
        /// Removes data
        /// </summary>
        private void DeleteData()
        {
            #region Search Organisation Entry To Remove
            // Scans from the end and removes only the last organisation whose name matches
            // ignoring case, then saves and reloads. It refreshes the search with "NOTHING FOUND",
            // where the monster panel passes null. If nothing matches, nothing is saved or
            // refreshed.
            for (int i = CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.OrganisationData.OrganisationsJSON.OrganisationData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.OrganisationData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.OrganisationData.LoadJSON();

                    MainEditorWindow.RefreshSearch("NOTHING FOUND");
                    break;
                }
            }
            #endregion
        }

        /// <summary>
        /// Opens the clickable Edit dialog box
        /// </summary>
        private void EditData()
        {
            // Opens the editor on the current record in Edit mode. The close callback destroys it
            // and, on success, refreshes the search with the returned ID.
            this.OrganisationEditor = Instantiate(this.OrganisationEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_OrganisationEditor>();
            this.OrganisationEditor.SetData(this.MainData);
            this.OrganisationEditor.PopulatePanel("Change Organisation", CS_GlobalCollections.ENUM_EditMode.Edit, delegate (bool _Success, string _ID)
            {
                if (OrganisationEditor != null)
                    Destroy(OrganisationEditor.gameObject);

                if (_Success)
                    MainEditorWindow.RefreshSearch(_ID);
            });
        }
        #endregion

        #endregion
        #endregion
    }
}
