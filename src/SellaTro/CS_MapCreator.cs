/*
 * Edits where chapters, locations or areas sit on a campaign map. Every branch checks the chapter
 * controller, then the location controller, then the area controller, and uses the first one that
 * is set. GenerateAvailableMapPositions fills a dropdown from that controller's MapCoordinates,
 * with AvailableIDs holding the key behind each option index. Subscribes wires the dropdown, the
 * place button and the viewer button. While placement mode is on, map clicks reach
 * GetPointerPosition, which moves the selected coordinate, writes its new position into the
 * entry's data and sets Dirty.
 */
using SellaTro.Utilities.FileIO;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_MapCreator : MonoBehaviour
    {
        /// <summary>
        /// Its height sets the dropdown popup height.
        /// </summary>
        [SerializeField]
        private RectTransform
                    MainCanvas = null;
        [SerializeField]
        private CS_DropDownWithButton
                    AvailableAreasDropDown = null;
        [SerializeField]
        private TextMeshProUGUI
                    AreaDescription = null;
        /// <summary>
        /// Marker shown while placing and moved to each accepted click.
        /// </summary>
        [SerializeField]
        private GameObject
                    PlacementPoint = null;
        [SerializeField]
        private Button
                    CampaignAreaViewerButton = null;
        [SerializeField]
        private CS_CampaignChapterViewer
                    CampaignChapterViewer = null;
        [SerializeField]
        private CS_CampaignLocationViewer
                    CampaignLocationViewer = null;
        [SerializeField]
        private CS_CampaignAreaViewer
                    CampaignAreaViewer = null;

        /// <summary>
        /// If more than one controller is set, the chapter controller wins, then the location
        /// controller.
        /// </summary>
        internal CS_CampaignChapterMapController CampaignChapterMapController = null;
        internal CS_CampaignLocationMapController CampaignLocationMapController = null;
        internal CS_CampaignAreaMapController CampaignAreaMapController = null;

        /// <summary>
        /// Parallel to the dropdown options: AvailableIDs[i] is the MapCoordinates key for option
        /// i, and option 0 is "None" with ID 0. Both lists are rebuilt together.
        /// </summary>
        private List<uint> AvailableIDs = new List<uint>();
        private List<string> AvailableDisplayNames = new List<string>();
        /// <summary>
        /// True while clicks on the map reposition the selected coordinate.
        /// </summary>
        private bool PlacingMapCoordinate = false;

        /// <summary>
        /// Set to true after each placement; nothing in this class resets it.
        /// </summary>
        internal bool Dirty = false;

        /// <summary>
        /// Each call adds another listener to the dropdown and to both buttons.
        /// </summary>
        internal void Subscribes()
        {
            // safety feature!!!!
            PlacementMode(false);
            // The place button stays blocked until the dropdown has a real selection.
            AvailableAreasDropDown.DropDownFieldButton.interactable = false;

            GenerateAvailableMapPositions();

            // subscribe on value change
            AvailableAreasDropDown.DropDownField.onValueChanged.AddListener((int _) =>
            {
                PlacementMode(false);

                // Index 0 means no selection; a higher index maps through AvailableIDs to an entry
                // whose SubTitle becomes the description, with a fallback text when it is empty.
                if (AvailableAreasDropDown.DropDownField.value >= 1)
                {
                    if (CampaignChapterMapController != null)
                        AreaDescription.text = CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignChapterData.SubTitle;
                    else if (CampaignLocationMapController != null)
                        AreaDescription.text = CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignLocationData.SubTitle;
                    else if (CampaignAreaMapController != null)
                        AreaDescription.text = CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignAreaData.SubTitle;
                    if (string.IsNullOrEmpty(AreaDescription.text))
                        AreaDescription.text = "No description available";

                    // put button back on
                    AvailableAreasDropDown.DropDownFieldButton.interactable = true;
                }
                else
                {
                    AreaDescription.text = "Nothing Selected";

                    // block button
                    AvailableAreasDropDown.DropDownFieldButton.interactable = false;
                }
            });

            // subscribe on button
            AvailableAreasDropDown.DropDownFieldButton.onClick.AddListener(() =>
            {
                // Each press flips placement, so a second press leaves placement mode.
                PlacementMode(!PlacingMapCoordinate);
            });

            // subscribe on viewer opener
            CampaignAreaViewerButton.onClick.AddListener(() =>
            {
                // The viewer is picked by which viewer field is set, but its data is read from the
                // matching controller, so the assigned viewer and controller must be of the same
                // kind.
                if (AvailableAreasDropDown.DropDownField.value >= 1)
                {
                    if (CampaignChapterViewer != null)
                        CampaignChapterViewer.OpenViewer(
                            false,
                            CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignChapterData,
                            new UnityAction(() =>
                            {
                                // only update map if something happens
                                if (CampaignChapterMapController != null)
                                    StartCoroutine(CampaignChapterMapController.PopulateMapController(true, false, true));
                            }));
                    else if (CampaignLocationViewer != null)
                        CampaignLocationViewer.OpenViewer(
                            false,
                            CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignLocationData,
                            new UnityAction(() =>
                            {
                                // only update map if something happens
                                if (CampaignLocationMapController != null)
                                    StartCoroutine(CampaignLocationMapController.PopulateMapController(true, false, true));
                            }));
                    else if (CampaignAreaViewer != null)
                        CampaignAreaViewer.OpenViewer(
                            false,
                            CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignAreaData,
                            new UnityAction(() =>
                            {
                                // only update map if something happens
                                if (CampaignAreaMapController != null)
                                    StartCoroutine(CampaignAreaMapController.PopulateMapController(true, false, true));
                            }));
                }
            });
        }

        /// <summary>
        /// Scans AvailableIDs and selects the matching option; setting the value raises the
        /// value-changed listener when the index changes, which updates the description and the
        /// place button. An unknown ID leaves the selection as it was.
        /// </summary>
        internal void SelectMapCoordinate(uint AreaID)
        {
            for (int i = 0; i < AvailableIDs.Count; i++)
            {
                if (AreaID == AvailableIDs[i])
                {
                    AvailableAreasDropDown.DropDownField.value = i;
                    return;
                }
            }

        }

        /// <summary>
        /// While placing, every coordinate's select button is disabled, and turning placement off
        /// enables them again; with a real selection the description also gains or loses the mode
        /// label.
        /// </summary>
        internal void PlacementMode(bool _TurnOn)
        {
            PlacingMapCoordinate = _TurnOn;

            // move place holder
            PlacementPoint.SetActive(_TurnOn);

            // get out early
            if (AvailableAreasDropDown.DropDownField.value == 0)
            {
                // block or un block self even with "None" selected
                if (CampaignChapterMapController != null)
                    foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignChapterMapController.MapCoordinates)
                        MapCoord.Value.SelectButton.enabled = !_TurnOn;
                else if (CampaignLocationMapController != null)
                    foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignLocationMapController.MapCoordinates)
                        MapCoord.Value.SelectButton.enabled = !_TurnOn;
                else if (CampaignAreaMapController != null)
                    foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignAreaMapController.MapCoordinates)
                        MapCoord.Value.SelectButton.enabled = !_TurnOn;
                // With "None" selected only the buttons change, since there is no entry to read a
                // description from.
                return;
            }

            // Runs only with a real selection; the early return above handles the buttons when
            // "None" is selected.
            if (CampaignChapterMapController != null)
            {
                // block or un block self
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignChapterMapController.MapCoordinates)
                    MapCoord.Value.SelectButton.enabled = !_TurnOn;

                // The "<br>" is a TextMeshPro line break, so the mode label sits above the
                // subtitle.
                if (PlacingMapCoordinate)
                    AreaDescription.text = "PLACING CHAPTER MODE<br>" + CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignChapterData.SubTitle;
                else
                    AreaDescription.text = CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignChapterData.SubTitle;
            }
            else if (CampaignLocationMapController != null)
            {
                // block or un block self
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignLocationMapController.MapCoordinates)
                    MapCoord.Value.SelectButton.enabled = !_TurnOn;

                if (PlacingMapCoordinate)
                    AreaDescription.text = "PLACING LOCATION MODE<br>" + CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignLocationData.SubTitle;
                else
                    AreaDescription.text = CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignLocationData.SubTitle;
            }
            else if (CampaignAreaMapController != null)
            {
                // block or un block self
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignAreaMapController.MapCoordinates)
                    MapCoord.Value.SelectButton.enabled = !_TurnOn;

                if (PlacingMapCoordinate)
                    AreaDescription.text = "PLACING AREA MODE<br>" + CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignAreaData.SubTitle;
                else
                    AreaDescription.text = CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignAreaData.SubTitle;
            }

            // Only the non-placing text can be empty here, since the placing text always carries
            // its label.
            if (string.IsNullOrEmpty(AreaDescription.text))
                AreaDescription.text = "No description available";
        }

        /// <summary>
        /// Rebuilds the options from the assigned controller; with no controller set, only "None"
        /// remains.
        /// </summary>
        internal void GenerateAvailableMapPositions()
        {
            AvailableIDs.Clear();
            AvailableDisplayNames.Clear();

            AvailableAreasDropDown.DropDownText.text = "";
            AvailableAreasDropDown.DropDownField.ClearOptions();

            // This fixed first entry is why the rest of the class treats index 0 as no selection.
            AvailableIDs.Add(0);
            AvailableDisplayNames.Add("None");

            if (CampaignChapterMapController != null)
            {
                // Options follow the dictionary's enumeration order, each labelled "Name
                // (MapLabel)".
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignChapterMapController.MapCoordinates)
                {
                    AvailableIDs.Add(MapCoord.Key);

                    // no placed coordinate need to be put on the map so we could damn well choose it
                    AvailableDisplayNames.Add(string.Format("{0} ({1})", MapCoord.Value.CampaignChapterData.Name, MapCoord.Value.CampaignChapterData.MapLabel));
                }
            }
            else if (CampaignLocationMapController != null)
            {
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignLocationMapController.MapCoordinates)
                {
                    AvailableIDs.Add(MapCoord.Key);

                    // no placed coordinate need to be put on the map so we could damn well choose it
                    AvailableDisplayNames.Add(string.Format("{0} ({1})", MapCoord.Value.CampaignLocationData.Name, MapCoord.Value.CampaignLocationData.MapLabel));
                }
            }
            else if (CampaignAreaMapController != null)
            {
                foreach (KeyValuePair<uint, CS_MapCoordinate> MapCoord in CampaignAreaMapController.MapCoordinates)
                {
                    AvailableIDs.Add(MapCoord.Key);

                    // no placed coordinate need to be put on the map so we could damn well choose it
                    AvailableDisplayNames.Add(string.Format("{0} ({1})", MapCoord.Value.CampaignAreaData.Name, MapCoord.Value.CampaignAreaData.MapLabel));
                }
            }

            AvailableAreasDropDown.DropDownField.AddOptions(AvailableDisplayNames);
            AvailableAreasDropDown.SetUpControl();
            // The selection returns to "None" once the new options exist, so no stale index points
            // into the rebuilt lists.
            AvailableAreasDropDown.DropDownField.value = 0;
            // The popup is 150 shorter than the canvas: a height of 1080 gives 930.
            AvailableAreasDropDown.PopupHeight = Mathf.FloorToInt(MainCanvas.rect.height - 150);
            AvailableAreasDropDown.RefreshSizes();
        }

        internal void GetPointerPosition(PointerEventData eventData)
        {
            // Clicks are ignored unless placement is on and a real entry is selected.
            if (!PlacingMapCoordinate || AvailableAreasDropDown.DropDownField.value == 0)
                return;

            if (CampaignChapterMapController != null)
            {
                // Converts the click into the map image's local space using the press camera; if
                // the point cannot be mapped, nothing moves.
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(CampaignChapterMapController.ImageRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
                    return;

                // The marker keeps its own z, so only x and y follow the click.
                PlacementPoint.transform.localPosition = new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                // The stored coordinate is floored to integers, e.g. a local point of (-12.7,
                // 40.2) becomes (-13, 40), while the on-screen object below keeps the unrounded
                // position.
                CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignChapterData.CoordInfo =
                    new Vector2Int(Mathf.FloorToInt(localPoint.x), Mathf.FloorToInt(localPoint.y));
                CampaignChapterMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].gameObject.transform.localPosition =
                    new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                // Marks that at least one coordinate has moved.
                Dirty = true;
            }
            else if (CampaignLocationMapController != null)
            {
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(CampaignLocationMapController.ImageRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
                    return;

                PlacementPoint.transform.localPosition = new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignLocationData.CoordInfo =
                    new Vector2Int(Mathf.FloorToInt(localPoint.x), Mathf.FloorToInt(localPoint.y));
                CampaignLocationMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].gameObject.transform.localPosition =
                    new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                Dirty = true;
            }
            else if (CampaignAreaMapController != null)
            {
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(CampaignAreaMapController.ImageRectTransform, eventData.position, eventData.pressEventCamera, out Vector2 localPoint))
                    return;

                PlacementPoint.transform.localPosition = new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].CampaignAreaData.CoordInfo =
                    new Vector2Int(Mathf.FloorToInt(localPoint.x), Mathf.FloorToInt(localPoint.y));
                CampaignAreaMapController.MapCoordinates[AvailableIDs[AvailableAreasDropDown.DropDownField.value]].gameObject.transform.localPosition =
                    new Vector3(localPoint.x, localPoint.y, PlacementPoint.transform.localPosition.z);
                Dirty = true;
            }
        }
    }
}
