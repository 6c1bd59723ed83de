/*
 * Loads and saves the single character data and hands out increasing unique IDs. It also checks
 * equipment names against the globally active character rather than against this asset's data.
 */
using System;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Character/NPC Single File", menuName = "N3/Local Data/CharacterSingle")]
    public class DS_CharacterSingleList : BC_JSONLists
    {
        new public DS_CharacterSingleJSON CharacterSingleJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_CharacterSingleJSON>(ref CharacterSingleJSON);
        }

        public override void SaveJSON()
        {
            CharacterSingleJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_CharacterSingleJSON>(ref CharacterSingleJSON);
        }

        /// <summary>
        /// Returns the current counter and then bumps it. With NextUniqueID at 5 the caller gets 5
        /// and 6 is stored; the new value is kept on disk only after SaveJSON.
        /// </summary>
        public uint GetNextUniqueID()
        {
            return CharacterSingleJSON.CharacterSingleData.NextUniqueID++;
        }

        public bool EquipmentAlreadyLearned(string _ItemToCheck)
        {
            foreach (var _EquipmentName in CS_GlobalData.GlobalDataInstance.ActiveCharacterNPCSingle.LearnedEquipment)
            {
                if (_EquipmentName.Equals(_ItemToCheck, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
