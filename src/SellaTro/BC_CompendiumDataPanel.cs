using System;
using UnityEngine;
using SuperScrollView;

namespace SellaTro
{
    /// <summary>
    /// BC_CompendiumDataPanel is a mono base class that provides all of the functionality to show a panel that provides search, navigation and display 
    /// of Compendium objects.  We are storing this state of panel's operation in a static base class which inherits most of the display 
    /// functionality.  Constructors or other methods will be on the inherited classes for each panel as these can be custom to each entity
    /// type's display.  NEW in VERSION 6.2 will be a Static Table of Contents list for the Pathfinder & DnD Editions so that only the player can 
    /// see the TOC entries available - this will limit the entries that can be seen in lists that are not useable for their editions.
    /// </summary>
    public abstract class BC_CompendiumDataPanel : MonoBehaviour
    {
        #region Variable Declarations
        [Header("Base Class: Panels & Buttons")]
        internal UnityEngine.UI.Button EditorButton = null;
        internal CS_TMPThemeable EditorTitle = null;
        internal CS_TMPThemeable EditorDescription = null;

        // Have to manually call this to avoid VTable issues!!!
        [NonSerialized]
        public BC_CompendiumEditorController CompendiumEditorController = null;

        // Configuration Variables
        protected System.Func<LoopListView2, int, LoopListViewItem2> onGetItemByIndexFunction;
        /// <summary>
        /// Static, so it is shared by every panel type rather than kept per instance.
        /// </summary>
        internal static bool ListViewAssigned;
        protected string CurrentSearch;
        #endregion

        protected abstract void ClearDisplay();
        /// <summary>
        /// Only called from SetUpControllers, before onGetItemByIndexFunction is assigned and the
        /// panel is shown.
        /// </summary>
        protected abstract void SetWhatToDisplayForPanel();     // To be Setup and Overwritten by each panel in ITS Start() Method ONLY!
        internal abstract void PopulateScrollSelect();          // To be Setup and Overwritten by each panel in ITS Start() Method ONLY!
        internal abstract void IncrementSearch(string _InputSearch);
        internal abstract int PeformSearch(string _SearchString);
        internal abstract void RefreshSearch(string _GotoRecord = null);
        internal abstract void CheckForCR(string _InputSearch);
        internal abstract void ChangeFilter();
        internal abstract void SelectAllItemsInView();

        // The generic call back used by the TOC ScrollList for each Record
        // abstract so that each panel provides its own
        protected abstract LoopListViewItem2 OnGetItemByIndex(LoopListView2 _ListView, int _Index);

        /// <summary>
        /// The owning controller calls this explicitly rather than leaving it to Unity's start-up
        /// order; the controller must be set before the panel is shown.
        /// </summary>
        internal virtual void SetUpControllers(BC_CompendiumEditorController _CompendiumDataEditorController, CS_TMPThemeable _EditorTitle, CS_TMPThemeable _EditorDescription)
        {
            // Retain the big thing
            CompendiumEditorController = _CompendiumDataEditorController;
            EditorTitle = _EditorTitle;
            EditorDescription = _EditorDescription;

            // Setup the local data
            SetWhatToDisplayForPanel();
            // Binds the panel's own item callback for the list view; it is only set here, so it is
            // null until SetUpControllers runs.
            onGetItemByIndexFunction = OnGetItemByIndex;

            // Show the screen
            gameObject.SetActive(true);
        }
    }
}
