/*
 * A numeric stepper: two buttons raise or lower a stored integer by a fixed step, clamped to a
 * range, and a text field shows the value, optionally through a format string. Start wires both
 * button clicks and lays out the rects. Update repeats a step every frame while either button
 * reports a long hold. DBValue holds the number separately from the shown text. AssignValues
 * clamps the value and updates both, while Clear writes the default directly.
 */
using SellaTro.UI;
using System;
using TMPro;
using UnityEngine;

namespace SellaTro
{
	[ExecuteInEditMode]
	public class CS_IncDecControl : MonoBehaviour
	{
		[Header("- DEFAULTS -")]
		[SerializeField] private int DefaultValue = 0;
		[SerializeField] private int IncValue = 1;
		[SerializeField] private int MinValue = -100;
		[SerializeField] private int MaxValue = 100;
		[SerializeField] private Boolean SideButtons = false;

		[SerializeField] private String StringFormat = null;

		[Header("- COMPONENTS -")]
		[SerializeField] private TextMeshProUGUI TextValueField = null;
		[SerializeField] private CS_Button IncFieldButton = null;
		[SerializeField] private CS_Button DecFieldButton = null;

		[Header("- RECT TRANSFORMS -")]
		private RectTransform DisplayPanelRect = null;
		private RectTransform IncButtonRect = null;
		private RectTransform DecButtonRect = null;

		private int DBValue;

		private void Update()
		{
			// Each frame of a long hold steps once, so the repeat rate follows the frame rate. If
			// both buttons are held, only the increment runs.
			if (IncFieldButton.IsLongHolding)
			{
				_IncValue();
			}
			else if (DecFieldButton.IsLongHolding)
			{
				_DecValue();
			}
		}

		private void Start()
		{
			IncFieldButton.onClick.AddListener(() =>
			{
				_IncValue();
			});

			DecFieldButton.onClick.AddListener(() =>
			{
				_DecValue();
			});

			_SetUpControlSizes();
		}

		public void SetEnabled(Boolean _IsEnabled)
		{
			IncFieldButton.SetEnabled(_IsEnabled);
			DecFieldButton.SetEnabled(_IsEnabled);
		}

		private void _SetUpControlSizes()
		{
			if (DisplayPanelRect == null)
				DisplayPanelRect = TextValueField.transform.parent.GetComponent<RectTransform>();

			if (IncButtonRect == null)
				IncButtonRect = IncFieldButton.GetComponent<RectTransform>();

			if (DecButtonRect == null)
				DecButtonRect = DecFieldButton.GetComponent<RectTransform>();

			// Side layout puts 40-unit buttons on the right (increment) and left (decrement) edges
			// and stretches the display with 80 units taken off its width, 40 per button. The
			// other layout puts 40-unit strips at the top and bottom and takes 80 off the
			// display's height and 10 off its width.
			if (SideButtons == true)
			{
				IncButtonRect.anchorMin = new Vector2(1, 0);
				IncButtonRect.anchorMax = new Vector2(1, 1);
				IncButtonRect.anchoredPosition = new Vector2(0, 0);
				IncButtonRect.sizeDelta = new Vector2(40, 0);
				IncButtonRect.pivot = new Vector2(1, 0.5f);

				DisplayPanelRect.anchorMin = new Vector2(0, 0);
				DisplayPanelRect.anchorMax = new Vector2(1, 1);
				DisplayPanelRect.anchoredPosition = new Vector2(0, 0);
				DisplayPanelRect.sizeDelta = new Vector2(-80, 0);
				DisplayPanelRect.pivot = new Vector2(0.5f, 0.5f);

				DecButtonRect.anchorMin = new Vector2(0, 0);
				DecButtonRect.anchorMax = new Vector2(0, 1);
				DecButtonRect.anchoredPosition = new Vector2(1, 0);
				DecButtonRect.sizeDelta = new Vector2(40, 0);
				DecButtonRect.pivot = new Vector2(0, 0.5f);
			}
			else
			{
				IncButtonRect.anchorMin = new Vector2(0, 1);
				IncButtonRect.anchorMax = new Vector2(1, 1);
				IncButtonRect.anchoredPosition = new Vector2(0, 0);
				IncButtonRect.sizeDelta = new Vector2(0, 40);
				IncButtonRect.pivot = new Vector2(0.5f, 1f);

				DisplayPanelRect.anchorMin = new Vector2(0, 0);
				DisplayPanelRect.anchorMax = new Vector2(1, 1);
				DisplayPanelRect.anchoredPosition = new Vector2(0, 0);
				DisplayPanelRect.sizeDelta = new Vector2(-10, -80);
				DisplayPanelRect.pivot = new Vector2(0.5f, 0.5f);

				DecButtonRect.anchorMin = new Vector2(0, 0);
				DecButtonRect.anchorMax = new Vector2(1, 0);
				DecButtonRect.anchoredPosition = new Vector2(0, 0);
				DecButtonRect.sizeDelta = new Vector2(0, 40);
				DecButtonRect.pivot = new Vector2(0.5f, 0f);
			}
		}

		public void AssignValues(Int32 _NewValue)
		{
			// Clamps to MinValue..MaxValue. With the defaults -100..100 and step 1, pressing
			// increment at 100 gives 101, which is stored and shown as 100.
			_NewValue = (_NewValue < MinValue) ? MinValue : _NewValue;
			_NewValue = (_NewValue > MaxValue) ? MaxValue : _NewValue;
			TextValueField.text = String.IsNullOrEmpty(StringFormat) ? _NewValue.ToString() : String.Format(StringFormat, _NewValue);
			DBValue = _NewValue;
		}

		public int GetDBValue()
		{
			return DBValue;
		}

		public String GetDisplayText()
		{
			return TextValueField.text;
		}

		public void Clear()
		{
			// Clear skips both the clamp and StringFormat, so a default outside the range or a
			// custom format shows as a plain number.
			TextValueField.text = DefaultValue.ToString();
			DBValue = DefaultValue;
		}

		private void _IncValue()
		{
			AssignValues(DBValue + IncValue);
		}

		private void _DecValue()
		{
			AssignValues(DBValue - IncValue);
		}
	}
}
