using System.IO;
using UnityEngine;

namespace SellaTro.Data
{
    [CreateAssetMenu(fileName = "New ShapeChange File", menuName = "N3/Local Data/ShapeChanges")]
    public class DS_ShapeChangeList : BC_JSONLists
    {
        public DS_ShapeChangeJSON ShapeChangeJSON = new DS_ShapeChangeJSON();

        #region Methods

        public override void LoadJSON()
        {
            _LoadJSON(ref ShapeChangeJSON);
        }

        public override void SaveJSON()
        {
            //Always update the amended at date as this is only used by mods and when modded every save is a change compared to basic version
            ShapeChangeJSON.DataHeader.SetAmendedAt();
            _SaveJSON(ref ShapeChangeJSON);
        }

        /// <summary>
        /// Returns null for an empty or unknown name rather than throwing.
        /// </summary>
        public DS_ShapeChangeJSON.DS_ShapeChangeData GetShapeChange(string _ShapeChangeName)
        {
            // The null/empty check comes first because a dictionary throws on a null key. The
            // lookup maps a name to an index into ShapeChangeData, so that index must stay valid
            // after any edit to the list.
            if (string.IsNullOrEmpty(_ShapeChangeName) == false && ShapeChangeJSON.LookUpShapeChange.ContainsKey(_ShapeChangeName) == true)
            {
                return ShapeChangeJSON.ShapeChangeData[ShapeChangeJSON.LookUpShapeChange[_ShapeChangeName]];
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
}
