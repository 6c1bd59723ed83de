using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Row for one skill: its prompt, value, proficiency toggle and the button to change it.
    /// </summary>
    public class CS_CharacterDetailsSkillPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI SkillText = null;
        public TextMeshProUGUI SkillValue = null;
        public Toggle ProficientToggle = null;
        public Button ChangeSkillValueButton = null;
        #endregion
    }
}
