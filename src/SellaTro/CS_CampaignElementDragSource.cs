using UnityEngine;
using UnityEngine.EventSystems;

namespace SellaTro
{
    /// <summary>
    /// One element kind on the designer's element button bar. It is dragged onto a track element
    /// (CS_CampaignElementDropTarget), which opens the editor for a new element of this kind.
    /// </summary>
    public class CS_CampaignElementDragSource : MonoBehaviour, IBeginDragHandler, IDragHandler
    {
        [Header("Element")]
        [SerializeField]
        internal CS_GlobalCollections.ENUM_ElementType ElementType = CS_GlobalCollections.ENUM_ElementType.StoryText;

        // The drop target reads the kind from the dragged object; nothing moves while dragging.
        public void OnBeginDrag(PointerEventData _EventData) { }

        public void OnDrag(PointerEventData _EventData) { }
    }
}
