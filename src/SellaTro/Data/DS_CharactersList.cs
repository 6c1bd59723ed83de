/*
 * Loads and saves the characters list, and the load callback sorts entries by CharacterName.
 */
using System;
using System.IO;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Characters/NPC File", menuName = "N3/Local Data/CharactersNPC")]
    public class DS_CharactersList : BC_JSONLists
    {
        new public DS_CharactersJSON CharactersAllJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_CharactersJSON>(ref CharactersAllJSON, () =>
            {
                // String.Compare is culture-sensitive, so this order can differ from an ordinal
                // sort.
                CharactersAllJSON.CharacterAllData.Sort((x, y) => String.Compare(x.CharacterName, y.CharacterName));
            });
        }

        public override void SaveJSON()
        {
            CharactersAllJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_CharactersJSON>(ref CharactersAllJSON);
        }

        /// <summary>
        /// Because this override has an empty body, a pack upgrade leaves the characters file
        /// untouched instead of running the base upgrade.
        /// </summary>
        override protected void UpgradeJSON(string _NewJSONText, DS_PackIndex.DS_PackIndexData _PackIndexItem = null)
        {
            // Intentionally blank.
        }

    }
}
