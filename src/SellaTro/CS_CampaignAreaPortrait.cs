/*
 * Drives one campaign-area card in a horizontally scrolling selection list. PopulatePortrait fills
 * the title and the subtitle, with a status banner put in front, and keeps a reference to the
 * scroll view. Selecting the card does one of three things. When the move-left button is active,
 * it offers to change or remove the portrait image. For a story-text card, it shows the text in a
 * scroller. Otherwise it saves the scroll position, loads the area data behind a busy spinner and
 * switches to the campaign player scene. Reordering swaps DisplayOrder and on-screen position with
 * a neighbour, then saves the areas JSON. Other edits go through the selection controller.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;
using SellaTro.Utilities;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;
using SellaTro.Utilities.FilePickingUtils;

namespace SellaTro
{
    /*========================================================================================================================================*/
    public class CS_CampaignAreaPortrait : BC_Portrait
    {
        /// <summary>
        /// Must be set before PopulatePortrait. The texts, the portrait file path and every edit
        /// action read it.
        /// </summary>
        internal DS_CampaignAreasJSON.DS_CampaignAreaData CampaignAreaData = null;
        /// <summary>
        /// Receives the delete, duplicate, change and information requests, and reloads the
        /// portrait sprite after the image file is replaced or removed.
        /// </summary>
        internal CS_CampaignAreaSelectionController CampaignAreaSelectionController = null;

        /// <summary>
        /// Set only by the two-argument PopulatePortrait. It must have been supplied before a
        /// non-story card is opened, because SelectPortrait reads its horizontal position.
        /// </summary>
        private ScrollRect ScrollableArea = null;

        /*====================================================================================================================================*/
        internal override void PopulatePortrait(Sprite _PortraitImage)
        {
            //Split out MissionQuest information
            if (CampaignAreaData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.MissionOrQuest)
                BottomTitle.text = CS_GlobalData.GlobalDataInstance.CampaignSingleData.CampaignSingleJSON.QuestMissionTitle;
            else
                BottomTitle.text = "";

            // The description starts as the subtitle so that the status switch below can put a
            // banner in front of it.
            Title.text = CampaignAreaData.Name;
            Description.text = CampaignAreaData.SubTitle;
            PortraitImage.sprite = _PortraitImage;

            //Calculate the Campaign status
            switch (CampaignAreaData.Status)
            {
                // Each status except Ready puts a sized, coloured banner first. An empty subtitle
                // gives the banner alone. Otherwise the banner, two breaks and the subtitle follow
                // in that order, so an Active area with subtitle "Ruins" shows green ACTIVE,
                // <br><br>, Ruins.
                case CS_GlobalCollections.ENUM_CampaignStatus.InDevelopment:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=yellow>IN DEVELOPMENT</color></size>" : string.Format("<size=20><color=yellow>IN DEVELOPMENT</color></size><br><br>{0}", Description.text);
                    break;
                case CS_GlobalCollections.ENUM_CampaignStatus.NotReady: 
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=red>NOT READY</color></size>" : string.Format("<size=20><color=red>NOT READY</color></size><br><br>{0}", Description.text);
                    break;
                case CS_GlobalCollections.ENUM_CampaignStatus.Ready:
                    break;
                case CS_GlobalCollections.ENUM_CampaignStatus.Active:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=green>ACTIVE</color></size>" : string.Format("<size=20><color=green>ACTIVE</color></size><br><br>{0}", Description.text);
                    break;
                case CS_GlobalCollections.ENUM_CampaignStatus.Completed:
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>COMPLETED</color></size>" : string.Format("<size=20><color=grey>COMPLETED</color></size><br><br>{0}", Description.text);
                    break;
                case CS_GlobalCollections.ENUM_CampaignStatus.Archived: 
                    Description.text = string.IsNullOrEmpty(Description.text) ? "<size=20><color=grey>ARCHIVED</color></size>" : string.Format("<size=20><color=grey>ARCHIVED</color></size><br><br>{0}", Description.text);
                    break;
            }
            
            // The base portrait is populated only after all texts and the sprite above have been
            // set.
            base.PopulatePortrait(_PortraitImage);
        }
        /// <summary>
        /// Stores the scroll view first, so it is available when the card is later selected.
        /// </summary>
        internal void PopulatePortrait(Sprite _PortraitImage, ScrollRect _ScrollableArea)
        {
            ScrollableArea = _ScrollableArea;
            PopulatePortrait(_PortraitImage);
        }

        /*====================================================================================================================================*/
        private void GetCampaignAreaPortrait()
        {
            // The constant is a format string whose {0} and {1} take the game set ID and campaign
            // ID. The file name is appended before formatting, so chapter 2, location 5, area 7
            // gives "chap_2_loc_5_area_7.png". AssignNewImage builds the same path, and the two
            // must stay in step.
            string lFilePath = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + CampaignAreaData.ChapterID + "_loc_" + CampaignAreaData.LocationID + "_area_" + CampaignAreaData.AreaID + ".png",
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // The sprite is replaced only when the file exists. Otherwise the current sprite
            // stays.
            if (CS_UtilitiesFileIO.FileExists(lFilePath))
                this.PortraitImage.sprite = CS_Texture2DExtensions.ConvertToSprite(CS_UtilitiesImages.LoadImageFromFile(lFilePath));
        }
        /*====================================================================================================================================*/
        protected override IEnumerator SelectPortrait()
        {
            //Determine if this is a change screen
            if (MoveLeftButton.gameObject.activeSelf)
            {
                // Three choices: Yes starts the file-picking coroutine, Remove Image passes null
                // so AssignNewImage deletes the stored file, and No Way does nothing.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Do you want to change the image?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => StartCoroutine(DoFilePicking()));
                _ModelDetails.Button2Details = new EventButtonDetails("Remove Image", () => AssignNewImage(null));
                _ModelDetails.Button3Details = new EventButtonDetails("No Way", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            }
            else
            {
                //We only have text to show inside the engine
                if (CampaignAreaData.CardType == CS_GlobalCollections.ENUM_CampaignCardTypes.SimpleStoryText)
                    CS_DialogModule.DialogController.DisplayInformationScroller(string.Format("<align=\"center\"><b><u>{0}</u></b></align>\n\n{1}", CampaignAreaData.Name, CampaignAreaData.Description));
                else
                {
                    // The list's scroll position is written into the game-state data before the
                    // scene is left.
                    CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignAreaScrollPos = ScrollableArea.horizontalNormalizedPosition;

                    //Change scenes - get campaign data first
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("", false);
                    // The yield holds the scene change until the area data has loaded. The spinner
                    // is hidden and the player scene loaded only after that.
                    yield return CS_GlobalData.GlobalDataInstance.LoadCampaignAreaData(CampaignAreaData.AreaID);
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();

                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignPlayer", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast);
                }
            }
        }
        /// <summary>
        /// Waits one fixed update before opening the picker, so the picker is opened outside the
        /// dialog button's callback.
        /// </summary>
        private IEnumerator DoFilePicking()
        {
            yield return new WaitForFixedUpdate();
            CS_UtilitiesFilePicking.FilePicker("Pick New Area Portrait",
                (string _ImagePath) =>
                {
                    // A null or empty path from the picker goes down the removal branch of
                    // AssignNewImage, just like Remove Image.
                    AssignNewImage(_ImagePath);
                },
                "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }
        /*------------------------------------------------------------------------------------------------------------------------------------*/
        private void AssignNewImage(string _NewImage)
        {
            string lNewFile = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_PORTRAITS__ + "chap_" + CampaignAreaData.ChapterID + "_loc_" + CampaignAreaData.LocationID + "_area_" + CampaignAreaData.AreaID + ".png",
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // Null or empty means removal: the .png and its sibling .meta file (same path with
            // ".png" replaced) are deleted if present. The controller then reloads the sprite for
            // that path through the callback.
            if (string.IsNullOrEmpty(_NewImage))
            {
                if (CS_UtilitiesFileIO.FileExists(lNewFile)) CS_UtilitiesFileIO.FileDelete(lNewFile);
                if (CS_UtilitiesFileIO.FileExists(lNewFile.Replace(".png", ".meta"))) CS_UtilitiesFileIO.FileDelete(lNewFile.Replace(".png", ".meta"));

                StartCoroutine(CampaignAreaSelectionController.UpdatePortraitImage(lNewFile, this, (Sprite x) => { this.PortraitImage.sprite = x; }));
            }
            else
            {
                // The folder is created first so that the resized image can be written into it.
                if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(lNewFile)))
                    CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(lNewFile));

                // The size limit is the smaller of the settings' card maximum and the global
                // constant. For example, a setting of 2048 against a constant of 1024 resizes to
                // 1024.
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, lNewFile, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
                StartCoroutine(CampaignAreaSelectionController.UpdatePortraitImage(lNewFile, this, (Sprite x) => { this.PortraitImage.sprite = x; }));
            }
        }
        /*------------------------------------------------------------------------------------------------------------------------------------*/
        protected override void _MoveLeft()
        {
            // The first card has no previous neighbour, so moving left is a no-op.
            if (PreviousPortrait == null) return;

            // Swaps DisplayOrder with the previous card (3 and 2 become 2 and 3), then swaps
            // anchored positions so the screen matches the data. The neighbour must be a
            // CS_CampaignAreaPortrait, or the cast gives null. After the base move, the JSON is
            // saved and the lookup rebuilt so that it reflects the new order.
            int lDisplayOrder = CampaignAreaData.DisplayOrder;
            CampaignAreaData.DisplayOrder = (PreviousPortrait as CS_CampaignAreaPortrait).CampaignAreaData.DisplayOrder;
            (PreviousPortrait as CS_CampaignAreaPortrait).CampaignAreaData.DisplayOrder = lDisplayOrder;

            Vector2 lPortraitPos = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = PreviousPortrait.PortraitRectTransform.anchoredPosition;
            PreviousPortrait.PortraitRectTransform.anchoredPosition = lPortraitPos;

            base._MoveLeft();

            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();
        }
        /// <summary>
        /// Mirror of _MoveLeft toward the next card. It is a no-op at the end of the list and
        /// follows the same swap, save and rebuild order.
        /// </summary>
        protected override void _MoveRight()
        {
            if (NextPortrait == null) return;

            int lDisplayOrder = CampaignAreaData.DisplayOrder;
            CampaignAreaData.DisplayOrder = (NextPortrait as CS_CampaignAreaPortrait).CampaignAreaData.DisplayOrder;
            (NextPortrait as CS_CampaignAreaPortrait).CampaignAreaData.DisplayOrder = lDisplayOrder;

            Vector2 lPortraitPos = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = NextPortrait.PortraitRectTransform.anchoredPosition;
            NextPortrait.PortraitRectTransform.anchoredPosition = lPortraitPos;

            base._MoveRight();

            CS_GlobalData.GlobalDataInstance.CampaignAreasData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignAreasData.CampaignAreasJSON.RebuildLookup();
        }
        protected override void _Delete()
        {
            // Removal needs two confirmations. Only the second Yes passes the area data and this
            // card's GameObject to the controller.
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove: " + CampaignAreaData.Name + "?");
            _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _ModelDetails2 = new ModalPanelDetails("", "Are you sure you want to remove: " + CampaignAreaData.Name + "?");
                _ModelDetails2.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    CampaignAreaSelectionController.RemoveCampaignArea(CampaignAreaData, gameObject);
                });

                _ModelDetails2.Button2Details = new EventButtonDetails("No Way", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModelDetails2, true);
            });

            _ModelDetails.Button2Details = new EventButtonDetails("No Way", () => { });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }
        /// <summary>
        /// Changing the area's details is handed entirely to the controller.
        /// </summary>
        protected override void _Change()
        {
            CampaignAreaSelectionController.ChangeCampaignArea(CampaignAreaData);
        }
        protected override void _Duplicate()
        {
            // Duplication needs a single confirmation before the controller copies the area data.
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Duplicate: " + CampaignAreaData.Name + "?");
            _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () => CampaignAreaSelectionController.DuplicateCampaignArea(CampaignAreaData));
            _ModelDetails.Button2Details = new EventButtonDetails("No Way", () => { });

            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }
        /// <summary>
        /// The controller shows the information for this area.
        /// </summary>
        protected override void _Information()
        {
            CampaignAreaSelectionController.InformationCampaignArea(CampaignAreaData);
        }
        /*------------------------------------------------------------------------------------------------------------------------------------*/
        protected override void _RotateImage(bool _RotateClockwise)
        {
            // After the base rotation, the sprite is reloaded from the stored portrait file if one
            // exists. With no file, the sprite is left as the rotation left it.
            base._RotateImage(_RotateClockwise);
            GetCampaignAreaPortrait();
        }
        /*------------------------------------------------------------------------------------------------------------------------------------*/
    }
    /*========================================================================================================================================*/
}
