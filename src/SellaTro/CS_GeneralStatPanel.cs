/*
 * Turns a tap on one character-sheet stat into a dialog, chosen by the serialized StatType. Some
 * branches only show the stat's label, value and help text. Others let the player change the
 * value, roll dice, or see encumbrance penalties built from the rules data. The three setters at
 * the end share one path: update the on-screen value, record the change in the active character's
 * stack data, then send it to the server when networking conditions allow. Everything reads and
 * writes the shared GlobalDataInstance, so the active character must be loaded before any button
 * is pressed.
 */
using SellaTro.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_DialogModule;
using static SellaTro.CS_GlobalCache;
using static SellaTro.CS_GlobalCollections;
using static SellaTro.CS_GlobalControllers;
using static SellaTro.CS_GlobalData;
using static SellaTro.CS_StackingModule;

namespace SellaTro
{
    /// <summary>
    /// One panel per stat; its serialized fields, plus StatIndex and SpecialValue, decide which
    /// dialog a click opens and what data it touches.
    /// </summary>
    public class CS_GeneralStatPanel : MonoBehaviour
    {
        /////////////////
        // Private
        /////////////////

        [SerializeField] Button StatButton = null;

        /////////////////
        // Internal
        /////////////////

        [SerializeField, TextArea] internal string StatHelp;
        /// <summary>
        /// The label text; several dialogs use it as their title in upper case, and the tracker
        /// question inserts it.
        /// </summary>
        [SerializeField] internal TextMeshProUGUI StatText = null;
        /// <summary>
        /// The displayed value; several branches read it back, so its text format matters to them
        /// (tracker needs a plain integer, load a number plus a unit suffix).
        /// </summary>
        [SerializeField] internal TextMeshProUGUI StatValue = null;

        /// <summary>
        /// Selects the case in the click handler; General matches no case and so falls to the plain
        /// information dialog.
        /// </summary>
        [SerializeField] internal ENUM_StatType StatType = ENUM_StatType.General;

        /// <summary>
        /// Only the Tracker branch reads this, as an index into CustomTrackerData, so it must be
        /// set to a valid index before a tracker panel is clicked; the default -1 is not valid.
        /// </summary>
        internal int StatIndex = -1;

        /// <summary>
        /// Read by CurrentLoad, where penalties are only computed when it is exactly 0, and by
        /// SpellAttack, where it is added to the stacked spell attack bonus.
        /// </summary>
        internal int SpecialValue = -1;

        /////////////////
        // Methods
        /////////////////

        void Start()
        {
            // A single listener is registered once in Start; every click re-reads the current
            // character data, so dialogs always reflect the latest stacks.
            StatButton.onClick.AddListener(() =>
            {
                switch (StatType)
                {
                    case ENUM_StatType.Inspiration:
                        // An existing Inspiration stack means the character is inspired, so the
                        // dialog offers to spend it; otherwise it offers to gain it.
                        if (StackExists(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.Inspiration))
                        {
                            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Inspiration Change",
                                "You are feeling inspired - do you want to use your inspiration?\n\n" + StatHelp);
                            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                            // Using inspiration clears it: SetInspiration(false) removes the stack
                            // entry.
                            _ModalPanelDetails.Button2Details = new EventButtonDetails("Use Inspiration", delegate { SetInspiration(false); });
                            DialogController.AskQuestionScroller(_ModalPanelDetails, true);
                        }
                        else
                        {
                            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("Inspiration Change",
                                "Are you feeling inspired? Have you gained inspiration from the GM?\n\n" + StatHelp);
                            _ModalPanelDetails.Button1Details = new EventButtonDetails("Cancel", delegate { });
                            // Gaining calls SetInspiration(true), which adds a stack entry with
                            // value 1.
                            _ModalPanelDetails.Button2Details = new EventButtonDetails("Gain Inspiration", delegate { SetInspiration(true); });
                            DialogController.AskQuestionScroller(_ModalPanelDetails, true);
                        }
                        break;

                    case ENUM_StatType.ArmourClass:
                        // The current stacked AC change seeds the number picker, so the player
                        // edits the buff already in force instead of starting from zero.
                        int _ExistingStackCount = GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.ACChange);
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetailsDialogADB = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>
                            ("Temporary Armour Class Change", "Add a <color=yellow>{0}</color> buff or penalty to your armour class?\n\n" + StatHelp);
                        _ModalPanelDetailsDialogADB.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x) { });
                        // Remove Buff only appears when a buff exists; it calls SetNewAC(0), which
                        // removes the stack entry rather than storing a zero.
                        if (_ExistingStackCount != 0)
                            _ModalPanelDetailsDialogADB.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Remove Buff", delegate (int x) { SetNewAC(0); });
                        // Set Buff passes the picked number straight to SetNewAC; picking 0 here
                        // has the same effect as Remove Buff.
                        _ModalPanelDetailsDialogADB.Button3Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Set Buff", delegate (int _ACBuff) { SetNewAC(_ACBuff); });

