/*
 * Base for one character-creator panel. ShowHidePanel saves when an open panel is hidden and calls
 * AlwaysOnOpen on every show. On the first show only, it runs SetUpControllers and then
 * PopulateAndResize, and the Populated flag stops these from running again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public abstract class BC_CharacterCreatorDetail : MonoBehaviour
    {
        [Header("Base Class")]
        [SerializeField]
        protected CS_CharacterCreatorController CharacterCreatorController = null;

        [Header("Base Class: Panels & Buttons")]
        [SerializeField]
        internal float PageHeight = 330F;

        [SerializeField]
        internal Button CreatorButton;

        [SerializeField]
        internal GameObject CreatorPanel;

        [SerializeField]
        internal TextMeshProUGUI CreatorTitle;

        protected bool Populated = false;

        internal abstract void PopulateAndResize();

        internal abstract void SetUpControllers();

        internal void ShowHidePanel(bool _ShowPanel)
        {
            // Saving happens only when a currently active panel is being hidden, so hiding an
            // already hidden panel skips SaveToDataTable.
            if (_ShowPanel == false &&
                gameObject.activeSelf == true)
            {
                SaveToDataTable();
            }

            gameObject.SetActive(_ShowPanel);

            if (_ShowPanel == true)
                AlwaysOnOpen();

            // This runs after AlwaysOnOpen, so on the first show AlwaysOnOpen comes before setup
            // and population.
            if (_ShowPanel == true &&
                Populated == false)
            {
                SetUpControllers();
                PopulateAndResize();
                Populated = true;
            }
        }

        internal abstract void AlwaysOnOpen();

        internal abstract bool ValidateDataTable();

        internal abstract void SaveToDataTable();
    }
}
