/*
 * ScriptableObject exposing manual entries loaded from and saved to JSON through BC_JSONLists.
 * Saving refreshes the header's amendment time first, and loading rebuilds the ID lookup without
 * sorting.
 */
using UnityEngine;


namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Manual File", menuName = "N3/Local Data/Manual")]
    public class DS_ManualList : BC_JSONLists
    {
        public DS_ManualJSON ManualJSON = new DS_ManualJSON();

        public override void LoadJSON()
        {
            this._LoadJSON<DS_ManualJSON>(ref this.ManualJSON);
        }

        public override void SaveJSON()
        {
            this.ManualJSON.DataHeader.SetAmendedAt();
            this._SaveJSON<DS_ManualJSON>(ref this.ManualJSON);
        }
    }
}
