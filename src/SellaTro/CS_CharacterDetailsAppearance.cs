/*
 * Fills eight edit-with-button fields from the active character's appearance and gives each
 * field's button a dialog that writes the confirmed answer into that field. Numeric fields get a
 * bounded integer prompt and text fields get a single-line text prompt. SetUpControllers attaches
 * the listeners, PopulateAndResize loads the fields, and SaveToDataTable copies the field values
 * back into the same appearance object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace SellaTro
{
    /// <summary>
    /// Appearance page of the character creator (age, size, height, weight, eyes, skin, hair). Edits
    /// go through the input dialogs and only SaveToDataTable writes them back to the active character.
    /// </summary>
    public class CS_CharacterDetailsAppearance : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField] private CS_EditWithButton Age = null;
        [SerializeField] private CS_EditWithButton Size = null;
        [SerializeField] private CS_EditWithButton HeightFeet = null;
        [SerializeField] private CS_EditWithButton HeightInches = null;
        [SerializeField] private CS_EditWithButton Weight = null;
        [SerializeField] private CS_EditWithButton Eyes = null;
        [SerializeField] private CS_EditWithButton Skin = null;
        [SerializeField] private CS_EditWithButton Hair = null;

        internal override void SetUpControllers()
        {
            AddNumberListener(Age, "Age", 0, int.MaxValue);
            AddTextListener(Size, "Size");
            AddNumberListener(HeightFeet, "Height (Feet)", 0, int.MaxValue);
            // Inches are capped at 11 because they are the remainder beside the feet field, so 5
            // ft 11 in is the largest value before the feet value goes up.
            AddNumberListener(HeightInches, "Height (Inches)", 0, 11);
            AddNumberListener(Weight, "Weight", 0, int.MaxValue);
            AddTextListener(Eyes, "Eyes");
            AddTextListener(Skin, "Skin");
            AddTextListener(Hair, "Hair");
        }

        /// <summary>
        /// The delegate captures the field, label and bounds, so each button keeps its own
        /// settings. The dialog opens at the field's current integer value. Cancel ignores the
        /// number, and confirm only rewrites the field's text, so the character data is untouched
        /// until saving.
        /// </summary>
        private void AddNumberListener(CS_EditWithButton _Field, string _Name, int _Min, int _Max)
        {
            _Field.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityAction<int>> _Details = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change the " + _Name + " to?");
                _Details.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityAction<int>>("Change " + _Name, delegate (int x) { _Field.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickInt(_Details, _Min, _Max, _Field.GetDBValueInt());
            });
        }

        /// <summary>
        /// The prompt is prefilled with the field's display text. Update passes the typed string to
        /// the field through the string callback, while its no-argument action does nothing.
        /// </summary>
        private void AddTextListener(CS_EditWithButton _Field, string _Name)
        {
            _Field.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails _Details = new ModalPanelDetails("Change " + _Name, _Field.GetDisplayText());
                _Details.Button1Details = new EventButtonDetails("Cancel", delegate () { });
                _Details.Button2Details = new EventButtonDetails("Update", delegate () { }, delegate (string x) { _Field.AssignValues(x); });
                CS_DialogModule.DialogController.GetInput(_Details, true, TMP_InputField.ContentType.Standard, TMP_InputField.LineType.SingleLine);
            });
        }

        internal override void AlwaysOnOpen()
        {
        }

        /// <summary>
        /// The values are converted to text for the fields here and parsed back with GetDBValueInt
        /// when saving.
        /// </summary>
        internal override void PopulateAndResize()
        {
            Data.DS_CharacterSingleJSON.DS_AppearanceData _Appearance = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance;

            Age.AssignValues(_Appearance.Age.ToString());
            Size.AssignValues(_Appearance.Size);
            HeightFeet.AssignValues(_Appearance.HeightFeet.ToString());
            HeightInches.AssignValues(_Appearance.HeightInches.ToString());
            // Weight_Int is rounded to a whole number for display, so a weight of 150.6 shows as
            // 151. Saving that field writes the rounded value back.
            Weight.AssignValues(Mathf.RoundToInt(_Appearance.Weight_Int).ToString());
            Eyes.AssignValues(_Appearance.Eyes);
            Skin.AssignValues(_Appearance.Skin);
            Hair.AssignValues(_Appearance.Hair);
        }

        /// <summary>
        /// Nothing is rejected here because the numeric dialogs already keep each value inside its
        /// bounds.
        /// </summary>
        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            // Nothing is written back until the panel has been populated.
            if (!Populated)
                return;

            Data.DS_CharacterSingleJSON.DS_AppearanceData _Appearance = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Appearance;

            _Appearance.Age = Age.GetDBValueInt();
            _Appearance.Size = Size.GetDBValue();
            _Appearance.HeightFeet = HeightFeet.GetDBValueInt();
            _Appearance.HeightInches = HeightInches.GetDBValueInt();
            _Appearance.Weight_Int = Weight.GetDBValueInt();
            _Appearance.Eyes = Eyes.GetDBValue();
            _Appearance.Skin = Skin.GetDBValue();
            _Appearance.Hair = Hair.GetDBValue();
        }
    }
}
