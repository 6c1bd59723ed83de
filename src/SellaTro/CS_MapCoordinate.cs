/*
 * Handles clicks on a marker on a chapter, location or area map. Callers set one controller field
 * and its matching data record, and PopulateMapItem stores the scroll view and adds the click
 * listener. A click checks the chapter controller first, then the location controller, then the
 * area controller, and runs the handler for the first one that is set. In designer mode a click
 * only selects the coordinate in the creator control panel. Otherwise the user is asked about
 * unsaved changes, story-text cards show their text, and any other card saves the map's scroll
 * position and zoom, loads the record and changes scene.
 */
using SellaTro.Data;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_MapCoordinate : MonoBehaviour
    {
        /// <summary>
        /// Only the record matching the controller that is set is read by the handlers.
        /// </summary>
        internal DS_CampaignChapterJSON.DS_CampaignChapterData CampaignChapterData = null;
        internal DS_CampaignLocationsJSON.DS_CampaignLocationData CampaignLocationData = null;
        internal DS_CampaignAreasJSON.DS_CampaignAreaData CampaignAreaData = null;
        [SerializeField] public RectTransform TextMeshRectTransform = null;
        [SerializeField] public TMPro.TextMeshProUGUI TextMesh = null;
        [SerializeField] public Button SelectButton = null;
        /// <summary>
        /// Used only to read the normalized scroll position when leaving the map.
        /// </summary>
        private ScrollRect ScrollableArea = null;
        internal CS_CampaignChapterMapController CampaignChapterMapController = null;
        internal CS_CampaignLocationMapController CampaignLocationMapController = null;
        internal CS_CampaignAreaMapController CampaignAreaMapController = null;

        /// <summary>
        /// The listener reads the controller fields at click time, so they may be set before or
        /// after this call.
        /// </summary>
        internal void PopulateMapItem(ScrollRect _ScrollableArea)
        {
            ScrollableArea = _ScrollableArea;

            SelectButton.onClick.AddListener(() =>
            {
                if (CampaignChapterMapController != null)
                {
                    StartCoroutine(SelectCampaignChapter());
                }
                else if (CampaignLocationMapController != null)
                {
                    StartCoroutine(SelectCampaignLocation());
                }
                else if (CampaignAreaMapController != null)
                {
                    StartCoroutine(SelectCampaignArea());
                }
            });
        }

        private IEnumerator SelectCampaignChapter()
        {
            if (!CampaignChapterMapController.DesignerMode)
            {
                // With unsaved edits, Cancel leaves everything unchanged. "No Thanks" clears
                // Dirty, and "Yes Please" saves the chapters JSON and then clears Dirty. Both then
                // restart this coroutine, which skips the prompt on the second pass.
                if (CampaignChapterMapController.CreatorControlPanel.Dirty)
                {
                    ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                    _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { CampaignChapterMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignChapter()); });
                    _ModelDetails.Button3Details = new EventButtonDetails("Yes Please", () => { CS_GlobalData.GlobalDataInstance.CampaignChaptersData.SaveJSON(); CampaignChapterMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignChapter()); });
                    CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                    yield break;
                }
                else
                {
                    // A simple story card shows its name as a centered, bold, underlined heading
                    // with the description below it. It does not change scene.
                    if (CampaignChapterData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText)
                    {
                        CS_DialogModule.DialogController.DisplayInformationScroller($"<align=\"center\"><b><u>{CampaignChapterData.Name}</u></b></align>\n\n{CampaignChapterData.Description}");
                        yield break;
                    }

                    // The scroll position is stored as normalized values from 0 to 1. The zoom is
                    // taken from the x scale of the marker's parent.
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollMapPos = new Vector2(ScrollableArea.horizontalNormalizedPosition, ScrollableArea.verticalNormalizedPosition);
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignChapterScrollZoom = transform.parent.transform.localScale.x;

                    // The chapter data finishes loading before the scene change starts.
                    yield return CS_GlobalData.GlobalDataInstance.LoadCampaignChapterData(CampaignChapterData.ChapterID);

                    // The map-mode flag chooses between the map view and the list selection scene
                    // for locations.
                    if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationMapMode)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    else
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignLocationSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    yield break;
                }
            }
            else
            {
                // Designer mode only selects the marker for editing; the prompt, story text and
                // scene change are skipped.
                CampaignChapterMapController.CreatorControlPanel.SelectMapCoordinate(CampaignChapterData.ChapterID);
                CS_DebugModule.Info($"Clicked Chapter {CampaignChapterData.ChapterID} : {CampaignChapterData.Name}");
            }
        }

        /// <summary>
        /// Same flow as SelectCampaignChapter, one level down: location data, the locations JSON
        /// and the location scroll and zoom fields.
        /// </summary>
        private IEnumerator SelectCampaignLocation()
        {
            if (!CampaignLocationMapController.DesignerMode)
            {
                if (CampaignLocationMapController.CreatorControlPanel.Dirty)
                {
                    ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                    _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { CampaignLocationMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignLocation()); });
                    _ModelDetails.Button3Details = new EventButtonDetails("Yes Please", () => { CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON(); CampaignLocationMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignLocation()); });
                    CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                    yield break;
                }
                else
                {
                    if (CampaignLocationData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText)
                    {
                        CS_DialogModule.DialogController.DisplayInformationScroller($"<align=\"center\"><b><u>{CampaignLocationData.Name}</u></b></align>\n\n{CampaignLocationData.Description}");
                        yield break;
                    }

                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollMapPos = new Vector2(ScrollableArea.horizontalNormalizedPosition, ScrollableArea.verticalNormalizedPosition);
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollZoom = transform.parent.transform.localScale.x;

                    yield return CS_GlobalData.GlobalDataInstance.LoadCampaignLocationData(CampaignLocationData.LocationID);

                    // The area map-mode flag chooses between the area map scene and the area
                    // selection list.
                    if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode)
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    else
                        CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    yield break;
                }
            }
            else
            {
                CampaignLocationMapController.CreatorControlPanel.SelectMapCoordinate(CampaignLocationData.LocationID);
                CS_DebugModule.Info($"Clicked Location {CampaignLocationData.LocationID} : {CampaignLocationData.Name}");
            }
        }

        /// <summary>
        /// Same flow again for areas, but a normal card opens the campaign player scene, with no
        /// map-mode choice.
        /// </summary>
        private IEnumerator SelectCampaignArea()
        {
            if (!CampaignAreaMapController.DesignerMode)
            {
                if (CampaignAreaMapController.CreatorControlPanel.Dirty)
                {
                    ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "You have made some changes. Do you want to save them?");
                    _ModelDetails.Button1Details = new EventButtonDetails("Cancel", () => { });
                    _ModelDetails.Button2Details = new EventButtonDetails("No Thanks", () => { CampaignAreaMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignArea()); });
                    // "Yes Please" saves the areas JSON before clearing Dirty and retrying.
                    _ModelDetails.Button3Details = new EventButtonDetails("Yes Please", () => { CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON(); CampaignAreaMapController.CreatorControlPanel.Dirty = false; StartCoroutine(SelectCampaignArea()); });
                    CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
                    yield break;
                }
                else
                {
                    if (CampaignAreaData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText)
                    {
                        CS_DialogModule.DialogController.DisplayInformationScroller($"<align=\"center\"><b><u>{CampaignAreaData.Name}</u></b></align>\n\n{CampaignAreaData.Description}");
                        yield break;
                    }

                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollMapPos = new Vector2(ScrollableArea.horizontalNormalizedPosition, ScrollableArea.verticalNormalizedPosition);
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollZoom = transform.parent.transform.localScale.x;

                    yield return CS_GlobalData.GlobalDataInstance.LoadCampaignAreaData(CampaignAreaData.AreaID);

                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                    yield break;
                }
            }
            else
            {
                // Designer mode selects the area by its ID in the control panel and logs the
                // click.
                CampaignAreaMapController.CreatorControlPanel.SelectMapCoordinate(CampaignAreaData.AreaID);
                CS_DebugModule.Info($"Clicked Area {CampaignAreaData.AreaID} : {CampaignAreaData.Name}");
            }
        }
    }
}
