/*
 * Static helpers that turn the active character's data in CS_GlobalData into weights and rich-text
 * strings for the character sheet. Storage weight is summed from equipment library lookups, and
 * DisplayLoad colours a load figure using the encumbrance rules table, reading ability scores plus
 * stacked bonuses from CS_StackingModule. The spell-slot, hit-dice and hit-point helpers read the
 * character's magic, class and hit stats. GetHDDisplayFormat can put the hit-point line from
 * GetHPDisplayFormat in front, and the data-record overload of GetHPDisplayFormat forwards to the
 * list-based one. Labels come from indexed entries of MainCommonAttributes, so those entries must
 * exist.
 */
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;

namespace SellaTro {
    public class CS_CharacterSheetModule : MonoBehaviour {
        public static float GetLoadWeight() {
            return 0f;
        }

        public static string GetLoadWeightDisplay() {
            return "";
        }

        /// <summary>
        /// Sums weight times quantity for each item in the active character's storage at
        /// _StorageIndex, which must be a valid index into Storage. An item adds nothing when its
        /// LookupName is not found in the equipment list or its quantity is zero; items weighing 2
        /// and 5 with quantities 3 and 1 give 11.
        /// </summary>
        public static float GetStorageWeight(int _StorageIndex) {
            DS_CharacterSingleJSON.DS_StorageData _StorageData;
            DS_EquipmentJSON.DS_EquipmentItemData _EquipmentItem;

            // Clear all totals...
            float _TotalStorageWeight = 0f;

            // Get the storage dataset...
            _StorageData = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.Storage[_StorageIndex];

            // Run through each item in the storage...
            for (int i = 0; i < _StorageData.StorageItems.Count; i++) {
                // Find the item in the library...
                _EquipmentItem = CS_GlobalData.GlobalDataInstance.EquipmentListData.GetEquipmentItem(_StorageData.StorageItems[i].LookupName);

                // Check quantity and found the item...
                if (_EquipmentItem != null && _StorageData.StorageItems[i].Qty != 0) {
                    _TotalStorageWeight += _EquipmentItem.Weight_Int * _StorageData.StorageItems[i].Qty;
                }
            }

            // Calculate the totals...
            return _TotalStorageWeight;
        }

