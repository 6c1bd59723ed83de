using SellaTro.Data;
using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Heading of one spell level with its slots left and maximum slots; the level's spell rows
    /// are placed under it.
    /// </summary>
    public class CS_CharacterDetailsSpellLevelPanel : MonoBehaviour
    {
        #region VARIABLE DEFINITION
        public TextMeshProUGUI SpellLevelText = null;
        public CS_EditWithButton SpellLevelSlotsText = null;
        public CS_EditWithButton SpellLevelSlotsMaxText = null;
        [HideInInspector] public DS_CharacterSingleJSON.DS_MagicSlotData SpellSlotData = null;
        #endregion
    }
}
