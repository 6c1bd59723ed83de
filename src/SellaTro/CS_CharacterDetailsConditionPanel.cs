using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Icon for one condition on a character, with its value when the condition has one.
    /// </summary>
    public class CS_CharacterDetailsConditionPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public Image ConditionImage = null;
        public TextMeshProUGUI ValueText = null;
        [HideInInspector] public CS_StackingModule.DS_StackData StackData = null;
        [HideInInspector] public List<CS_StackingModule.DS_StackData> StackListData = null;
        [HideInInspector] public int StackValue;
        #endregion
    }
}
