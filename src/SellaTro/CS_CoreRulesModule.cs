using UnityEngine;

namespace SellaTro {
    public class CS_CoreRulesModule : MonoBehaviour {
        /// <summary>
        /// Zero is shown as "+0", and negative values keep their single minus sign.
        /// </summary>
        public static string GetIntWithPlusMinusPrefix(int _Score) {
            return _Score < 0 ? "-" + Mathf.Abs(_Score).ToString() : "+" + Mathf.Abs(_Score).ToString();
        }

        /// <summary>
        ///     Get the ability modifier from the ability score.
        /// </summary>
        /// <param name="_AbilityScore">The ability score to convert.</param>
        /// <returns>The modifier value.</returns>
        public static int GetAbilityModifier(int _AbilityScore) {
            // Run through each configuration value and check if the ability score value falls in the range...
            for (int i = 0; i < CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityScoreModifierTable.Count; i++) {
                if (_AbilityScore >= CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityScoreModifierTable[i].LowerLevel && _AbilityScore <= CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityScoreModifierTable[i].UpperLevel) {
                    return CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.AbilityScoreModifierTable[i].Modifier;
                }
            }

            // Not found...
            return -5;
        }

        /// <summary>
        ///     Get the ability modifier from the ability score.
        /// </summary>
        /// <param name="_AbilityScore">The ability score to convert.</param>
        /// <returns>The modifier display.</returns>
        public static string GetAbilityModifierDisplay(int _AbilityScore) {
            return GetIntWithPlusMinusPrefix(GetAbilityModifier(_AbilityScore));
        }

        /// <summary>
        ///     Get the ability save from the ability score.
        /// </summary>
        /// <param name="_AbilityScore">The ability score to convert.</param>
        /// <param name="_ProficiencyBonus">The proficiency bonus to apply to the save if ticked as an ability..</param>
        /// <param name="_ProficientAbility">If the character has this ability and gets a proficiency bonus.</param>
        /// <returns>The ability save for the given score.</returns>
        public static int GetAbilitySave(int _AbilityScore, int _ProficiencyBonus, bool _ProficientAbility) {
            // A save is the ability modifier, plus the proficiency bonus only when proficient.
            int _AbilitySave = GetAbilityModifier(_AbilityScore);

            // Check if there is a proificiency bonus...
            if (_ProficientAbility) {
                _AbilitySave += _ProficiencyBonus;
            }

            return _AbilitySave;
        }

        /// <summary>
        ///     Get the ability save from the ability score.
        /// </summary>
        /// <param name="_AbilityScore">The ability score to convert.</param>
        /// <param name="_ProficiencyBonus">The proficiency bonus to apply to the save if ticked as an ability..</param>
        /// <param name="_ProficientAbility">If the character has this ability and gets a proficiency bonus.</param>
        /// <returns>The ability skill save for the given score.</returns>
        public static string GetAbilitySaveDisplay(int _AbilityScore, int _ProficiencyBonus, bool _ProficientAbility) {
            return GetIntWithPlusMinusPrefix(GetAbilitySave(_AbilityScore, _ProficiencyBonus, _ProficientAbility));
        }

        /// <summary>
        ///     Get the ability skill save from the ability score.
        /// </summary>
        /// <param name="_SkillScore">The ability score to convert.</param>
        /// <param name="_ProficiencyBonus">The proficiency bonus to apply to the save if ticked as an ability..</param>
        /// <param name="_IsProficient">If the character has this ability and gets a proficiency bonus.</param>
        /// <returns>The ability skill save for the given score.</returns>
        public static int GetAbilitySkillModifier(int _SkillScore, int _ProficiencyBonus, bool _IsProficient) {
            // The skill score is taken as an already-computed modifier. It is not passed through
            // the ability table.
            int _AbilitySkillSave = _SkillScore;

            // Check if there is a proificiency bonus...
            if (_IsProficient) _AbilitySkillSave += _ProficiencyBonus;

            return _AbilitySkillSave;
        }

        /// <summary>
        ///     Get the ability skill save from the ability score.
        /// </summary>
        /// <param name="_SkillScore">The ability score to convert.</param>
        /// <param name="_ProficiencyBonus">The proficiency bonus to apply to the save if ticked as an ability..</param>
        /// <param name="_IsProficient">If the character has this ability and gets a proficiency bonus.</param>
        /// <returns>The ability skill save for the given score.</returns>
        public static string GetAbilitySkillModifierDisplay(int _SkillScore, int _ProficiencyBonus, bool _IsProficient) {
            return GetIntWithPlusMinusPrefix(GetAbilitySkillModifier(_SkillScore, _ProficiencyBonus, _IsProficient));
        }
    }
}
