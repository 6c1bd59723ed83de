using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Heading of a group of quests; its quest rows are placed under it.
    /// </summary>
    public class CS_CharacterDetailsQuestsPanel : MonoBehaviour
    {
        public TextMeshProUGUI QuestsText = null;
    }
}
