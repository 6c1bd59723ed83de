using UnityEngine;

namespace SellaTro {
    public class CS_CopyrightModule : MonoBehaviour {
        public CS_TMPThemeable Copyright;

        void Start() {
            Copyright.SetText(string.Format("{0} (v{1})", "Copyright © 2022 Example Studio Limited.  All rights reserved.", CS_Globals.GetVersionNumber()));
        }

        /// <summary>
        /// Does nothing when the text object's active state already equals _DisplayCopyright.
        /// Showing starts from alpha 0 after _Delay. Hiding starts from alpha 1 with no delay and
        /// keeps the object active until the tween completes.
        /// </summary>
        public void DisplayCopyright(bool _DisplayCopyright, float _Delay = 0f) {
            // Check if this is the same...
            if (_DisplayCopyright == Copyright.gameObject.activeSelf) {
                return;
            }

            // Check if the element is being deleted or created...
            if (_DisplayCopyright) {
                // Set the object to zero freshly...
                Copyright.canvasRenderer.SetAlpha(0f);
                Copyright.gameObject.SetActive(true);

                // Create the tween...
                LeanTween.value(gameObject, 0f, 1f, 1f).setEase(LeanTweenType.linear).setOnUpdate(_OnCopyrightUpdate).setOnComplete(_OnCopyrightComplete).setDelay(_Delay);
            } else {
                // Set the object to full freshly...
                Copyright.canvasRenderer.SetAlpha(1f);
                Copyright.gameObject.SetActive(true);

                // Create the tween...
                LeanTween.value(gameObject, 1f, 0f, 1f).setEase(LeanTweenType.linear).setOnUpdate(_OnCopyrightUpdate).setOnComplete(_OnCopyrightComplete);
            }
        }

        void _OnCopyrightUpdate(float _NewValue) {
            Copyright.canvasRenderer.SetAlpha(_NewValue);
        }

        /// <summary>
        /// The final alpha tells the two tweens apart. Below 0.5 means a fade-out, so the object is
        /// hidden; otherwise alpha is snapped to fully visible.
        /// </summary>
        void _OnCopyrightComplete() {
            if (Copyright.canvasRenderer.GetAlpha() < 0.5f ) {
                Copyright.canvasRenderer.SetAlpha(0f);
                Copyright.gameObject.SetActive(false);
            } else {
                Copyright.canvasRenderer.SetAlpha(1f);
            }
        }
    }
}
