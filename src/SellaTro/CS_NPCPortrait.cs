/*
 * Runs one portrait card for a campaign NPC. It fills the card from the NPC's character data,
 * loads or replaces its image on disk, and handles the card's actions for reorder, delete, change,
 * duplicate, information and rotate. CampaignNPCData and NPCSelectionController are internal
 * fields that must be set before any of these methods run, because every path reads them. Image
 * work builds the NPC's file path from the current game set and campaign IDs. It then hands the
 * path to the selection controller to refresh the sprite. Each reorder swaps display order and
 * on-screen position with a neighbour card and then saves the campaign NPC data.
 */
using System.Collections;
using SellaTro.Utilities;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;

using TMPro;

using UnityEngine;

namespace SellaTro
{
    public class CS_NPCPortrait : BC_Portrait
    {
        [Header("NPC Portrait Specific")] [SerializeField]
        private TextMeshProUGUI NPCExperience = null;

        [SerializeField] private TextMeshProUGUI NPCStatus = null;

        /// <summary>
        /// Character record shown by this card; reorder methods change its DisplayOrder in place.
        /// </summary>
        internal Data.DS_CharacterSingleJSON.DS_CharacterData CampaignNPCData = null;
        /// <summary>
        /// Controller that performs removal, change, duplication, information and sprite refresh
        /// for this card.
        /// </summary>
        internal CS_NPCSelectionController NPCSelectionController = null;

        internal override void PopulatePortrait(Sprite _PortraitImage)
        {
            BottomTitle.text = CampaignNPCData.CharacterName;
            // With more than one class the title shows only "Multi-Class". With no classes it
            // shows only the subrace. Otherwise it uses ClassStats[0].
            if (CampaignNPCData.PersonalDetails.ClassStats.Count > 1)
                Title.text = $"{CampaignNPCData.PersonalDetails.SubRace} Multi-Class";
            else if (CampaignNPCData.PersonalDetails.ClassStats.Count == 0)
                Title.text = $"{CampaignNPCData.PersonalDetails.SubRace}";
            else
                Title.text =
                    $"{CampaignNPCData.PersonalDetails.SubRace} {CampaignNPCData.PersonalDetails.ClassStats[0].Name} L{CampaignNPCData.PersonalDetails.ClassStats[0].Level}";
            // The XP line uses a TextMeshPro rich-text colour tag.
            NPCExperience.text = $"<color=#FF5A00FF>XP: {CampaignNPCData.PersonalDetails.Experience}</color>";
            PortraitImage.sprite = _PortraitImage;

            // The status text comes from a shared static helper of the character sheet portrait,
            // given this NPC's data.
            CS_CharacterSheetPortrait.SetPortraitStatusStatic(NPCStatus, CampaignNPCData);

            // The base class is called after all NPC-specific text and the sprite are set.
            base.PopulatePortrait(_PortraitImage);
        }

        private void GetNPCPortrait()
        {
            // The path pattern is filled with the current game set and campaign IDs. Replacing
            // "npc_" with "img_" gives the full-size image file name for this character.
            string _image_path = string.Format(
                    CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + $"{CampaignNPCData.CharacterID}.png"
                    , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID
                    , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)
                .Replace("npc_", "img_");
            // If no image file exists, the current sprite is kept unchanged.
            if (CS_UtilitiesFileIO.FileExists(_image_path))
                PortraitImage.sprite = CS_UtilitiesImages.LoadImageFromFile(_image_path).ConvertToSprite();
        }

