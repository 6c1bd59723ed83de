/*
 * Keeps the languages a creature can speak, loaded from JSON through the base class, and finds one
 * by name. SaveJSON stamps the data header before passing the object to _SaveJSON.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New Languages File", menuName = "N3/Local Data/Languages")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Languages.json - This is the languages that a creature can speak
    /// </summary>
    public class DS_LanguagesList : BC_JSONLists
    {
        public DS_LanguagesJSON LanguagesJSON = new DS_LanguagesJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_LanguagesJSON>(ref LanguagesJSON);
        }

        public override void SaveJSON()
        {
            LanguagesJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_LanguagesJSON>(ref LanguagesJSON);
        }


        /// <summary>
        /// Compares Name exactly and case-sensitively, returning the first matching language. With
        /// no match it returns null, so callers must handle a missing language.
        /// </summary>
        public DS_LanguagesJSON.DS_LanguageData GetLanguage(string _LookupName)
        {
            foreach (var Data in LanguagesJSON.LanguageData)
            {
                if (Data.Name == _LookupName)
                {
                    return Data;
                }
            }
            return null;
        }
    }
}
