/*
 * Slides a legend panel in and out and remembers across instances whether it was open. Awake hides
 * the panel, and Start sizes it to the canvas and wires both buttons to ToggleDetailPanel.
 * ResizeScroller fits the scroll content to the legend text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_MapLegend : MonoBehaviour
    {
        [SerializeField]
        private RectTransform MainCanvas = null;
        [SerializeField]
        private RectTransform DetailPanel = null;
        /// <summary>
        /// Its height is set from the text's preferred height in ResizeScroller.
        /// </summary>
        [SerializeField]
        private RectTransform ItemsRectTransform = null; // The "height" and width sets the right position for the scroller start and maximum

        [SerializeField]
        internal Button OpenLegendButton = null;
        [SerializeField]
        private Button DetailPanelButton = null;

        /// <summary>
        /// Static, so its value is shared by every legend and carries over to a new one; Start
        /// reopens the panel with zero transition time when it was showing.
        /// </summary>
        private static bool IsShowing = false;

        [Space]
        public TextMeshProUGUI Items;


        private void Awake()
        {
            DetailPanel.gameObject.SetActive(false);
        }


        private void Start()
        {
            // The panel height is the canvas height less 150, e.g. 1080 gives 930, and the panel
            // is then raised by 25.
            DetailPanel.sizeDelta = new Vector2(
                x: DetailPanel.sizeDelta.x,
                y: MainCanvas.rect.height - 150);
            DetailPanel.localPosition = new Vector3(DetailPanel.localPosition.x, DetailPanel.localPosition.y + 25, DetailPanel.localPosition.z);

            OpenLegendButton.onClick.AddListener(() =>
            {
                ToggleDetailPanel();
            });
            DetailPanelButton.onClick.AddListener(() =>
            {
                ToggleDetailPanel();
            });

            // keep us as we are
            if (IsShowing)
                ToggleDetailPanel(0);
        }

        private void ToggleDetailPanel(float _TransitionTime = 1)
        {
            // Hiding slides the panel to x 235 and deactivates it when the tween ends; showing
            // activates it first so the slide is visible, then moves it to x 0.
            if (DetailPanel.gameObject.activeSelf)
            {
                LeanTween
                    .moveX(DetailPanel, 235, _TransitionTime)
                    .setOnComplete(DoDetailPanelToggle)
                    .setOnCompleteParam(false)
                    .setEaseInOutCubic();
                IsShowing = false;
            }
            else
            {
                DetailPanel.gameObject.SetActive(true);
                LeanTween
                    .moveX(DetailPanel, 0, _TransitionTime)
                    .setEaseInOutCubic();
                IsShowing = true;
            }
        }

        internal void CloseDetailPanel()
        {
            if (DetailPanel.gameObject.activeSelf)
            {
                LeanTween
                    .moveX(DetailPanel, 235, 1)
                    .setOnComplete(DoDetailPanelToggle)
                    .setOnCompleteParam(false)
                    .setEaseInOutCubic();
                IsShowing = false;
            }
        }

        /// <summary>
        /// Applies the completion parameter to SetActive; both callers pass false, so the panel
        /// ends inactive.
        /// </summary>
        private void DoDetailPanelToggle(object _HideOnComplete)
        {
            DetailPanel.gameObject.SetActive((bool)_HideOnComplete);
        }

        public void ResizeScroller()
        {
            // Matches the content height to the text so the scroll range covers the whole legend.
            ItemsRectTransform.sizeDelta = new Vector2(ItemsRectTransform.sizeDelta.x, Items.preferredHeight);
        }
    }
}
