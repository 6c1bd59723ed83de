/*
 * Rotates the CS_RuntimeEditor panel about its centre while this handle is dragged vertically. At
 * drag start the pivot moves to the centre and the position shifts to compensate, and at drag end
 * the pivot returns to the top-left corner the same way, so the panel does not visibly jump. The
 * main log reporter is muted between the two.
 */
using SellaTro.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SellaTro.UI
{
    public class CS_RuntimeRotator : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private CS_RuntimeEditor RuntimeEditor;

        #region EventSystem class EVENTS

        public void OnDrag(PointerEventData _EventData)
        {
            // The vertical drag in canvas units becomes degrees about z, so dragging up turns the
            // panel clockwise.
            RuntimeEditor.PanelRT.transform.Rotate(new Vector3(0, 0, -_EventData.delta.y / RuntimeEditor.MainCanvas.scaleFactor));
        }

        public void OnPointerDown(PointerEventData _EventData)
        {
            //bring panel on the foward
            RuntimeEditor.PanelRT.transform.SetAsLastSibling();
        }

        public void OnBeginDrag(PointerEventData _EventData)
        {
            // Ignore log
            CS_UtilitiesModule.UtilitiesModuleInstance.MainLogReporter.enabled = false;

            Vector2 size = RuntimeEditor.PanelRT.rect.size;
            Vector2 deltaPivot = RuntimeEditor.PanelRT.pivot - new Vector2(0.5f, 0.5f);
            // This is the offset from the centre to the current pivot, scaled and rotated into
            // local space; e.g. pivot (0,1), size 200x100, no rotation and unit scale give
            // (-100,50), so the position moves by (100,-50).
            Vector3 posOffset = RuntimeEditor.PanelRT.transform.rotation * new Vector3(deltaPivot.x * size.x * RuntimeEditor.PanelRT.transform.localScale.x, deltaPivot.y * size.y * RuntimeEditor.PanelRT.transform.localScale.y);
            RuntimeEditor.PanelRT.pivot = new Vector2(0.5f, 0.5f);
            RuntimeEditor.PanelRT.transform.localPosition -= posOffset;

            RuntimeEditor.IsEditing(true);
        }

        public void OnEndDrag(PointerEventData _EventData)
        {
            RuntimeEditor.IsEditing(false);
            Vector2 size = RuntimeEditor.PanelRT.rect.size;
            Vector2 deltaPivot = RuntimeEditor.PanelRT.pivot - new Vector2(0f, 1f);
            Vector3 posOffset = RuntimeEditor.PanelRT.transform.rotation * new Vector3(deltaPivot.x * size.x * RuntimeEditor.PanelRT.transform.localScale.x, deltaPivot.y * size.y * RuntimeEditor.PanelRT.transform.localScale.y);
            RuntimeEditor.PanelRT.pivot = new Vector2(0f, 1f);
            RuntimeEditor.PanelRT.transform.localPosition -= posOffset;

            // Ignore log
            CS_UtilitiesModule.UtilitiesModuleInstance.MainLogReporter.enabled = true;
        }

        #endregion
    }
}
