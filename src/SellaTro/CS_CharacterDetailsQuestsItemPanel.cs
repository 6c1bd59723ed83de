using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Row naming one quest.
    /// </summary>
    public class CS_CharacterDetailsQuestsItemPanel : MonoBehaviour
    {
        public TextMeshProUGUI ItemText = null;
    }
}
