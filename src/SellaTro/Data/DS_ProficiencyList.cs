/*
 * Keeps proficiency categories loaded from JSON, each with its own lookup of items. Finding a
 * category by name and then checking an item in it is a two-step process. Saving stamps the header
 * first.
 */
using UnityEngine;

namespace SellaTro.Data
{
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Proficiency File", menuName = "N3/Local Data/Proficiency")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Proficiency.json - This is the categories and list of items that are considered proficient
    /// </summary>
    public class DS_ProficiencyList : BC_JSONLists
    {
        public DS_ProficiencyJSON ProficiencyJSON = new DS_ProficiencyJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_ProficiencyJSON>(ref ProficiencyJSON);
        }

        public override void SaveJSON()
        {
            ProficiencyJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_ProficiencyJSON>(ref ProficiencyJSON);
        }


        /// <summary>
        /// Returns the first category whose Name matches exactly, or null. That null must be
        /// checked before passing the result to GetProficiencyItemExists.
        /// </summary>
        public DS_ProficiencyJSON.DS_ProficiencyData GetProficiency(string _LookupName)
        {
            foreach (var Data in ProficiencyJSON.ProficiencyData)
            {
                if (Data.Name == _LookupName)
                {
                    return Data;
                }
            }
            return null;
        }

        /// <summary>
        /// Only checks the LookUpProfEquipment keys of the category passed in. A null category
        /// throws here, so pass a non-null value, such as GetProficiency's result after checking it
        /// for null.
        /// </summary>
        public bool GetProficiencyItemExists(DS_ProficiencyJSON.DS_ProficiencyData _ProficiencyCategory, string _LookupName)
        {
            if(_ProficiencyCategory.LookUpProfEquipment.ContainsKey(_LookupName))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
