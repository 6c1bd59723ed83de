/*
 * Holds proficiency entries, each with a list of item names and an unsaved index from item name to
 * its position in that list. RebuildLookup walks every entry and either creates or clears that
 * index before refilling it. It must therefore run after loading or after editing
 * ProficiencyItems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SellaTro.Data
{
    [Serializable]
    public class DS_ProficiencyJSON : I_JSONable
    {
        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();
        public List<DS_ProficiencyData> ProficiencyData;

        [Serializable]
        public class DS_ProficiencyData
        {
            public string Name;
            public string SourceID;
            public BC_DataItemJSON DataItem = new BC_DataItemJSON();

            public List<string> ProficiencyItems = new List<string>();
            /// <summary>
            /// Not serialized, so it is null after loading until RebuildLookup runs; it uses the
            /// default case-sensitive comparer, unlike the other name lookups.
            /// </summary>
            [NonSerialized] public Dictionary<string, int> LookUpProfEquipment;

            [TextArea(2, 10)]
            public string Description;
            [TextArea(1, 10)]
            public string ActionScript;
        }

        public void RebuildLookup()
        {
            for (int iProficiencyData = 0; iProficiencyData < ProficiencyData.Count; iProficiencyData++)
            {
                if (ProficiencyData[iProficiencyData].LookUpProfEquipment == null)
                {
                    ProficiencyData[iProficiencyData].LookUpProfEquipment = new Dictionary<string, int>();
                }
                else
                {
                    ProficiencyData[iProficiencyData].LookUpProfEquipment.Clear();
                }

                for (int i = 0; i < ProficiencyData[iProficiencyData].ProficiencyItems.Count; i++)
                {
                    // A repeated item name within one entry makes Add throw.
                    ProficiencyData[iProficiencyData].LookUpProfEquipment.Add(ProficiencyData[iProficiencyData].ProficiencyItems[i], i);
                }
            }
        }
    }
}
