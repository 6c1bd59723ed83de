using SellaTro.Data;
using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Row for one storage container of a character with its editable maximum load.
    /// </summary>
    public class CS_CharacterDetailsStoragePanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI StorageText = null;
        public CS_EditWithButton StorageMaxLoad = null;
        [HideInInspector] public DS_CharacterSingleJSON.DS_StorageData StorageData = null;
        #endregion
    }
}
