using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    /// <summary>
    /// BC_CompendiumDataEditor inherits from Unity MonoBehaviour.  Any class that derives it's functionality from this one must implement ClearDisplay(),
    /// PopulateDisplay(), SetWhatIsAvailableForThisGameSet(), ValidateData and SaveData with their own definitions for the features required.  They will be Protected
    /// v-table methods like MonoBehaviour uses.  This class acts as the the Data Editor Dialog Box that will be displayed for Editing a Compendium, or one of the
    /// sub-domains of a Compendium.
    /// </summary>
    public abstract class BC_CompendiumDataEditor : MonoBehaviour
    {
        #region Variable Declarations
        [Header("Dialog Specific")]
        public TextMeshProUGUI Title = null;
        public ScrollRect DialogScrollRect = null;
        public GameObject EditorControls = null;
        public TextMeshProUGUI SourceText = null;
        protected string SourceID = "";
        public Image Portrait = null;

        [Header("Dialog Buttons")]
        public Button SourceButton = null;
        public Button SaveButton = null;
        public Button CancelButton = null;

        /// <summary>
        /// Called with false and null when the dialog is cancelled; derived classes decide what
        /// they report on save.
        /// </summary>
        protected UnityAction<bool, string> Finished;
        protected CS_GlobalCollections.ENUM_EditMode EditMode = CS_GlobalCollections.ENUM_EditMode.None;
        #endregion

        /// <summary>
        /// v--table abstract methods that will need to be defined with the derived class' code.  They are PROTECTED just like every other Unity Override
        /// </summary>
        protected abstract void ClearDisplay();
        protected abstract void PopulateDisplay();
        protected abstract void SetWhatIsAvailableForThisGameSet();
        protected abstract bool ValidateData();
        protected abstract void SaveData();

        /// <summary>
        /// This method is called by the panel (DataPanel) that launches the editor to show a title, populate the data for EDIT or DUPLICATE, or clear data for ADD, then setup the
        /// button click events to be the Save or Cancel methods to be performed.
        /// </summary>
        public virtual void PopulatePanel(string _Title, CS_GlobalCollections.ENUM_EditMode _EditMode, UnityAction<bool, string> _Finished)
        {
            // Finished and EditMode are stored before the display methods run, so overrides can
            // read them.
            Title.text = _Title;
            Finished = _Finished;
            EditMode = _EditMode;

            // Based on the incoming edit mode the appropriate graphic change goes here
            switch (EditMode)
            {
                // Add starts from an empty form, while Duplicate and Edit both fill it from
                // existing data; None and any other mode leave the display untouched.
                case CS_GlobalCollections.ENUM_EditMode.Add:
                    ClearDisplay();
                    break;
                case CS_GlobalCollections.ENUM_EditMode.Duplicate:
                    PopulateDisplay();
                    break;
                case CS_GlobalCollections.ENUM_EditMode.Edit:
                    PopulateDisplay();
                    break;
            }

            // We need to ensure that the scroller starts at the top in case the content is big and we are scrolling
            if (DialogScrollRect != null) DialogScrollRect.verticalNormalizedPosition = 1f;

            // Setup up any specifics for what is available in THIS game set and what is not
            SetWhatIsAvailableForThisGameSet();

            // Setup to Save or Cancel
            SaveButton.onClick.RemoveAllListeners();
            SaveButton.onClick.AddListener(() => { SaveData(); });
            CancelButton.onClick.RemoveAllListeners();
            CancelButton.onClick.AddListener(() => { CancelData(); });

            // Show the dialog
            gameObject.SetActive(true);
        }

        protected virtual void CancelData()
        {
            // A cancel reports false with a null string; callers must allow for the null.
            Finished?.Invoke(false, null);
        }
    }
}
