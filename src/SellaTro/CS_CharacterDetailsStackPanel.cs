using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Row for one stack entry of a character, holding the entry and the stack list it belongs to.
    /// </summary>
    public class CS_CharacterDetailsStackPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI StackText = null;
        public TextMeshProUGUI StackValue = null;
        public Button ChangeStackValueButton = null;
        public Button RemoveStackButton = null;
        [HideInInspector] public CS_StackingModule.DS_StackData StackData = null;
        [HideInInspector] public List<CS_StackingModule.DS_StackData> StackDataList = null;
        #endregion
    }
}
