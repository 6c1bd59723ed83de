/*
 * Holds named field data as a Unity asset. The data is loaded and saved as JSON through the base
 * class helpers and read by name through a lookup dictionary.
 */
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New Field Data File", menuName = "N3/Local Data/FieldData")]
    public class DS_FieldDataList : BC_JSONLists
    {
        public DS_FieldDataJSON FieldDataJSON = new DS_FieldDataJSON();

        public override void LoadJSON()
        {
            _LoadJSON<DS_FieldDataJSON>(ref FieldDataJSON);
        }

        public override void SaveJSON()
        {
            FieldDataJSON.DataHeader.SetAmendedAt();
            _SaveJSON<DS_FieldDataJSON>(ref FieldDataJSON);
        }

        /// <summary>
        /// Resolves the name to an index via LookUpFieldData, then reads FieldData at that index;
        /// null, empty or unknown names return null.
        /// </summary>
        public DS_FieldDataJSON.DS_FieldData GetField(string _FieldName)
        {
            if (!string.IsNullOrEmpty(_FieldName) && FieldDataJSON.LookUpFieldData.ContainsKey(_FieldName))
                return FieldDataJSON.FieldData[FieldDataJSON.LookUpFieldData[_FieldName]];
            else
                return null;
        }
    }
}
