/*
 * Forwards every pointer click on this object to the map creator, which moves the selected
 * coordinate while placing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SellaTro
{
    public class CS_MapGetCoordinateClicked : MonoBehaviour, IPointerClickHandler
    {
        [Header("Creator")]
        [SerializeField]
        private CS_MapCreator
                    CreatorControlPanel = null;

        public void OnPointerClick(PointerEventData eventData)
        {
            CreatorControlPanel.GetPointerPosition(eventData);
        }
    }
}
