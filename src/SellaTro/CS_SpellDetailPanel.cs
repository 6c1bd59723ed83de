/*
 * Shows one spell's title, source and description in a detail panel and offers add, duplicate,
 * remove and edit actions for it. PopulatePanel stores the spell in MainData and wires the four
 * buttons once. The button handlers read MainData when clicked, so they act on whichever spell was
 * shown last. Add, duplicate and remove ask for confirmation first, while edit opens at once. Add,
 * duplicate and edit spawn a CS_SpellEditor from SpellEditorPrefab and destroy it from its
 * completion callback; on success they ask MainEditorWindow to rerun its search with the returned
 * ID. Remove edits the global spell list, then saves, reloads and refreshes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    public class CS_SpellDetailPanel : MonoBehaviour
    {
        /// <summary>
        /// Fills the panel for one spell and turns duplicate, remove and edit back on after
        /// ClearPanel. _ExposeControls shows or hides the editor controls and _ExposeAddButton
        /// shows or hides the add button. A spell named "NOTHING FOUND" hides the controls whatever
        /// _ExposeControls says, because that check runs last.
        /// </summary>
        public void PopulatePanel(DS_SpellsJSON.DS_SpellData _SpellData, bool _ShowAllDetails, bool _ExposeControls, bool _ExposeAddButton)
        {
            // set class data
            MainData = _SpellData;

            Title.text = MainData.Name;

            // editor controls check
            EditorControls.SetActive(_ExposeControls);

            // show add button
            AddButton.gameObject.SetActive(_ExposeAddButton);

            // set up source
            Source.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.GetSourceDisplay(MainData.SourceID);

            // The rich description text is built by the global spell list, not by this panel.
            Description.SetText(CS_GlobalData.GlobalDataInstance.SpellListData.GetSpellDescription(true, MainData));
            if (DialogScrollRect != null)
            {
                // A normalized position of 1 is the top of the scroll range, so each newly shown
                // spell starts scrolled up. The scroll rect is optional and is skipped when
                // unassigned.
                DialogScrollRect.verticalNormalizedPosition = 1f;
            }

            // listeners only once
            if (!ListenersAssigned)
            {
                // Unity button events keep every listener added to them. Without the
                // ListenersAssigned guard, each PopulatePanel call would stack another handler and
                // one click would open several dialogs. The lambdas read the MainData field rather
                // than the parameter, so they still target the latest spell.
                AddButton.onClick.AddListener(() => {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to add a new spell?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };

                    // Only the confirm button runs AddData; the Cancel button's action is empty.
                    MPD.Button2Details = new EventButtonDetails("Add New Spell", () => {
                        AddData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                    });
                DuplicateButton.onClick.AddListener(() =>
                {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to duplicate the selected spell?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };

                    MPD.Button2Details = new EventButtonDetails("Duplicate Spell", () => {
                        DuplicateData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                });
                DeleteButton.onClick.AddListener(() => {
                    // Set and show panel
                    ModalPanelDetails MPD = new ModalPanelDetails("", "Do you want to remove the selected spell?")
                    {
                        Button1Details = new EventButtonDetails("Cancel", () => { })
                    };
                    MPD.Button2Details = new EventButtonDetails("Remove Spell", () => {
                        DeleteData();
                    });

                    CS_DialogModule.DialogController.AskQuestion(MPD, true);
                    });
                // Edit has no confirmation step and opens the editor directly.
                EditButton.onClick.AddListener(() =>
                {
                    EditData();
                });
                ListenersAssigned = true;
            }

            // set up buttons
            DuplicateButton.interactable = true;
            DeleteButton.interactable = true;
            EditButton.interactable = true;

            // The name comparison is exact and case-sensitive, so only this literal entry loses
            // its controls.
            if (MainData.Name == "NOTHING FOUND")
                EditorControls.SetActive(false);
        }

        /// <summary>
        /// Blanks the visible text and disables duplicate, remove and edit. MainData, the add
        /// button and the editor controls stay as they were.
        /// </summary>
        public void ClearPanel()
        {
            Title.text = "Nothing Selected";
            Source.text = "";
            Description.ClearText();

            DuplicateButton.interactable = false;
            DeleteButton.interactable = false;
            EditButton.interactable = false;
        }

        /// <summary>
        /// Clears the search box, then opens an empty editor in Add mode. When it succeeds, the
        /// search reruns with the ID the editor hands back.
        /// </summary>
        void AddData()
        {
            MainEditorWindow.CompendiumEditorController.SearchInput.text = "";

            // The editor is parented under the dialog controller's transform, and the prefab must
            // carry a CS_SpellEditor. The callback destroys whatever editor SpellEditor holds when
            // it runs, then refreshes only on success.
            SpellEditor = Instantiate(SpellEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpellEditor>();
            SpellEditor.SetData(null);
            SpellEditor.PopulatePanel("New Spell", CS_GlobalCollections.ENUM_EditMode.Add, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SpellEditor != null) Destroy(SpellEditor.gameObject);
                
                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        void DuplicateData()
        {
            SpellEditor = Instantiate(SpellEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpellEditor>();
            // Passes the current spell to the editor in Duplicate mode. Unlike AddData, this
            // leaves the search box text alone.
            SpellEditor.SetData(MainData);
            SpellEditor.PopulatePanel("Duplicate Spell", CS_GlobalCollections.ENUM_EditMode.Duplicate, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SpellEditor != null) Destroy(SpellEditor.gameObject);

                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        /// <summary>
        /// Scans the global spell list from the end and removes the first match, comparing names
        /// while ignoring case. With entries named "Fireball" at index 2 and index 7, only index 7
        /// is removed because the method returns straight away. Saving and then reloading writes
        /// the change out and rebuilds the list before the search refresh with null. If nothing
        /// matches, nothing is saved or refreshed.
        /// </summary>
        void DeleteData()
        {
            for (int i = CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.Count - 1; i >= 0; i--)
            {
                if (CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData[i].Name.Equals(MainData.Name, StringComparison.OrdinalIgnoreCase))
                {
                    CS_GlobalData.GlobalDataInstance.SpellListData.SpellsJSON.SpellData.RemoveAt(i);
                    CS_GlobalData.GlobalDataInstance.SpellListData.SaveJSON();
                    CS_GlobalData.GlobalDataInstance.SpellListData.LoadJSON();
                    MainEditorWindow.RefreshSearch(null);
                    return;
                }
            }
        }

        void EditData()
        {
            SpellEditor = Instantiate(SpellEditorPrefab, CS_DialogGameModule.DialogController.transform).GetComponent<CS_SpellEditor>();
            // Follows the same editor flow as DuplicateData, but in Edit mode under the title
            // "Change Spell".
            SpellEditor.SetData(MainData);
            SpellEditor.PopulatePanel("Change Spell", CS_GlobalCollections.ENUM_EditMode.Edit, (bool _Success, string _ID) =>
            {
                // kill editor
                if (SpellEditor != null) Destroy(SpellEditor.gameObject);

                if (_Success)
                {
                    MainEditorWindow.RefreshSearch(_ID);
                }
            });
        }

        // Inspector Public

        [Header("Dialog Specific")]
        public ScrollRect               DialogScrollRect = null;

        /// <summary>
        /// Toggled by _ExposeControls, and forced off for the "NOTHING FOUND" entry.
        /// </summary>
        public GameObject               EditorControls = null;
        public Button                   AddButton = null;
        public Button                   DuplicateButton = null;
        public Button                   DeleteButton = null;
        public Button                   EditButton = null;

        [Header("Spell Specific Fields")]
        public TextMeshProUGUI          Title = null;
        public TextMeshProUGUI          Source = null;
        public Image                    Portrait = null;
        public CS_TMPLinkable           Description = null;

        #region Non Inspector Public

        /// <summary>
        /// Not serialized, so code must assign the owning window before any action runs. AddData,
        /// DeleteData and every successful editor callback call into it.
        /// </summary>
        [NonSerialized]
        public CS_CompendiumDataEditorSpells MainEditorWindow = null;

        #endregion

        // Local Vars.
        DS_SpellsJSON.DS_SpellData      MainData = null;

        /// <summary>
        /// Set after the first PopulatePanel so the button listeners are added once per panel
        /// instance.
        /// </summary>
        bool                            ListenersAssigned = false;

        /// <summary>
        /// Holds the editor most recently spawned by an action; the completion callbacks destroy it
        /// through this field.
        /// </summary>
        CS_SpellEditor                  SpellEditor = null;


        // Inspector Private

        [SerializeField]
        GameObject                      SpellEditorPrefab = null;
    }
}
