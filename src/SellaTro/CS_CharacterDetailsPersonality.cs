/*
 * Connects six text controls for a character's background and personality to the active
 * character's personal details. PopulateAndResize copies the stored name, description, traits,
 * ideals, bonds and flaws into the controls. SetUpControllers attaches a click listener to each
 * control's button, and each listener opens a dialog whose Update or choose button writes the new
 * text back into that control. SaveToDataTable copies the controls' values back into the same
 * personal-details fields. Between opening and saving, the dialogs change only the controls, not
 * the stored character.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Child logic for Character Details Personality section.
    /// </summary>
    public class CS_CharacterDetailsPersonality : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]

        /// <summary>The Character Background Name edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton BackgroundName = null;

        /// <summary>The Character Background Description edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton BackgroundDescription = null;

        /// <summary>The Character Personality Traits edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton PersonalityTraits = null;

        /// <summary>The Character Personality Ideals edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton PersonalityIdeals = null;

        /// <summary>The Character Personality Bonds edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton PersonalityBonds = null;

        /// <summary>The Character Personality Flaws edit with button</summary>
        [SerializeField]
        protected CS_EditWithButton PersonalityFlaws = null;

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public CS_CharacterDetailsPersonality() : base() { }

        #endregion

        /// <summary>
        /// Function to add listeners to controls
        /// </summary>
        internal override void SetUpControllers()
        {
            // Background name
            BackgroundName.InputFieldButton.onClick.AddListener(delegate
            {
                // The panel details are built inside the click handler, so each click starts a new
                // dialog set up from the name's current display text rather than reusing an
                // earlier one.
                ModalPanelDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>> _Details = new ModalPanelDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>>(
                "Background Type Selection",
                "Background Types");

                // Add button details to the modal panel (cancel)
                _Details.Button1Details =
                    new EventButtonDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>>("Close", delegate (DS_BackgroundsJSON.DS_BackgroundData x) { });
                // Add button details to the modal panel (freetype)
                _Details.Button2Details =
                    new EventButtonDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>>("Free Type", delegate (DS_BackgroundsJSON.DS_BackgroundData _)
                    {
                        // Free Type opens a second, plain text-input dialog over the background
                        // list and pre-fills it with the current background name, so the user
                        // edits that text rather than starting from nothing.
                        ModalPanelDetails _FreeTypeDetails = new ModalPanelDetails(
                            "Free Type Background Name",
                            BackgroundName.GetDisplayText());
                        _FreeTypeDetails.Button1Details =
                            new EventButtonDetails("Cancel", delegate () { });
                        // The first delegate does nothing; the entered string goes to the second
                        // one, which changes only the name control and leaves the description as
                        // it is.
                        _FreeTypeDetails.Button2Details =
                            new EventButtonDetails("Update", delegate () { }, delegate (string x) { BackgroundName.AssignValues(x); });

                        // The true argument and MultiLineNewline are passed the same way for every
                        // free-text field in this class, so the input box accepts new lines.
                        CS_DialogModule.DialogController.GetInput(_FreeTypeDetails, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
                    });
                // Add button details to the modal panel (list)
                _Details.Button3Details =
                    new EventButtonDetails<UnityAction<DS_BackgroundsJSON.DS_BackgroundData>>("Choose Background Type", delegate (DS_BackgroundsJSON.DS_BackgroundData x)
                    {
                        // A null selection is ignored, so both controls keep their current text.
                        if (x == null) return;
                        // Choosing a listed background sets both the name and the description from
                        // the same record, while free typing changes only the name.
                        BackgroundName.AssignValues(x.Name);
                        BackgroundDescription.AssignValues(x.Description);
                    });

                // The current name is passed along with the three buttons, and the dialog's
                // buttons call the delegates above with the chosen background record.
                CS_DialogGameModule.DialogController.BackgroundBuilderDialog(_Details, false, BackgroundName.GetDisplayText());
            });

            // Background description
            BackgroundDescription.InputFieldButton.onClick.AddListener(delegate
            {
                // The description, traits, ideals, bonds and flaws handlers all follow one
                // pattern: a Cancel button that does nothing, and an Update button whose string
                // delegate writes the entered text into that control only.
                ModalPanelDetails _Details = new ModalPanelDetails(
                "Change Background Description",
                BackgroundDescription.GetDisplayText());
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Update", delegate () { }, delegate (string x) { BackgroundDescription.AssignValues(x); });

                // The dialog is pre-filled with the description control's current display text, so
                // pressing Update without editing writes the same text back.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
            });

            // Personality traits
            PersonalityTraits.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails(
                "Change Personality",
                PersonalityTraits.GetDisplayText());
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Update", delegate () { }, delegate (string x) { PersonalityTraits.AssignValues(x); });

                // Only the title and the target control differ from the description handler; the
                // entered text replaces the traits control's value in full.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
            });

            // Personality ideals
            PersonalityIdeals.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails(
                "Change Ideals",
                PersonalityIdeals.GetDisplayText());
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Update", delegate () { }, delegate (string x) { PersonalityIdeals.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
            });

            // Personality bonds
            PersonalityBonds.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails(
                "Change Bonds",
                PersonalityBonds.GetDisplayText());
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Update", delegate () { }, delegate (string x) { PersonalityBonds.AssignValues(x); });

                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
            });

            // Personality flaws
            PersonalityFlaws.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails(
                "Change Flaws",
                PersonalityFlaws.GetDisplayText());
                _Details.Button1Details =
                    new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details =
                    new EventButtonDetails("Update", delegate () { }, delegate (string x) { PersonalityFlaws.AssignValues(x); });

                // Flaws uses the same multi-line input as the other fields, so its text can also
                // hold several lines.
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.MultiLineNewline); //Freetype
            });
        }

        /// <summary>
        /// Function to add behaviour to always do when opening
        /// </summary>
        internal override void AlwaysOnOpen()
        {
        }

        /// <summary>
        /// Function to populate child items
        /// </summary>
        internal override void PopulateAndResize()
        {
            // Each AssignValues call overwrites whatever the control showed, so reopening the
            // section reloads the stored character values and drops any unsaved edits.
            BackgroundName.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Name);
            BackgroundDescription.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Description);
            PersonalityTraits.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.PersonalityTraits);
            PersonalityIdeals.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Ideals);
            PersonalityBonds.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Bonds);
            PersonalityFlaws.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Flaws);
        }

        /// <summary>
        /// Function to validate child items for a data table
        /// </summary>
        /// <returns>True if data table is valid</returns>
        internal override bool ValidateDataTable()
        {
            // The section adds no checks of its own, so it never blocks validation.
            return true;
        }

        /// <summary>
        /// Function to validate child items to save to the data table
        /// </summary>
        internal override void SaveToDataTable()
        {
            // Nothing is written while Populated is false; otherwise all six fields below are
            // replaced.
            if (!Populated)
                return;

            // Each stored field takes the control's GetDBValue result rather than its display
            // text, and it replaces the character's value even when that result is empty.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Name = BackgroundName.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.BackgroundData.Description = BackgroundDescription.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.PersonalityTraits = PersonalityTraits.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Ideals = PersonalityIdeals.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Bonds = PersonalityBonds.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.Flaws = PersonalityFlaws.GetDBValue();
        }
    }
}
