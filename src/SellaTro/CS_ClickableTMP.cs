/*
 * Relays pointer clicks on a TextMeshPro label to an assignable action, and rewrites the label's
 * text to mark new or copied items.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace SellaTro
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class CS_ClickableTMP : MonoBehaviour, IPointerClickHandler
    {
        public string           Title;
        public bool             AllowBlank;
        /// <summary>
        /// Nothing here fetches this component, so it must be assigned before either text method
        /// runs.
        /// </summary>
        public TextMeshProUGUI  TMProText;
        internal UnityAction    onClickActions = null;

        public void OnPointerClick(PointerEventData eventData)
        {
            onClickActions?.Invoke();
        }

        public void SetNewText()
        {
            TMProText.text = "<New " + Title + ">";
        }

        public void SetCopyText()
        {
            // This appends rather than replaces, so repeated calls stack the suffix.
            TMProText.text += " (COPY)";
        }
    }
}
