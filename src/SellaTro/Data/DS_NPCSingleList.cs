/*
 * Loads and saves the single NPC data through the shared JSON helpers, and stamps the header's
 * amended time before each save. It adds no lookups and no sorting.
 */
using System;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "NPCSingle", menuName = "N3/Local Data/NPC Single")]
    public class DS_NPCSingleList : BC_JSONLists
    {
        new public DS_NPCSingleJSON NPCSingleJSON = new();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_NPCSingleJSON>(ref NPCSingleJSON);
        }

        public override void SaveJSON()
        {
            NPCSingleJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_NPCSingleJSON>(ref NPCSingleJSON);
        }
    }
}
