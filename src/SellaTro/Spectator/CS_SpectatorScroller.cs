/*
 * Scrolls a TextMeshPro text upward inside a spectator panel, with a runtime clone so it can
 * repeat without a break. Awake makes the clone and caches the rects, so it must run before
 * SetTicker, which Start calls. Each Update moves the higher copy and keeps the other Height plus
 * GapBetweenRepeats below it, wrapping a copy that rises past Height. Without RepeatAtEnd the
 * clone is hidden and scrolling stops after one pass until SetTicker is called again.
 */
using UnityEngine;
using TMPro;

namespace SellaTro.Spectator
{
    public class CS_SpectatorScroller : BC_SpectatorPanel
    {
        [Header("Spectator Ticker Specific")]

        [Tooltip("This is the main Text Mesh Pro Text Object")]
        [SerializeField] private TextMeshProUGUI ScrollerText = null;

        [Tooltip("Turns on the Scroller")]
        [SerializeField] private bool ScrollActive = true;

        [Tooltip("Speed of the Scroller (Default is 50)")]
        [SerializeField] private float Speed = 50;

        [Tooltip("This is the gap between repeats (Default is 50)")]
        [SerializeField] private float GapBetweenRepeats = 50;

        [Tooltip("Do you want to start in position or off of the screen so it scrolls on?")]
        [SerializeField] private bool StartOffScreen = true;

        [Tooltip("Do you want to start again once the scroller has finished?")]
        [SerializeField] private bool RepeatAtEnd = true;

        private TextMeshProUGUI CloneScrollerText = null;
        private RectTransform TextRect = null;
        private RectTransform CloneTextRect = null;
        private RectTransform MainPanelRect = null;
        /// <summary>
        /// Cached preferred height of the text, refreshed in SetTicker and whenever its properties
        /// change.
        /// </summary>
        private float Height;
        /// <summary>
        /// Set when a non-repeating pass ends, so SetTicker knows to switch scrolling back on.
        /// </summary>
        private bool PassFinished = false;

        void Awake()
        {
            CloneScrollerText = Instantiate(ScrollerText);

            TextRect = ScrollerText.GetComponent < RectTransform >();
            CloneTextRect = CloneScrollerText.GetComponent<RectTransform>();

            MainPanelRect = this.transform as RectTransform;
        }

        private void Start()
        {
            SetTicker(RepeatAtEnd, ScrollerText.text);

            if (StartOffScreen)
                TextRect.anchoredPosition = new Vector2(0, -TextRect.parent.GetComponent<RectTransform>().rect.height);
            else
                TextRect.anchoredPosition = new Vector2(0, GapBetweenRepeats);
             
            // Instantiate left the clone without a parent, so it joins the text's parent;
            // reparenting keeps world scale, hence the scale reset.
            CloneTextRect.SetParent(TextRect.parent);
            CloneTextRect.localScale = new Vector3 (1, 1, 1);

            // Start the clone one Height plus gap below the text.
            CloneTextRect.anchoredPosition = new Vector3(0, TextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);
        }

        private void Update()
        {
            // Copies new text to the clone before the ScrollActive check, so a paused scroller
            // still tracks edits.
            if (ScrollerText.havePropertiesChanged)
            {
                CloneScrollerText.text = ScrollerText.text;
                Height = ScrollerText.preferredHeight;
            }

            if (!ScrollActive)
                return;

            // The higher copy leads and moves; rebuilding the other from it keeps the spacing
            // exact whatever the frame time.
            if (TextRect.anchoredPosition.y > CloneTextRect.anchoredPosition.y)
            {
                TextRect.anchoredPosition = new Vector3(0, TextRect.anchoredPosition.y + Speed * Time.deltaTime, 0);
                CloneTextRect.anchoredPosition = new Vector3(0, TextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);
            }
            else
            {
                CloneTextRect.anchoredPosition = new Vector3(0, CloneTextRect.anchoredPosition.y + Speed * Time.deltaTime, 0);
                TextRect.anchoredPosition = new Vector3(0, CloneTextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);
            }

            // Same as y greater than Height: with Height 40, y 41 gives -41 + 80 = 39, below 40,
            // so the text wraps beneath the clone.
            if (-TextRect.anchoredPosition.y + Height * 2 < Height )
            {
                TextRect.anchoredPosition = new Vector3(0, CloneTextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);
                
                if (!RepeatAtEnd)
                {
                    ScrollActive = false;
                    PassFinished = true;

                    TextRect.anchoredPosition = new Vector2(0, -TextRect.parent.GetComponent<RectTransform>().rect.height);

                    CloneTextRect.anchoredPosition = new Vector3(0, TextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);
                }
                else
                {
                    // On repeat, a clone more than a parent height down is lifted to that line,
                    // cutting empty travel before it shows.
                    if (CloneTextRect.anchoredPosition.y < -TextRect.parent.GetComponent<RectTransform>().rect.height)
                        CloneTextRect.anchoredPosition = new Vector3(0, -TextRect.parent.GetComponent<RectTransform>().rect.height, 0);
                }
            }
            else if (-CloneTextRect.anchoredPosition.y + Height * 2 < Height)
            {
                CloneTextRect.anchoredPosition = new Vector3(0, TextRect.anchoredPosition.y - Height - GapBetweenRepeats, 0);

                if (TextRect.anchoredPosition.y < -TextRect.parent.GetComponent<RectTransform>().rect.height)
                    TextRect.anchoredPosition = new Vector3(0, -TextRect.parent.GetComponent<RectTransform>().rect.height, 0);
            }

        }

        public override void LoadAdditional(string[] _AllOptions)
        {

        }

        public override string SaveToContent()
        {
            return base.SaveToContent();
        }

        /// <summary>
        /// Sets text and repeat mode, then widens GapBetweenRepeats so gap plus two text heights
        /// reaches the panel's sizeDelta height: panel 300, height 80, gap 50 gives 210, so the gap
        /// becomes 140. The gap is never shrunk here.
        /// </summary>
        public void SetTicker(bool _Repeat, string _TickerText)
        {
            RepeatAtEnd = _Repeat;
            ScrollerText.text = _TickerText;

            // A finished non-repeating pass resumes scrolling when new text arrives.
            if (PassFinished)
            {
                PassFinished = false;
                ScrollActive = true;
            }

            // Adjust Gap Accordingly
            if (GapBetweenRepeats + ScrollerText.preferredHeight * 2 < MainPanelRect.sizeDelta.y)
                GapBetweenRepeats = MainPanelRect.sizeDelta.y - ScrollerText.preferredHeight * 2;

            Height = ScrollerText.preferredHeight;

            // The clone is shown only when repeating; while hidden it still moves but is not
            // drawn.
            CloneTextRect.gameObject.SetActive( RepeatAtEnd );
        }
    }
}
