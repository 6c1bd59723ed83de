/*
 * Keeps one progress panel that shows a title and a detail line, fading in when opened and out
 * when closed. Awake makes the first instance the shared ProgressBoxInstance and destroys any
 * later duplicate, and both public methods act on that shared instance whichever reference they
 * are called on.
 */
using UnityEngine;

using TMPro;

namespace SellaTro
{
    public class CS_ProgressBox : MonoBehaviour
    {
        public static CS_ProgressBox ProgressBoxInstance;

        #region Dialog Fields

        [Header("Dialog Fields")]

        //Body of the Progress Box - the header and detail text to display
        [SerializeField] private CanvasGroup ProgressBox = null;
        [SerializeField] private TextMeshProUGUI HeaderText = null;
        [SerializeField] private TextMeshProUGUI DetailText = null;

        #endregion

        private void Awake()
        {
            if (ProgressBoxInstance == null)
                ProgressBoxInstance = this;
            else if (ProgressBoxInstance != this)
                Destroy(gameObject);
        }

        /// <summary>
        /// The text is always updated. The fade-in runs only when the panel is hidden, so repeated
        /// calls while it is open just change the text.
        /// </summary>
        public void OpenAndSetProgress(string _Title, string _Detail)
        {
            ProgressBoxInstance.HeaderText.text = _Title;
            ProgressBoxInstance.DetailText.text = _Detail;

            if (ProgressBoxInstance.ProgressBox.gameObject.activeSelf == false)
            {
                ProgressBoxInstance.ProgressBox.alpha = 0.0f;
                ProgressBoxInstance.ProgressBox.gameObject.SetActive(true);
                LeanTween.alphaCanvas(ProgressBoxInstance.ProgressBox, 1.0f, 0.5f);
            }
        }

        public void CloseProgress()
        {
            // Fades the alpha out, then hides the object so a later OpenAndSetProgress runs the
            // fade-in again.
            LeanTween.alphaCanvas(ProgressBoxInstance.ProgressBox, 0.0f, 0.5f).setOnComplete(() =>
            {
                ProgressBoxInstance.ProgressBox.gameObject.SetActive(false);
            });
        }
    }
}
