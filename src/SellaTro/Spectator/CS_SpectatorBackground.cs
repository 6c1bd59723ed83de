/*
 * Image panel that, at Start, wires its select button to a coroutine that opens the file picker,
 * and starts loading its stored picture, the same start-up work as CS_SpectatorImage.
 */
using UnityEngine;

namespace SellaTro.Spectator
{
    //=================================================
    //
    // CS_SpectatorBackground:
    //
    //=================================================
    public class CS_SpectatorBackground : CS_SpectatorImage
    {
        // Start is called before the first frame update
        private void Start()
        {
            RectTransform RTSelf = gameObject.GetComponent<RectTransform>();

            SelectImage.onClick.AddListener(() => StartCoroutine(SelectNewImage()));
            StartCoroutine(LoadImage());
        }
    }
}
