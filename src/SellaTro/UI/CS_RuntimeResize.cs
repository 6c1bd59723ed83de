/*
 * Resizes the CS_RuntimeEditor panel while this handle is dragged, brings the panel to the front
 * on press, and mutes the main log reporter between drag begin and end.
 */
using SellaTro.UI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace SellaTro.UI
{
	public class CS_RuntimeResize : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		[SerializeField]
		private CS_RuntimeEditor RuntimeEditor;

        #region EventSystem class EVENTS

        public void OnDrag(PointerEventData _EventData)
		{
			// Pointer delta is in screen pixels, so dividing by scaleFactor gives canvas units; y
			// is negated so that dragging down grows the height, e.g. scaleFactor 2 and delta
			// (10,-6) add (5,3).
			RuntimeEditor.PanelRT.sizeDelta += new Vector2(_EventData.delta.x / RuntimeEditor.MainCanvas.scaleFactor, _EventData.delta.y / RuntimeEditor.MainCanvas.scaleFactor*-1f);
			//Clamp the sizeDelta
			RuntimeEditor.PanelRT.sizeDelta = new Vector2(Mathf.Clamp(RuntimeEditor.PanelRT.sizeDelta.x, RuntimeEditor.MinimumSize.x, Screen.width),
				Mathf.Clamp(RuntimeEditor.PanelRT.sizeDelta.y, RuntimeEditor.MinimumSize.y, Screen.height));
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

			// Editing mode stays on until OnEndDrag turns it off again.
			RuntimeEditor.IsEditing(true);
        }

        public void OnEndDrag(PointerEventData _EventData)
        {
            RuntimeEditor.IsEditing(false);

			// Ignore log
			CS_UtilitiesModule.UtilitiesModuleInstance.MainLogReporter.enabled = true;
		}

        #endregion
    }
}