        protected override IEnumerator SelectPortrait()
        {
            // When the move-left button is shown, clicking the portrait asks what to do with the
            // image. Otherwise it opens the NPC sheet and waits for that coroutine. In the dialog
            // branch the coroutine ends at once, and the chosen button's callback does the work
            // later.
            if (MoveLeftButton.gameObject.activeSelf)
            {
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Do you want to change the image?");
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    StartCoroutine(DoFilePicking());
                });
                _ModelDetails.Button2Details = new EventButtonDetails("Remove Image", () => { 
                    // Passing null makes AssignNewImage delete the image files instead of saving a
                    // new one.
                    AssignNewImage(null);
                });
                _ModelDetails.Button3Details = new EventButtonDetails("No Way", () => { });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails);
            }
            else
                yield return CS_CampaignQuickControls.CampaignQuickControlsInstance.OpenNPCSheet(CampaignNPCData);
        }

        private IEnumerator DoFilePicking()
        {
            // Waits one fixed update, so the picker opens after the dialog callback has returned
            // rather than inside it.
            yield return new WaitForFixedUpdate();
            
            CS_UtilitiesFilePicking.FilePicker("Pick New NPC Portrait", (string _ImagePath) =>
            {
                AssignNewImage(_ImagePath);
            }, ""
                , CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        private void AssignNewImage(string _NewImage)
        {
            // The full image and the thumbnail share one base path and differ only in the prefix
            // that replaces "npc_": "img_" for the image and "imgtn_" for the thumbnail.
            string _image_path = string.Format(
                    CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + $"{CampaignNPCData.CharacterID}.png"
                    , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID
                    , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)
                .ReplaceIgnoreCase("npc_", "img_");
            string _thumb_path = string.Format(
                    CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_NPCS__ + $"{CampaignNPCData.CharacterID}.png"
                    ,CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID
                    , CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID)
                .ReplaceIgnoreCase("npc_", "imgtn_");

            // A null or empty path deletes the image, the thumbnail and the ".meta" file next to
            // each, where present. The controller is still asked to refresh the sprite from the
            // now-missing image path.
            if (string.IsNullOrEmpty(_NewImage))
            {
                if (CS_UtilitiesFileIO.FileExists(_image_path))
                    CS_UtilitiesFileIO.FileDelete(_image_path);
                if (CS_UtilitiesFileIO.FileExists(_image_path.Replace(".png", ".meta")))
                    CS_UtilitiesFileIO.FileDelete(_image_path.Replace(".png", ".meta"));
                    
                if (CS_UtilitiesFileIO.FileExists(_thumb_path))
                    CS_UtilitiesFileIO.FileDelete(_thumb_path);
                if (CS_UtilitiesFileIO.FileExists(_thumb_path.Replace(".png", ".meta")))
                    CS_UtilitiesFileIO.FileDelete(_thumb_path.Replace(".png", ".meta"));
                    
                StartCoroutine(NPCSelectionController.UpdatePortraitImage(_image_path, this,
                (Sprite x) => { PortraitImage.sprite = x; }));
            }
            else
            {
                // The full image's size is capped at the smaller of the card-size setting and the
                // global image limit. The thumbnail's cap is the smaller of the thumbnail setting
                // and 512.
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _image_path, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _thumb_path, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeThumb_Int, 512f));

                StartCoroutine(NPCSelectionController.UpdatePortraitImage(_image_path, this,
                    (Sprite x) => { PortraitImage.sprite = x; }));
            }
        }

        protected override void _MoveLeft()
        {
            // The first card has no previous card, so nothing moves.
            if (PreviousPortrait == null) return;

            // Display order values are swapped. For example, if this card is 3 and the previous
            // one is 2, this card becomes 2 and the previous one becomes 3.
            int _DisplayOrder = CampaignNPCData.DisplayOrder;
            CampaignNPCData.DisplayOrder = (PreviousPortrait as CS_NPCPortrait).CampaignNPCData.DisplayOrder;
            (PreviousPortrait as CS_NPCPortrait).CampaignNPCData.DisplayOrder = _DisplayOrder;

            // On-screen positions are swapped as well, so the layout matches the new order without
            // a rebuild.
            Vector2 pos = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = PreviousPortrait.PortraitRectTransform.anchoredPosition;
            PreviousPortrait.PortraitRectTransform.anchoredPosition = pos;

            base._MoveLeft();

            // The NPC data is saved and its lookup rebuilt after the base move, so the new order
            // persists.
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.RebuildLookup();
        }

        protected override void _MoveRight()
        {
            // The last card has no next card, so nothing moves. Otherwise this mirrors _MoveLeft
            // with the next card.
            if (NextPortrait == null) return;

            int _DisplayOrder = CampaignNPCData.DisplayOrder;
            CampaignNPCData.DisplayOrder = (NextPortrait as CS_NPCPortrait).CampaignNPCData.DisplayOrder;
            (NextPortrait as CS_NPCPortrait).CampaignNPCData.DisplayOrder = _DisplayOrder;

            Vector2 pos = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition = NextPortrait.PortraitRectTransform.anchoredPosition;
            NextPortrait.PortraitRectTransform.anchoredPosition = pos;

            base._MoveRight();

            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.CampaignNPCsData.CampaignNPCsAllJSON.RebuildLookup();
        }

        protected override void _Delete()
        {
            // Removal needs two confirmations in a row. Only the second "Yes Please" starts
            // RemoveNPC.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("",
                "Remove: " + CampaignNPCData.CharacterName + "?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                ModalPanelDetails _ModalPanelDetails2 = new ModalPanelDetails("",
                    "Are you sure you want to remove: " + CampaignNPCData.CharacterName + "?");
                _ModalPanelDetails2.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    StartCoroutine(NPCSelectionController.RemoveNPC(CampaignNPCData));
                });
                _ModalPanelDetails2.Button2Details = new EventButtonDetails("No Way", () => { });

                CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails2);
            });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("No Way", () => { });
            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        protected override void _Change()
        {
            StartCoroutine(NPCSelectionController.ChangeNPC(CampaignNPCData));
        }

        protected override void _Duplicate()
        {
            // One confirmation, then the controller adds a duplicate of this NPC's data.
            ModalPanelDetails _ModalPanelDetails = new ModalPanelDetails("", "Duplicate: " + CampaignNPCData.CharacterName + "?");
            _ModalPanelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                NPCSelectionController.AddNewDuplicateNPC(CampaignNPCData);
            });
            _ModalPanelDetails.Button2Details = new EventButtonDetails("No Way", () => { });
            CS_DialogModule.DialogController.AskQuestion(_ModalPanelDetails);
        }

        protected override void _Information()
        {
            NPCSelectionController.InformationNPC(CampaignNPCData);
        }
        
        protected override void _RotateImage(bool _RotateClockwise)
        {
            // After the base rotation, the portrait is reloaded from the NPC's image file if that
            // file exists.
            base._RotateImage(_RotateClockwise);
            GetNPCPortrait();
        }
    }
}
