/*
 * Shows a sprite in a fading overlay where the user can zoom, fit to screen, rotate, and for
 * file-backed images save the rotation. Each OpenImagePreview overload fades the canvas in from
 * zero alpha and wires the background, zoom slider, fit and rotate controls to the private
 * handlers. The sprite-based overloads also wire the save button. The bundle overload loads the
 * sprite in a coroutine and fits it once loading ends. ChangeZoom shares OriginalSize,
 * IsZoomFitActive and ScrollPosition between fit and zoom calls, and closing fades out and then
 * destroys the whole object.
 */
using System;
using System.Collections;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

using SellaTro.Utilities.FileIO;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    public class CS_ImagePreviewer : MonoBehaviour
    {
        #region USER INTERFACE FIELDS

        [SerializeField] private CanvasGroup PreviewerCanvas = null;
        [SerializeField] private Button BackgroundImageButton = null;
        [SerializeField] private Image PreviewImage = null;
        [SerializeField] private TextMeshProUGUI Title = null;
        //Using the constant height/width - this needs to be seen outside the class for other components to link with this image
        [SerializeField] internal RectTransform ImageRectTransform = null;
        [SerializeField] private ScrollRect ImageScrollRect = null;
        [SerializeField] private Slider ZoomSlider = null;
        [SerializeField] private Button ZoomFitButton = null;
        [SerializeField] private Button RotateImageButton = null;
        [SerializeField] private Button SaveImageButton = null;

        #endregion

        #region CLASS VARIABLES

        /// <summary>
        /// Sprite pixel size, read on the first ChangeZoom call. Vector2.zero means it has not been
        /// read yet.
        /// </summary>
        private Vector2 OriginalSize = Vector2.zero;
        /// <summary>
        /// True while the image is stretched to fill the view. The fit button uses it to switch
        /// between fit and the slider's zoom.
        /// </summary>
        private bool IsZoomFitActive = true;
        /// <summary>
        /// Scroll position saved when fitting, so that a later zoom returns the view to the same
        /// place.
        /// </summary>
        private Vector2 ScrollPosition = Vector2.zero;
        /// <summary>
        /// File that the save button writes to. When it is null or empty, rotating never reveals
        /// the save button.
        /// </summary>
        private string Filename = null;

        #endregion

        #region SUPPORTING CLASS FUNCTIONS

        /// <summary>
        /// Filename is stored first so that RotateImage can later decide whether to offer saving.
        /// The image starts fitted to the screen and fades in over half a second.
        /// </summary>
        public void OpenImagePreview(string _Title, Sprite _Image, string _Filename)
        {
            Filename = _Filename;

            PreviewerCanvas.alpha = 0;
            PreviewerCanvas.gameObject.SetActive(true);

            Title.text = _Title;
            PreviewImage.sprite = _Image;

            BackgroundImageButton.onClick.AddListener(() =>
            {
                CloseImagePreviewer();
            });

            ZoomSlider.onValueChanged.AddListener((float _ZoomLevel) =>
            {
                ChangeZoom(_ZoomLevel, false);
            });

            ZoomFitButton.onClick.AddListener(() =>
            {
                // When fitted, this returns to the slider's zoom level; otherwise it fits to the
                // screen.
                if (IsZoomFitActive)
                    ChangeZoom(ZoomSlider.value, false);
                else
                    ChangeZoom(0, true);
            });

            RotateImageButton.onClick.AddListener(() =>
            {
                RotateImage(true);
            });

            SaveImageButton.onClick.AddListener(() =>
            {
                SaveImageRotation();
            });
            // Hidden until a rotation of an existing file makes saving possible.
            SaveImageButton.gameObject.SetActive(false);

            ChangeZoom(0, true);

            LeanTween.alphaCanvas(PreviewerCanvas, 1.0f, 0.5f);
        }

        /// <summary>
        /// Forwards to the sprite overload using the Image's current sprite.
        /// </summary>
        public void OpenImagePreview(string _Title, Image _Image, string _Filename)
        {
            OpenImagePreview(_Title, _Image.sprite, _Filename);
        }

        /// <summary>
        /// Filename is cleared here, so an image loaded this way never offers saving after a
        /// rotation.
        /// </summary>
        public void OpenImagePreview(string _Title, string _ImageFileName, string _BundleID, string _BundleIDItem)
        {
            Filename = null;

            PreviewerCanvas.alpha = 0;
            PreviewerCanvas.gameObject.SetActive(true);

            Title.text = _Title;

            // The image loads in a coroutine, so the fit to screen runs once the load has finished.
            StartCoroutine(LoadImageThenFit(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(PreviewImage, _ImageFileName, _BundleID, _BundleIDItem, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon")));

            BackgroundImageButton.onClick.AddListener(() =>
            {
                CloseImagePreviewer();
            });

            ZoomSlider.onValueChanged.AddListener((float _ZoomLevel) =>
            {
                ChangeZoom(_ZoomLevel, false);
            });

            ZoomFitButton.onClick.AddListener(() =>
            {
                if (IsZoomFitActive)
                    ChangeZoom(ZoomSlider.value, false);
                else
                    ChangeZoom(0, true);
            });

            RotateImageButton.onClick.AddListener(() =>
            {
                RotateImage(true);
            });

            SaveImageButton.gameObject.SetActive(false);

            LeanTween.alphaCanvas(PreviewerCanvas, 1.0f, 0.5f);
        }

        /// <summary>
        /// Waits for the load coroutine to finish, then resets OriginalSize so that ChangeZoom
        /// measures the newly loaded sprite instead of a size cached earlier, and fits it to the
        /// screen.
        /// </summary>
        private IEnumerator LoadImageThenFit(IEnumerator _LoadImage)
        {
            yield return StartCoroutine(_LoadImage);
            OriginalSize = Vector2.zero;
            ChangeZoom(0, true);
        }

        /// <summary>
        /// Fades out over half a second and then destroys the previewer object, so each previewer
        /// instance shows one preview.
        /// </summary>
        private void CloseImagePreviewer()
        {
            LeanTween.alphaCanvas(PreviewerCanvas, 0.0f, 0.5f).setOnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Fitting stretches the rect to its parent's anchors with a zero size delta. Zooming
        /// re-anchors it to the centre and sets an explicit size, so an 800x600 sprite at zoom
        /// level 1.5 gets a sizeDelta of 1200x900.
        /// </summary>
        private void ChangeZoom(float _ZoomLevel, bool _FitToScreen)
        {
            if (OriginalSize == Vector2.zero)
                OriginalSize = new Vector2(PreviewImage.sprite.rect.width, PreviewImage.sprite.rect.height);

            if (_FitToScreen)
            {
                // Saves where the user was scrolled so that the zoom branch can restore it.
                ScrollPosition = new Vector2(ImageScrollRect.horizontalNormalizedPosition, ImageScrollRect.verticalNormalizedPosition);

                //To fit image to screen - move anchors to cover all, and return size delta to Zero
                ImageRectTransform.anchorMin = new Vector2(0, 0);
                ImageRectTransform.anchorMax = new Vector2(1, 1);
                ImageRectTransform.anchoredPosition = new Vector2(0, 0);
                ImageRectTransform.sizeDelta = new Vector3(0, 0);
            }
            else
            {
                // On leaving fit mode, the anchors collapse to the centre so that sizeDelta acts
                // as the absolute image size.
                if (IsZoomFitActive)
                {
                    ImageRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
                    ImageRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
                    ImageRectTransform.anchoredPosition = new Vector2(0, 0);
                }

                //To zoom to desired level - recompute image size to be sizedelta * zoomlevel
                ImageRectTransform.sizeDelta = new Vector3(_ZoomLevel * OriginalSize.x, _ZoomLevel * OriginalSize.y);

                //Move the scroll rect back to where it was before we zoomfit'ed
                ImageScrollRect.horizontalNormalizedPosition = ScrollPosition.x;
                ImageScrollRect.verticalNormalizedPosition = ScrollPosition.y;
            }

            // Recorded last, so the branch above still sees the mode the image was in before this
            // call.
            IsZoomFitActive = _FitToScreen;
        }

        /// <summary>
        /// Rotates the sprite's texture. Clockwise passes -90 degrees and counter-clockwise passes
        /// 90. The save button appears only when a filename is set and that file exists.
        /// </summary>
        private void RotateImage(bool _RotateClockwise)
        {
            if (PreviewImage.sprite.texture != null)
            {
                PreviewImage.sprite.texture.Rotate(_RotateClockwise ? -90.0f : 90.0f);

                //If there is a file variable set, then this preview should offer an option of writing back the rotated image to file.
                if(!String.IsNullOrEmpty(Filename))
                {
                    if (CS_UtilitiesFileIO.FileExists(Filename))
                        SaveImageButton.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Writes the current texture to Filename and hides the button until another rotation shows
        /// it again.
        /// </summary>
        private void SaveImageRotation()
        {
            Utilities.ImageUtils.CS_UtilitiesImages.SaveImageToFile(PreviewImage.sprite.texture, Filename);
            SaveImageButton.gameObject.SetActive(false);
        }

        #endregion
    }
}
