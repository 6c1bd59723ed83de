using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace SellaTro.UI
{
	/// <summary>
	/// A Button that also knows a long press. Holding it past LongPressTime fires onLongPress once and keeps IsLongHolding true until it is
	/// released, so callers can repeat a step every frame while it is held; the release after a long press is not a click. A drag is handed
	/// to the ScrollRect set with SetScrollRect and cancels the press, so the button can sit in a scrolling list.
	/// </summary>
	public class CS_Button : Button, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		[Header("- LONG PRESS -")]
		[SerializeField] private float LongPressTime = 0.5f;
		public UnityEvent onLongPress = new UnityEvent();

		[Header("- COMPONENTS -")]
		[SerializeField] private TextMeshProUGUI ButtonText = null;
		[SerializeField] private Image ButtonImage = null;

		private ScrollRect ParentScrollRect = null;
		private bool IsPressed = false;
		private bool LongPressFired = false;
		private float HeldTime = 0f;

		/// <summary>
		/// True from the moment a hold passes LongPressTime until the pointer is released or leaves the button.
		/// </summary>
		public bool IsLongHolding { get; private set; } = false;

		public string GetTitle => ButtonText != null ? ButtonText.text : "";

		private void Update()
		{
			if (!IsPressed || !interactable)
				return;

			HeldTime += Time.deltaTime;
			if (!LongPressFired && HeldTime >= LongPressTime)
			{
				LongPressFired = true;
				IsLongHolding = true;
				onLongPress.Invoke();
			}
		}

		public void SetText(string _Text)
		{
			if (ButtonText == null) ButtonText = GetComponentInChildren<TextMeshProUGUI>();
			if (ButtonText != null) ButtonText.text = _Text;
		}

		public void SetImage(Sprite _Sprite)
		{
			if (ButtonImage != null) ButtonImage.sprite = _Sprite;
		}

		public void SetScrollRect(ScrollRect _ScrollRect)
		{
			ParentScrollRect = _ScrollRect;
		}

		public void SetEnabled(bool _IsEnabled)
		{
			interactable = _IsEnabled;
			if (!_IsEnabled) _ResetPress();
		}

		private void _ResetPress()
		{
			IsPressed = false;
			IsLongHolding = false;
			HeldTime = 0f;
		}

		#region EventSystem class EVENTS

		public void OnPointerDown(PointerEventData _EventData)
		{
			_ResetPress();
			IsPressed = interactable;
			LongPressFired = false;
		}

		public void OnPointerUp(PointerEventData _EventData)
		{
			_ResetPress();
		}

		public void OnPointerExit(PointerEventData _EventData)
		{
			_ResetPress();
		}

		/// <summary>
		/// A click counts only when no long press fired during this press.
		/// </summary>
		public override void OnPointerClick(PointerEventData _EventData)
		{
			if (LongPressFired)
			{
				LongPressFired = false;
				return;
			}
			base.OnPointerClick(_EventData);
		}

		public void OnBeginDrag(PointerEventData _EventData)
		{
			_ResetPress();
			LongPressFired = true;
			if (ParentScrollRect != null) ParentScrollRect.OnBeginDrag(_EventData);
		}

		public void OnDrag(PointerEventData _EventData)
		{
			if (ParentScrollRect != null) ParentScrollRect.OnDrag(_EventData);
		}

		public void OnEndDrag(PointerEventData _EventData)
		{
			if (ParentScrollRect != null) ParentScrollRect.OnEndDrag(_EventData);
		}

		#endregion
	}
}
