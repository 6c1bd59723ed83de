using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using SellaTro.Data;

using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.FilePickingUtils;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    /// <summary>
    /// Class used to control the portrait data, displaying portrait images
    /// and storing the portrait JSON data.
    /// </summary>
    public class CS_CampaignPortrait : BC_Portrait
    {
        #region All Variables and Properties

        /// <summary>
        /// Reference to the UI button the validates all the campaign files.
        /// </summary>
        [SerializeField]
        internal Button ValidateButton;

        /// <summary>
        /// Reference to the UI button that displays the campaign licence.
        /// </summary>
        [HeaderAttribute("Campaign Portrait Specific")]
        [SerializeField] internal Button ViewLicenceButton = null;

        /// <summary>
        /// Reference to the campaign Data.
        /// </summary>
        internal DS_CampaignsJSON.DS_CampaignData CampaignData = null;

        /// <summary>
        /// Reference to the campaign selection controller. Required to know which controller to call back
        /// too when a change has happened.
        /// </summary>
        internal CS_CampaignSelectionController CampaignSelectionController = null;

        #endregion
        #region All Non-Overidable Base Class Methods

        /// <summary>
        /// Populates the portrait with the specified image.
        /// </summary>
        internal override void PopulatePortrait(Sprite _PortraitImage)
        {
            // Set to the campaign data.
            BottomTitle.text = string.Format("View Campaign License", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetBaseID);
            // Title and subtitle come from CampaignData, so it must be set before this is called.
            Title.text = CampaignData.Name;
            Description.text = CampaignData.SubTitle;
            PortraitImage.sprite = _PortraitImage;
            // The base populate runs after the image is set, and receives the same sprite.
            base.PopulatePortrait(_PortraitImage);

            // Add the event onto the view licene button.
            ViewLicenceButton.onClick.AddListener(() =>
            {
                // AddListener is used without RemoveAllListeners, so each call to PopulatePortrait
                // adds one more handler to this button.
                _DisplayLicence();
            });

            // Add the event onto the validate button.
            ValidateButton.onClick.AddListener(() =>
            {
                // The validate callback is empty; the coroutine is started and its result is not
                // used here.
                StartCoroutine(CS_GlobalData.GlobalDataInstance.CampaignSingleData.ValidateAllCampaignFiles(CampaignData.CampaignID, () =>
                {
                }));
            });

            // Set the option buttons.
            ViewLicenceButton.gameObject.SetActive(CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID)));
        }

        /// <summary>
        /// Loads the campaign portrait image from its file if the file exists.
        /// </summary>
        private void GetCampaignPortrait()
        {
            // Set the local location.
            var _CampaignFile = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ + "cpimage.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID);
            // A missing image file leaves the current sprite as it is.
            if (CS_UtilitiesFileIO.FileExists(_CampaignFile))
            {
                // Set the image.
                PortraitImage.sprite = CS_UtilitiesImages.LoadImageFromFile(_CampaignFile).ConvertToSprite();
            }
        }

        /// <summary>
        /// This moves the portrait to the left by one space in the order list.
        /// </summary>
        protected override void _MoveLeft()
        {
            // Swap the order and portraits.
            if (PreviousPortrait == null)
                return;

            // Only the DisplayOrder values are swapped between the two campaigns; their list
            // positions are left as they are.
            int _Order = CampaignData.DisplayOrder;
            CampaignData.DisplayOrder = (PreviousPortrait as CS_CampaignPortrait).CampaignData.DisplayOrder;
            (PreviousPortrait as CS_CampaignPortrait).CampaignData.DisplayOrder = _Order;

            // Move the portraits.
            Vector2 _SwapSpot = PortraitRectTransform.anchoredPosition;
            // Anchored positions are swapped as well, so the cards move on screen without a layout
            // rebuild.
            PortraitRectTransform.anchoredPosition = PreviousPortrait.PortraitRectTransform.anchoredPosition;
            PreviousPortrait.PortraitRectTransform.anchoredPosition = _SwapSpot;

            // Call the base method
            base._MoveLeft();

            // Save the data.
            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            // The lookup is rebuilt after the save so lookups follow the new DisplayOrder values.
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.RebuildLookup();
        }

        /// <summary>
        /// This moves the portrait to the right by one space in the order list.
        /// </summary>
        protected override void _MoveRight()
        {
            // Swap the order and portraits.
            if (NextPortrait == null)
                return;

            // This mirrors _MoveLeft, using NextPortrait instead.
            int _Order = CampaignData.DisplayOrder;
            CampaignData.DisplayOrder = (NextPortrait as CS_CampaignPortrait).CampaignData.DisplayOrder;
            (NextPortrait as CS_CampaignPortrait).CampaignData.DisplayOrder = _Order;

            // Move the portraits.
            Vector2 _SwapSpot = PortraitRectTransform.anchoredPosition;
            // The positions are swapped the same way as in _MoveLeft.
            PortraitRectTransform.anchoredPosition = NextPortrait.PortraitRectTransform.anchoredPosition;
            NextPortrait.PortraitRectTransform.anchoredPosition = _SwapSpot;

            // Call the base method
            base._MoveRight();

            // Save the data.
            CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
            // As in _MoveLeft, the lookup is rebuilt after the save.
            CS_GlobalData.GlobalDataInstance.CampaignData.CampaignsJSON.RebuildLookup();
        }

        /// <summary>
        /// Called when the delete action has been clicked.
        /// </summary>
        protected override void _Delete()
        {
            // Are we trying to remove a package ?
            if(!string.IsNullOrEmpty(CampaignData.BundleID))
            {
                // A campaign with a BundleID cannot be deleted here; the user is pointed to the
                // bundle instead.
                CS_DialogModule.DialogController.DisplayInformationBox("This campaign was installed via a UGM Bundle, to remove it uninstall the bundle.", 0);
            }
            else
            {
                // Ask the question.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Remove: " + CampaignData.Name + "?");
                // Removal needs two confirmations; only the inner "Yes Please" starts
                // RemoveCampaign.
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    // Ask again.
                    ModalPanelDetails _ModelDetailsConfirmed = new ModalPanelDetails("", "Are you sure you want to remove: " + CampaignData.Name + "?");
                    // RemoveCampaign is a coroutine on the controller, started on this portrait.
                    _ModelDetailsConfirmed.Button1Details = new EventButtonDetails("Yes Please", () =>
                    {
                        StartCoroutine(CampaignSelectionController.RemoveCampaign(CampaignData));
                    });
                    // The "No Way" handlers are empty and simply close the dialog.
                    _ModelDetailsConfirmed.Button2Details = new EventButtonDetails("No Way", () =>
                    {

                    });
                    // The second question opens from inside the first one's callback.
                    CS_DialogModule.DialogController.AskQuestion(_ModelDetailsConfirmed, true);
                });
                // Declining the first question ends the flow with nothing removed.
                _ModelDetails.Button2Details = new EventButtonDetails("No Way", () =>
                {

                });
                // Nothing is removed until both questions are answered yes.
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            }
        }

        /// <summary>
        /// Called when the change action has been clicked.
        /// </summary>
        protected override void _Change()
        {
            // The change is handed to the selection controller along with this campaign's data.
            CampaignSelectionController.ChangeCampaign(CampaignData);
        }

        /// <summary>
        /// Called when the duplicate action has been clicked.
        /// </summary>
        protected override void _Duplicate()
        {
            // Ask the question.
            ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Duplicate: " + CampaignData.Name + "?");
            // Duplicating takes one confirmation; the copy itself is built by the controller.
            _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
            {
                CampaignSelectionController.AddNewDuplicateCampaign(CampaignData);
            });
            _ModelDetails.Button2Details = new EventButtonDetails("No Way", () =>
            {

            });
            // Nothing is duplicated unless "Yes Please" is chosen.
            CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
        }

        /// <summary>
        /// Called when the Information action has been clicked.
        /// </summary>
        protected override void _Information()
        {
            // Information is handed to the selection controller along with this campaign's data.
            CampaignSelectionController.InformationCampaign(CampaignData);
        }

        /// <summary>
        /// Rotates the portrait image displayed by 90 degrees.
        /// </summary>
        /// <param name="_RotateClockwise">If true the image rotates clockwise.</param>
        protected override void _RotateImage(bool _RotateClockwise)
        {
            // Perform the Rotate.
            base._RotateImage(_RotateClockwise);

            // Reload the portrait image.
            GetCampaignPortrait();
        }

        /// <summary>
        /// Validates the portrait when selected.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        protected override IEnumerator SelectPortrait()
        {
            // Do we have a licence yet?
            if (CS_UtilitiesFileIO.FileExists(string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID)) && CampaignData.LicenceAccepted == false)
            {
                // A licence file that has not been accepted blocks selecting the campaign; the
                // licence viewer opens first.
                _DisplayLicence();

                // Notify the user that they have to accept.
                CS_DialogModule.DialogController.DisplayInformationBox("You must read and accept the \"" + CampaignData.Name + "\" Licence before continuing.", 0);

                // Earlyout
                yield break;
            }

            // Do we want to change the control image.
            if (MoveLeftButton.gameObject.activeSelf)
            {
                // Edit Buttons display.
                ModalPanelDetails _ModelDetails = new ModalPanelDetails("", "Do you want to change the image?");
                // A visible move-left button is treated as edit mode, so selecting offers an image
                // change rather than starting the campaign.
                _ModelDetails.Button1Details = new EventButtonDetails("Yes Please", () =>
                {
                    StartCoroutine(DoFilePicking());
                });
                // "Remove Image" passes null, which deletes the portrait file and its meta file.
                _ModelDetails.Button2Details = new EventButtonDetails("Remove Image", () =>
                {
                    AssignNewImage(null);
                });
                // "No Way" closes the dialog and leaves the image as it is.
                _ModelDetails.Button3Details = new EventButtonDetails("No Way", () =>
                {

                });
                // In edit mode the question is the only thing selecting does.
                CS_DialogModule.DialogController.AskQuestion(_ModelDetails, true);
            }
            else
            {
                // We want to start the Campaign as a designer.
                bool _Continue = false;
                // The callback supplies both whether test characters were picked and that the
                // picker has finished.
                bool _CharactersSelected = false;
                // Outside edit mode, test players are added first; the campaign loads only if
                // characters were picked.
                yield return CS_GlobalNetworking.GlobalNetworkingInstance.AddCampaignDesignerTestPlayers(x =>
                {
                    // x reports whether the designer chose test characters.
                    _CharactersSelected = x;
                    // Setting _Continue releases the wait loop below.
                    _Continue = true;
                });
                // The callback may come after the yielded call ends, so the loop polls one frame
                // at a time until it fires.
                while (!_Continue)
                {
                    // One frame passes on each check.
                    yield return null;
                }

                // Check if the player asked to select a character.
                if (_CharactersSelected)
                {
                    // Lock the application
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.ShowBusyRotator("", false);

                    // Load the campaign data.
                    yield return CS_GlobalData.GlobalDataInstance.LoadCampaignData(CampaignData.CampaignID);

                    // Unlock the application.
                    CS_GlobalCanvas.GlobalCanvasInstance.OverlayAnimationsModule.HideBusyRotator();

                    // Start the Campaign.
                    CS_SceneLoader.SceneLoaderInstance.LoadScene("SC_CampaignMenu", CS_SceneLoader.LoaderType.FadeIn, CS_OverlayAnimationsModule.ENUM_FadeSpeed.Fast, true);
                }
            }
        }

        /// <summary>
        /// Attempts to pick a file and assign it to this item type.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        private IEnumerator DoFilePicking()
        {
            // This line of code allows the file picker to appear when clicking directly on the button.
            yield return new WaitForFixedUpdate();
            // The picked path is handed straight on to AssignNewImage.
            CS_UtilitiesFilePicking.FilePicker("Pick New Campaign Portrait", (_ImagePath) =>
            {
                // Each picked image replaces the single cpimage.png for this campaign.
                AssignNewImage(_ImagePath);
            }, "", CS_GlobalCollections.ENUM_FilePickerType.Images);
        }

        /// <summary>
        /// Assigns the new image.
        /// </summary>
        /// <param name="_NewImage">The new image.</param>
        private void AssignNewImage(string _NewImage)
        {
            // Assign the new image.
            var _CampaignImage = string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_FILES__ + "cpimage.png", CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID);
            // A null or empty path means the image is removed, not replaced.
            if (string.IsNullOrEmpty(_NewImage))
            {
                // Delete the existing file and recreate using the resized NEW file and reattempt to view the iMAGE.
                if (CS_UtilitiesFileIO.FileExists(_CampaignImage))
                    CS_UtilitiesFileIO.FileDelete(_CampaignImage);

                // Remove the meta if it exists to reset the drive.
                if (CS_UtilitiesFileIO.FileExists(_CampaignImage.Replace(".png", ".meta")))
                    CS_UtilitiesFileIO.FileDelete(_CampaignImage.Replace(".png", ".meta"));

                // Reload the portrait image.
                StartCoroutine(CampaignSelectionController.UpdatePortraitImage(_CampaignImage, this, (x) =>
                {
                    // Save the updated portrait and reset the card.
                    PortraitImage.sprite = x;

                }, CampaignData));
            }
            else
            {
                // Make sure the portrait folder exists.
                if (!CS_UtilitiesFileIO.DirectoryExists(CS_UtilitiesFileIO.FileGetFolderName(_CampaignImage)))
                    CS_UtilitiesFileIO.DirectoryCreate(CS_UtilitiesFileIO.FileGetFolderName(_CampaignImage));

                // Delete the existing file and recreate using the resized NEW file and reattempt to view the iMAGE.
                CS_UtilitiesImages.SaveAndResizeImageToFile(_NewImage, _CampaignImage, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeCard_Int, CS_GlobalConst.__IMAGE_MAX_SIZE__));

                // Reload the portrait image.
                StartCoroutine(CampaignSelectionController.UpdatePortraitImage(_CampaignImage, this, (x) =>
                {
                    // Save the updated portrait and reset the card.
                    PortraitImage.sprite = x;

                }, CampaignData));
            }
        }

        /// <summary>
        /// Displays the campaign licence and asks for accepted or rejected.
        /// </summary>
        private void _DisplayLicence()
        {
            // Do we have a licence yet?
            if (CampaignData.LicenceAccepted == false)
            {
                // Display the licence file.
                ModalPanelDetails _ModalDetails = new ModalPanelDetails(CampaignData.Name + " License", "");
                // The accept or decline choice is saved at once, whichever button is pressed.
                _ModalDetails.Button1Details = new EventButtonDetails("Accept Licence", () =>
                {
                    // Licence accepted.
                    CampaignData.LicenceAccepted = true;
                    // The campaign data is saved so the acceptance lasts beyond this session.
                    CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
                });
                // Declining saves false, so SelectPortrait keeps blocking the campaign.
                _ModalDetails.Button2Details = new EventButtonDetails("No Thanks", () =>
                {
                    // Licence not accepted.
                    CampaignData.LicenceAccepted = false;
                    // The declined state is saved in the same way as acceptance.
                    CS_GlobalData.GlobalDataInstance.CampaignData.SaveJSON();
                });
                // The licence text is read from the same path that SelectPortrait checks.
                CS_DialogModule.DialogController.DisplayLicenceScroller(_ModalDetails, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID));
            }
            else
            {
                // Licence already accepted.
                ModalPanelDetails _ModalDetails = new ModalPanelDetails(CampaignData.Name + " License", "");
                // Once accepted, the viewer only offers OK and the accepted state is not changed.
                _ModalDetails.Button1Details = new EventButtonDetails("OK", () =>
                {
                    // Nothing to do, just close the viewer.
                });
                // The same licence file is shown in read-only form.
                CS_DialogModule.DialogController.DisplayLicenceScroller(_ModalDetails, string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_LICENSE__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CampaignData.CampaignID));
            }
        }

        #endregion
    }
}
