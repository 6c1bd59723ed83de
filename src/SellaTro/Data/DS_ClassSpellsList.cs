/*
 * Loads and saves the class spell list. The load callback sorts entries by Name using the
 * culture-sensitive String.Compare.
 */
using System;
using SellaTro.Utilities.FileIO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Class Spells File", menuName = "N3/Local Data/Class Spells")]
    public class DS_ClassSpellsList : BC_JSONLists
    {
        new public DS_ClassSpellsJSON ClassSpellsJSON = new();

        public override void LoadJSON()
        {

            this._LoadJSON<DS_ClassSpellsJSON>(ref ClassSpellsJSON, () =>
            {
                ClassSpellsJSON.ClassSpellData.Sort((x, y) => String.Compare(x.Name, y.Name));
            });

        }

        public override void SaveJSON()
        {
            // Stamping the header before _SaveJSON means the written file carries the new amended
            // time.
            ClassSpellsJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_ClassSpellsJSON>(ref ClassSpellsJSON);
        }
    }
}
