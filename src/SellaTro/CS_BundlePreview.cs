using SellaTro.Utilities.ImageUtils;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    /// <summary>
    /// Preview panel of the bundle manager: shows a bundle's preview picture and plays its preview track while open. The bundle tables check
    /// the files on the server first and pass a null audio name when the bundle has no track.
    /// </summary>
    public class CS_BundlePreview : MonoBehaviour
    {
        [SerializeField] private Image PreviewImage = null;
        [SerializeField] private Button CloseButton = null;

        private bool PlayingAudio = false;

        private void Awake()
        {
            CloseButton.onClick.AddListener(() => { CloseBundlePreview(); });
        }

        public void OpenBundlePreview(string _ImageURL, string _AudioURL)
        {
            gameObject.SetActive(true);
            PreviewImage.sprite = null;
            StartCoroutine(CS_UtilitiesImages.DownloadAndAssignImage(_ImageURL, PreviewImage, null));

            PlayingAudio = !string.IsNullOrEmpty(_AudioURL);
            if (PlayingAudio)
                CS_GlobalAudio.GlobalAudioInstance.PlayMusic(null, _AudioURL, CS_GlobalCollections.ENUM_AudioChangeMode.CrossFade, false, 1f);
        }

        /// <summary>
        /// The preview track fades out with the panel; nothing else is stopped when the bundle had no track.
        /// </summary>
        private void CloseBundlePreview()
        {
            if (PlayingAudio)
                CS_GlobalAudio.GlobalAudioInstance.StopAudioWithFadeout(1f, true, false);
            PlayingAudio = false;
            gameObject.SetActive(false);
        }
    }
}
