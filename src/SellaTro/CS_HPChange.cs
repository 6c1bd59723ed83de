using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using SellaTro.Data;

namespace SellaTro
{
    /// <summary>
    /// Dialog for changing current, maximum or temporary hit points of the active character; only
    /// one of the two toggles can be on at a time, and neither on means current hit points.
    /// </summary>
    public class CS_HPChange : BC_SimpleQtyChange
    {
        /* SERIALIZED VARIABLES ------------------------------------------------------------------------------------------------------------ */
        [Header("HP Change Specific")]
        [SerializeField] private Toggle AddTempHP = null; //Settings -> HPChangePanel -> Toggle -> AddHP
        [SerializeField] private Toggle ChangeMaxHP = null; //Settings -> HPChangePanel -> Toggle -> ChangeMaxHP


        /* PRIVATE VARIABLES ------------------------------------------------------------------------------------------------------------ */
        private CS_MainStatPanel MainStatPanel = null;
        private int CurrentTempHP = 0;
        private UnityAction Finished =  null; //Event ran after CS_HPChange has completed.

        /* CONSTRUCTOR ------------------------------------------------------------------------------------------------------------ */
        /* INITIALIZATION ------------------------------------------------------------------------------------------------------------ */
        protected override void Start()
        {
            //We must first set the Text labels of the toggles.
            AddTempHP.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("Add {0} (Replaces existing {0})?", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12]);
            ChangeMaxHP.GetComponentInChildren<TextMeshProUGUI>().text = string.Format("Change {0} Max?", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8]);

            //Listeners
            AddTempHP.onValueChanged.AddListener(delegate { AddTempHPOnChange(AddTempHP.isOn); });
            ChangeMaxHP.onValueChanged.AddListener(delegate { ChangeHPMaxOnChange(ChangeMaxHP.isOn); });

