using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    /// <summary>
    /// BC_CompendiumDataPopupEditor inherits from Unity MonoBehaviour.  Any class that derives it's functionality from this one must implement ClearDisplay(),
    /// PopulateDisplay(), SetWhatIsAvailableForThisGameSet(), ValidateData and SaveData with their own definitions for the features required.  They will be Protected
    /// v-table methods like MonoBehaviour uses.  This class acts as the the Data Editor Dialog Box that will be displayed for Editing a Compendium, or one of the
    /// sub-domains of a Compendium.
    /// </summary>
    public abstract class BC_CompendiumDataPopupEditor : MonoBehaviour
    {
        #region Variable Declarations
        [Header("Dialog Specific")]
        public TextMeshProUGUI Title = null;

        [Header("Dialog Buttons")]
        public Button SaveButton = null;
        public Button CancelButton = null;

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
            Title.text = _Title;
            Finished = _Finished;
            EditMode = _EditMode;

            // Based on the incoming edit mode the appropriate graphic change goes here
            switch (EditMode)
            {
                // Add clears the form, while Duplicate and Edit both fill it from existing data.
                case CS_GlobalCollections.ENUM_EditMode.Add:
                    ClearDisplay();
                    break;
                case CS_GlobalCollections.ENUM_EditMode.Duplicate:
                case CS_GlobalCollections.ENUM_EditMode.Edit:
                    PopulateDisplay();
                    break;
            }        

            // Setup up any specifics for what is available in THIS game set and what is not
            SetWhatIsAvailableForThisGameSet();

            // Setup to Save or Cancel
            SaveButton.onClick.RemoveAllListeners();
            CancelButton.onClick.RemoveAllListeners();
            SaveButton.onClick.AddListener(() => { SaveData(); });
            CancelButton.onClick.AddListener(() => { CancelData(); });

            // Show the dialog
            gameObject.SetActive(true);
        }

        protected virtual void CancelData()
        {
            // A cancel reports false and a null string.
            Finished?.Invoke(false, null);
        }
    }
}
