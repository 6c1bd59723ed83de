using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Row for one known spell with its cantrip, prepared and always-prepared toggles.
    /// </summary>
    public class CS_CharacterDetailsSpellPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI SpellText = null;
        public Toggle SpellIsCantripToggle = null;
        public Toggle SpellIsPreparedToggle = null;
        public Toggle SpellIsAlwaysPreparedToggle = null;
        public Button RemoveSpell = null;
        [HideInInspector] public DS_CharacterSingleJSON.DS_MagicSlotSpellData SpellSlotSpellData = null;
        #endregion
    }
}
