/*
 * Heads one spell level in the spell list. It holds the level labels and magic data assigned from
 * outside. A click only flips isTabOpen, and a long press does nothing.
 */
using SellaTro.Data;
using TMPro;
using UnityEngine;

namespace SellaTro
{
    public class CS_SpellHeaderPanel : BC_CharacterSheetPanel
    {
        [SerializeField]
        internal TextMeshProUGUI SpellLevelTitle = null;
        [SerializeField]
        internal TextMeshProUGUI SpellSlotTitleAndNumber = null;
        [SerializeField]
        internal TextMeshProUGUI SpellPreparedTitle = null;

        internal int SpellLevel;
        /// <summary>
        /// Starts true and flips on every click; nothing in this class reads it.
        /// </summary>
        internal bool isTabOpen = true;
        internal DS_CharacterSingleJSON.DS_MagicData CurrentMagicData = null;
        internal DS_CharacterSingleJSON.DS_MagicSlotData CurrentMagicSlotData = null;

        void Start()
        {
            //Open Tab
            PanelButton.onClick.AddListener( () =>
            {
                // Only toggles the flag; no layout change happens here.
                isTabOpen = !isTabOpen;
            } );

            PanelButton.onLongPress.AddListener( () =>
            {
            } );
        }
    }
}
