/*
 * Edits a character's combat stats (armour class, initiative, up to eight movement speeds, passive
 * perception, proficiency bonus and inspiration) through CS_EditWithButton rows. SetUpControllers
 * wires each row's button to an integer dialog whose confirm button writes the chosen number back
 * into the row as text. It also labels the speed rows from the rules reference data and hides the
 * unused ones. PopulateAndResize copies the active character's stored values into the rows, and
 * SaveToDataTable writes them back, keeping inspiration in the character's stack data rather than
 * in CombatStats. Speed rows are paired with stored speeds by comparing each row's FieldID with a
 * speed's Lookup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using SellaTro.Data;

namespace SellaTro
{
    public class CS_CharacterDetailsCombatStats : BC_CharacterCreatorDetail
    {
        [Header("Child Class")]

        [SerializeField]
        private CS_EditWithButton ArmourClass = null;
        [SerializeField]
        private CS_EditWithButton Initative = null;
        /// <summary>
        /// Needs at least eight entries, because SetUpControllers indexes slots 0 to 7 directly: it
        /// titles the slots that have a rules-reference speed and hides the rest.
        /// </summary>
        [SerializeField]
        private List<CS_EditWithButton> SpeedData = null;

        [SerializeField]
        private CS_EditWithButton PassivePerception = null;
        [SerializeField]
        private CS_EditWithButton ProficiencyBonus = null;
        [SerializeField]
        private CS_EditWithButton Inspiration = null;

        /// <summary>
        /// Only adds listeners, so calling it twice would attach duplicate handlers to every
        /// button. Each dialog's Cancel button gets a handler that does nothing, so only the second
        /// button changes a row.
        /// </summary>
        internal override void SetUpControllers()
        {
            ArmourClass.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the AC to?");
                _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Change AC", delegate (int x) { ArmourClass.AssignValues(x.ToString()); });
                // Armour class is bounded to -50..50, and the row's current number is passed after
                // the bounds.
                CS_DialogModule.DialogController.GetQuickInt(_Details, -50, 50, ArmourClass.GetDBValueInt());
            });

            Initative.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "What do you want to change the Initative to?");
                _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Change Initative", delegate (int x) { Initative.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickInt(_Details, -50, 50, Initative.GetDBValueInt());
            });

            // Eight is the number of speed rows. If the rules reference lists four speeds, rows
            // 0-3 take their names and lookups and rows 4-7 are deactivated. Rules entries beyond
            // the eighth get no row.
            for (int i = 0; i < 8; i++)
            {
                if (i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData.Count)
                {
                    // Copies the loop index so each listener keeps its own row. A for loop's
                    // variable is shared across iterations, so capturing i would make every
                    // handler see its final value of 8.
                    int _Counter = i;
                    SpeedData[_Counter].SetTitleText(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[_Counter].Name,
                        CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[_Counter].Lookup);
                    SpeedData[_Counter].InputFieldButton.onClick.AddListener(delegate
                    {
                        ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("",
                            "What do you want to change the " +
                            CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[_Counter].Name + " to? From {1} to {0}.");
                        _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                        ("Cancel", delegate (int x) { });
                        _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                        ("Change " + CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.SpeedData[_Counter].Name, delegate (int x) { SpeedData[_Counter].AssignValues(x.ToString()); });
                        // Unlike GetQuickInt, this call passes the row's number first and the
                        // bounds 0 and int.MaxValue after it.
                        CS_DialogModule.DialogController.GetQuickIntAdv(_Details, SpeedData[_Counter].GetDBValueInt(), 0, int.MaxValue);
                    });
                }
                else SpeedData[i].gameObject.SetActive(false);
            }

            PassivePerception.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Change the Passive Peerception?");
                _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Change", delegate (int x) { PassivePerception.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickInt(_Details, 0, 50, PassivePerception.GetDBValueInt());
            });
            ProficiencyBonus.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Change the Proficiency Bonus?");
                _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Change", delegate (int x) { ProficiencyBonus.AssignValues(x.ToString()); });
                CS_DialogModule.DialogController.GetQuickInt(_Details, 0, 50, ProficiencyBonus.GetDBValueInt());
            });
            Inspiration.InputFieldButton.onClick.AddListener(delegate
            {
                ModalPanelDetails<UnityEngine.Events.UnityAction<int>> _Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<int>>("", "Change the Inspiration?");
                _Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Cancel", delegate (int x) { });
                _Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<int>>
                ("Change", delegate (int x) { Inspiration.AssignValues(x.ToString()); });
                // Inspiration is bounded to 0 or 1. SaveToDataTable removes the stack entry when
                // the value is 0.
                CS_DialogModule.DialogController.GetQuickInt(_Details, 0, 1, Inspiration.GetDBValueInt());
            });
        }

        internal override void AlwaysOnOpen()
        {
        }

        /// <summary>
        /// Only active rows receive stored speeds, so this relies on SetUpControllers having
        /// already hidden the unused speed rows.
        /// </summary>
        internal override void PopulateAndResize()
        {
            ArmourClass.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass.ToString());
            Initative.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative.ToString());

            // Each stored speed goes to the first visible row whose FieldID equals its Lookup;
            // stored speeds with no visible row are not shown, and rows with no stored speed are
            // set to 0.
            foreach (CS_EditWithButton _SpeedRow in SpeedData) _SpeedRow.AssignValues("0");
            foreach (DS_CharacterSingleJSON.DS_SpeedData DS_SpeedData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData)
            {
                foreach (CS_EditWithButton _CS_EditWithButton in SpeedData)
                {
                    if (_CS_EditWithButton.gameObject.activeSelf && _CS_EditWithButton.FieldID == DS_SpeedData.Lookup)
                    {
                        _CS_EditWithButton.AssignValues(DS_SpeedData.Speed.ToString());
                        break;
                    }
                }
            }

            PassivePerception.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.PassivePerception.ToString());
            ProficiencyBonus.AssignValues(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus.ToString());
            // Inspiration is read from the character's stack data under the Inspiration type and
            // an empty key, the same pair SaveToDataTable adds or removes.
            Inspiration.AssignValues(CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData,
                CS_StackingModule.ENUM_StackType.Inspiration, "", 0).ToString());
        }

        /// <summary>
        /// Makes no checks; the values are bounded only by the dialog ranges set in
        /// SetUpControllers.
        /// </summary>
        internal override bool ValidateDataTable()
        {
            return true;
        }

        internal override void SaveToDataTable()
        {
            // Nothing is written while Populated is false, so rows that were never filled cannot
            // overwrite the stored stats.
            if (!Populated) return;
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ArmourClass = ArmourClass.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.Initiative = Initative.GetDBValueInt();

            bool _FoundMatch = false;
            foreach (CS_EditWithButton _CS_EditWithButton in SpeedData)
            {
                if (_CS_EditWithButton.gameObject.activeSelf)
                {
                    // Scans stored speeds from the end and stops at the first hit. If two entries
                    // share a lookup, only the later one is updated or removed.
                    for (int i = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData.Count - 1; i >= 0; i--)
                    {
                        if (_CS_EditWithButton.FieldID == CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData[i].Lookup)
                        {
                            // A speed of 0 counts as absent: the stored entry is deleted rather
                            // than kept at zero. This matches PopulateAndResize showing 0 for rows
                            // with no entry.
                            if (_CS_EditWithButton.GetDBValueInt() == 0) CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData.RemoveAt(i);
                            else CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData[i].Speed = _CS_EditWithButton.GetDBValueInt();
                            _FoundMatch = true;
                            break;
                        }
                    }
                    // Example: a visible row whose FieldID matches no stored entry and holds 30
                    // appends a new entry with that lookup and speed 30; the same row holding 0
                    // adds nothing. Stored entries whose lookup has no visible row are left
                    // untouched.
                    if (!_FoundMatch && _CS_EditWithButton.GetDBValueInt() != 0)
                    {
                        DS_CharacterSingleJSON.DS_SpeedData DS_SpeedData = new DS_CharacterSingleJSON.DS_SpeedData();
                        DS_SpeedData.Lookup = _CS_EditWithButton.FieldID;
                        DS_SpeedData.Speed = _CS_EditWithButton.GetDBValueInt();
                        CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.SpeedData.Add(DS_SpeedData);
                    }
                    // Resets the flag for each visible row. Without the reset, one match would
                    // stop new entries from being added for every later row.
                    _FoundMatch = false;
                }
            }

            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.PassivePerception = PassivePerception.GetDBValueInt();
            CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.CombatStats.ProficiencyBonus = ProficiencyBonus.GetDBValueInt();

            // An inspiration value above 0 is written with Replacement math; a value of 0 removes
            // the stack entry instead.
            if (Inspiration.GetDBValueInt() > 0) CS_StackingModule.AddToStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData,
                CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.Inspiration, "", Inspiration.GetDBValueInt(), false, "", -1,
                CS_StackingModule.ENUM_StackMathType.Replacement);
            else CS_StackingModule.RemoveFromStack(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData,
                CS_GlobalData.GlobalDataInstance.CharacterSheetList, CS_StackingModule.ENUM_StackType.Inspiration, "");
        }
    }
}
