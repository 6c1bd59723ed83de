/*
 * Lays out three side-by-side tracks of campaign elements inside MainCanvas. Widths are split from
 * the percentages in the settings, and each element in a track is stacked vertically to get that
 * track's height, which then sizes its scroll content. Tracks 1 and 2 can be linked. While linked,
 * track 2's ScrollRect is disabled, its vertical position is copied from track 1 on every scroll,
 * and both contents take the tallest track's height. RefreshConnectedMode re-runs widths and then
 * heights and restores or resets scroll positions. SwitchConnectedMode and OverrideConnectedMode
 * change the link flag and then call it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {
    public class CS_CampaignPlayerSizer : MonoBehaviour {
        [SerializeField] RectTransform MainCanvas = default;

        [SerializeField] private RectTransform Track1Root = default;
        [SerializeField] private RectTransform Track2Root = default;
        [SerializeField] internal RectTransform Track3Root = default;
        [SerializeField] private RectTransform Scroller1 = default;
        [SerializeField] private RectTransform Scroller2 = default;
        [SerializeField] private RectTransform Scroller3 = default;
        [SerializeField] private ScrollRect Track1ScrollRect = default;
        [SerializeField] private ScrollRect Track2ScrollRect = default;
        [SerializeField] private ScrollRect Track3ScrollRect = default;

        [SerializeField] private int DefaultMinSpacing = 10;

        /// <summary>
        /// Link flag read by the scroll listener and by the height pass, and it decides whether
        /// track 2's ScrollRect is enabled.
        /// </summary>
        private bool ConnectTrack1And2 = false;

        private void Start() {
            // Only track 1 drives the sync. Track 2 is never copied back to track 1.
            Track1ScrollRect.onValueChanged.AddListener((Vector2 x) => {
                SyncTrackScrollRects(Track1ScrollRect, Track2ScrollRect);
            });
        }

        private void SyncTrackScrollRects(ScrollRect _ScrollRectMaster, ScrollRect _ScrollRectToSync) {
            if(!ConnectTrack1And2) { return; }

            _ScrollRectToSync.verticalNormalizedPosition = _ScrollRectMaster.verticalNormalizedPosition;
        }

        public void SwitchConnectedMode(GameObject _LinkTrackButton) {
            ConnectTrack1And2 = !ConnectTrack1And2;

            // The link button turns green while linked and grey otherwise.
            _LinkTrackButton.GetComponent<Image>().color = ConnectTrack1And2 ? new Color(0.4745098f, 1f, 0.4745098f) : new Color(0.5098039f, 0.5098039f, 0.5098039f);

            // In designer mode the scroll positions are kept. Otherwise they go back to the top.
            RefreshConnectedMode(CS_CampaignPlayerController.DesignerMode);
        }

        public void OverrideConnectedMode(bool _OverrideConnectedMode) {
            ConnectTrack1And2 = _OverrideConnectedMode;

            // An override always resets all three tracks to the top.
            RefreshConnectedMode(false);
        }

        public void RefreshConnectedMode(bool _SavePosition = false) {
            // Positions are read before resizing, because changing the content heights moves the
            // normalized positions.
            float _T1 = Track1ScrollRect.verticalNormalizedPosition;
            float _T2 = Track2ScrollRect.verticalNormalizedPosition;
            float _T3 = Track3ScrollRect.verticalNormalizedPosition;

            // Each call passes the object's current activeSelf, so the active state stays as it
            // was.
            Track1Root.gameObject.SetActive(Track1Root.gameObject.activeSelf);
            Track2Root.gameObject.SetActive(Track2Root.gameObject.activeSelf);
            Track3Root.gameObject.SetActive(Track3Root.gameObject.activeSelf);

            // While linked, track 2 can't be scrolled by hand. It only follows track 1 through the
            // listener.
            Track2ScrollRect.enabled = !ConnectTrack1And2;

            ResizeCampaignDesignerTrackWidths();
            ResizeCampaignDesignerTrackHeights();

            // A vertical normalized position of 1 is the top of the content.
            Track1ScrollRect.verticalNormalizedPosition = _SavePosition ? _T1 : 1;
            Track2ScrollRect.verticalNormalizedPosition = _SavePosition ? _T2 : 1;
            Track3ScrollRect.verticalNormalizedPosition = _SavePosition ? _T3 : 1;

        }

        internal void ResizeCampaignDesignerTrackWidths() {
            float _Track1 = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track1Percentage;
            float _Track2 = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track2Percentage;
            float _Track3 = CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.Track3Percentage;

            float _T1Width = 0;
            float _T2Width = 0;
            float _T3Width = 0;

            // 60 units are kept as margins: tracks start at x 30, and track 3 ends 30 units from
            // the right edge.
            float _TrackWindowWidth = MainCanvas.rect.width - 60;

            Track1Root.gameObject.SetActive(true);
            // && binds tighter than ||. Track 2 is shown if it holds any element, or if designer
            // mode is on and its percentage is above 0. Otherwise track 1 takes 100 percent. Track
            // 2 is only ever activated here, never hidden.
            if(Track2Root.GetComponentInChildren<BC_CampaignPlayerElement>() != null || CS_CampaignPlayerController.DesignerMode == true && _Track2 > 0) {
                Track2Root.gameObject.SetActive(true);
            } else {
                _Track1 = 100;
            }

            // Track 1 was just activated, so this branch runs on every call.
            if(Track1Root.gameObject.activeSelf) {
                // Example: a canvas 1060 wide gives a window of 1000. At 60 percent, track 1 is
                // 600 wide at x 30, and at 40 percent track 2 is 400 wide at x 630.
                _T1Width = (_TrackWindowWidth / 100) * _Track1;
                Track1Root.sizeDelta = new Vector2(_T1Width, Track1Root.sizeDelta.y);

                Track1Root.anchoredPosition = new Vector3(30, Track1Root.anchoredPosition.y);
            }

            if(Track2Root.gameObject.activeSelf) {
                _T2Width = (_TrackWindowWidth / 100) * _Track2;
                Track2Root.sizeDelta = new Vector2(_T2Width, Track2Root.sizeDelta.y);

                if(Track1Root.gameObject.activeSelf) {
                    Track2Root.anchoredPosition = new Vector3(_T1Width + 30, Track2Root.anchoredPosition.y);
                } else {
                    Track2Root.anchoredPosition = new Vector3(30, Track2Root.anchoredPosition.y);
                }
            }


            // Track 3 is always sized and is right-aligned at window - width + 30, so 20 percent
            // puts 200 units at x 830. Percentages are used as given, and nothing here makes them
            // add up to 100.
            _T3Width = (_TrackWindowWidth / 100) * _Track3;
            Track3Root.sizeDelta = new Vector2(_T3Width, Track3Root.sizeDelta.y);

            Track3Root.anchoredPosition = new Vector3(_TrackWindowWidth - _T3Width + 30, Track3Root.anchoredPosition.y);
        }

        /// <summary>
        /// Heights from the last ResizeCampaignDesignerTrackHeights call.
        /// </summary>
        private float FullTrackSize = 0;
        private float Track1Size = 0;
        private float Track2Size = 0;
        private float Track3Size = 0;

        private void ResizeCampaignDesignerTrackHeights() {
            _GetTrackVerticalSizes(Track1Root.gameObject, true, out Track1Size);
            _GetTrackVerticalSizes(Track2Root.gameObject, true, out Track2Size);
            _GetTrackVerticalSizes(Track3Root.gameObject, true, out Track3Size);

            // Linked tracks 1 and 2 both use the tallest of the three so they scroll over the same
            // range. Track 3 always uses its own height.
            FullTrackSize = Mathf.Max(Track1Size, Track2Size, Track3Size);

            Scroller1.sizeDelta = new Vector2(0, ConnectTrack1And2 ? FullTrackSize : Track1Size);
            Scroller2.sizeDelta = new Vector2(0, ConnectTrack1And2 ? FullTrackSize : Track2Size);
            Scroller3.sizeDelta = new Vector2(0, Track3Size);
        }

        /// <summary>
        /// The out value is the sum of element heights plus DefaultMinSpacing for each element.
        /// With _ReOrder, each element is placed at the negative running total. For example,
        /// heights 100 and 50 with spacing 10 give y 0 and -110 and a total of 170.
        /// </summary>
        private void _GetTrackVerticalSizes(GameObject _Track, bool _ReOrder, out float _TotalWidth) {
            _TotalWidth = 0;
            float _OrderIncrement = 0;
            BC_CampaignPlayerElement[] _Elements = _Track.GetComponentsInChildren<BC_CampaignPlayerElement>();
            for(int i = 0; i < _Elements.Length; i++) {
                // Destroyed elements are skipped, so they take no space and don't push later
                // elements down.
                if(_Elements[i].IsDestroyed) { continue; }

                // SizeElement runs first so the height read next reflects the element's new
                // content.
                _Elements[i].SizeElement();
                _TotalWidth += _Elements[i].ElementRectTransform.rect.height + DefaultMinSpacing;

                if(_ReOrder) {
                    _Elements[i].ElementRectTransform.anchoredPosition = new Vector2(_Elements[i].ElementRectTransform.anchoredPosition.x, _OrderIncrement * -1);
                    _OrderIncrement += _Elements[i].ElementRectTransform.rect.height + DefaultMinSpacing;
                }
            }
        }
    }
}
