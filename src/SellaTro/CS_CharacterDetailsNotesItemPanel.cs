using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Row naming one note.
    /// </summary>
    public class CS_CharacterDetailsNotesItemPanel : MonoBehaviour
    {
        public TextMeshProUGUI ItemText = null;
    }
}
