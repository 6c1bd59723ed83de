using System.IO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New SubRaces File", menuName = "N3/Local Data/SubRaces")]
    public class DS_SubRacesList : BC_JSONLists
    {
        public DS_SubRacesJSON SubRacesJSON = new DS_SubRacesJSON();

        #region Methods

        public override void LoadJSON()
        {
            _LoadJSON(ref SubRacesJSON);
        }

        public override void SaveJSON()
        {
            //Always update the amended at date as this is only used by mods and when modded every save is a change compared to basic version
            SubRacesJSON.DataHeader.SetAmendedAt();
            _SaveJSON(ref SubRacesJSON);
        }

        /// <summary>
        /// Returns null for a null, empty or unknown name. LookUpSubRace holds indexes into
        /// SubRaceData, so the two must be kept in step or the index read can go out of range.
        /// </summary>
        public DS_SubRacesJSON.DS_SubRaceData GetSubRace(string _Lookup)
        {
            if (string.IsNullOrEmpty(_Lookup) == false && SubRacesJSON.LookUpSubRace.ContainsKey(_Lookup) == true)
            {
                return SubRacesJSON.SubRaceData[SubRacesJSON.LookUpSubRace[_Lookup]];
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
