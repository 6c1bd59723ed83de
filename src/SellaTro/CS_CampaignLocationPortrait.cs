/*
 * Shows one campaign location as a card in a scrolling list and handles the actions on that card:
 * open, reorder, change, duplicate, delete, view information and replace its image. The owning
 * controller supplies the location record and calls PopulatePortrait, which fills the texts and a
 * coloured status banner before handing off to the base portrait. When the move-left button is
 * visible, tapping the card offers to replace or remove its image. Otherwise, tapping either shows
 * story text in a scroller or loads the location's data and switches scene. Image edits write a
 * PNG at a path built from the game set, campaign, chapter and location IDs, then ask the
 * controller to reload the sprite. Reordering swaps DisplayOrder and on-screen position with a
 * neighbour card and saves the locations JSON.
 */
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using static SellaTro.CS_GlobalCollections;
using SellaTro.Data;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    // CS_CampaignLocationPortrait
    /// <summary>
    /// <para>Handles Campaign Locations (map locations) in the campaign selection.</para>
    /// <para>Includes things like moving, editing, deleting the entry.</para>
    /// </summary>
    public class CS_CampaignLocationPortrait : BC_Portrait
    {
        #region Properties
        /// <summary>
        /// Location record this card shows. PopulatePortrait, the move handlers and the image-path
        /// builders all read it, so it must be assigned before any of them run. The move handlers
        /// write DisplayOrder straight into this object.
        /// </summary>
        internal DS_CampaignLocationsJSON.DS_CampaignLocationData CampaignLocationData = null;
        /// <summary>
        /// Owning controller, which handles delete, duplicate, change, information and image
        /// reloading for this card.
        /// </summary>
        internal CS_CampaignLocationSelectionController CampaignLocationSelectionController = null;
        /// <summary>
        /// Set only by the two-argument PopulatePortrait. SelectPortrait reads its horizontal
        /// position before leaving the scene.
        /// </summary>
        ScrollRect ScrollableArea = null;
        #endregion

        #region Public Functions
        /// <summary>
        /// Portrait population by BC_Portrait
        /// </summary>
        internal override void PopulatePortrait(Sprite _PortraitImage)
        {
            // Only mission or quest cards show the campaign-wide QuestMissionTitle; every other
            // card type gets an empty bottom title.
            if (CampaignLocationData.CardType == ENUM_CampaignCardTypes.MissionOrQuest)
                BottomTitle.text = CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuestMissionTitle;
            else
                BottomTitle.text = "";
            Title.text = CampaignLocationData.Name;
            Description.text = CampaignLocationData.SubTitle;
            PortraitImage.sprite = _PortraitImage;
            // Each status except Ready puts a sized, coloured banner in front of the subtitle. If
            // the subtitle is empty, only the banner is shown. For example, Active with subtitle
            // "North Gate" becomes the green ACTIVE banner, two line breaks, then "North Gate".
            switch (CampaignLocationData.Status)
            {
                case ENUM_CampaignStatus.InDevelopment:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=yellow>IN DEVELOPMENT</color></size>" : "<size=20><color=yellow>IN DEVELOPMENT</color></size><br><br>" + Description.text;
                    break;
                case ENUM_CampaignStatus.NotReady:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=red>NOT READY</color></size>" : "<size=20><color=red>NOT READY</color></size><br><br>" + Description.text;
                    break;
                case ENUM_CampaignStatus.Ready:
                    break;
                case ENUM_CampaignStatus.Active:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=green>ACTIVE</color></size>" : "<size=20><color=green>ACTIVE</color></size><br><br>" + Description.text;
                    break;
                case ENUM_CampaignStatus.Completed:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>COMPLETED</color></size>" : "<size=20><color=grey>COMPLETED</color></size><br><br>" + Description.text;
                    break;
                case ENUM_CampaignStatus.Archived:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>ARCHIVED</color></size>" : "<size=20><color=grey>ARCHIVED</color></size><br><br>" + Description.text;
                    break;
            }
            // The base population runs only after the title, description and sprite have been set
            // here.
            base.PopulatePortrait(_PortraitImage);
        }
        /// <summary>
        /// Overload for cards inside a scroll view. It stores the scroll area first, then populates
        /// the card.
        /// </summary>
        internal void PopulatePortrait(Sprite _PortraitImage, ScrollRect _ScrollableArea)
        {
            ScrollableArea = _ScrollableArea;
            PopulatePortrait(_PortraitImage);
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Rebuilds the location's image path and replaces the sprite only if that PNG exists;
        /// otherwise the current sprite stays. The constant's format placeholders take the current
        /// game set ID and campaign ID. For example, chapter 3, location 7 appends
        /// "chap_3_loc_7.png" to that folder.
        /// </summary>
        void GetCampaignLocationPortrait()
        {
            string _CampaignLocationImage = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + CampaignLocationData.ChapterID.ToString() + "_loc_" + CampaignLocationData.LocationID.ToString() + ".png"
                                        , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID
                                        , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);
            if (CS_UtilitiesFileIO.FileExists(_CampaignLocationImage)) PortraitImage.sprite = CS_Texture2DExtensions.ConvertToSprite(CS_UtilitiesImages.LoadImageFromFile(_CampaignLocationImage));
        }
        protected override IEnumerator SelectPortrait()
        {
            // The visible move-left button is the sign that editing controls are showing, so a tap
            // edits the image instead of opening the location.
            if (MoveLeftButton.gameObject.activeSelf)
            {
                // Three choices: pick a new file, remove the current image, or cancel, which does
                // nothing.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Do you want to change the image?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => {
                    StartCoroutine(DoFilePicking());
                });
                _ModelDetails.Button2Details = new EventButtonDetails("Remove Image", () =>
                {
                    AssignNewImage(null);
                });
                _ModelDetails.Button3Details = new EventButtonDetails("No Way", () => {
                });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            }
            else
            {
                // SimpleStoryText cards only show their name and description in a scroller. They
                // stay in this scene and load no location data.
                if (CampaignLocationData.CardType == ENUM_CampaignCardTypes.SimpleStoryText)
                {
                    CS_DialogModule.DialogController.DisplayInformationScroller(string.Format("<align=\"center\"><b><u>{0}</u></b></align>\n\n{1}", CampaignLocationData.Name, CampaignLocationData.Description), 0f);
                    yield break;
                }
                // The list's scroll position is saved into the game state before the scene
                // changes.
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignLocationScrollPos = ScrollableArea.horizontalNormalizedPosition;
                // The spinner stays up while LoadCampaignLocationData runs. Yielding on it means
                // the scene is chosen only after loading finishes.
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("", false);
                yield return CS_GlobalData.GlobalDataInstance.LoadCampaignLocationData(CampaignLocationData.LocationID);
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();
                // CurrentCampaignAreaMapMode chooses between the map-based and the list-based area
                // selection scene.
                if (CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaMapMode)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaMapSelect", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignAreaSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            }
        }
        IEnumerator DoFilePicking()
        {
            // Waits one fixed update so the picker opens after the dialog button's callback has
            // returned.
            yield return new WaitForFixedUpdate();
            CS_UtilitiesFilePicking.FilePicker("Pick New Location Portrait", (_ImagePath) =>
            {
                AssignNewImage(_ImagePath);
            }, "", ENUM_FilePickerType.Images);
        }
        /// <summary>
        /// A null or empty path means remove: delete the PNG and its matching .meta file. Any other
        /// path is saved as a resized copy at the location's fixed PNG path. Both branches then ask
        /// the controller to reload the image and take the sprite it returns.
        /// </summary>
        void AssignNewImage(string _NewImage)
        {
            string _CampaignLocationImage = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + CampaignLocationData.ChapterID.ToString() + "_loc_" + CampaignLocationData.LocationID.ToString() + ".png"
                                        , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID
                                        , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID
                                    );
            // Both branches rebuild the same path the same way GetCampaignLocationPortrait does,
            // so the file written or deleted here is the one that method loads.
            if (string.IsNullOrEmpty(_NewImage))
            {
                if (CS_UtilitiesFileIO.FileExists(_CampaignLocationImage)) CS_UtilitiesFileIO.FileDelete(_CampaignLocationImage);
                if (CS_UtilitiesFileIO.FileExists(_CampaignLocationImage.Replace(".png", ".meta"))) CS_UtilitiesFileIO.FileDelete(_CampaignLocationImage.Replace(".png", ".meta"));
                // The reload runs even when no file is left, and the sprite passed back replaces
                // the current one.
                StartCoroutine(CampaignLocationSelectionController.UpdatePortraitImage(_CampaignLocationImage, this, (x) =>
                {
                    PortraitImage.sprite = x;
                }));
            }
            else
            {
                // The target folder is created first because the save writes directly into it.
                if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_CampaignLocationImage))) CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(_CampaignLocationImage));
                // The size limit is the smaller of the user setting and the global constant. For
                // example, a setting of 2048 with a constant of 1024 gives 1024.
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _CampaignLocationImage, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
                StartCoroutine(CampaignLocationSelectionController.UpdatePortraitImage(_CampaignLocationImage, this, (x) =>
                {
                    PortraitImage.sprite = x;
                }));
            }
        }
        /// <summary>
        /// Does nothing at the left end of the list. Otherwise it swaps DisplayOrder and anchored
        /// position with the previous card, runs the base move, then saves. For example, orders 4
        /// and 3 become 3 and 4.
        /// </summary>
        protected override void _MoveLeft()
        {
            if (PreviousPortrait == null) return;

            var x = CampaignLocationData.DisplayOrder;
            CampaignLocationData.DisplayOrder = (PreviousPortrait as CS_CampaignLocationPortrait).CampaignLocationData.DisplayOrder;
            (PreviousPortrait as CS_CampaignLocationPortrait).CampaignLocationData.DisplayOrder = x;

            Vector2 vecX = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = PreviousPortrait.PortraitRectTransform.anchoredPosition;
            PreviousPortrait.PortraitRectTransform.anchoredPosition = vecX;

            base._MoveLeft();

            // The JSON is saved first, then its lookup is rebuilt so lookups follow the swapped
            // DisplayOrder values.
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.RebuildLookup();
        }
        /// <summary>
        /// Mirror of _MoveLeft that swaps with the next card, and does nothing at the right end of
        /// the list.
        /// </summary>
        protected override void _MoveRight()
        {
            if (NextPortrait == null) return;

            var x = CampaignLocationData.DisplayOrder;
            CampaignLocationData.DisplayOrder = (NextPortrait as CS_CampaignLocationPortrait).CampaignLocationData.DisplayOrder;
            (NextPortrait as CS_CampaignLocationPortrait).CampaignLocationData.DisplayOrder = x;

            Vector2 vecX = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = NextPortrait.PortraitRectTransform.anchoredPosition;
            NextPortrait.PortraitRectTransform.anchoredPosition = vecX;

            base._MoveRight();

            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignLocationsData.CampaignLocationsJSON.RebuildLookup();
        }
        /// <summary>
        /// The controller removes the location only after two separate confirmations; answering "No
        /// Way" to either dialog does nothing.
        /// </summary>
        protected override void _Delete()
        {
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove: " + CampaignLocationData.Name + "?");
            _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => {
                ModalPanelDetails _ConfirmDetails = new ModalPanelDetails("", "Are you sure you want to remove: " + CampaignLocationData.Name + "?");
                _ConfirmDetails.Button1Details = new EventButtonDetails("Yes Please", () => {
                    CampaignLocationSelectionController.RemoveCampaignLocation(CampaignLocationData);
                });
                _ConfirmDetails.Button2Details = new EventButtonDetails("No Way", () => {
                });
                CS_DialogModule.DialogController.AskQuestion(_ConfirmDetails, true);
            });
            _ModelDetails.Button2Details = new EventButtonDetails("No Way", () => {
            });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }
        /// <summary>
        /// Editing is handed to the controller with this card's record.
        /// </summary>
        protected override void _Change()
        {
            CampaignLocationSelectionController.ChangeCampaignLocation(CampaignLocationData);
        }
        /// <summary>
        /// Duplication needs one confirmation before the controller copies the record.
        /// </summary>
        protected override void _Duplicate()
        {
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Duplicate: " + CampaignLocationData.Name + "?");
            _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => {
                CampaignLocationSelectionController.DuplicateCampaignLocation(CampaignLocationData);
            });
            _ModelDetails.Button2Details = new EventButtonDetails("No Way", () => {
            });
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }
        protected override void _Information()
        {
            CampaignLocationSelectionController.InformationCampaignLocation(CampaignLocationData);
        }
        /// <summary>
        /// After the base rotation, the image is reloaded from the saved PNG if it exists; if there
        /// is none, the base result stays.
        /// </summary>
        protected override void _RotateImage(bool _RotateClockwise)
        {
            base._RotateImage(_RotateClockwise);
            GetCampaignLocationPortrait();
        }
        #endregion
    }
}
