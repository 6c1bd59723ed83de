using UnityEngine;

namespace SellaTro.Spectator
{
    /// <summary>
    /// Template image panel that loads its image at start and lets the user pick a new one from the
    /// button.
    /// </summary>
    public class CS_SpectatorTemplateImage : CS_SpectatorImage
    {
        // Start is called before the first frame update
        void Start()
        {
            RectTransform ImageRect = gameObject.GetComponent<RectTransform>();

            // Each click starts its own coroutine to choose a replacement image.
            SelectImage.onClick.AddListener(() => StartCoroutine( SelectNewImage() ));

            StartCoroutine(LoadImage());
        }
    }
}
