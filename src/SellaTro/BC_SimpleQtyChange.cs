/*
 * Provides a base dialog for changing an integer with fixed-step plus and minus buttons, then
 * undoing, cancelling or saving the change. DisplayDialog has the subclass set the starting
 * values, stores the label to update and opens the box. Each click or held button adds its step to
 * NewValue and calls RefreshDetails so the subclass can redraw. SaveValue closes without saving
 * when nothing changed; otherwise it runs ValidateSave and then DoSpecificSaves before closing.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public abstract class BC_SimpleQtyChange : BC_DialogBox
    {
        #region GLOBAL VARIABLES >>

        // UNIQUE - Variables only used on this particular object

        [Header("Simple Qty Change (Base Class)")]
        [SerializeField]
        protected TextMeshProUGUI DialogHeader = null;
        /// <summary>
        /// Start adds listeners to these three without a null check, so each must be assigned,
        /// unlike the step buttons.
        /// </summary>
        [SerializeField]
        Button CancelButton = null,
               UndoButton = null,
               SaveButton = null;

        [Header("Increment Buttons")]
        [SerializeField]
        SellaTro.UI.CS_Button Plus1Button = null,
                             Plus5Button = null,
                             Plus10Button = null,
                             Plus20Button = null,
                             Plus50Button = null,
                             Plus100Button = null,
                             Plus1000Button = null,
                             Plus10000Button = null,
                             Plus100000Button = null;

        [Header("Decrement Buttons")]
        [SerializeField]
        SellaTro.UI.CS_Button Sub1Button = null,
                             Sub5Button = null,
                             Sub10Button = null,
                             Sub20Button = null,
                             Sub50Button = null,
                             Sub100Button = null,
                             Sub1000Button = null,
                             Sub10000Button = null,
                             Sub100000Button = null;

        // This is the variable containing the current value of the skill
        protected int OriginalValue = 0;
        /// <summary>
        /// No range is enforced in this class; for example, starting at 3, one click of Sub5Button
        /// gives -2.
        /// </summary>
        protected int NewValue = 0;

        /// <summary>
        /// When true, 0 rather than OriginalValue is the baseline: UndoValue resets to 0, and
        /// SkipSave treats a NewValue of 0 as no change.
        /// </summary>
        protected bool DefaultNewValueToZero = false;

        /// <summary>
        /// Set by DisplayDialog to the label passed in, for the subclass to write to; this class
        /// does not write to it.
        /// </summary>
        protected TextMeshProUGUI LabelToChange;

        protected string DescriptionFormat;

        #endregion

        #region DELEGATES AND FUNCTIONS
        /// <summary>
        /// Called first in DisplayDialog, before LabelToChange is replaced, so it sets the values
        /// for the new session.
        /// </summary>
        protected abstract void SetStartingValues();

        /// <summary>
        /// Called once when the dialog opens and again after every change to NewValue, including
        /// undo.
        /// </summary>
        protected abstract void RefreshDetails();

        /// <summary>
        /// Runs only when SkipSave returned false and ValidateSave returned true; the dialog closes
        /// right after it.
        /// </summary>
        protected abstract void DoSpecificSaves();

        protected virtual void Start()
        {
            CancelButton.onClick.AddListener(delegate { Close(); });
            UndoButton.onClick.AddListener(delegate { UndoValue(); });
            SaveButton.onClick.AddListener(delegate { SaveValue(); });

            // Each listener captures its own step, so a click adds exactly that amount; from 10,
            // Plus50 and then Sub5 gives 55.
            _SetListener(Plus100000Button, 100000);
            _SetListener(Plus10000Button, 10000);
            _SetListener(Plus1000Button, 1000);
            _SetListener(Plus100Button, 100);
            _SetListener(Plus50Button, 50);
            _SetListener(Plus20Button, 20);
            _SetListener(Plus10Button, 10);
            _SetListener(Plus5Button, 5);
            _SetListener(Plus1Button, 1);

            _SetListener(Sub100000Button, -100000);
            _SetListener(Sub10000Button, -10000);
            _SetListener(Sub1000Button, -1000);
            _SetListener(Sub100Button, -100);
            _SetListener(Sub50Button, -50);
            _SetListener(Sub20Button, -20);
            _SetListener(Sub10Button, -10);
            _SetListener(Sub5Button, -5);
            _SetListener(Sub1Button, -1);
        }

        protected override void Update()
        {
            base.Update();

            // Only one held button counts per frame, with the first in this order winning, and the
            // value changes by the step on every frame it is held, so the speed depends on frame
            // rate. A missing button is skipped, as in _SetListener.
            if (Plus1Button != null && Plus1Button.IsLongHolding) ChangeValue(1);
            else if (Plus5Button != null && Plus5Button.IsLongHolding) ChangeValue(5);
            else if (Plus10Button != null && Plus10Button.IsLongHolding) ChangeValue(10);
            else if (Plus20Button != null && Plus20Button.IsLongHolding) ChangeValue(20);
            else if (Plus50Button != null && Plus50Button.IsLongHolding) ChangeValue(50);
            else if (Plus100Button != null && Plus100Button.IsLongHolding) ChangeValue(100);
            else if (Plus1000Button != null && Plus1000Button.IsLongHolding) ChangeValue(1000);
            else if (Plus10000Button != null && Plus10000Button.IsLongHolding) ChangeValue(10000);
            else if (Plus100000Button != null && Plus100000Button.IsLongHolding) ChangeValue(100000);

            else if (Sub1Button != null && Sub1Button.IsLongHolding) ChangeValue(-1);
            else if (Sub5Button != null && Sub5Button.IsLongHolding) ChangeValue(-5);
            else if (Sub10Button != null && Sub10Button.IsLongHolding) ChangeValue(-10);
            else if (Sub20Button != null && Sub20Button.IsLongHolding) ChangeValue(-20);
            else if (Sub50Button != null && Sub50Button.IsLongHolding) ChangeValue(-50);
            else if (Sub100Button != null && Sub100Button.IsLongHolding) ChangeValue(-100);
            else if (Sub1000Button != null && Sub1000Button.IsLongHolding) ChangeValue(-1000);
            else if (Sub10000Button != null && Sub10000Button.IsLongHolding) ChangeValue(-10000);
            else if (Sub100000Button != null && Sub100000Button.IsLongHolding) ChangeValue(-100000);
        }

        private void _SetListener(SellaTro.UI.CS_Button _Button, int _Value)
        {
            if (_Button != null) _Button.onClick.AddListener(delegate { ChangeValue(_Value); });
        }

        /// <summary>
        /// Open is called only after the starting values are set and RefreshDetails has filled the
        /// display.
        /// </summary>
        public virtual void DisplayDialog(TextMeshProUGUI _Label)
        {
            SetStartingValues();

            LabelToChange = _Label;
            RefreshDetails();
            Open(false);
        }

        void ChangeValue(int _ValueChange)
        {
            NewValue += _ValueChange;
            RefreshDetails();
        }

        protected void UndoValue()
        {
            NewValue = DefaultNewValueToZero ? 0 : OriginalValue;
            RefreshDetails();
        }

        /// <summary>
        /// With DefaultNewValueToZero false and OriginalValue 7, a NewValue of 7 skips the save and
        /// 8 saves; with it true, only 0 skips.
        /// </summary>
        protected virtual bool SkipSave()
        {
            if (!DefaultNewValueToZero && NewValue == OriginalValue) return true;
            else if (DefaultNewValueToZero && NewValue == 0) return true;
            else return false;
        }

        /// <summary>
        /// Returning false makes SaveValue return without closing, so the dialog stays open with
        /// NewValue as it was.
        /// </summary>
        protected virtual bool ValidateSave()
        {
            return true;
        }

        void SaveValue()
        {
            if (SkipSave())
            {
                Close();
                return;
            }
            else
            {
                if (!ValidateSave()) return;

                DoSpecificSaves();
                Close();
            }
        }
        #endregion
    }
}
