/*
 * Keeps the monster list from JSON and derives display values from it. Name lookups go through the
 * LookUpMonsterName map from name to list index. The challenge rating is formatted as text, and XP
 * falls back to the global rules table when no override is set.
 */
using UnityEngine;
using static SellaTro.CS_GlobalCollections;

namespace SellaTro.Data
{ 

    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Monsters File", menuName = "N3/Local Data/Monsters")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Monsters.json - This is the list of monsters and their attributes
    /// </summary>
    public class DS_MonstersList : BC_JSONLists
    {
        public DS_MonstersJSON MonstersJSON = new DS_MonstersJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_MonstersJSON>(ref MonstersJSON);
        }

        public override void SaveJSON()
        {
            MonstersJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_MonstersJSON>(ref MonstersJSON);
        }

        public DS_MonstersJSON.DS_MonsterData GetMonsterByName(string _MonsterName)
        {
            // The null-or-empty check runs first and short-circuits, so such names return null
            // without reaching the map. The index taken from the map must still match the current
            // order of MonsterData.
            if (!string.IsNullOrEmpty(_MonsterName) && MonstersJSON.LookUpMonsterName.ContainsKey(_MonsterName))
            {
                return MonstersJSON.MonsterData[MonstersJSON.LookUpMonsterName[_MonsterName]];
            }
            else
            { 
                return null;
            }
        }

        public string GetCR(DS_MonstersJSON.DS_MonsterData _MonsterData)
        {
            // Exactly 0 prints "0". Ratings below 1 print three decimals, so 0.25 gives "0.250".
            // Ratings of 1 and above print with no decimals, so 3 gives "3".
            if (_MonsterData.CR_Int == 0f)
            {
                return "0";
            }
            else if (_MonsterData.CR_Int < 1f)
            {
                return _MonsterData.CR_Int.ToString("0.000");
            }
            else
            {
                return _MonsterData.CR_Int.ToString("0");
            }
        }

        public int GetXP(DS_MonstersJSON.DS_MonsterData _MonsterData)
        {
            // A positive ORXP overrides the table. A zero or negative value falls through to the
            // lookup below.
            if (_MonsterData.ORXP > 0)
            {
                return _MonsterData.ORXP;
            }
            else
            {
                int CalcXP = 0;
                // Takes the highest XP among rules rows whose rating equals CR_Int exactly. For
                // example, matching rows with 100 and 200 give 200, and no matching row gives 0.
                foreach (var _MonsterCR in CS_GlobalData.GlobalDataInstance.RulesReferenceData.RulesReferencesJSON.MonsterCRData)
                {
                    if (_MonsterCR.ChallengeRating_Int == _MonsterData.CR_Int)
                    {
                        if (_MonsterCR.XP > CalcXP)
                        {
                            CalcXP = _MonsterCR.XP;
                        }
                    }
                }

                return CalcXP;
            }
        }

        /// <summary>
        /// Does not use this list's data. It returns the first ability whose Abbr is exactly "DEX",
        /// or null.
        /// </summary>
        public DS_CharacterSingleJSON.DS_AbilitiesData GetInitiative(System.Collections.Generic.List<DS_CharacterSingleJSON.DS_AbilitiesData> _AbilitiesData)
        {
            string DefaultInitiative = @"DEX";
            foreach (var item in _AbilitiesData)
            {
                if (item.Abbr == DefaultInitiative)
                {
                    return item;
                }
            }
            return null;
        }

    }
}
