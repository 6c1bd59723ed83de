using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SellaTro.UI
{
	/// <summary>
	/// Makes a panel editable at runtime. In edit mode its handles (CS_RuntimeResize, CS_RuntimeRotator) are shown and dragging the panel
	/// moves it; while a move, resize or rotate is under way the panel is shown at half its alpha. The handles work on PanelRT through this
	/// editor, scaled by MainCanvas.
	/// </summary>
	public class CS_RuntimeEditor : MonoBehaviour, IPointerDownHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
	{
		public Canvas MainCanvas = null;
		public RectTransform PanelRT = null;
		public Image PanelImage = null;
		/// <summary>
		/// Resizing stops at this size.
		/// </summary>
		public Vector2 MinimumSize = new Vector2(50f, 50f);

		[SerializeField]
		private GameObject[] EditControls = new GameObject[0];

		public bool InEditMode { get; private set; } = false;

		private Color BaseColour = Color.white;
		private bool Editing = false;

		private void Awake()
		{
			if (PanelRT == null) PanelRT = GetComponent<RectTransform>();
			if (PanelImage != null) BaseColour = PanelImage.color;
			SetEditControls();
		}

		public void ToggleEditMode()
		{
			InEditMode = !InEditMode;
			if (!InEditMode) IsEditing(false);
			SetEditControls();
		}

		private void SetEditControls()
		{
			foreach (GameObject _Control in EditControls)
				if (_Control != null) _Control.SetActive(InEditMode);
		}

		/// <summary>
		/// Called with true when a move, resize or rotate starts and with false when it ends.
		/// </summary>
		public void IsEditing(bool _IsEditing)
		{
			Editing = _IsEditing;
			if (PanelImage != null) PanelImage.color = Editing ? new Color(BaseColour.r, BaseColour.g, BaseColour.b, BaseColour.a * 0.5f) : BaseColour;
		}

		/// <summary>
		/// The colour the panel returns to after an edit, for example the chosen keying colour.
		/// </summary>
		public void SetNewBaseColour(Color _Colour)
		{
			BaseColour = _Colour;
			IsEditing(Editing);
		}

		#region EventSystem class EVENTS

		public void OnPointerDown(PointerEventData _EventData)
		{
			//bring panel on the foward
			if (InEditMode) PanelRT.transform.SetAsLastSibling();
		}

		public void OnBeginDrag(PointerEventData _EventData)
		{
			if (InEditMode) IsEditing(true);
		}

		public void OnDrag(PointerEventData _EventData)
		{
			// The pointer delta is in screen pixels; dividing by the canvas scale factor gives canvas units.
			if (InEditMode) PanelRT.anchoredPosition += new Vector2(_EventData.delta.x / MainCanvas.scaleFactor, _EventData.delta.y / MainCanvas.scaleFactor);
		}

		public void OnEndDrag(PointerEventData _EventData)
		{
			if (InEditMode) IsEditing(false);
		}

		#endregion
	}
}
