/*
 * Keeps lists of stack entries and answers queries over them. Each entry is an effect tagged with
 * a stack type, a math kind, a reset string, a time value and optional string and integer arrays.
 * An entry's first string acts as its key: every lookup, sum and removal filters on the stack type
 * and, when a non-empty string is passed, also on that first string. Adding an entry that does not
 * stack first removes matching entries, so later sums see only the newest one. Every add, remove
 * or change ends with SaveJSON on the passed list holder when one is given, so callers need not
 * save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SellaTro.Data;

namespace SellaTro {
    /// <summary>
    /// Has only static members; all state lives in the lists the callers pass in, which these
    /// methods read and change in place.
    /// </summary>
    public static class CS_StackingModule {
        #region PUBLIC_ENUMS
        /// <summary>
        /// Members carry explicit numbers grouped by hundreds: single digits for general buffs,
        /// 100s for equipment, 200s for spells, 300 for enhancements, 400s for modifiers and 500s
        /// for actions. Each value therefore stays fixed however the members are reordered.
        /// </summary>
        public enum ENUM_StackType {
            Condition = 1,
            Ability = 2,
            HitPoint = 3,
            HitPointMax = 4,
            HitDice = 5,
            HitDiceMax = 6,
            ACChange = 7,
            Inspiration = 8,
            Skill = 9,
            BonusAction = 10,
            Reaction = 11,
            Initiative = 12,
            EquipAttack = 100, //Equipment Attack (On Equipment Only)
            EquipDamage = 101, //Equipment Damage (On Equipment Only)
            EquipProficient = 102, //Equipment Proficient (On Equipment Only)
            EquipDice = 103, //Equipment Dice (On Equipment Only)
            EquipRangeMin = 104, //Equipment Range Min (On Equipment Only)
            EquipRangeMax = 105, //Equipment Range Max (On Equipment Only)
            SpellAOE = 200, //Spell AOE (On Spell Only)
            SpellAttack = 201, //Spell Damage / Roll (On Spell Only)
            EnhanceUses = 300, //Inspiration Charges (On Enhancement Only)
            Mod_AC = 400, //Armour Class 
            Mod_AttackBonus = 401, //Attack Bonus
            Mod_AttackDamage = 402, //Attack Damage
            Mod_Skill = 403, //Skill
            Mod_Ability = 404, //Ability
            Mod_Speed = 405, //Speed
            Mod_Jumping = 406, //Jumping
            Mod_SpellAttackBonus = 407, //Spell Attack Bonus
            Mod_SpellAttackDamage = 408, //Spell Attack Damage
            Action_Normal = 500, //Normal Actions (Attack, Spell, etc)
            Action_HasAmmo= 501, //Action with Ammo
            Action_SpellGlobalCharges = 502, //Spell with Global Charges
            Action_Thrown = 503, //Action with Item Thrown
            Action_Potion = 504, //Action with Potion
            Action_SpellSoloCharges = 505, //Spell with it's own Charges
            Action_MagicalGlobalCharges= 506, //Magical Item with its own Global Charges
            Action_MagicalSoloCharges = 507, //Magical Item with its own Charges
        }
        /// <summary>
        /// Stored as a byte. None of the value queries below consult it; how values combine depends
        /// only on CanStack.
        /// </summary>
        public enum ENUM_StackMathType : byte {
            None = 0,
            Addition = 1,
            Subtraction = 2,
            Multiplication = 3,
            Division = 4,
            Advantage = 5,
            Disadvantage = 6,
            AbilityRequirement = 7,
            SKillRequirement = 8,
            Replacement = 9,
            MathSet = 10,
            BuffTemp = 11,
            On = 12,
        }
        #endregion PUBLIC_ENUMS
        #region PUBLIC_CLASSES
        /// <summary>
        /// One stack entry; Serializable, as is the subclass below. The first element of
        /// StringValues is the key that lookups match, and Values holds the numbers the value
        /// queries read by index.
        /// </summary>
        [Serializable]
        public class DS_StackData : IEquatable<DS_StackData> {
            #region PUBLiC_VARIABLES
            /// <summary>
            /// The field every query filters on first.
            /// </summary>
            public ENUM_StackType StackID;
            /// <summary>
            /// When false, GetStackValue and GetAllStackValues let this entry overwrite the running
            /// result instead of adding to it, and AddToStack removes older matching entries before
            /// inserting it.
            /// </summary>
            public bool CanStack;
            public ENUM_StackMathType MathType;
            /// <summary>
            /// Reset and TimeLeft are stored, cloned and compared but not interpreted by any method
            /// here; AddToStack defaults TimeLeft to -1.
            /// </summary>
            public string Reset;
            public int TimeLeft;
            public string[] StringValues;
            public int[] Values;
            #endregion PUBLIC_VARIABLES
            #region PUBLIC_METHODS
            /// <summary>
            /// Returns 0 rather than throwing when Values is null or shorter than _Index + 1, so an
            /// entry added with a zero value, whose Values stays null, reads as 0. Example: Values
            /// {4} with _Index 1 gives 0.
            /// </summary>
            public int GetIntFromArray(int _Index) {
                if (Values == null || Values.Length < _Index + 1) return 0;
                return Values[_Index] ;
            }
            /// <summary>
            /// Same bounds rule as GetIntFromArray but yields an empty string; the index-0 result
            /// is the key every filter in this class compares against.
            /// </summary>
            public string GetStringFromArray(int _Index) {
                if (StringValues == null || StringValues.Length < _Index + 1) return "";
                return StringValues[_Index] ;
            }
            /// <summary>
            /// Builds fresh arrays and copies element by element, so changing the clone's Values or
            /// StringValues does not touch this entry; the other fields are plain assignments.
            /// </summary>
            public DS_StackData CloneData() {
                DS_StackData _CloneStackData = new DS_StackData();
                //Clone Data
                _CloneStackData.StackID = StackID;
                _CloneStackData.CanStack = CanStack;
                _CloneStackData.MathType = MathType;
                _CloneStackData.Reset = Reset;
                _CloneStackData.TimeLeft = TimeLeft;
                // A null array stays null in the clone rather than becoming empty, which keeps
                // Equals between the two true.
                if (StringValues != null) {
                    _CloneStackData.StringValues = new string[StringValues.Length];
                    for (int _Index = 0; _Index < StringValues.Length; _Index++) {
                        _CloneStackData.StringValues[_Index] = StringValues[_Index];
                    }
                }
                if (Values != null) {
                    _CloneStackData.Values = new int[Values.Length];
                    for (int _Index = 0; _Index < Values.Length; _Index++) {
                        _CloneStackData.Values[_Index] = Values[_Index];
                    }
                }
                //Return Clone Data
                return _CloneStackData;
            }
            /// <summary>
            /// Value equality over every field, arrays included; two null arrays count as equal,
            /// but a null array and an empty one do not.
            /// </summary>
            public bool Equals(DS_StackData _OtherStackData) {
                if (_OtherStackData == null) return false;
                if (ReferenceEquals(this, _OtherStackData)) return true;
                if (StackID != _OtherStackData.StackID
                    || CanStack != _OtherStackData.CanStack
                    || MathType != _OtherStackData.MathType
                    || Reset != _OtherStackData.Reset
                    || TimeLeft != _OtherStackData.TimeLeft
                    ) return false;
                // Checks null-ness and length first, so the SequenceEqual calls below run only on
                // arrays that are non-null on both sides and of equal length.
                if ((StringValues == null) != (_OtherStackData.StringValues == null) || (StringValues != null && StringValues.Length != _OtherStackData.StringValues.Length)) return false;
                if ((Values == null) != (_OtherStackData.Values == null) || (Values != null && Values.Length != _OtherStackData.Values.Length)) return false;
                // SequenceEqual compares element by element in order, and string equality here is
                // ordinal.
                if (StringValues != null && !StringValues.SequenceEqual(_OtherStackData.StringValues)) return false;
                if (Values != null && !Values.SequenceEqual(_OtherStackData.Values)) return false;
                return true;
            }
            #endregion PUBLIC_METHODS
        }
        /// <summary>
        /// Entry subclass for level-gated data; GetDrawRollStack reads Level to pick which entries
        /// apply.
        /// </summary>
        [Serializable]
        public class DS_StackDrawRollData : DS_StackData {
            #region PUBLiC_VARIABLES
            public int Level;
            public int Qty;
            public string Dice;
            public int Bonus;
            public string Type;
            #endregion PUBLIC_VARIABLES
        }
        #endregion PUBLIC_CLASSES
        #region PUBLIC_METHODS
        /// <summary>
        /// Builds a display name. For Condition, Ability and Skill, _StringValue is looked up in
        /// the global data and the found name is used, falling back to the raw string when the
        /// lookup gives null; for example, a Skill lookup that finds nothing for "abc" yields
        /// "Skill Buff (abc)". Other types ignore _StringValue.
        /// </summary>
        public static string GetStackName(DS_StackData _StackData, string _StringValue = "") {
            switch (_StackData.StackID) {
                case ENUM_StackType.Condition:
                    var _Condition = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_StringValue);
                    var _ConditionName = _Condition != null ? _Condition.Name : _StringValue;
                    return "Condition (" + _ConditionName + ")";
                case ENUM_StackType.Ability:
                    var _Ability = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupAbility(_StringValue);
                    var _AbilityName = _Ability != null ? _Ability.Name : _StringValue;
                    return "Ability Buff (" + _AbilityName + ")";
                case ENUM_StackType.HitPoint:
                    // The hit point and hit dice names take their first word from the
                    // MainCommonAttributes table at fixed indexes; HitDice and HitDiceMax share
                    // index 15 and differ only in the suffix.
                    return CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[11] + " Buff";
                case ENUM_StackType.HitPointMax:
                    return CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[7] + " Maximum Buff";
                case ENUM_StackType.HitDice:
                    return CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + " Buff";
                case ENUM_StackType.HitDiceMax:
                    return CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MainCommonAttributes[15] + " Maximum Buff";
                case ENUM_StackType.ACChange:
                    return "Armour Class Buff";
                case ENUM_StackType.Inspiration:
                    return "Inspiration";
                case ENUM_StackType.BonusAction:
                    return "Bonus Action";
                case ENUM_StackType.Reaction:
                    return "Reaction";
                case ENUM_StackType.Skill:
                    var _Skill = CS_GlobalData.GlobalDataInstance.RulesReferenceData.LookupSkill(_StringValue);
                    var _SkillName = _Skill != null ? _Skill.Name : _StringValue;
                    return "Skill Buff (" + _SkillName + ")";
                case ENUM_StackType.EquipAttack:
                    return "Equipment Attack";
                case ENUM_StackType.EquipDamage:
                    return "Equipment Damage";
                case ENUM_StackType.EquipProficient:
                    return "Equipment Proficient";
                case ENUM_StackType.EquipDice:
                    return "Equipment Dice";
                case ENUM_StackType.EquipRangeMax:
                    return "Equipment Range Max";
                case ENUM_StackType.EquipRangeMin:
                    return "Equipment Range Min";
                case ENUM_StackType.SpellAOE:
                    return "Spell AOE";
                case ENUM_StackType.EnhanceUses:
                    return "Enhancement Uses";
                case ENUM_StackType.Mod_AC:
                    return "Armour Class";
                case ENUM_StackType.Mod_AttackBonus:
                    return "Attack Bonus";
                case ENUM_StackType.Mod_AttackDamage:
                    return "Attack Damage";
                case ENUM_StackType.Mod_Skill:
                    return "Skill";
                case ENUM_StackType.Mod_Ability:
                    return "Ability";
                case ENUM_StackType.Mod_Speed:
                    return "Speed";
                case ENUM_StackType.Mod_Jumping:
                    return "Jumping";
                case ENUM_StackType.Mod_SpellAttackBonus:
                    return "Spell Attack Bonus";
                case ENUM_StackType.Mod_SpellAttackDamage:
                    return "Spell Attack Damage";
                case ENUM_StackType.Action_Normal:
                    return "Normal Action";
                case ENUM_StackType.Action_HasAmmo:
                    return "Action Uses Ammo";
                case ENUM_StackType.Action_SpellGlobalCharges:
                    return "Spell Global Action";
                case ENUM_StackType.Action_Thrown:
                    return "Thrown Action";
                case ENUM_StackType.Action_Potion:
                    return "Potion Action";
                case ENUM_StackType.Action_SpellSoloCharges:
                    return "Spell Solo Action";
                case ENUM_StackType.Action_MagicalGlobalCharges:
                    return "Magical Global Action";
                case ENUM_StackType.Action_MagicalSoloCharges:
                    return "Magical Solo Action";


            }
            // Reached for any type with no case above, such as SpellAttack or Initiative.
            return "Invalid Stack";
        }
        /// <summary>
        /// Only Condition entries can be refused: their key string must match a known condition
        /// whose HasValue is set. Every other type returns true without any lookup.
        /// </summary>
        public static bool CanChangeStackValue(DS_StackData _StackData) {
            if (_StackData.StackID == ENUM_StackType.Condition) {
                var _Condition = CS_GlobalData.GlobalDataInstance.ConditionsData.LookupCondition(_StackData.GetStringFromArray(0));
                return _Condition != null && _Condition.HasValue ? true : false;
            }
            return true;
        }
        //Return Combined Value Of Matching Stacks
        public static int GetStackValue(List<DS_StackData> _StackData, ENUM_StackType _StackID, string _StringValue = "", int _Index = 0) {
            //Create Value
            int _ReturnInt = 0;
            //If Have Stacks Add Stack Value
            if (_StackData.Count > 0) {
                //Loop Through Stacks
                for (int _StackIndex = 0; _StackIndex < _StackData.Count; _StackIndex++) { 
                    //if Matching Stack Type Then Check Current Value Settings
                    if (_StackID == _StackData[_StackIndex].StackID) {
                        // Entries are folded in list order: a stacking entry adds its value at
                        // _Index to the running total, and a non-stacking one replaces the total.
                        // Example with values 2 (stacks), 3 (does not), 4 (stacks): 2, then 3,
                        // then 7. An empty _StringValue matches every entry of the type, otherwise
                        // only entries whose first string equals it. Missing values count as 0,
                        // and no match gives 0.
                        if ((!string.IsNullOrEmpty(_StringValue) && _StringValue == _StackData[_StackIndex].GetStringFromArray(0)) || string.IsNullOrEmpty(_StringValue)) {
                            //If Stacks Add Value
                            if (_StackData[_StackIndex].CanStack) _ReturnInt += _StackData[_StackIndex].GetIntFromArray(_Index);
                            //If Not Stacks Replace Value
                            else _ReturnInt = _StackData[_StackIndex].GetIntFromArray(_Index);
                        }
                    }
                }
            }
            //Return Value
            return _ReturnInt;
        }
        /// <summary>
        /// Per-index version of GetStackValue over whole Values arrays. Returns null when no entry
        /// has the type; otherwise it returns an array as long as the longest Values among entries
        /// of that type.
        /// </summary>
        public static int[] GetAllStackValues(List<DS_StackData> _StackData, ENUM_StackType _StackID, string _StringValue) {
            //Create Value
            int[] _ReturnInt = null;
            //If Have Stacks Add Stack Value
            if (_StackData.Count > 0) {
                //Loop Through Stacks
                for (int _StackIndex = 0; _StackIndex < _StackData.Count; _StackIndex++) {
                    //if Matching Stack Type Then Check Current Value Settings
                    if (_StackID == _StackData[_StackIndex].StackID) {
                        // The result is sized from the first entry of the type and grown on the
                        // next line when a later entry has more values. Sizing looks at every
                        // entry of the type, even one the string filter then skips, so a type with
                        // no string match yields an array of zeros rather than null.
                        if (_ReturnInt == null) _ReturnInt = new int[_StackData[_StackIndex].Values == null ? 0 : _StackData[_StackIndex].Values.Length];
                        if (_StackData[_StackIndex].Values != null && _StackData[_StackIndex].Values.Length > _ReturnInt.Length) Array.Resize(ref _ReturnInt, _StackData[_StackIndex].Values.Length);
                        // Same fold as GetStackValue, index by index: stacking entries add, and
                        // non-stacking ones overwrite only the indexes they have, so positions
                        // beyond a shorter overwriting array keep earlier sums. Example: {1,2}
                        // stacking then {5} non-stacking gives {5,2}.
                        if ((!string.IsNullOrEmpty(_StringValue) && _StringValue == _StackData[_StackIndex].GetStringFromArray(0)) || string.IsNullOrEmpty(_StringValue)) {
                            //If Stacks Add Values
                            if (_StackData[_StackIndex].CanStack) {
                                for (int _Index = 0; _StackData[_StackIndex].Values != null && _Index < _StackData[_StackIndex].Values.Length; _Index++) {
                                    _ReturnInt[_Index] += _StackData[_StackIndex].Values[_Index];
                                }
                            }
                            //If Not Stacks Replace Values
                            else {
                                for (int _Index = 0; _StackData[_StackIndex].Values != null && _Index < _StackData[_StackIndex].Values.Length; _Index++) {
                                    _ReturnInt[_Index] = _StackData[_StackIndex].Values[_Index];
                                }
                            }
                        }
                    }
                }
            }
            //Return Values
            return _ReturnInt;
        }
        //Check Stack Exists By Value
        public static bool StackExists(List<DS_StackData> _StackData, ENUM_StackType _StackID, string _StringValue = "") {
            // A null list gives false. Otherwise it returns true at the first entry of the type
            // whose key matches, or at any entry of the type when _StringValue is empty.
            if(_StackData == null) return false;
            bool _ReturnBool = false;
            if (_StackData.Count > 0) {
                //Loop Through Stacks
                 for (int _StackIndex = 0; _StackIndex < _StackData.Count; _StackIndex++) {
                    //if Matching Stack Type Then Check Current Value Settings
                    if (_StackID == _StackData[_StackIndex].StackID) {
                        if ((!string.IsNullOrEmpty(_StringValue) && _StringValue == _StackData[_StackIndex].GetStringFromArray(0)) || string.IsNullOrEmpty(_StringValue)) {
                            _ReturnBool = true;
                            break;
                        }
                    }
                }
            }
            //Return Result
            return _ReturnBool;
        }
        /// <summary>
        /// Returns the entries of _StackID at the highest Level not above _StackLevel, or null if
        /// there are none; a level of zero or less is treated as 1.
        /// </summary>
        public static List<DS_StackDrawRollData> GetDrawRollStack(List<DS_StackDrawRollData> _StackDrawRollData, ENUM_StackType _StackID, int _StackLevel) {
            List<DS_StackDrawRollData> _ReturnList = null;
            if (_StackLevel <= 0) _StackLevel = 1;
            if (_StackDrawRollData.Count > 0) {
                //Only Pay Attention To Bestowed Levels Equal To Or Less Then Character Level
                bool _FirstCheck = true;
                int _UsedLevel = 0;
                // Sorting by Level descending lets the first item fix _UsedLevel and the loop stop
                // at the first lower level. The best level is chosen across all types before the
                // type check, so if the top level holds only other types the result is null.
                // Example: levels 1, 3, 3, 5 with _StackLevel 4 keep only the two level 3 entries.
                foreach (DS_StackDrawRollData _Item in _StackDrawRollData.Where(x => x.Level <= _StackLevel).OrderByDescending(x => x.Level)) {
                    //If First Run Starting Level Is Best Level
                    if(_FirstCheck) {
                        // Only the first item sets the best level; with descending order every
                        // later item is at or below it.
                        _UsedLevel = _Item.Level;
                        _FirstCheck = false;
                    }
                    //If This Sheets Level Less Then Set Then Break Loop. As List Is Ordered By Level This Is Ok
                    if(_Item.Level < _UsedLevel) break;
                    //If Correct Stack Add
                    if (_StackID == _Item.StackID) {
                        if (_ReturnList == null) _ReturnList = new List<DS_StackDrawRollData>();
                        _ReturnList.Add(_Item);
                    }
                }
            }
            // Null rather than an empty list when nothing matches, so callers must check for null.
            return _ReturnList;
        }
        /// <summary>
        /// Returns one entry of the type, matched by key when _StringValue is non-empty or by type
        /// alone otherwise. With _GetFirst true it takes the first match scanning forward, else the
        /// last match scanning back. It returns the stored object itself, so changes to it change
        /// the list; it returns null when nothing matches.
        /// </summary>
        public static DS_StackData GetStack(List<DS_StackData> _StackData, ENUM_StackType _StackID, string _StringValue, bool _GetFirst) {
            DS_StackData _ReturnStack = null;
            if (_StackData.Count > 0) {
                //If Needed First Get First Stack
                if (_GetFirst) {
                    for (int _StackIndex = 0; _StackIndex < _StackData.Count; _StackIndex++) {
                        if (_StackID == _StackData[_StackIndex].StackID) {
                            // With a non-empty key only key matches count; the empty-key branch
                            // takes the first entry of the type whatever its strings are.
                            if (!string.IsNullOrEmpty(_StringValue) && _StringValue == _StackData[_StackIndex].GetStringFromArray(0)) {
                                _ReturnStack = _StackData[_StackIndex];
                                break;
                            }
                            else if (string.IsNullOrEmpty(_StringValue)) {
                                _ReturnStack = _StackData[_StackIndex];
                                break;
                            }
                        }
                    }
                }
                //Otherwise Get Last Stack
                else {
                    // Scanning from the end finds the most recently added match, since AddToStack
                    // appends.
                    for (int _StackIndex = _StackData.Count - 1; _StackIndex >= 0; _StackIndex--) {
                        if (_StackID == _StackData[_StackIndex].StackID) {
                            if (!string.IsNullOrEmpty(_StringValue) && _StringValue == _StackData[_StackIndex].GetStringFromArray(0)) {
                                _ReturnStack = _StackData[_StackIndex];
                                break;
                            }
                            else if (string.IsNullOrEmpty(_StringValue)) {
                                _ReturnStack = _StackData[_StackIndex];
                                break;
                            }
                        }
                    }
                }
            }
            return _ReturnStack;
        }
        /// <summary>
        /// Collects, in list order, every entry whose type is in _StackID into a new list, which is
        /// empty when nothing matches.
        /// </summary>
        public static List<DS_StackData> GetStacks(List<DS_StackData> _StackData, ENUM_StackType[] _StackID) {
            List<DS_StackData> _ReturnList = new List<DS_StackData>();
            if (_StackData.Count > 0) {
                for (int _StackIndex = 0; _StackIndex < _StackData.Count; _StackIndex++) {
                    // Contains here is the LINQ extension on the array, a linear scan of the
                    // requested types for each entry.
                    if (_StackID.Contains(_StackData[_StackIndex].StackID)) _ReturnList.Add(_StackData[_StackIndex]);
                }
            }
            return _ReturnList;
        }
        //Add To Stack
        public static void AddToStack(List<DS_StackData> _StackData, BC_JSONLists _JSONLists, ENUM_StackType _StackID, string _StringValue, int _StackValue = 0, bool _CanStack = false, string _Reset = "", int _TimeLeft = -1, ENUM_StackMathType _StackMathType = ENUM_StackMathType.Addition) {
            //If Does Not Stack, Remove All Stacks Of This Type
            if (!_CanStack) RemoveFromStack(_StackData, _JSONLists, _StackID, _StringValue);
            //Create Stack Data            
            var _Stack = new DS_StackData();
            // A non-stacking add has just cleared entries of this type with the same key, or every
            // entry of the type when the key is empty, so the new entry becomes the only match.
            // The entry holds at most one string and one number; an empty string or a zero value
            // leaves that array null, which the array getters read as empty and 0.
            _Stack.StackID = _StackID;
            _Stack.CanStack = _CanStack;
            //If Stack Has String Value Add It
            if (!string.IsNullOrEmpty(_StringValue)) _Stack.StringValues = new string[1] { _StringValue };
            //If Stack Has Value Add It
            if (_StackValue != 0) _Stack.Values = new int[1] { _StackValue };
            _Stack.Reset = _Reset;
            _Stack.TimeLeft = _TimeLeft;
            _Stack.MathType = _StackMathType;
            //Add Stack To List
            _StackData.Add(_Stack);
            // Saving comes after the append so the saved data includes the new entry; passing null
            // for the list holder skips saving.
            if (_JSONLists != null) _JSONLists.SaveJSON();
        }
        //Add To Stack
        public static void AddToStack(List<DS_StackData> _StackData, BC_JSONLists _CharacterSheetList, ENUM_StackType _StackID, string[] _StringValues, int[] _Values, bool _CanStack, string _Reset, int _TimeLeft = -1, ENUM_StackMathType _MathType = ENUM_StackMathType.Addition) {
            //If Does Not Stack, Remove All Stacks Of This Type
            if (!_CanStack) RemoveFromStack(_StackData, _CharacterSheetList, _StackID, (_StringValues == null || _StringValues.Length == 0) ? "" : _StringValues[0]);
            //Create Stack Data            
            var _Stack = new DS_StackData();
            // Array form of the add. The removal key used above is the first string, or empty when
            // there are no strings, which clears every entry of the type.
            _Stack.StackID = _StackID;
            _Stack.CanStack = _CanStack;
            //If Stack Has String Value Add It
            if (_StringValues != null && _StringValues.Length != 0) _Stack.StringValues = _StringValues;
            //If Stack Has Value Add It
            if (_Values != null && _Values.Length != 0) _Stack.Values = _Values ;
            // StringValues and Values keep the caller's arrays themselves rather than copies, so
            // later changes the caller makes to those arrays show in the stored entry; empty
            // arrays are stored as null.
            _Stack.Reset = _Reset;
            _Stack.TimeLeft = _TimeLeft;
            _Stack.MathType = _MathType;
            //Add Stack To List
            _StackData.Add(_Stack);
            if (_CharacterSheetList != null) _CharacterSheetList.SaveJSON();
        }
        //Remove Stack
        public static void RemoveFromStack(List<DS_StackData> _StackData, BC_JSONLists _CharacterSheetList, ENUM_StackType _StackID, string _StringValue = "") {
            // With a key, removes every entry of the type whose first string matches; with an
            // empty key, removes every entry of the type whatever its strings are. Entries of
            // other types are untouched.
            if (!string.IsNullOrEmpty(_StringValue)) _StackData.RemoveAll(i => i.StackID == _StackID && i.GetStringFromArray(0) == _StringValue);
            else _StackData.RemoveAll(i => i.StackID == _StackID);
            if (_CharacterSheetList != null) _CharacterSheetList.SaveJSON();
        }
        //Change Stack Value
        public static void ChangeValueStack(List<DS_StackData> _StackData, BC_JSONLists _CharacterSheetList, ENUM_StackType _StackID, string _StringValue, int _NewValue, bool _RemoveIfZero) {
            // Changes only the first matching entry, even when several match, setting its value at
            // index 0 in place.
            var _Stack = GetStack(_StackData, _StackID, _StringValue, true);
            if (_Stack == null) return;
            // An entry added with a zero value has no Values array, so one is created before
            // writing; a longer existing array keeps its other elements.
            if (_Stack.Values == null || _Stack.Values.Length == 0) _Stack.Values = new int[1];
            _Stack.Values[0] = _NewValue;
            // Removal with _RemoveIfZero drops every entry matching the type and key, not just the
            // one changed.
            if (_NewValue == 0 && _RemoveIfZero) RemoveFromStack(_StackData, _CharacterSheetList, _StackID, _StringValue);
            if (_CharacterSheetList != null) _CharacterSheetList.SaveJSON();
        }
        //Change Add To Stack
        public static void AddToValueStack(List<DS_StackData> _StackData, BC_JSONLists _CharacterSheetList, ENUM_StackType _StackID, string _StringValue, int _ValueToAdd, bool _RemoveIfZero) {
            // Like ChangeValueStack but adds _ValueToAdd to index 0 of the first match; nothing
            // happens when no entry matches.
            var _Stack = GetStack(_StackData, _StackID, _StringValue, true);
            if (_Stack == null) return;
            if (_Stack.Values == null || _Stack.Values.Length == 0) _Stack.Values = new int[1];
            _Stack.Values[0] += _ValueToAdd;
            // Removal is tested on the sum, so for example 3 plus -3 reaches 0 and removes all
            // entries matching the type and key when _RemoveIfZero is set.
            if (_Stack.Values[0] == 0 && _RemoveIfZero) RemoveFromStack(_StackData, _CharacterSheetList, _StackID, _StringValue);
            if (_CharacterSheetList != null) _CharacterSheetList.SaveJSON();
        }
        #endregion PUBLIC_METHODS
    }
}