                        // The picker starts at the existing buff and is bounded to -50 through 50.
                        DialogController.GetQuickIntAdv(_ModalPanelDetailsDialogADB, _ExistingStackCount, -50, 50);
                        break;

                    case ENUM_StatType.Tracker:
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetailsDialogTRACKER = 
                            new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", string.Format("Change {0} value?", StatText.text));
                        _ModalPanelDetailsDialogTRACKER.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int x) { });
                        _ModalPanelDetailsDialogTRACKER.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Change", delegate (int x)
                        {
                            // The tracker change updates three places in order: the label, the
                            // character's tracker entry at StatIndex, and the saved character
                            // sheet file.
                            StatValue.text = x.ToString();
                            GlobalDataInstance.ActiveCharacterNPCSingle.CustomTrackerData[StatIndex].Value = x;
                            GlobalDataInstance.CharacterSheetList.SaveJSON();
                        });

                        // Argument order differs from GetQuickIntAdv: minimum 0, maximum
                        // int.MaxValue, then the start value; int.Parse throws if StatValue holds
                        // anything but a plain integer, such as colour tags.
                        DialogController.GetQuickInt(_ModalPanelDetailsDialogTRACKER, 0, int.MaxValue, int.Parse(StatValue.text));
                        break;

                    case ENUM_StatType.SpellCastingAbility:
                        string _Ability = "";
                        // Read-only: the value and help text are shown with no buttons that change
                        // data.
                        _Ability = string.Format("<b>Your Spellcasting Ability is {0}</b>\n\n<i>{1}</i>", StatValue.text, StatHelp);
                        DialogController.DisplayInformationScroller(StatText.text.ToUpper(), _Ability);
                        break;

                    case ENUM_StatType.CurrentLoad:
                        string _LoadDisplay = "";
                        string _LoadPenalty = "";
                        int _BaseAbilityValue = 0;
                        int _MultiplierValue = 0;

                        // Strips the unit text held in MainCommonAttributes[2] from the plain
                        // value text before parsing; if parsing fails the load stays 0 and no
                        // penalty is built.
                        _ = float.TryParse(StatValue.GetPlainText().Replace(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2], "").TrimEnd(), out float _CurrentLoad);
                        // Penalties are only worked out for a positive load and when SpecialValue
                        // is 0; otherwise the dialog shows just the value and help.
                        if (_CurrentLoad > 0 && SpecialValue == 0)
                        {
                            // Every encumbrance entry is checked, and the entry with the highest
                            // multiplier whose threshold is reached wins; entries with a
                            // multiplier of 0 or less can never win since the running best starts
                            // at 0.
                            for (int a = 0; a < GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData.Count; a++)
                            {
                                // The _LOADPERC_ marker means the threshold is a percentage of the
                                // current storage's MaxLoad_Int; any other value is treated as an
                                // ability abbreviation.
                                if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].BaseAbility == "_LOADPERC_")
                                {
                                    // Example: MaxLoad_Int 200 and Multiplier 50 give a threshold
                                    // of 200 / 100 * 50 = 100, so a load of exactly 100 qualifies
                                    // because the test is >=.
                                    if (_MultiplierValue < GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier
                                        && _CurrentLoad >= (GlobalDataInstance.ActiveCharacterNPCSingle.Storage[GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentStorage].MaxLoad_Int / 100f)
                                            * GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier)
                                    {
                                        // Raising the running best means a later entry must have a
                                        // strictly larger multiplier to replace this one; of two
                                        // entries with equal multipliers the first one wins.
                                        _MultiplierValue = GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier;

                                        // Assignment, not append: a better-matching entry discards
                                        // the text built for any earlier one.
                                        _LoadPenalty = string.Format("<br><br><color={0}><size=36><u>{1}</u></size>",
                                            GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Colour,
                                            GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Name);

                                        // add disadvanteged abilities
                                        if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count > 0)
                                        {
                                            _LoadPenalty += "<br>Disadvantaged Abilities: ";
                                            // A disadvantaged ability the rules cannot find adds
                                            // an empty name, since the null-conditional yields
                                            // null; the last name ends with a break, the others
                                            // with a comma.
                                            for (int b = 0; b < GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count; b++)
                                                _LoadPenalty += GlobalDataInstance.RulesReferenceData.LookupAbility(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage[b])?.Name
                                                        + (b == GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count - 1 ? "<br>" : ", ");
                                        }
                                        // add movement penalty
                                        if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].CantMove)
                                            _LoadPenalty += "<br><u>YOU ARE UNABLE TO MOVE</u>";
                                        else
                                        {
                                            // Percentage entries cut speed by a percentage;
                                            // entries with no positive penalty add no movement
                                            // line.
                                            if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty > 0)
                                            {
                                                // Only the first speed type in the rules is looked
                                                // up on the character; if the rules list no speeds
                                                // or the character lacks that type, the raw penalty
                                                // is shown instead.
                                                bool _SpeedFound = false;
                                                // loop speeds and checks against first speed in settings
                                                if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData.Count > 0)
                                                {
                                                    foreach (var _Speed in GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData)
                                                        if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[0].Lookup == _Speed.Lookup)
                                                        {
                                                            // Example: speed 30 with MovementPenalty 50 gives 30
                                                            // / 100 * (100 - 50) = 15; the result is floored at
                                                            // 0.
                                                            _LoadPenalty += string.Format("<br><u>YOUR MOVEMENT IS REDUCED TO {0}</u>", 
                                                                Mathf.Max(_Speed.Speed / 100f * (100f - GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty), 0f));
                                                            _SpeedFound = true;
                                                            break;
                                                        }
                                                }
                                                // The fallback shows the penalty number itself
                                                // because no base speed was found to reduce.
                                                if (!_SpeedFound)
                                                    _LoadPenalty += string.Format("<br><u>YOUR MOVEMENT IS REDUCED BY {0}</u>",
                                                        GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty);
                                            }
                                        }
                                        // Closes the colour tag opened with the entry name,
                                        // whichever penalty lines were added.
                                        _LoadPenalty += string.Format("</color>");
                                    }
                                }
                                else
                                {
                                    // Ability-based entries compare abbreviations without regard
                                    // to case; after the first matching ability, break stops the
                                    // search.
                                    foreach (var _AbilityData in GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData)
                                        if (_AbilityData.Abbr.Equals(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].BaseAbility, System.StringComparison.OrdinalIgnoreCase))
                                        {
                                            // Stacked Ability changes for this abbreviation are
                                            // added, so temporary buffs move the threshold.
                                            _BaseAbilityValue = _AbilityData.Value + GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.Ability, _AbilityData.Abbr);
                                            // Example: ability 10 plus a stacked 2 gives 12; with
                                            // Multiplier 5 the threshold is 60, and since the test
                                            // is strict, 61 qualifies but 60 does not.
                                            if (_MultiplierValue < GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier
                                                && _CurrentLoad > (_BaseAbilityValue * GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier))
                                            {
                                                _MultiplierValue = GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Multiplier;

                                                // Same text layout as the percentage branch; it also
                                                // replaces any earlier penalty text.
                                                _LoadPenalty = string.Format("<br><br><color={0}><size=36><u>{1}</u></size>",
                                                    GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Colour,
                                                    GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].Name);

                                                // add disadvanteged abilities
                                                if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count > 0)
                                                {
                                                    _LoadPenalty += "<br>Disadvantaged Abilities: ";
                                                    for (int b = 0; b < GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count; b++)
                                                        _LoadPenalty += GlobalDataInstance.RulesReferenceData.LookupAbility(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage[b])?.Name
                                                                + (b == GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].AbilityDisadvantage.Count - 1 ? "<br>" : ", ");
                                                }
                                                // add movement penalty
                                                if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].CantMove)
                                                    _LoadPenalty += "<br><u>YOU ARE UNABLE TO MOVE</u>";
                                                else
                                                {
                                                    if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty > 0)
                                                    {
                                                        bool _SpeedFound = false;
                                                        // loop speeds and checks against first speed in settings
                                                        if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData.Count > 0)
                                                        {
                                                            foreach (var _Speed in GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData)
                                                                if (GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[0].Lookup == _Speed.Lookup)
                                                                {
                                                                    // Here the penalty is subtracted as a flat amount,
                                                                    // not a percentage: speed 30 and MovementPenalty 10
                                                                    // give 20, floored at 0.
                                                                    _LoadPenalty += string.Format("<br><u>YOUR MOVEMENT IS REDUCED TO {0}</u>",
                                                                        Mathf.Max(_Speed.Speed - GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty, 0));
                                                                    _SpeedFound = true;
                                                                    break;
                                                                }
                                                        }
                                                        // As above, the raw penalty is shown when the first
                                                        // rules speed is not on the character.
                                                        if (!_SpeedFound)
                                                            _LoadPenalty += string.Format("<br><u>YOUR MOVEMENT IS REDUCED BY {0}</u>",
                                                                GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[a].MovementPenalty);
                                                    }
                                                }
                                                _LoadPenalty += string.Format("</color>");
                                            }
                                            // Ends the ability search once the matching
                                            // abbreviation has been handled, whether or not its
                                            // threshold was passed.
                                            break;
                                        }
                                }
                            }
                        }

                        // Help text always appears; the penalty block is appended only when one of
                        // the entries won.
                        _LoadDisplay = string.Format("<b>Your Current Load is {0}</b><br><i>{1}</i>{2}", StatValue.text, StatHelp, _LoadPenalty.Length == 0 ? "" : _LoadPenalty);
                        DialogController.DisplayInformationScroller(StatText.text.ToUpper(), _LoadDisplay);
                        break;

                    case ENUM_StatType.Speed:
                        string _MultiSpeedText = "";

                        // Lists every speed the character has; entries whose lookup is not in the
                        // rules are skipped, so a character with none produces an empty message.
                        foreach (var _Speed in GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData)
                        {
                            var _SpeedVar = GlobalDataInstance.RulesReferenceData.LookupSpeed(_Speed.Lookup);
                            if (_SpeedVar != null)
                                _MultiSpeedText += string.Format("<b>Your <color=yellow>{0}</color> speed is <color=yellow>{1}</color></b><br><i>{2}</i><br><br>", _SpeedVar.Name, _Speed.Speed, _SpeedVar.Description);
                        }

                        DialogController.DisplayInformationScroller(StatText.text.ToUpper(), _MultiSpeedText);
                        break;

                    case ENUM_StatType.SpellAttack:
                        ModalPanelDetails _ModalPanelDetailsDialogSAL = new ModalPanelDetails("", 
                            string.Format("<b>Your <color=yellow>{0}</color> Value is <color=yellow>{1}</color></b><br><i>{2}</i>", StatText.text, StatValue.text, StatHelp));

                        _ModalPanelDetailsDialogSAL.Button1Details = new EventButtonDetails("Close",
                            delegate { /* Do Nothing */});

                        // Opens a separate special-roll selector built from RollsMain[6], offering
                        // a single roll setup.
                        _ModalPanelDetailsDialogSAL.Button2Details = new EventButtonDetails("Special Spell Roll", delegate
                        {
                            // The selector is parented to the dialog controller's transform; it is
                            // destroyed in both the roll and the cancel callbacks.
                            CS_SpecialRollSelection _SpecialRollDialog = Instantiate(GlobalCacheInstance.SpecialRollsPrefab, CS_DialogGameModule.DialogController.gameObject.transform).GetComponent<CS_SpecialRollSelection>();
                            // One setup only, so the _Type index passed back must be 0 to index
                            // this array.
                            CS_SpecialRollSelection.SpecialRollSetup[] _SpecialRollSetup = new CS_SpecialRollSelection.SpecialRollSetup[1];
                            _SpecialRollSetup[0] = new CS_SpecialRollSelection.SpecialRollSetup(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[6].Name, GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[6]);

                            _SpecialRollDialog.SetUpSpecialRollsDialog(GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[6].Name + " Special Rolls", _SpecialRollSetup,
                                delegate (int _Type, string _Dice)
                                {
                                    // The bonus is read when the roll happens, not when the dialog
                                    // opened, so stack changes made in between count.
                                    int _SpellAttackBonus = GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.SpellAttack) + SpecialValue;
                                    // The chosen dice string gets the signed bonus appended before
                                    // the roll is sent.
                                    CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll(_SpecialRollSetup[_Type].RollName, _Dice + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_SpellAttackBonus), true, false, true, true);
                                    Destroy(_SpecialRollDialog.gameObject);
                                }, delegate { Destroy(_SpecialRollDialog.gameObject); });
                        });

                        // The plain roll uses the dice value stored on RollsMain[6] plus the same
                        // stacked bonus and SpecialValue.
                        _ModalPanelDetailsDialogSAL.Button3Details = new EventButtonDetails("Roll Spell Attack", delegate
                        {
                            int _SpellAttackBonus = GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.SpellAttack) + SpecialValue;

                            CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll("Spell Attack", GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[6].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(_SpellAttackBonus), true, false, true, true);
                        });

                        DialogController.AskQuestionScroller(_ModalPanelDetailsDialogSAL, true);
                        break;

                    case ENUM_StatType.Initiative:
                        // As with armour class, the current stacked initiative change seeds the
                        // picker.
                        int _ExistingStackInitCount = GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.Initiative);
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _ModalPanelDetailsDialogINIT = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>
                            ("Temporary Initiative Change", "Add a <color=yellow>{0}</color> buff or penalty to your initiative?\n\n" + StatHelp);

                        _ModalPanelDetailsDialogINIT.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Cancel", delegate (int _) { });
                        // Remove Buff is offered only while a buff is stored and calls
                        // SetNewInitiative(0), which removes it.
                        if (_ExistingStackInitCount != 0)
                            _ModalPanelDetailsDialogINIT.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Remove Buff", delegate (int _) { SetNewInitiative(0); });
                       _ModalPanelDetailsDialogINIT.Button3Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Set Buff", delegate (int _InitiativeBuff) { SetNewInitiative(_InitiativeBuff); });
                       // Roll Initiative also saves the picked value first, so rolling always
                       // applies whatever is in the picker.
                       _ModalPanelDetailsDialogINIT.Button4Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>("Roll Initiative", delegate (int _InitiativeBuff)
                       { 
                           SetNewInitiative(_InitiativeBuff);
                           // Read after SetNewInitiative so the roll uses the stack value just
                           // stored; a picked 0 has removed the entry before this read.
                           int _SpellAttackBonus = GetStackValue(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, ENUM_StackType.Initiative);
                           // Roll text is RollsMain[0].Value plus the signed sum of base
                           // initiative and the stacked change.
                           CS_UtilitiesRolling.UtilitiesRollingInstance.DoRoll("Initiative", GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.RollsMain[0].Value + CS_CoreRulesModule.GetIntWithPlusMinusPrefix(GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative + _SpellAttackBonus), true, false, true, true);
                       });

                        // Same -50 to 50 range and seeding as the armour class picker.
                        DialogController.GetQuickIntAdv(_ModalPanelDetailsDialogINIT, _ExistingStackInitCount, -50, 50);
                        break;

                    default:
                        // Covers General and any other type without its own case: information
                        // only.
                        string _Description = string.Format("<b>Your <color=yellow>{0}</color> Value is <color=yellow>{1}</color></b><br><i>{2}</i>", StatText.text, StatValue.text, StatHelp);
                        DialogController.DisplayInformationScroller(StatText.text.ToUpper(), _Description);
                        break;
                }
            });
        }

        /// <summary>
        /// Shared by both inspiration dialog buttons; true adds the Inspiration stack, false
        /// removes it.
        /// </summary>
        void SetInspiration(bool _IsInspired)
        {
            // The label is set first, independently of the stack call, so it changes even before
            // anything is sent.
            StatValue.text = _IsInspired ? "<color=green>Yes</color>" : "<color=white>No</color>";
            if (_IsInspired)
                AddToStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.Inspiration, "", 1);
            else
                RemoveFromStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.Inspiration);

            // send message to the server - character or player character
            if (CharacterSheetMode == ENUM_CharacterSheetMode.Character || CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null)
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        // The message is sent only in Character or CampaignPlayerCharacter mode, when the server functions
                        // instance exists and at least one player is connected. Otherwise the
                        // change stays local.
                        CS_ConnectedInstructionData _ConnectedData = new CS_ConnectedInstructionData();
                        // The packet identifies the sender by network player ID and the character
                        // by both its unique ID and its sheet ID.
                        _ConnectedData.NetworkID = TNet.TNManager.playerID;
                        _ConnectedData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        _ConnectedData.CharacterID = GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;

                        // The first element selects the change kind (8 here, 7 for armour class,
                        // 12 for initiative) and the second carries the value, 1 or 0 for
                        // inspiration.
                        _ConnectedData.IntArray = new int[] { 8, _IsInspired ? 1 : 0 };
                        _ConnectedData.StringArray = new string[] { "", "" };
                        _ConnectedData.BoolArray = new bool[1];

                        // The flag tells the server whether the sender is in
                        // CampaignPlayerCharacter mode.
                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStackChangeByPlayer(_ConnectedData, CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }
        }

        /// <summary>
        /// Applies a temporary armour class change: the display shows base armour class plus the
        /// buff, and the stack entry is added or removed.
        /// </summary>
        void SetNewAC(int _ACBuff)
        {
            // Colour signals direction: green for a bonus, red for a penalty, uncoloured when the
            // buff is 0. Example: armour class 15 and buff -2 show a red 13.
            if (_ACBuff > 0)
                StatValue.text = string.Format("<color=green>{0}</color>", GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + _ACBuff);
            else if (_ACBuff < 0)
                StatValue.text = string.Format("<color=red>{0}</color>", GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + _ACBuff);
            else
                StatValue.text = (GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass + _ACBuff).ToString();

            // A buff of 0 removes the ACChange entry instead of storing a zero, so the Remove Buff
            // button in the dialog only appears while a real buff exists.
            if (_ACBuff != 0)
                AddToStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.ACChange, "", _ACBuff);
            else
                RemoveFromStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.ACChange);

            // send message to the server - character or player character
            if (CharacterSheetMode == ENUM_CharacterSheetMode.Character || CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null)
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        // Sent under the same mode, server-instance and connected-player checks as
                        // inspiration; otherwise the change stays local.
                        CS_ConnectedInstructionData _ConnectedData = new CS_ConnectedInstructionData();
                        _ConnectedData.NetworkID = TNet.TNManager.playerID;
                        _ConnectedData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        _ConnectedData.CharacterID = GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;

                        // Change kind 7 with the buff itself; 0 signals removal, matching the
                        // local RemoveFromStack call.
                        _ConnectedData.IntArray = new int[] { 7, _ACBuff };
                        _ConnectedData.StringArray = new string[] { "", "" };
                        _ConnectedData.BoolArray = new bool[1];

                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStackChangeByPlayer(_ConnectedData, CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }
        }

        /// <summary>
        /// Mirrors SetNewAC for initiative, but formats the result with GetIntWithPlusMinusPrefix
        /// so it always shows a sign.
        /// </summary>
        void SetNewInitiative(int _InitiativeBuff)
        {
            // Example: initiative 3 with buff -5 gives -2, shown in red; a buff of 0 shows the
            // base value uncoloured.
            if (_InitiativeBuff > 0)
                StatValue.text = string.Format("<color=green>{0}</color>", CS_CoreRulesModule.GetIntWithPlusMinusPrefix(GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative + _InitiativeBuff));
            else if (_InitiativeBuff < 0)
                StatValue.text = string.Format("<color=red>{0}</color>", CS_CoreRulesModule.GetIntWithPlusMinusPrefix(GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative + _InitiativeBuff));
            else
                StatValue.text = (CS_CoreRulesModule.GetIntWithPlusMinusPrefix(GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative + _InitiativeBuff));

            // Zero removes the Initiative stack entry; the Roll Initiative button relies on this
            // so a zero buff rolls with no stacked bonus.
            if (_InitiativeBuff != 0)
                AddToStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.Initiative, "", _InitiativeBuff);
            else
                RemoveFromStack(GlobalDataInstance.ActiveCharacterNPCSingle.StackData, GlobalDataInstance.CharacterSheetList, ENUM_StackType.Initiative);

            // send message to the server - character or player character
            if (CharacterSheetMode == ENUM_CharacterSheetMode.Character || CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter)
                if (CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance != null)
                    if (CS_GlobalNetworking.GlobalNetworkingInstance.ConnectedPlayersList.Count > 0)
                    {
                        CS_ConnectedInstructionData _ConnectedData = new CS_ConnectedInstructionData();
                        _ConnectedData.NetworkID = TNet.TNManager.playerID;
                        _ConnectedData.CharacterUniqueID = CS_GlobalNetworking.GlobalNetworkingInstance.CurrentCharacter.CharacterUniqueID;
                        _ConnectedData.CharacterID = GlobalDataInstance.ActiveCharacterNPCSingle.CharacterID;

                        // Change kind 12 with the buff value, sent under the same conditions as
                        // the other two setters.
                        _ConnectedData.IntArray = new int[] { 12, _InitiativeBuff };
                        _ConnectedData.StringArray = new string[] { "", "" };
                        _ConnectedData.BoolArray = new bool[1];

                        CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.SendStackChangeByPlayer(_ConnectedData, CharacterSheetMode == ENUM_CharacterSheetMode.CampaignPlayerCharacter);
                    }
        }
    }
}
