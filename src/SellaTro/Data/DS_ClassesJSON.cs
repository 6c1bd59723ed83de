/*
 * Describes the character class records read from JSON. Each record holds a name, source ID, hit
 * dice, proficiency, equipment, advancement and spellcasting help text, an action script, a flag,
 * the shared data item block and a starting wealth block. The container adds a case-insensitive
 * index from class name to list position. Because the index stores positions, RebuildLookup has to
 * run again after the list is loaded, added to or reordered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    /*
        Json structure:
            [
                {
                    "Name" : "",
                    "Description" : "",
                    "HitDice" : "",
                    "HitDice1stLevel" : "",
                    "HitDiceHigherLevels" : "",
                    "ProfArmour" : "",
                    "ProfWeapons" : "",
                    "ProfTools" : "",
                    "ProfSaves" : "",
                    "ProfSkills" : "",
                    "StartingEquipment" : "",
                    "AdvancementTable" : "",
                    "Special" : boolean,
                    "SpellCastingAbilityHelp" : "",
                    "SourceID" : "",
                    "ActionScript" : "",
                    "DataItem" : {
                        "Status" : menu,
                        "DisplayOrder" : #,
                        "Archived" : boolean,
                        "ArchivedGameSetID" : "",
                        "Custom" : boolean
                    },
                    "StartingWealth" : {
                        "Calculator" : menu,
                        "GoldCurrency" : "",
                        "SilverCurrency" : "",
                        "CopperCurrency" : "",
                        "OtherText" : "",
                        "Quantity1" : #,
                        "Quantity2" : #,
                        "Quantity3" : #,
                        "Modifier" : #
                    }
		        }
            ]
    */
    [Serializable]
    public class DS_ClassesJSON : I_JSONable
    {
        public Dictionary<string, int> LookUpClass;

        /// <summary>
        /// Keys on Name, so a null name, or two class names that differ only in letter case, makes
        /// Add throw partway through and leaves only the earlier entries in the index.
        /// </summary>
        public void RebuildLookup()
        {
            if (LookUpClass == null) LookUpClass = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase); else LookUpClass.Clear();
            for (int i = 0; i < ClassData.Count; i++) LookUpClass.Add(ClassData[i].Name, i);
        }

        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        public List<DS_ClassData> ClassData;
        [Serializable]
        public class DS_ClassData
        {
            public string Name;
            public string SourceID;
            [TextArea(2, 10)]
            public string Description;
            public string HitDice;
            /// <summary>
            /// TextArea(1, 10) only shapes the Unity Inspector field as a box 1 to 10 lines high;
            /// it does not limit the stored text.
            /// </summary>
            [TextArea(1, 10)]
            public string HitDice1stLevel;
            [TextArea(1, 10)]
            public string HitDiceHigherLevels;
            [TextArea(1, 10)]
            public string ProfArmour;
            [TextArea(1, 10)]
            public string ProfWeapons;
            [TextArea(1, 10)]
            public string ProfTools;
            [TextArea(1, 10)]
            public string ProfSaves;
            [TextArea(1, 10)]
            public string ProfSkills;
            [TextArea(1, 10)]
            public string StartingEquipment;
            [TextArea(1, 10)]
            public string AdvancementTable;
            [TextArea(1, 10)]
            public string SpellCastingAbilityHelp;
            [TextArea(1, 10)]
            public string ActionScript;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public bool Special = false;
            /// <summary>
            /// Reuses the starting wealth type nested in DS_RulesReferencesJSON, so class records
            /// and rules references share one starting wealth shape. It is created here so that a
            /// record built in code starts with it set rather than null.
            /// </summary>
            public DS_RulesReferencesJSON.DS_RulesReferenceStartingWealthData StartingWealth = new DS_RulesReferencesJSON.DS_RulesReferenceStartingWealthData();
        }
    }
}