            //The character should be our single character on the character sheet as it will be the only way to change their values.
            CurrentTempHP = CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.HitPoint);

            // The base Start runs only after CurrentTempHP is read, so the first RefreshDetails
            // shows the stacked temporary hit points.
            base.Start();
            RefreshDetails();
        }

        /* VOID FUNCTIONS ------------------------------------------------------------------------------------------------------------ */
        protected override void RefreshDetails()
        {
            DS_CharacterSingleJSON.DS_HitStatData TempData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats;
            if (AddTempHP.isOn) //Add Temp HP -> We need to Make sure the result is at least 0
            {
                // Temporary hit points replace rather than add, so a negative entry is meaningless
                // and is floored at 0.
                NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);

                DialogHeader.text = "ADD " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12].ToUpper();
                if (CurrentTempHP > 0)
                {
                    DescriptionFormat = "You already have " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + " so these will be replaced by the new value:\n" +
                        "<color=yellow>{0}</color> to <color=yellow>{1}</color>\n" +
                        "Current " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + ": {2}";
                    DialogDescription.SetText(string.Format(DescriptionFormat, CurrentTempHP, NewValue, TempData.HitPointsLeft));
                }
                else
                {
                    DescriptionFormat = "You are creating <color=green>{0}</color> " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + ".\n" +
                        "These are separate from your " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " and will be used first.\n" +
                        "Current " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + ": {1}\n" +
                        "<b>Note: " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + " will not revive you if you are unconcious.</b>";
                    DialogDescription.SetText(string.Format(DescriptionFormat, NewValue, TempData.HitPointsLeft));
                }

            }
            else if (ChangeMaxHP.isOn) //Change Max HP -> We need to make sure the result is at least 0.
            {
                NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
                
                DialogHeader.text = "MAX " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8].ToUpper() + " CHANGE";
                DescriptionFormat = "You are changing the permenant Maximum " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " from:\n<color=yellow>{0}</color> "
                        + "to <color=yellow>" + "{1}</color> (<color={2}>{3}</color>)";
                // The shown difference is against OriginalValue, which SetStartingValues sets to
                // HitPointsMax while this toggle is on.
                DialogDescription.SetText(string.Format(DescriptionFormat, TempData.HitPointsMax, NewValue, (NewValue - OriginalValue < 0) ? "red" : "green", (NewValue - OriginalValue)));
            }
            else //Current HP
            {
                // Current hit points may go below 0 (that decides death and unconsciousness) but
                // never above HitPointsMax.
                NewValue = Mathf.Clamp(NewValue, int.MinValue, TempData.HitPointsMax);

                DialogHeader.text = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8].ToUpper() + " CHANGE";

                //We have to calculate this value it manipulate the hit points as we are adding to current HP but still want to show the UI with the new value
                int CalculatedHitPoints = TempData.HitPointsLeft;
                int CalculatedTempHP = CurrentTempHP;
                // Works on copies so the preview never changes the stored hit points or temporary
                // hit points.
                GetNewHitPoints(ref CalculatedHitPoints, ref CalculatedTempHP);

                if (CurrentTempHP > 0)
                {
                    DescriptionFormat = "You are changing the " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " from:\n" +
                        "<color=yellow>{0}</color> to <color=yellow>{1}</color>. "
                        + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[12] + ": " + "{2}/" + "{3}" + " (<color={4}>{5}</color>)";
                    // With temporary hit points the signed difference is the raw entry, not the
                    // change to HitPointsLeft, because temporary hit points absorb part of it.
                    DialogDescription.SetText(string.Format(DescriptionFormat, OriginalValue, CalculatedHitPoints, CalculatedTempHP, CurrentTempHP, (NewValue - OriginalValue < 0) ? "red" : "green", (NewValue - OriginalValue)));
                }
                else
                {
                    DescriptionFormat = "You are changing the " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8] + " from:\n<color=yellow>" + "{0}</color> "
                        + "to <color=yellow>" + "{1}</color>" + " (<color={2}>{3}</color>)";
                    DialogDescription.SetText(string.Format(DescriptionFormat, OriginalValue, CalculatedHitPoints, (CalculatedHitPoints - OriginalValue < 0) ? "red" : "green", CalculatedHitPoints - OriginalValue));
                }
            }
        }

        /// <summary>
        /// Applies a change to current hit points, taking a loss from temporary hit points first.
        /// E.g. HitPointsLeft 10, temp 5, NewValue 2: the loss is 8, temp drops to 0 and 3 comes
        /// off, leaving 7. With no temp hit points, or a gain, _NewHP simply becomes NewValue.
        /// </summary>
        private void GetNewHitPoints(ref int _NewHP, ref int _NewTempHP)
        {
            int CalculatedDifference = NewValue - OriginalValue; //E.G. 0 - 10 = - 10
            if (_NewTempHP > 0 && CalculatedDifference < 0) //We can only reach this if the Toggle for both are off as such it has to be negative.
            {
                int AbsNewDifference = Mathf.Abs(CalculatedDifference);
                int SubtractHP = AbsNewDifference;
                // When the loss equals the temporary hit points exactly, the else branch still
                // runs, so temp becomes 0 and HitPointsLeft is reduced by 0.
                if (_NewTempHP > (SubtractHP))
                    _NewTempHP = _NewTempHP - SubtractHP;
                else //Take up to 0
                {
                    SubtractHP -= _NewTempHP;
                    _NewTempHP = 0;
                    _NewHP = _NewHP - SubtractHP;
                }
            }
            else
                _NewHP = NewValue;
        }

        public override void DisplayDialog(TextMeshProUGUI _Label)
        {
            base.DisplayDialog(_Label);
            // Resets the entered value each time the dialog opens, so an earlier unsaved entry
            // never carries over.
            UndoValue(); //If a Global Panel for this exists this prevents repeatedly running the CS_HPChange window. (CS_DamageRecovery)
            // Must follow UndoValue so the text is built from the reset values.
            RefreshDetails(); //Must be after Undo Value.
        }

        //CS_MainPanelStats
        public void DisplayDialog(TextMeshProUGUI _Label, CS_MainStatPanel _MainStatPanel, UnityAction _Finished)
        {
            MainStatPanel = _MainStatPanel;
            Finished = _Finished;
            // MainStatPanel and Finished must be set before the base display, because the save
            // path reads them.
            DisplayDialog(_Label);
        }

        protected override void DoSpecificSaves()
        {
            DS_CharacterSingleJSON.DS_HitStatData TempData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats;
            if (AddTempHP.isOn) //Change Add Hit Points
            {
                // A negative entry would otherwise be stored as temporary hit points; 0 removes
                // the stack entry below.
                NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue); //Since we reset this value to 0 we will not have an issue setting this value.
                CurrentTempHP = NewValue;
            }
            else if (ChangeMaxHP.isOn) //Change Max HP
            {
                NewValue = Mathf.Clamp(NewValue, 0, int.MaxValue);
                TempData.HitPointsMax = NewValue;
                // Lowering the maximum below current hit points pulls current hit points down so
                // HitPointsLeft never exceeds HitPointsMax.
                if (TempData.HitPointsMax < TempData.HitPointsLeft) //If this becomes greater than the HitPoints left push down HitPoints left.
                    TempData.HitPointsLeft = TempData.HitPointsMax;
            }
            else //Change Hit Points
            {
                #region Determining Hit Points or Max Hit Points
                int CalculatedHitPoints = TempData.HitPointsLeft;
                int CalculatedTempHP = CurrentTempHP;
                GetNewHitPoints(ref CalculatedHitPoints, ref CalculatedTempHP);
                #endregion

                //Fine tune the death numbers (Based on the Hit Points Max 5E Equivalent is -10.)
                bool WillBeDead = CalculatedHitPoints <= (TempData.HitPointsMax * -1);
                bool WillBeUnconcious = !WillBeDead && (CalculatedHitPoints <= 0);
                // This can only be false, because not unconscious and not dead already means above
                // 0, so every change through this path clears IsStable.
                bool WillBeStable = !WillBeDead && !WillBeUnconcious && (CalculatedHitPoints <= 0);

                // Death saves are cleared on falling unconscious and on waking, but kept while
                // staying unconscious, so a hit while down keeps the tally.
                if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious == false && WillBeUnconcious == true && WillBeDead == false)
                {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0; //Only reset saves when you are ABOUT to be unconscious.
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0; 
                }
                else if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious == true && WillBeUnconcious == false && WillBeDead == false)
                {
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveFailure = 0; //If you are unconscious and will not be unconscious reset saves.
                    CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.DeathSaveSuccess = 0;
                }

                // Both the list copy and the single copy of the character carry these flags and
                // are set together so they stay in step.
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead = WillBeDead;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead = WillBeDead;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsUnconscious = WillBeUnconcious;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsUnconscious = WillBeUnconcious;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable = WillBeStable;
                CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsStable = WillBeStable;

                // Negative values only decide the states above; what is stored is kept between 0
                // and HitPointsMax.
                NewValue = Mathf.Clamp(CalculatedHitPoints, 0, TempData.HitPointsMax);
                TempData.HitPointsLeft = NewValue; //This only sets the players current hit points and uses the Max Hit Point from above.
                CurrentTempHP = Mathf.Clamp(CalculatedTempHP, 0, int.MaxValue);
            }

            //Setup the Temp HP
            if (CurrentTempHP > 0)
                CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint, "", CurrentTempHP);
            else
                CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, null, CS_StackingModule.ENUM_StackType.HitPoint);

            // Runs after the temporary hit points stack is updated, because the displayed text is
            // built from the character.
            LabelToChange.text = CS_CharacterSheetModule.GetHDDisplayFormat(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle, true); //Change the Hit Point Portion.

            //Network - If you are a player send your changes to the others. DM does not as this could lead to data synchronization issues.
            if (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.Character)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null && CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                {
                    // The receiver reads the arrays by position: ints are current, maximum and
                    // temporary hit points; bools are dead and stable.
                    CS_ConnectedInstructionData ConnectedInstructionData = new CS_ConnectedInstructionData
                    {
                        NetworkID = TNet.TNManager.playerID,
                        CharacterID = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID,
                        CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID,
                        IntArray = new int[] { TempData.HitPointsLeft, TempData.HitPointsMax, CurrentTempHP },
                        BoolArray = new bool[] { CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsDead, CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCInList.IsStable }
                    };

                    // This sits inside the Character mode check, so the flag passed here is always
                    // false.
                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendHitPointChangeByPlayer(ConnectedInstructionData, (CS_GlobalControllers.CharacterSheetMode == CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter)); //If this is off then nothing will happen.	
                }

            //Save indivdual character to the list. Do Not save in a DM situation (This will also disrupt player synchronization.)
            if (CS_GlobalControllers.CharacterSheetMode != CS_GlobalCollections.ENUM_CharacterSheetMode.CampaignPlayerCharacter) //This is the only way to save the NPCs.
            {
                // Both lists are written so the change persists outside a campaign player
                // character session.
                CS_GlobalData.GlobalDataInstance.CharacterALLList.SaveJSON(); //We save this so we can not save when we're running NPCs.
                CS_GlobalData.GlobalDataInstance.CharacterSheetList.SaveJSON();
            }

            if (MainStatPanel != null)
            {
                MainStatPanel.DisplayDeathSaves(); //Make sure if this no longer unconsious this is shown.
                if (MainStatPanel.CharacterSheetPortrait != null)
                    MainStatPanel.CharacterSheetPortrait.SetPortraitStatus();
                MainStatPanel.UpdateConditionDisplayPanels();
            }
            // Invoked last so the caller sees the saved values and refreshed panels.
            Finished?.Invoke();
        }


        /* LISTENER FUNCTIONS ------------------------------------------------------------------------------------------------------------ */
        private void AddTempHPOnChange(bool _NewCheck)
        {
            // Setting isOn on the other toggle fires this listener; a disabled toggle returns here
            // so the two handlers do not reset each other.
            if (AddTempHP.interactable == false)
                return;

            ChangeMaxHP.interactable = !_NewCheck; //We can change this even while our hit points are set to 0.
            // Only one mode can be active, so switching modes also resets the value to the new
            // mode's starting figure.
            ChangeMaxHP.isOn = false; //Turn this off anyway.

            DefaultNewValueToZero = false;
            UndoValue(); //Reset this before setting starting values.
            SetStartingValues();
            RefreshDetails();
        }

        private void ChangeHPMaxOnChange(bool _NewCheck)
        {
            if (ChangeMaxHP.interactable == false)
                return;

            AddTempHP.interactable = !_NewCheck; //We can change this even while our hit points are set to 0.
            AddTempHP.isOn = false; //Turn this off anyway.

            DefaultNewValueToZero = false;
            UndoValue(); //Reset this before setting starting values.
            SetStartingValues();
            RefreshDetails();
        }

        /* UTILITY ------------------------------------------------------------------------------------------------------------ */
        protected override void SetStartingValues()
        {
            if (AddTempHP.isOn) //Temp HP - Fresh Addition
                OriginalValue = CurrentTempHP;
            else if (ChangeMaxHP.isOn) //The players maximum hit points.
                OriginalValue = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsMax;
            else //The players current hit points.
                OriginalValue = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.HitStats.HitPointsLeft;

            // With DefaultNewValueToZero the entry starts from 0 rather than the current value;
            // the toggle handlers clear it so a mode switch starts from the existing figure.
            NewValue = (DefaultNewValueToZero) ? 0 : OriginalValue;
        }

        //Override
        protected override bool SkipSave()
        {
            // A dead character with a new value below 1 is not saved, so no change is written
            // while they stay at 0 or lower.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.IsDead == true && NewValue < 1) //Do not save if the player was dead and the HitPoints are set to 0.
                return true;
            return base.SkipSave();
        }
    }
}
