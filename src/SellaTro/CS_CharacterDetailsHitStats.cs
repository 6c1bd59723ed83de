/*
 * Lets the user edit the active character's hit points, death saves and per-class hit dice through
 * edit-with-button fields, each of which opens a modal dialog and writes the confirmed value back
 * into its field. Hit points and death saves come from the character's HitStats, while the three
 * hit dice fields show one ClassStats entry at a time, chosen by up to eight class buttons.
 * _CurrentClassIndex records which entry the hit dice fields belong to, and SetHDFields writes the
 * fields back to that entry before loading another. SaveToDataTable copies every field into the
 * active character data, provided the panel has been populated.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine.Events;

namespace SellaTro
{
    public class CS_CharacterDetailsHitStats : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]
        [SerializeField] private CS_EditWithButton HitPointsLeft = null;
        [SerializeField] private CS_EditWithButton HitPointsMax = null;
        [SerializeField] private CS_EditWithButton DeathSaveFailure = null;
        [SerializeField] private CS_EditWithButton DeathSaveSuccess = null;

        [Header("Class Specific")]
        [SerializeField] private Button[] ClassButtons = new Button[8];
        [SerializeField] private TextMeshProUGUI[] ClassButtonsText = new TextMeshProUGUI[8];
        [SerializeField] private CS_EditWithButton HitDiceLeft = null;
        [SerializeField] private CS_EditWithButton HitDice = null;
        [SerializeField] private CS_EditWithButton HitDiceMax = null;

		/// <summary>
		/// Index into PersonalDetails.ClassStats that the hit dice fields currently show and save
		/// to. SetupClassButtons resets it to 0, and SetHDFields changes it only after the old
		/// entry has been written back.
		/// </summary>
		private int _CurrentClassIndex = 0;

		/*************************************************************************************
        • BC_CharacterCreatorDetail Overrides
		*************************************************************************************/

		internal override void SetUpControllers()
		{
			// Opens an integer dialog holding the current value, with 0 and the current max passed
			// as the bounds. Cancel does nothing, and the confirm button writes the chosen number
			// into the field. The label text comes from index 9 of MainCommonAttributes.
			HitPointsLeft.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9], delegate (int x) { HitPointsLeft.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, HitPointsLeft.GetDBValueInt(), 0, HitPointsMax.GetDBValueInt());
            });
            HitPointsMax.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " Max to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[9] + " Max", delegate (int x) { 
                    HitPointsMax.AssignValues(x.ToString());
                    // Keeps the current value from exceeding the new max. For example, if 30 are
                    // left and the max is changed to 20, the left field is also set to 20. Raising
                    // the max leaves the current value unchanged.
                    if (HitPointsLeft.GetDBValueInt() > x)
                        HitPointsLeft.AssignValues(x.ToString());
                });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, HitPointsMax.GetDBValueInt(), 0);
            });
            // Works like the hit points dialog, but uses index 18 of MainCommonAttributes for the
            // label and the hit dice max field as the upper bound.
            HitDiceLeft.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18] + " Left to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18] + " Left", delegate (int x) { HitDiceLeft.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, HitDiceLeft.GetDBValueInt(), 0, HitDiceMax.GetDBValueInt());
            });
            // Opens the draw/roll compendium instead of a number dialog, with the field's stored
            // value passed in as the current selection.
            HitDice.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>> _ModalDetails = new ModalPanelDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Choose " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15], "Draw/Roll Compendium");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Close", delegate (List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<List<DS_DrawRollTypesJSON.DS_DrawRollTypeData>>>("Use " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18], delegate (List<DS_DrawRollTypesJSON.DS_DrawRollTypeData> x) { 
                // Only the first selected entry is used, and its Name and Abbr are stored. A null
                // or empty selection leaves the field as it was.
                if(x != null && x.Count > 0)
                    HitDice.AssignValues(x[0].Name, x[0].Abbr);
                });
                CS_DialogGameModule.DialogController.DrawRollMultiSelectDialog(_ModalDetails, false, HitDice.GetDBValue());
            });
            HitDiceMax.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18] + " Max to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18] + " Max", delegate (int x) { 
                    HitDiceMax.AssignValues(x.ToString());
                    // Same clamp as for hit points: lowering the hit dice max pulls the hit dice
                    // left down to the new max if it was higher.
                    if (HitDiceLeft.GetDBValueInt() > x)
                        HitDiceLeft.AssignValues(x.ToString());
                });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, HitDiceMax.GetDBValueInt(), 0);
            });
            // The death save dialogs pass only 0 after the current value, with no upper limit from
            // another field.
            DeathSaveFailure.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your Death Failure to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change Death Failure", delegate (int x) { DeathSaveFailure.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, DeathSaveFailure.GetDBValueInt(), 0);
            });
            DeathSaveSuccess.InputFieldButton.onClick.AddListener(delegate {
                ModalPanelDetails<UnityAction<int>> _ModalDetails = new ModalPanelDetails<UnityAction<int>>("", "What do you want to change your Death Success to?<br>(From {1} to {0})");
                _ModalDetails.Button1Details = new EventButtonDetails<UnityAction<int>>("Cancel", delegate (int x) { });
                _ModalDetails.Button2Details = new EventButtonDetails<UnityAction<int>>("Change Death Success", delegate (int x) { DeathSaveSuccess.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickIntAdv(_ModalDetails, DeathSaveSuccess.GetDBValueInt(), 0);
            });

            // Each button is bound to a literal index, so button i always loads ClassStats[i].
            // Buttons beyond the class count are hidden by SetupClassButtons, so they cannot be
            // clicked.
            ClassButtons[0].onClick.AddListener(delegate { SetHDFields(0); });
            ClassButtons[1].onClick.AddListener(delegate { SetHDFields(1); });
            ClassButtons[2].onClick.AddListener(delegate { SetHDFields(2); });
            ClassButtons[3].onClick.AddListener(delegate { SetHDFields(3); });
            ClassButtons[4].onClick.AddListener(delegate { SetHDFields(4); });
            ClassButtons[5].onClick.AddListener(delegate { SetHDFields(5); });
            ClassButtons[6].onClick.AddListener(delegate { SetHDFields(6); });
            ClassButtons[7].onClick.AddListener(delegate { SetHDFields(7); });
        }

        /// <summary>
        /// Runs on every open, so the class buttons and hit dice fields always restart on the first
        /// class.
        /// </summary>
        internal override void AlwaysOnOpen()
        {
            SetupClassButtons();
        }

        /// <summary>
        /// Fills only hit points and death saves. The hit dice fields are filled by
        /// SetupClassButtons through AlwaysOnOpen.
        /// </summary>
        internal override void PopulateAndResize()
        {
            HitPointsLeft.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft.ToString());
            HitPointsMax.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax.ToString());
            DeathSaveFailure.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure.ToString());
            DeathSaveSuccess.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess.ToString());
        }

        /// <summary>
        /// Accepts any field values, so saving never blocks on this panel.
        /// </summary>
        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            // Skips saving if the fields were never filled, so the default values cannot overwrite
            // the character's stored stats.
            if (!Populated)
                return;

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft = HitPointsLeft.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax = HitPointsMax.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = DeathSaveFailure.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = DeathSaveSuccess.GetDBValueInt();

            // The hit dice fields hold data for only one class, so they are saved to the entry at
            // _CurrentClassIndex. Other classes were already written back by SetHDFields when the
            // user switched away from them.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDiceLeft = HitDiceLeft.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDice = HitDice.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDiceMax = HitDiceMax.GetDBValueInt();
        }

		/*************************************************************************************
        • CS_CharacterDetailsHitStats Custom Functions
		*************************************************************************************/

		private void SetupClassButtons()
        {
            // Hides every button and clears its highlight first, so buttons left over from a
            // character with more classes do not stay visible.
            foreach (Button _Button in ClassButtons)
            {
                _Button.gameObject.SetActive(false);
                (_Button.targetGraphic as Image).color = Color.white;
            }

            // Shows one button per class, capped at eight to match the size of the button arrays.
            // Any ninth or later class gets no button.
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats.Count; i++)
            {
                if (i > 7)
                    break;

                ClassButtons[i].gameObject.SetActive(true);
                ClassButtonsText[i].text = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[i].Name;
            }


            // Always loads class 0, so the character must have at least one ClassStats entry.
            HitDiceLeft.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDiceLeft.ToString());
            // If the stored hit dice key is in LookUpDrawRollType, the field shows that draw/roll
            // type's Name, with the raw key kept as the second value. Otherwise the raw key alone
            // is shown.
            if(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDice))
                HitDice.AssignValues(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType[CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDice]].Name,
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDice);
            else
                HitDice.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDice);
            HitDiceMax.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[0].HitDiceMax.ToString());

            (ClassButtons[0].targetGraphic as Image).color = new Color(255f / 255f, 246 / 255f, 119f / 255f);

            // Reset so that saves and the next switch target the class now on screen.
            _CurrentClassIndex = 0;
        }

        /// <summary>
        /// Switches the hit dice fields to another class. It writes the fields back to the old
        /// entry, moves the highlight, loads the new entry and then updates the index. The
        /// write-back must come before the index changes, or edits to the previous class would be
        /// lost. Clicking the current class again saves and reloads the same entry.
        /// </summary>
        private void SetHDFields(int _Index)
        {
            // Saves the displayed values into the class being left, using the old index.
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDiceLeft = HitDiceLeft.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDice = HitDice.GetDBValue();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_CurrentClassIndex].HitDiceMax = HitDiceMax.GetDBValueInt();

            (ClassButtons[_CurrentClassIndex].targetGraphic as Image).color = Color.white;

            // Loads the newly chosen class using the same draw/roll name lookup as
            // SetupClassButtons.
            HitDiceLeft.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDiceLeft.ToString());
            if (CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType.ContainsKey(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDice))
                HitDice.AssignValues(CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.DrawRollTypeData[CS_GlobalData.GlobalDataInstance.DrawRollTypesData.DrawRollTypesJSON.LookUpDrawRollType[CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDice]].Name,
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDice);
            else
                HitDice.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDice);
            HitDiceMax.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.PersonalDetails.ClassStats[_Index].HitDiceMax.ToString());

            (ClassButtons[_Index].targetGraphic as Image).color = new Color(255f / 255f, 246 / 255f, 119f / 255f);

            // Updated last, so both the write-back above and later saves use the right entry.
            _CurrentClassIndex = _Index;
        }
    }
}
