/*
 * Holds a loaded monster table: a header, a list of monster records and an index from monster name
 * to list position. Each record saves its challenge rating as the integer CR in thousandths and
 * exposes it as the float CR_Int. Unity's serialization callbacks convert between the two on every
 * load and save. After MonsterData is filled or changed, RebuildLookup must run before
 * LookUpMonsterName is used, since nothing else fills it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_MonstersJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        /// <summary>
        /// Maps a monster name to its index in MonsterData, case-insensitively once RebuildLookup
        /// has built it; it goes stale if the list is reordered, as sorting with
        /// MonstersDataComparer would do.
        /// </summary>
        public Dictionary<string, int> LookUpMonsterName;
        public List<DS_MonsterData> MonsterData;

        [Serializable]
        public class DS_MonsterData : ISerializationCallbackReceiver //Needed to handle float
        {
            public string Name;
            public string SourceID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
            public string Notes;
            public int HP;
            public string HPRoll;
            public int ORXP;
            public string Size;
            public string Type;
            public string Tag;
            public string Category;
            public string Alignment;
            public int AC;
            public string Armour;

            /// <summary>
            /// Challenge rating in thousandths, the form that is saved: a rating of 0.25 is stored
            /// as 250.
            /// </summary>
            [SerializeField] private int CR = 0;
            /// <summary>
            /// Working copy read by sorting; it stays 0 until OnAfterDeserialize runs or code
            /// assigns it.
            /// </summary>
            [NonSerialized] public float CR_Int = 0f;

            [TextArea(1, 10)]
            public string ActionScript;

            public List<DS_CharacterSingleJSON.DS_SpeedData> SpeedData = new List<DS_CharacterSingleJSON.DS_SpeedData>();
            public List<DS_CharacterSingleJSON.DS_AbilitiesData> AbilityData = new List<DS_CharacterSingleJSON.DS_AbilitiesData>();
            public List<DS_MonsterAbilitiesAndSkills> SaveData = new List<DS_MonsterAbilitiesAndSkills>();
            public List<DS_MonsterAbilitiesAndSkills> SkillData = new List<DS_MonsterAbilitiesAndSkills>();
            public List<DS_MonsterLinks> ImmuneData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> ResistData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> VulnerableData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> CondImmData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> SenseData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> LanguageData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> TraitData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> ActionData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> SpellData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> ReactData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> EnvironData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> LegendaryData = new List<DS_MonsterLinks>();
            public List<DS_MonsterLinks> LairData = new List<DS_MonsterLinks>();
            public List<DS_CharacterSingleJSON.DS_SubSystemData> SubSystems = new List<DS_CharacterSingleJSON.DS_SubSystemData>();
            public List<DS_MonsterLoot> LootData = new List<DS_MonsterLoot>();

            public void OnAfterDeserialize()
            {
                // Example: a stored 125 becomes 0.125.
                CR_Int = (float)CR / (float)1000;
            }

            public void OnBeforeSerialize()
            {
                // Convert.ToInt32 rounds to the nearest integer, so 0.3333 saves as 333 and
                // reloads as 0.333; anything finer than thousandths is dropped.
                CR = (Convert.ToInt32(CR_Int * 1000));
            }
        }

        [Serializable]
        public class DS_MonsterAbilitiesAndSkills
        {
            public string Abbr;
            public int Value;
        }

        [Serializable]
        public class DS_MonsterLinks
        {
            public string Name;
            public string Desc;
            public int Value;
            public string Link;
        }

        [Serializable]
        public class DS_MonsterLoot
        {
            public string Name;
            public uint Link;
            public int SingleQty;
            public bool RandQty;
            public int MinQty;
            public int MaxQty;
            public bool ForceRoll;
            public int ForceVal;
        }

        public void RebuildLookup()
        {
            // Created on first use with a case-insensitive comparer; later calls clear and reuse
            // it, so the same comparer is kept.
            if (LookUpMonsterName == null)
            {
                LookUpMonsterName = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            }
            else
            {
                LookUpMonsterName.Clear();
            }

            for (int i = 0; i < MonsterData.Count; i++)
            {
                // Add throws on a key already present, so two names differing only in letter case
                // stop the rebuild partway.
                LookUpMonsterName.Add(MonsterData[i].Name, i);
            }
        }
    }
}
