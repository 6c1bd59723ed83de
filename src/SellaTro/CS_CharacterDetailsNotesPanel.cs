using TMPro;
using UnityEngine;

namespace SellaTro
{
    /// <summary>
    /// Heading of a group of notes; its note rows are placed under it.
    /// </summary>
    public class CS_CharacterDetailsNotesPanel : MonoBehaviour
    {
        public TextMeshProUGUI NotesText = null;
    }
}
