using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SellaTro.Utilities.ImageUtils;

namespace SellaTro
{
    /// <summary>
    /// Base for a portrait card kept in a doubly linked chain through PreviousPortrait and
    /// NextPortrait; subclasses supply delete, change, duplicate, information and select behaviour.
    /// </summary>
    public abstract class BC_Portrait : MonoBehaviour
    {
        #region GLOBAL VARIABLES >>

        // UNIQUE - Variables only used on this particular object
        [SerializeField]
        internal RectTransform PortraitRectTransform = null;
        [SerializeField]
        internal Button SelectButton = null;
        [SerializeField]
        protected Image PortraitImage = null;
        [SerializeField]
        protected TextMeshProUGUI BottomTitle;
        [SerializeField]
        protected TextMeshProUGUI Title;
        [SerializeField]
        protected TextMeshProUGUI Description;

        // GLOBAL - Variables shared across the application
        [Header("Cached Buttons (Global Element)")]
        public Button MoveLeftButton;
        public Button DeleteButton;
        public Button ChangeButton;
        public Button DuplicateButton;
        public Button InformationButton;
        public Button MoveRightButton;
        public Button RotateImageButton;
        [Header("Cached (Global Element)")]
        internal BC_Portrait PreviousPortrait;
        internal BC_Portrait NextPortrait;

        public string ImageFileName = null;
        public string ImageFileThumbnailName = null;
        public bool IsImageRotatable = false;

        #endregion

        #region DELEGATES AND FUNCTIONS WHICH MUST BE OVERRIDDEN

        protected abstract void _Delete();

        protected abstract void _Change();

        protected abstract void _Duplicate();

        protected abstract void _Information();

        protected abstract IEnumerator SelectPortrait();

        #endregion

        #region FUNCTIONS

        /// <summary>
        /// Call once per card: each call adds another listener, so calling it twice makes every
        /// button fire its action twice.
        /// </summary>
        internal virtual void PopulatePortrait(Sprite _PortraitImage)
        {
            MoveLeftButton.onClick.AddListener(delegate { _MoveLeft(); });
            DeleteButton.onClick.AddListener(delegate { _Delete(); });
            ChangeButton.onClick.AddListener(delegate { _Change(); });
            DuplicateButton.onClick.AddListener(delegate { _Duplicate(); });
            InformationButton.onClick.AddListener(delegate { _Information(); });
            MoveRightButton.onClick.AddListener(delegate { _MoveRight(); });
            // The rotate button is optional, and a card without one never rotates through the UI.
            if (RotateImageButton != null) RotateImageButton.onClick.AddListener(delegate { _RotateImage(true); });

            SelectButton.onClick.AddListener(delegate { StartCoroutine(SelectPortrait()); });
        }

        protected virtual void _MoveLeft()
        {
            // Requires a card on the left; Current is dereferenced below, so calling this on the
            // first card throws.
            BC_Portrait Current = PreviousPortrait;   // The element we are swapping places with
            BC_Portrait Left = NextPortrait;          // The element to the right of what we are moving left

            // Example: chain A-B-C-D, moving C left gives A-C-B-D, with C taking B's old left
            // neighbour A.
            PreviousPortrait = Current.PreviousPortrait;        // Move to the left
            NextPortrait = Current;                             // The swapped element now sits to our right

            if (NextPortrait != null)                           // Make sure there is something to the right
            {
                NextPortrait.PreviousPortrait = this;           // Before the swapped element is the element we are moving left
                // B now points on to D, the card that was to the right of C.
                NextPortrait.NextPortrait = Left;                   // After it is the element that was to our right
            }
            if (PreviousPortrait != null)                       // If there is space to the left
                PreviousPortrait.NextPortrait = this;           // Anything after the element to the left is the element we are moving left
            // D must point back to B, otherwise D's left link would still name C.
            if (NextPortrait != null && NextPortrait.NextPortrait != null)            // If there are at least two elements to the right
                NextPortrait.NextPortrait.PreviousPortrait = NextPortrait;          // Anything before the element two to the right is the right element
        }

        protected virtual void _MoveRight()
        {
            BC_Portrait Left = PreviousPortrait;   // The elements to the left of what we are moving right
            BC_Portrait Current = NextPortrait;          // The element we are swapping places with


            // Example: chain A-B-C-D, moving B right gives A-C-B-D.
            NextPortrait = Current.NextPortrait;        // Move to the right
            PreviousPortrait = Current;                 // The swapped element now sits to our left

            if (PreviousPortrait != null)               // Make sure there is something to the left
            {
                PreviousPortrait.NextPortrait = this;   // After the element to the left is the element we are moving right
                PreviousPortrait.PreviousPortrait = Left;   // Before that is the element(s) to the left of the left element
            }
            if (NextPortrait != null)                   // If there is space to the right
                NextPortrait.PreviousPortrait = this;   // Anything before the element to the right is the element we are moving right
            // A must point forward to C, otherwise A's right link would still name B.
            if (PreviousPortrait != null && PreviousPortrait.PreviousPortrait != null)    // If there are at least two elements to the left
                PreviousPortrait.PreviousPortrait.NextPortrait = PreviousPortrait;          // Anything after the element two to the left is the left element
        }

        protected virtual void _RotateImage(bool _RotateClockwise)
        {
            // Rotation only happens when the card has a file to save to, so the image on screen
            // never gets out of step with the stored file.
            if (PortraitImage.sprite.texture != null && !string.IsNullOrEmpty(ImageFileName))
            {
                // Clockwise passes -90 and anticlockwise passes +90 to Rotate.
                PortraitImage.sprite.texture.Rotate(_RotateClockwise ? -90f : 90f);
                CS_UtilitiesImages.SaveImageToFile(PortraitImage.sprite.texture, ImageFileName);
                // The thumbnail is rebuilt from the saved full image, capped at 512 px even when
                // the setting allows more; for example, a setting of 1024 gives 512.
                if (!string.IsNullOrEmpty(ImageFileThumbnailName))
                    CS_UtilitiesImages.SaveAndResizeImageToFile(ImageFileName, ImageFileThumbnailName, Mathf.Min(CS_GlobalData.GlobalDataInstance.SettingsData.SettingsJSON.MaxSizeThumb_Int, 512));
            }            
        }

        #endregion
    }
}
