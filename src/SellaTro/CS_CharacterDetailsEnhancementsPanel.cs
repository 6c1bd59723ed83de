using System.Collections.Generic;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Row for one trait, feat or enhancement of a character, holding the entry and the list it
    /// belongs to so its buttons act on the character data directly.
    /// </summary>
    public class CS_CharacterDetailsEnhancementsPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI EnhancementText = null;
        public TextMeshProUGUI EnhancementValue = null;
        public Button ChangeEnhancementValueButton = null;
        public Button RemoveEnhancementButton = null;
        [HideInInspector] public DS_CharacterSingleJSON.DS_EnhancementData EnhancementData = null;
        [HideInInspector] public List<DS_CharacterSingleJSON.DS_EnhancementData> EnhancementDataList = null;
        #endregion
    }
}
