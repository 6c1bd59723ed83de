/*
 * Holds shape change definitions, each a named form with int switches for what it shares with or
 * keeps from the main character, plus a case-insensitive index over their names. RebuildLookup
 * must run after ShapeChangeData is loaded. It maps each Name to its list position and throws on a
 * repeated or null name.
 */
using System;
using System.Collections.Generic;
using SellaTro.Data;
using UnityEngine;

/*************
 * Nonagon Prototype
 * Shape Change Data Store
 * Ver 0.001   2023-12-06    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** Shape Change Data Store

    [Serializable()]
    public class DS_ShapeChangeJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public Dictionary<string, int> LookUpShapeChange;

        [Serializable]
        public class DS_ShapeChangeData
        {
            public string Name;
            public string SourceID;
            [TextArea(2, 10)]
            public string Description;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            /// <summary>
            /// The switches are ints that default to 1 rather than bools; what any other value
            /// means is decided by the code that reads them.
            /// </summary>
            public int ShareXP = 1;
            public int ResetHPShapeOnChange = 1;
            public int ResetHPMainFormOnChange = 1;
            public int ShareEquipment = 1;
            public int ShareEnhancementsRace = 1;
            public int ShareEnhancementsSubRace = 1;
            public int ShareEnhancementsClass = 1;
            public int ShareEnhancementsSubClass = 1;
            public int ShareEnhancementsFeats = 1;
            public int ShareMagic = 1;
            public int ShareQuests = 1;
            public int ShareNotes = 1;
            public int ShareAlignment = 1;
            public int SharePersonality = 1;

            public int ReferenceShape = 1;

            public int KeepAbilities = 1;
            public int KeepSkills = 1;

            /// <summary>
            /// These lists have no initialiser, so they are null unless the loaded data includes
            /// them.
            /// </summary>
            public List<string> KeepAbilityList;
            public List<string> KeepSkillList;
        }

        public List<DS_ShapeChangeData> ShapeChangeData;

        public void RebuildLookup()
        {
            if (LookUpShapeChange == null)
                LookUpShapeChange = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpShapeChange.Clear();

            for (int i = 0; i < ShapeChangeData.Count; i++)
                LookUpShapeChange.Add(ShapeChangeData[i].Name, i);
        }
    }
}
