/*
 * Forwards pointer clicks on the attached TextMeshPro label to an assignable action, unless
 * interaction has been switched off.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

namespace SellaTro
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class CS_ClickableLabel : MonoBehaviour, IPointerClickHandler
    {
        internal TextMeshProUGUI    TMProText;
        internal bool               Interactable = true;
        internal UnityAction        onClickActions;

        void Awake()
        {
            TMProText = GetComponent<TextMeshProUGUI>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Interactable starts true, so clicks go through until something turns it off.
            if (!Interactable)
                return;

            // A click with no action assigned does nothing.
            onClickActions?.Invoke();
        }
    }
}