        /// <summary>
        /// Returns _CurrentTotalLoad rounded to a whole number with group separators by the n0
        /// format, wrapped in a colour tag and followed by the label at index 2 of
        /// MainCommonAttributes. The colour stays white when the load is zero or less, or when
        /// _IgnoreEmcumbrance is true. Otherwise it comes from the matched encumbrance rule with
        /// the largest multiplier; on a tie the earlier rule keeps its colour.
        /// </summary>
        public static string DisplayLoad(float _CurrentTotalLoad, bool _IgnoreEmcumbrance, float _MaxStorage) {
            // _ModifierValue holds the largest multiplier matched so far and is shared by
            // percentage and ability rules, so both kinds of rule compete on one scale.
            int _EncumbranceValue = 0, _ModifierValue = 0;
            string _Colour = "white";

            // Check the total load...
            if (_CurrentTotalLoad > 0 && _IgnoreEmcumbrance == false) {
                // Calculate the encumbrance value...
                for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData.Count; i++) {
                    // Check if the ability is 0 to determine percentage...
                    if (CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].BaseAbility == "_LOADPERC_") {
                        // For _LOADPERC_ rules the multiplier is a percentage of _MaxStorage. With
                        // _MaxStorage 200 and multiplier 75 the threshold is 150, and a load of
                        // exactly 150 already matches because this test uses >=.
                        if (_ModifierValue < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier && _CurrentTotalLoad >= (_MaxStorage / 100f) * CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier) {
                            _ModifierValue = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier;
                            _Colour = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Colour;
                        }
                    } else {
                        // An ability rule matches the character ability whose Abbr equals
                        // BaseAbility, ignoring case; a rule with no matching ability changes
                        // nothing.
                        foreach(DS_CharacterSingleJSON.DS_AbilitiesData _AbilityData in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.AbilityData) {
                            if (_AbilityData.Abbr.Equals(CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].BaseAbility, System.StringComparison.OrdinalIgnoreCase)) {
                                // The effective score is the base value plus any Ability stack
                                // bonus for that abbreviation. For example, 14 plus a stacked 2
                                // gives 16, and with multiplier 5 a load above 80 matches, while
                                // 80 itself does not because this test is strict.
                                _EncumbranceValue = _AbilityData.Value + CS_StackingModule.GetStackValue(CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.StackData, CS_StackingModule.ENUM_StackType.Ability, _AbilityData.Abbr, 0);
                                if (_ModifierValue < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier && _CurrentTotalLoad > _EncumbranceValue * CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier) {
                                    _ModifierValue = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Multiplier;
                                    _Colour = CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.EncumbranceData[i].Colour;
                                }
                                // Stops at the first ability with a matching abbreviation, so
                                // later abilities with the same abbreviation are never read.
                                break;
                            }
                        }
                    }
                }
            }

            // Return the display infomation...
            return string.Format("<color={0}>{1:n0} {2}</color>", _Colour, _CurrentTotalLoad, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[2]);
        }

        /// <summary>
        /// Returns a spell level that has slots, or 0 when no slot row has SpellSlotsMax above
        /// zero.
        /// </summary>
        public static int GetMaximumSpellSlot(bool _ViewingCustomMagic, int _CurrentMagicDataIndex) {
            int _MaximumSpellSlot;

            // Check if the spell slots are linked...
            _MaximumSpellSlot = 0;
            // With linked slots, both MagicData and MagicAdditionalData are scanned and the
            // highest level that has slots wins; neither parameter is used on this path.
            if (CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LinkSpellSlots) {
                // Go through each and check if max exists to calculate the max spell slot...
                foreach (DS_CharacterSingleJSON.DS_MagicData _MagicItem  in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData) {
                    foreach (DS_CharacterSingleJSON.DS_MagicSlotData _MagicSlot in _MagicItem.SpellsForLevel) {
                        if (_MagicSlot.SpellSlotsMax > 0 && _MagicSlot.SpellLevel > _MaximumSpellSlot) {
                            _MaximumSpellSlot = _MagicSlot.SpellLevel;
                        }
                    }
                }

                // Go through each and check if max exists to calculate the max spell slot...
                foreach (DS_CharacterSingleJSON.DS_MagicData _MagicItem in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData) {
                    foreach (DS_CharacterSingleJSON.DS_MagicSlotData _MagicSlot in _MagicItem.SpellsForLevel) {
                        if (_MagicSlot.SpellSlotsMax > 0 && _MagicSlot.SpellLevel > _MaximumSpellSlot) {
                            _MaximumSpellSlot = _MagicSlot.SpellLevel;
                        }
                    }
                }
            } else {   
                 // Get the correct list...
                 List<DS_CharacterSingleJSON.DS_MagicData> _MagicDataList = null;
                 // Unlinked slots read one list chosen by _ViewingCustomMagic, and
                 // _CurrentMagicDataIndex must index into that list. The last row in
                 // SpellsForLevel order that has slots sets the result, so it is the highest level
                 // only when the rows are in ascending level order.
                 if (_ViewingCustomMagic) {
                    _MagicDataList = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicAdditionalData;
                 } else {
                    _MagicDataList = CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.MagicData;
                 }

                // Go through each display the spell slot rows...
                for (int j = 0; j < _MagicDataList[_CurrentMagicDataIndex].SpellsForLevel.Count; j++) {
                    // Check if the spell slot exists and is valid...
                    if (_MagicDataList[_CurrentMagicDataIndex].SpellsForLevel[j].SpellSlotsMax > 0) {
                        // Set the max spell slot...
                        _MaximumSpellSlot = _MagicDataList[_CurrentMagicDataIndex].SpellsForLevel[j].SpellLevel;
                    }

                }
            }

            return _MaximumSpellSlot;
        }

        public static string GetHDDisplayFormat(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData, bool _ReturnHPAswell) {
            string _ReturnHDText;

            // Clear the display...
            if (_CharacterDetailData.PersonalDetails.ClassStats.Count == 0) {
                // The fixed text is returned even when _ReturnHPAswell is set; in that case it
                // still follows the hit-point line.
                _ReturnHDText = "No Class Assigned";
            } else if (_CharacterDetailData.PersonalDetails.ClassStats.Count == 1) {
                _ReturnHDText = string.Format("<size=12>{0} ({1}/{2} left)</size>",  _CharacterDetailData.PersonalDetails.ClassStats[0].HitDice, _CharacterDetailData.PersonalDetails.ClassStats[0].HitDiceLeft, _CharacterDetailData.PersonalDetails.ClassStats[0].HitDiceMax);
            } else {
                // Set the multiclass...
                int _HitDie = 0;
                // For several classes the dice are summed across classes. Maxima 5 and 3 with 2
                // and 3 left give (5/8 left), and the label at index 18 of MainCommonAttributes
                // takes the place where a single class shows its die.
                int _HitDieLeft = 0;
                foreach( DS_CharacterSingleJSON.DS_ClassesData _CharacterClass in _CharacterDetailData.PersonalDetails.ClassStats ){
                    _HitDie += _CharacterClass.HitDiceMax;
                    _HitDieLeft += _CharacterClass.HitDiceLeft;
                }
                _ReturnHDText = string.Format("<size=12>Multi-class {0} ({1}/{2} left)</size>", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18], _HitDieLeft, _HitDie);
            }

            if (_ReturnHPAswell) {
                // The hit-point line comes first, with its label, a shrunken maximum and #3F1900
                // as the healthy colour, followed by a rich-text line break.
                return GetHPDisplayFormat(_CharacterDetailData, false, true, "#3F1900") + "<br>" + _ReturnHDText;
            } else {
                return _ReturnHDText;
            }
        }    

        /// <summary>
        /// Compact form with no size tags, which puts the label at index 18 of MainCommonAttributes
        /// after the counts. A character with no class gives an empty string instead of a message.
        /// </summary>
        public static string GetHDShortDisplayFormat(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData) {
            string _ReturnHDText;

            // Clear the display...
            if (_CharacterDetailData.PersonalDetails.ClassStats.Count == 0) {
                _ReturnHDText = "";
            } else if (_CharacterDetailData.PersonalDetails.ClassStats.Count == 1) {
                _ReturnHDText = string.Format("{0} ({1}/{2}) {3}",  _CharacterDetailData.PersonalDetails.ClassStats[0].HitDice, _CharacterDetailData.PersonalDetails.ClassStats[0].HitDiceLeft, _CharacterDetailData.PersonalDetails.ClassStats[0].HitDiceMax, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18]);
            } else {
                // Set the multiclass...
                int _HitDie = 0;
                int _HitDieLeft = 0;
                foreach( DS_CharacterSingleJSON.DS_ClassesData _CharacterClass in _CharacterDetailData.PersonalDetails.ClassStats ){
                    _HitDie += _CharacterClass.HitDiceMax;
                    _HitDieLeft += _CharacterClass.HitDiceLeft;
                }
                _ReturnHDText = string.Format("Multi ({0}/{1}) {2}", _HitDieLeft, _HitDie, CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[18]);
            }

            return _ReturnHDText;
        }    
        /// <summary>
        /// Forwards the record's stack list, along with the maximum and remaining points from
        /// HitStats, to the list-based overload.
        /// </summary>
        public static string GetHPDisplayFormat(DS_CharacterSingleJSON.DS_CharacterDetailData _CharacterDetailData, bool _ReturnJustFigures, bool _ShrkinkMax, string _DefaultColour) {
            return GetHPDisplayFormat(_CharacterDetailData.StackData, _CharacterDetailData.HitStats.HitPointsMax, _CharacterDetailData.HitStats.HitPointsLeft, _ReturnJustFigures, _ShrkinkMax, _DefaultColour);
        }

        /// <summary>
        /// Builds the hit-point text coloured by the share of points left, and adds any HitPoint
        /// stack value as +bonus after the current points. _ShrkinkMax wraps the maximum in a size
        /// 10 tag. Unless _ReturnJustFigures is set, the label at index 8 of MainCommonAttributes
        /// is placed above the figures on its own line.
        /// </summary>
        public static string GetHPDisplayFormat(List<CS_StackingModule.DS_StackData> _StackList, int _HPMax, int _HPLeft, bool _ReturnJustFigures, bool _ShrkinkMax, string _DefaultColour) {
            string _Colour;
            float _HPMaxWeight;

            // Default the texture colour...
            _HPMaxWeight = _HPLeft / (float) _HPMax;
            // Zero or negative points are tested first, so they get the faint black colour
            // whatever the ratio. With _HPMax 40, 10 left gives 0.25 and red, 20 left gives 0.5
            // and orange, and 21 left takes the default colour. A zero _HPMax with points left
            // makes the float ratio infinite, which falls through to the default colour.
            if (_HPLeft <= 0) {
                _Colour = "<color=#00000033>";
            } else if (_HPMaxWeight <= 0.25f) {
                _Colour = "<color=red>";
            } else if (_HPMaxWeight <= 0.50f) {
                _Colour = "<color=orange>";
            } else {
                // This tag ends with a space, so the default colour puts a space before the
                // figures and the other colours do not.
                _Colour = "<color=" + _DefaultColour + "> ";
            }

            // Check the format to return...
            if (_ReturnJustFigures) {
                // The bonus is shown only when a HitPoint stack with an empty key exists; its
                // value is then fetched separately from this existence check.
                if (CS_StackingModule.StackExists(_StackList, CS_StackingModule.ENUM_StackType.HitPoint, "")) {
                    return string.Format(_ShrkinkMax ? "{3}{0}+{1}</color><size=10>/ {2}</size>" : "{3}{0}+{1}</color> / {2}", _HPLeft, CS_StackingModule.GetStackValue(_StackList, CS_StackingModule.ENUM_StackType.HitPoint, "", 0), _HPMax, _Colour);
                } else {
                    return string.Format(_ShrkinkMax ? "{2}{0}</color><size=10>/ {1}</size>" : "{2}{0}</color> / {1}", _HPLeft, _HPMax, _Colour);
                }
            } else {
                if (CS_StackingModule.StackExists(_StackList, CS_StackingModule.ENUM_StackType.HitPoint, "")) {
                    return string.Format(_ShrkinkMax ? "<size=10>{0}</size><br>{4}{1}+{2}</color><size=10>/ {3}</size>" : "<size=10>{0}</size><br>{4}{1}+{2}</color> / {3}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], _HPLeft, CS_StackingModule.GetStackValue(_StackList, CS_StackingModule.ENUM_StackType.HitPoint, "", 0), _HPMax, _Colour);
                } else {    
                    return string.Format(_ShrkinkMax ? "<size=10>{0}</size><br>{3}{1}</color><size=10>/ {2}</size>" : "<size=10>{0}</size><br>{3}{1}</color> / {2}", CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[8], _HPLeft, _HPMax, _Colour);
                }
            }
        }
    }
}
