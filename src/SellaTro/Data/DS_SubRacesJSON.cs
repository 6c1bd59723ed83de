/*
 * Stores subrace rows, each naming its BaseRace and carrying ability score increase text and an
 * action script, with a case-insensitive index from subrace Name to list position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/*************
 * Nonagon Prototype
 * SubRace Data Store
 * Ver 0.001   2023-11-30    Creation of File / Classes
 *************/

namespace SellaTro.Data
{
    //**** SubRace Data Store

    [Serializable()]
    public class DS_SubRacesJSON : I_JSONable
    {
        public Dictionary<string, int> LookUpSubRace;

        public BC_DataHeaderJSON DataHeader = new BC_DataHeaderJSON();

        [Serializable]

        public class DS_SubRaceData
        {
            public string Name;
            public string SourceID;
            public string BaseRace;
            [TextArea(1, 10)]
            public string Note;
            [TextArea(1, 10)]
            public string AbilityScoreIncrease;
            [TextArea(1, 10)]
            public string ActionScript;

            public BC_DataItemJSON DataItem = new BC_DataItemJSON();
        }

        public List<DS_SubRaceData> SubRaceData;


        public void RebuildLookup()
        {
            if (LookUpSubRace == null)
                LookUpSubRace = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            else
                LookUpSubRace.Clear();

            // Keyed by Name only, not BaseRace, so two subraces with the same name under different
            // races make Add throw. Run this after SubRaceData is loaded.
            for (int i = 0; i < SubRaceData.Count; i++)
                LookUpSubRace.Add(SubRaceData[i].Name, i);
        }
    }
}
