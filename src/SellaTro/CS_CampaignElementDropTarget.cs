using UnityEngine;
using UnityEngine.EventSystems;

namespace SellaTro
{
    /// <summary>
    /// A track element (or a track's empty "add" slot) that takes an element kind dropped from the
    /// element button bar. A drop on the top half puts the new element above this one, on the
    /// bottom half below it.
    /// </summary>
    public class CS_CampaignElementDropTarget : MonoBehaviour, IDropHandler
    {
        public void OnDrop(PointerEventData _EventData)
        {
            CS_CampaignElementDragSource _DragSource = _EventData.pointerDrag != null ? _EventData.pointerDrag.GetComponent<CS_CampaignElementDragSource>() : null;
            if (_DragSource == null || !CS_CampaignPlayerController.DesignerMode)
                return;

            RectTransform _RectTransform = transform as RectTransform;
            Vector2 _LocalPoint = Vector2.zero;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(_RectTransform, _EventData.position, _EventData.pressEventCamera, out _LocalPoint);

            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.CreateNewElement(_DragSource.ElementType, gameObject, _LocalPoint.y >= _RectTransform.rect.center.y, null);
        }
    }
}
