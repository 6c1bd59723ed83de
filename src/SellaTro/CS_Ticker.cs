/*
 * Scrolls a line of text sideways without end by leapfrogging two copies: the serialized text and
 * a clone made in Awake and placed beside it in Start. Each frame the copy further left moves by
 * Speed times frame time, and the other copy is placed Width plus the gap behind it. When a copy
 * passes fully off the left edge, it is moved behind the other. Text changes are copied to the
 * clone, and Width is refreshed from the original's preferred width.
 */
using System;
using TMPro;
using UnityEngine;

namespace SellaTro
{
	[Obsolete("Use Spectator Ticker Instead")]
	public class CS_Ticker : MonoBehaviour
	{
		[Tooltip("This is the main Text Mesh Pro Text Object")]
		[SerializeField] private TextMeshProUGUI TickerText = null;

		[Tooltip("Turns on the Ticker Scroller")]
		[SerializeField] private bool ScrollActive = true;

		[Tooltip("Speed of the Ticker Scroller (Default is 50)")]
		[SerializeField] private float Speed = 50f;

		[Tooltip("This is the gap between repeats (Default is 50)")]
		[SerializeField] private float GapBetweenRepeats = 50f;

		[Tooltip("Do you want to start in position or off of the screen so it scrolls on?")]
		[SerializeField] private bool StartOffScreen = true;

		private TextMeshProUGUI CloneTickerText = null;
		private RectTransform TextRect = null;
		private RectTransform CloneTextRect = null;


		float Width;


		private void Awake()
		{
			CloneTickerText = Instantiate(TickerText);
			TextRect = TickerText.GetComponent<RectTransform>();
			CloneTextRect = CloneTickerText.GetComponent<RectTransform>();
		}

		private void Start()
		{
			Width = TickerText.preferredWidth;

			// Off screen means starting past the parent's right edge, by the parent's width plus
			// the gap.
			if (StartOffScreen)
				TextRect.anchoredPosition = new Vector2(TextRect.parent.GetComponent<RectTransform>().rect.width + GapBetweenRepeats, 0);
			else
				TextRect.anchoredPosition = new Vector2(GapBetweenRepeats, 0);

			CloneTextRect.SetParent(TextRect.parent);
			CloneTextRect.localScale = new Vector3(1, 1, 1);
			CloneTextRect.anchoredPosition = new Vector3(TextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);
		}

		private void Update()
		{
			if (TickerText.havePropertiesChanged)
			{
				CloneTickerText.text = TickerText.text;
				Width = TickerText.preferredWidth;
			}

			if (!ScrollActive)
				return;

			// Whichever copy is further left leads, and the trailing copy is placed from it in
			// both branches, so the gap stays fixed even after Width changes.
			if (TextRect.anchoredPosition.x < CloneTextRect.anchoredPosition.x)
			{
				TextRect.anchoredPosition = new Vector3(TextRect.anchoredPosition.x - Speed * Time.deltaTime, 0, 0);
				CloneTextRect.anchoredPosition = new Vector3(TextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);
			}
			else
			{
				CloneTextRect.anchoredPosition = new Vector3(CloneTextRect.anchoredPosition.x - Speed * Time.deltaTime, 0, 0);
				TextRect.anchoredPosition = new Vector3(CloneTextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);
			}

			// A copy wraps once its x falls below minus Width; for example, with Width 300 it
			// wraps just past x -300.
			if (TextRect.anchoredPosition.x < Width * -1)
			{
				TextRect.anchoredPosition = new Vector3(CloneTextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);
			}
			else if (CloneTextRect.anchoredPosition.x < Width * -1)
			{
				CloneTextRect.anchoredPosition = new Vector3(TextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);
			}
		}

		public void SetTicker(String _TickerText)
		{
			TickerText.text = _TickerText;
		}
	}
}
