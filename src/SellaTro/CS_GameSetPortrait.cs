/*
 * Drives one game-set card: its title, subtitle, portrait image and licence button, plus overrides
 * of BC_Portrait's move, delete, duplicate, change, information and rotate actions. When a licence
 * file exists, selecting the card first requires the licence to be accepted. After that, selection
 * either offers to change or remove the portrait image (when the move-left button is showing) or
 * loads the game set and switches scene by game mode. Portrait images live in gsimage.png under
 * the game set's folder, and changes to them go through the selection controller. Reordering swaps
 * display order and screen position with a neighbouring card, then saves GameSetsData.
 */
using static SellaTro.Data.DS_GameSetsJSON;
using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.ImageUtils;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    public class CS_GameSetPortrait : BC_Portrait
    {
        #region Variables
        [SerializeField]    internal Button                     ViewLicenceButton               = null;

        /// <summary>
        /// The card's game-set record; the licence and reorder code edit it and then save
        /// GameSetsData.
        /// </summary>
        internal DS_GameSetData                                 GameSetData                     = null;
        /// <summary>
        /// Controller that carries out the card's image refresh, removal, duplication, change and
        /// information actions.
        /// </summary>
        internal CS_GameSetSelectionController                  GameSetSelectionController      = null;
        #endregion

        #region Main Functions
        internal override void PopulatePortrait(Sprite _PortraitImage)
        {
            BottomTitle.text                    = string.Format("View Game Set License", GameSetData.BaseGameSetID);
            Title.text                          = GameSetData.Name;
            Description.text                    = GameSetData.SubTitle;

            PortraitImage.sprite                = _PortraitImage;

            base.PopulatePortrait(_PortraitImage);

            ViewLicenceButton.onClick.AddListener(delegate
            {
                _DisplayLicence();
            });

            // The licence button appears only when a licence file exists for the base game set ID,
            // so sets sharing a base ID share one licence file.
            ViewLicenceButton.gameObject.SetActive(CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_LICENSE__, GameSetData.BaseGameSetID)));
        }

        private void GetGameSetPortrait()
        {
            // The constant and "gsimage.png" are joined before formatting, so the game set ID
            // fills the folder part; when no file exists, the current sprite is left unchanged.
            string _PortraitFilename   = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", GameSetData.ID);
            if (CS_UtilitiesFileIO.FileExists(_PortraitFilename))
                PortraitImage.sprite    = CS_UtilitiesImages.LoadImageFromFile(_PortraitFilename).ConvertToSprite();
        }

        protected override IEnumerator SelectPortrait()
        {
            // An existing licence file must be accepted before anything else happens; when there
            // is no file, the check is skipped entirely.
            if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_LICENSE__, GameSetData.BaseGameSetID)) && !GameSetData.LicenceAccepted)
            {
                _DisplayLicence();
                CS_DialogModule.DialogController.DisplayInformationBox($"You must read and accept the \"{GameSetData.Name}\" Licence before continuing.");
                yield break;
            }

            // A visible move-left button selects the image-editing branch instead of opening the
            // game set.
            if (MoveLeftButton.gameObject.activeSelf)
            {
                ModalPanelDetails _ModelDetails             = new ModalPanelDetails("", "Do you want to change the image?");
                _ModelDetails.Button1Details                = new EventButtonDetails("Yes Please", delegate
                {
                    // Started as a coroutine, so the picker opens a fixed-update step later, after
                    // this dialog callback has returned.
                    StartCoroutine(DoFilePicking());
                });
                _ModelDetails.Button2Details                = new EventButtonDetails("Remove Image", delegate
                {
                    // Passing null takes AssignNewImage's removal branch.
                    AssignNewImage(null);
                });
                _ModelDetails.Button3Details                = new EventButtonDetails("No Way", delegate { });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            }
            else
            {
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("Loading Game Set", false);
                // Waits for the game set data to finish loading before hiding the rotator and
                // choosing a scene.
                yield return CS_GlobalData.GlobalDataInstance.LoadGameSetData(GameSetData.ID);
                CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();

                // GamesMaster mode goes to the games master menu; every other mode goes to
                // character selection.
                if (CS_GlobalControllers.GameMode == CS_GlobalCollections.ENUM_GameMode.GamesMaster)
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_GamesMasterMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                else
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CharacterSelection", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
            }
        }

        private IEnumerator DoFilePicking()
        {
            yield return new WaitForFixedUpdate();

            CS_UtilitiesFilePicking.FilePicker("Pick New Game Set Portrait", delegate (string _ImagePath)
            {
                AssignNewImage(_ImagePath);
            }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        private void AssignNewImage(string _NewImage)
        {
            // Both branches target this same gsimage.png path and then ask the controller to
            // refresh the sprite from it.
            string _PortraitPNG = string.Format(CS_GlobalConst.__JSON_GAMESET__ + "gsimage.png", GameSetData.ID);
            if (string.IsNullOrEmpty(_NewImage))
            {
                if (CS_UtilitiesFileIO.FileExists(_PortraitPNG))
                    CS_UtilitiesFileIO.FileDelete(_PortraitPNG);

                // Replace swaps ".png" for ".meta" to find the companion file, so gsimage.png
                // becomes gsimage.meta; it would also replace any other ".png" in the path.
                if (CS_UtilitiesFileIO.FileExists(_PortraitPNG.Replace(".png", ".meta")))
                    CS_UtilitiesFileIO.FileDelete(_PortraitPNG.Replace(".png", ".meta"));
                
                StartCoroutine(GameSetSelectionController.UpdatePortraitImage(_PortraitPNG, this, delegate (Sprite x)
                {
                    PortraitImage.sprite            = x;
                }, GameSetData));
            }
            else
            {
                // The saved image is capped by the smaller of the user setting and
                // __IMAGE_MAX_SIZE__; with a setting of 2048 and a constant of 1024, the cap is
                // 1024.
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _PortraitPNG, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));
                StartCoroutine(GameSetSelectionController.UpdatePortraitImage(_PortraitPNG, this, delegate (Sprite x)
                {
                    PortraitImage.sprite            = x;
                }, GameSetData));
            }
        }

        private void _DisplayLicence()
        {
            // An unaccepted licence offers Accept or No Thanks, and each choice stores the flag
            // and saves GameSetsData; an accepted licence is only shown, with a single OK button.
            if (!GameSetData.LicenceAccepted)
            {
                ModalPanelDetails _InformationPanelDetails      = new ModalPanelDetails($"{GameSetData.Name} License", "");
                _InformationPanelDetails.Button1Details         = new EventButtonDetails("Accept Licence", delegate
                {
                    GameSetData.LicenceAccepted                     = true;
                    CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
                });
                _InformationPanelDetails.Button2Details         = new EventButtonDetails("No Thanks", delegate
                {
                    GameSetData.LicenceAccepted                     = false;
                    CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
                });
                CS_DialogModule.DialogController.DisplayLicenceScroller(_InformationPanelDetails, string.Format(CS_GlobalConst.__JSON_GAMESET_LICENSE__, GameSetData.BaseGameSetID));
            }
            else
            {
                ModalPanelDetails _InformationPanelDetails      = new ModalPanelDetails($"{GameSetData.Name} License", "");
                _InformationPanelDetails.Button1Details         = new EventButtonDetails("OK", delegate { });
                CS_DialogModule.DialogController.DisplayLicenceScroller(_InformationPanelDetails, string.Format(CS_GlobalConst.__JSON_GAMESET_LICENSE__, GameSetData.BaseGameSetID));
            }
        }

        protected override void _MoveLeft()
        {
            // Does nothing at the left end. Otherwise the two cards swap DisplayOrder and screen
            // position, so if this card is 3 and the previous one is 2, this card becomes 2 and
            // the previous one becomes 3.
            if (PreviousPortrait == null) return;

            int _TempOrder                          = GameSetData.DisplayOrder;
            GameSetData.DisplayOrder                = (PreviousPortrait as CS_GameSetPortrait).GameSetData.DisplayOrder;
            (PreviousPortrait as CS_GameSetPortrait).GameSetData.DisplayOrder = _TempOrder;

            Vector2 _Hold                           = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition  = PreviousPortrait.PortraitRectTransform.anchoredPosition;
            PreviousPortrait.PortraitRectTransform.anchoredPosition = _Hold;

            // base._MoveLeft runs after the swap, and the new order is saved and the lookup
            // rebuilt last.
            base._MoveLeft();

            CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.RebuildLookup();
        }

        protected override void _MoveRight()
        {
            // Mirror of _MoveLeft using the next card; nothing happens at the right end.
            if (NextPortrait == null) return;

            int _TempOrder                          = GameSetData.DisplayOrder;
            GameSetData.DisplayOrder                = (NextPortrait as CS_GameSetPortrait).GameSetData.DisplayOrder;
            (NextPortrait as CS_GameSetPortrait).GameSetData.DisplayOrder = _TempOrder;

            Vector2 _Hold                           = PortraitRectTransform.anchoredPosition;
            PortraitRectTransform.anchoredPosition  = NextPortrait.PortraitRectTransform.anchoredPosition;
            NextPortrait.PortraitRectTransform.anchoredPosition = _Hold;

            base._MoveRight();

            CS_GlobalData.GlobalDataInstance.GameSetsData.SaveJSON();
            CS_GlobalData.GlobalDataInstance.GameSetsData.GameSetsJSON.RebuildLookup();
        }

        protected override void _Delete()
        {
            // Removal needs two confirmations; only the second "Yes Please" starts RemoveGameSet.
            ModalPanelDetails _EventPanelDetails                    = new ModalPanelDetails("", $"Remove: {GameSetData.Name}?");
            _EventPanelDetails.Button1Details                       = new EventButtonDetails("Yes Please", delegate
            {
                ModalPanelDetails _ModelDetails                     = new ModalPanelDetails("", $"Are you sure you want to remove: {GameSetData.Name}?");
                _ModelDetails.Button1Details                        = new EventButtonDetails("Yes Please", delegate
                {
                    StartCoroutine(GameSetSelectionController.RemoveGameSet(GameSetData));
                });
                _ModelDetails.Button2Details                        = new EventButtonDetails("No Way", delegate
                {

                });
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            });
            _EventPanelDetails.Button2Details                       = new EventButtonDetails("No Way", delegate
            {

            });
            CS_DialogModule.DialogController.AskQuestion(_EventPanelDetails, true);
        }

        protected override void _Change()
        {
            GameSetSelectionController.ChangeGameSet(GameSetData);
        }

        protected override void _Duplicate()
        {
            // Duplication needs a single confirmation before the controller adds the copy.
            ModalPanelDetails _EventPanelDetails                    = new ModalPanelDetails("", $"Duplicate: {GameSetData.Name}?");
            _EventPanelDetails.Button1Details                       = new EventButtonDetails("Yes Please", delegate
            {
                GameSetSelectionController.AddNewDuplicateGameSet(GameSetData);
            });
            _EventPanelDetails.Button2Details                       = new EventButtonDetails("No Way", delegate
            {

            });
            CS_DialogModule.DialogController.AskQuestion(_EventPanelDetails, true);
        }

        protected override void _Information()
        {
            GameSetSelectionController.InformationGameSet(GameSetData);
        }

        protected override void _RotateImage(bool _RotateClockwise)
        {
            // After the base rotation, the sprite is reloaded from gsimage.png when that file
            // exists, replacing whatever the base left on display.
            base._RotateImage(_RotateClockwise);
            GetGameSetPortrait();
        }
        #endregion
    }
}
