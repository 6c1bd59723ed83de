/*
 * Scrolls a TextMeshPro text leftward across a spectator panel, with a runtime clone so it repeats
 * continuously. Awake creates the clone and caches the rects; Start sets the text, Width and
 * starting positions. Each Update moves the leftmost copy and keeps the other Width plus
 * GapBetweenRepeats to its right, wrapping a copy once it has moved a full Width past zero.
 */
using UnityEngine;
using TMPro;

namespace SellaTro.Spectator
{
    public class CS_SpectatorTicker : BC_SpectatorPanel
    {
        [Header("Spectator Ticker Specific")]

        [Tooltip("This is the main Text Mesh Pro Text Object")]
        [SerializeField] private TextMeshProUGUI TickerText = null;

        [Tooltip("Turns on the Ticker Scroller")]
        [SerializeField] private bool ScrollActive = true;

        [Tooltip("Speed of the Ticker Scroller (Default is 50)")]
        [SerializeField] private float Speed = 50;

        [Tooltip("This is the gap between repeats (Default is 50)")]
        [SerializeField] private float GapBetweenRepeats = 50;

        [Tooltip("Do you want to start in position or off of the screen so it scrolls on?")]
        [SerializeField] private bool StartOffScreen = true;

        private TextMeshProUGUI CloneTickerText = null;
        private RectTransform TextRect = null;
        private RectTransform CloneTextRect = null;
        private RectTransform MainPanelRect = null;
        /// <summary>
        /// Preferred width of the text, set in Start and refreshed whenever its properties change.
        /// </summary>
        private float Width;

        void Awake()
        {
            CloneTickerText = Instantiate(TickerText);

            TextRect = TickerText.GetComponent < RectTransform >();
            CloneTextRect = CloneTickerText.GetComponent<RectTransform>();

            MainPanelRect = this.transform as RectTransform;
        }

        private void Start()
        {
            SetTicker(TickerText.text);
            // SetTicker does not update Width, so it is read here before positions are computed.
            Width = TickerText.preferredWidth;

            if (StartOffScreen)
                TextRect.anchoredPosition = new Vector2(TextRect.parent.GetComponent<RectTransform>().rect.width, 0);
            else
                TextRect.anchoredPosition = new Vector2(0, 0);
             
            // The clone joins the text's parent; world scale is kept on reparenting, so local
            // scale is reset to 1.
            CloneTextRect.SetParent(TextRect.parent);
            CloneTextRect.localScale = new Vector3 (1, 1, 1);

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

            // The copy further left leads; the other is rebuilt from it each frame.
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

            // Once the text's x drops below -Width it is placed right of the clone; with Width 200
            // that happens at x -201.
            if (TextRect.anchoredPosition.x < Width * -1)
            {
                TextRect.anchoredPosition = new Vector3(CloneTextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);

                // A clone still beyond the parent's width is pulled back to the right edge, so no
                // blank stretch crosses the panel.
                if (CloneTextRect.anchoredPosition.x > TextRect.parent.GetComponent<RectTransform>().rect.width)
                    CloneTextRect.anchoredPosition = new Vector3(TextRect.parent.GetComponent<RectTransform>().rect.width, 0, 0);
            }
            else if (CloneTextRect.anchoredPosition.x < Width * -1)
            {
                CloneTextRect.anchoredPosition = new Vector3(TextRect.anchoredPosition.x + Width + GapBetweenRepeats, 0, 0);

                if (TextRect.anchoredPosition.x > TextRect.parent.GetComponent<RectTransform>().rect.width)
                    TextRect.anchoredPosition = new Vector3(TextRect.parent.GetComponent<RectTransform>().rect.width, 0, 0);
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
        /// Widens GapBetweenRepeats until gap plus twice the text width reaches the panel's
        /// sizeDelta width: width 800, text 200, gap 50 gives 450, so the gap becomes 400. It never
        /// narrows here.
        /// </summary>
        public void SetTicker(string _TickerText)
        {
            TickerText.text = _TickerText;

            // Adjust Gap Accordingly
            if (GapBetweenRepeats + TickerText.preferredWidth * 2 < MainPanelRect.sizeDelta.x)
                GapBetweenRepeats = MainPanelRect.sizeDelta.x - TickerText.preferredWidth * 2;
        }
    }
}
