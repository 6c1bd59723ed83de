/*
 * Keeps one game set's settings as a single JSON-backed object that is loaded and saved through
 * the base class's _LoadJSON and _SaveJSON helpers. A static helper turns game-set names into a
 * common form.
 */
using UnityEngine;

namespace SellaTro.Data
{ 
    // =================================================================================================================
    [CreateAssetMenu(fileName = "New GameSet Single data", menuName = "N3/Local Data/GameSetSingle")]
    // =================================================================================================================
    /// <summary>
    /// REMOTE DATA FROM GAMESET: Gameset - This is the GameSet Settings that the DM and PLayer may customise for the particular gameset
    /// </summary>
    public class DS_GameSetSingleList : BC_JSONLists
    {
        public DS_GameSetSingleJSON GameSetSingleJSON = new DS_GameSetSingleJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_GameSetSingleJSON>(ref GameSetSingleJSON);
        }

        public override void SaveJSON()
        {
            // The header is stamped before the object goes to _SaveJSON, so the stamp is already
            // set on what it receives.
            GameSetSingleJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_GameSetSingleJSON>(ref GameSetSingleJSON);
        }

        /// <summary>
        /// Uppercases the name, removes every "UGM_GS_" and "USR_GS_" wherever they occur, and then
        /// adds a lowercase "usr_gs_" unless _StripItOnly is set. For example, "ugm_gs_Castle"
        /// becomes "CASTLE" and then "usr_gs_CASTLE". A null name throws at ToUpper.
        /// </summary>
        static public string GetPrefix(string _GameSetName, bool _StripItOnly = false)
        {
            string Result = _GameSetName.ToUpper();
                   Result = Result.Replace("UGM_GS_", null);
                   Result = Result.Replace("USR_GS_", null);
            if (!_StripItOnly)
            {
                   Result = "usr_gs_" + Result;
            }

            return Result;
        }


    }
}
