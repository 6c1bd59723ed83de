/*
 * Base for the campaign elements shown on tracks. Each element sits in a doubly linked chain
 * through PreviousElement and NextElement, and designer mode lets it be reordered, moved to
 * another track, edited or deleted. Start wires the buttons once through SetUp, and SetDesigner
 * shows or hides them for the current mode. Moving up or down swaps two neighbours' Order values,
 * anchored positions, chain links and sibling indices together, so data order, layout and
 * hierarchy stay in step. Deleting asks for confirmation, then removes side files, the element's
 * data and any loot and encounter entries keyed by its ElementID.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using SellaTro.Utilities.FileIO;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public abstract class BC_CampaignPlayerElement : MonoBehaviour
    {
        #region Inspector Properties

        [Header("Display Items (Global Element)")]
        public Data.DS_CampaignElementsJSON.DS_CampaignElementData ElementData = null;


        [Space]
        [Header("Cached Components (Global Element)")]
        public CS_TMPLinkable Description;

        /// <summary>
        /// The move methods read this rect's height and write its anchoredPosition, so it must be
        /// the rect that places this element within its track.
        /// </summary>
        public RectTransform ElementRectTransform;

        [Space]
        [Header("Cached Buttons (Global Element)")]
        [SerializeField]
        protected Button EditElement = null;

        [SerializeField]
        protected Button MoveElementUp = null;

        [SerializeField]
        protected Button DeleteElement = null;

        [SerializeField]
        protected Button MoveElementDown = null;

        [SerializeField]
        protected Button MoveElementToNewTrack = null;

        [Header("Cached (Global Element)")]
        public BC_CampaignPlayerElement PreviousElement;

        public BC_CampaignPlayerElement NextElement;

        #endregion


        #region Instance Variables

        /// <summary>
        /// Indicates the element has been deleted in designer mode
        /// </summary>
        [NonSerialized]
        public bool IsDestroyed = false;

        /// <summary>
        /// EditElementClick sets this to true before the edit flow starts; nothing here clears it.
        /// </summary>
        internal bool IsBeingUpdated = false;
        /// <summary>
        /// Static, so one flag covers every element. Any move, track change or delete sets it, and
        /// nothing in this class resets it.
        /// </summary>
        public static bool IsDirty;

        #endregion


        #region Class Methods

        /// <summary>
        /// Subclasses size themselves. DoMoveToTrack calls this after reparenting and before
        /// resetting the x position.
        /// </summary>
        internal abstract void SizeElement();

        internal abstract void SetUpElementDisplay();

        /// <summary>
        /// Start runs once per object, so SetUp adds each button listener a single time.
        /// </summary>
        private void Start()
        {
            SetUp();
        }

        /// <summary>
        /// Joins five IDs with pipes as GameSetID|ChapterID|LocationID|AreaID|ElementID. The game
        /// set comes from the current game state rather than from the element data.
        /// </summary>
        protected string GetUniqueElementID()
        {
            return string.Format("{0}|{1}|{2}|{3}|{4}",
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                ElementData.ChapterID, ElementData.LocationID, ElementData.AreaID, ElementData.ElementID);
        }

        protected virtual void SetUp()
        {
            MoveElementUp.onClick.AddListener(delegate { _MoveUp(); });
            DeleteElement.onClick.AddListener(delegate { Delete(); });
            MoveElementDown.onClick.AddListener(delegate { _MoveDown(); });
            EditElement.onClick.AddListener(delegate { EditElementClick(); });
            MoveElementToNewTrack.onClick.AddListener(delegate { _MoveToTrack(); });
        }

        /// <summary>
        /// Edit stays visible but is clickable only in designer mode. The move, delete and track
        /// buttons are hidden entirely outside it.
        /// </summary>
        internal virtual void SetDesigner()
        {
            EditElement.interactable = CS_CampaignPlayerController.DesignerMode;
            MoveElementUp.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            DeleteElement.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementDown.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
            MoveElementToNewTrack.gameObject.SetActive(CS_CampaignPlayerController.DesignerMode);
        }

        /// <summary>
        /// The default yields a single null, so it ends after one frame; subclasses can override it
        /// with their own steps.
        /// </summary>
        internal virtual IEnumerator AfterAssetBundleIsLoaded()
        {
            yield return null;
        }

        internal virtual void EditElementClick()
        {
            IsBeingUpdated = true;
            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ChangeExistingElement(ElementData.ElementType, this, ElementData);
        }

        /// <summary>
        /// Swaps this element with its previous neighbour and does nothing on the first element of
        /// a track. For the chain Z, A, B, C with B as this, the relinking leaves Z, B, A, C: B
        /// takes A's old previous, A points back to B and on to C, and C points back to A.
        /// </summary>
        private void _MoveUp()
        {
            if (PreviousElement == null)
                return;

            var OrderChange = ElementData.Order;
            ElementData.Order = PreviousElement.ElementData.Order;
            PreviousElement.ElementData.Order = OrderChange;

            // This element takes the slot above, and the previous element moves to this element's
            // old position shifted by the height difference so it sits directly below. Example:
            // previous at y 0 with height 100 and this at y -100 with height 40 gives diff 60.
            // This goes to 0 and the previous element to -40, right under this element's 40 units.
            var diff = PreviousElement.ElementRectTransform.rect.height - ElementRectTransform.rect.height;
            var CachedPosition = ElementRectTransform.anchoredPosition;
            ElementRectTransform.anchoredPosition = PreviousElement.ElementRectTransform.anchoredPosition;
            PreviousElement.ElementRectTransform.anchoredPosition = CachedPosition + new Vector2(0, diff);

            BC_CampaignPlayerElement WhoWasMyPrevious = PreviousElement;
            BC_CampaignPlayerElement WhoWasMyNext = NextElement;

            PreviousElement = WhoWasMyPrevious.PreviousElement;
            NextElement = WhoWasMyPrevious;

            if (NextElement != null)
            {
                NextElement.PreviousElement = this;
                NextElement.NextElement = WhoWasMyNext;
            }

            if (PreviousElement != null)
                PreviousElement.NextElement = this;

            if (NextElement != null && NextElement.NextElement != null)
                NextElement.NextElement.PreviousElement = NextElement;

            // Keeps the transform order in the hierarchy matching the new chain order.
            gameObject.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex() - 1);

            IsDirty = true;
        }

        /// <summary>
        /// Mirror of _MoveUp, and does nothing on the last element. For the chain A, B, C, D with B
        /// as this, the result is A, C, B, D.
        /// </summary>
        private void _MoveDown()
        {
            if (NextElement == null)
                return;

            var OrderChange = ElementData.Order;
            ElementData.Order = NextElement.ElementData.Order;
            NextElement.ElementData.Order = OrderChange;

            // Example: this at y 0 with height 100 and next at y -100 with height 40 gives diff
            // 60. The next element takes y 0, and this moves to -100 + 60 = -40, just below the
            // next element's 40 units.
            var diff = ElementRectTransform.rect.height - NextElement.ElementRectTransform.rect.height;
            var CachedPosition = ElementRectTransform.anchoredPosition;
            ElementRectTransform.anchoredPosition = NextElement.ElementRectTransform.anchoredPosition + new Vector2(0, diff);
            NextElement.ElementRectTransform.anchoredPosition = CachedPosition;

            BC_CampaignPlayerElement WhoWasMyPrevious = PreviousElement;
            BC_CampaignPlayerElement WhoWasMyNext = NextElement;

            NextElement = WhoWasMyNext.NextElement;
            PreviousElement = WhoWasMyNext;

            if (PreviousElement != null)
            {
                PreviousElement.NextElement = this;
                PreviousElement.PreviousElement = WhoWasMyPrevious;
            }

            if (NextElement != null)
                NextElement.PreviousElement = this;

            if (PreviousElement != null && PreviousElement.PreviousElement != null)
                PreviousElement.PreviousElement.NextElement = PreviousElement;

            gameObject.transform.SetSiblingIndex(gameObject.transform.GetSiblingIndex() + 1);

            IsDirty = true;
        }

        private void _MoveToTrack()
        {
            // -------------------------------------------------------------------------------
            // Work out title and content details
            // -------------------------------------------------------------------------------
            var Title = string.Format("Move Element {0} to Another track?", !CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(ElementData.ElementType).Equals(ElementData.Title, StringComparison.OrdinalIgnoreCase) ? ElementData.Title : CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(ElementData.ElementType));

            // Text longer than 50 characters becomes the body and is shown in the scrolling
            // dialog. Otherwise the title doubles as the body.
            var Details = new ModalPanelDetails(
                Title,
                ElementData.Text == null || ElementData.Text.Length <= 50 ? Title : ElementData.Text);

            // -------------------------------------------------------------------------------
            // Set Actions
            // -------------------------------------------------------------------------------
            if (ElementData.Track != 1)
                Details.Button1Details = new EventButtonDetails("Track 1", delegate { DoMoveToTrack(1, CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track1.transform); });

            if (ElementData.Track != 2)
                Details.Button2Details = new EventButtonDetails("Track 2", delegate { DoMoveToTrack(2, CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track2.transform); });

            if (ElementData.Track != 3)
                Details.Button3Details = new EventButtonDetails("Track 3", delegate { DoMoveToTrack(3, CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.Track3.transform); });

            Details.Button4Details = new EventButtonDetails("Cancel", delegate { });


            // -------------------------------------------------------------------------------
            // Display Information Box
            // -------------------------------------------------------------------------------
            if (ElementData.Text != null && ElementData.Text.Length > 50)
                CS_DialogModule.DialogController.AskQuestionScroller(Details, true);
            else
                CS_DialogModule.DialogController.AskQuestion(Details, true);
        }


        /// <summary>
        /// Nothing changes until the user answers Yes; No runs an empty action. The title uses the
        /// element's own Title unless it matches the type's default title ignoring case, in which
        /// case the default title is shown.
        /// </summary>
        internal void Delete()
        {
            // -------------------------------------------------------------------------------
            // Work out title and content details
            // -------------------------------------------------------------------------------
            var Title = string.Format("Remove {0} Element?", !CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(ElementData.ElementType).Equals(ElementData.Title, StringComparison.OrdinalIgnoreCase) ? ElementData.Title : CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.GetElementDefaultTitle(ElementData.ElementType));

            var Details = new ModalPanelDetails(
                Title,
                ElementData.Text == null || ElementData.Text.Length <= 50 ? Title : ElementData.Text);

            // -------------------------------------------------------------------------------
            // Set Actions
            // -------------------------------------------------------------------------------
            Details.Button1Details = new EventButtonDetails(
                "Yes",
                delegate
                {
                    // Side files are removed first, while ElementData still names them. The data
                    // is then dropped from the campaign list and marked destroyed before
                    // ReorderExistingElements runs, because Unity's Destroy takes effect only
                    // later in the frame and the object still exists during the reorder. Loot and
                    // encounter entries with the same ElementID are removed too.
                    IsDirty = true;
                    RemoveAdditionalFiles();
                    CS_GlobalData.GlobalDataInstance.CampaignElementsData.CampaignElementsJSON.CampaignElementData.Remove(ElementData);
                    IsDestroyed = true;
                    CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ReorderExistingElements();
                    CS_GlobalData.GlobalDataInstance.CampaignLootData.CampaignLootJSON.CampaignLootData.RemoveAll(x => x.ElementID.Equals(ElementData.ElementID));
                    CS_GlobalData.GlobalDataInstance.CampaignEncountersData.CampaignEncountersJSON.CampaignEncounterData.RemoveAll(x => x.ElementID.Equals(ElementData.ElementID));
                    Destroy(gameObject);
                });

            Details.Button2Details = new EventButtonDetails(
                "No",
                delegate { });

            // -------------------------------------------------------------------------------
            // Display Information Box
            // -------------------------------------------------------------------------------
            if (ElementData.Text != null && ElementData.Text.Length > 50)
                CS_DialogModule.DialogController.AskQuestionScroller(Details, true);
            else
                CS_DialogModule.DialogController.AskQuestion(Details, true);
        }

        /// <summary>
        /// An Order of int.MaxValue places the element after every existing order value on the new
        /// track, matching SetAsLastSibling. After SizeElement, x is reset to 0 and y is kept.
        /// </summary>
        private void DoMoveToTrack(int _NewTrack, Transform _NewTransformParent)
        {
            ElementData.Track = _NewTrack;
            ElementData.Order = int.MaxValue;
            gameObject.transform.SetParent(_NewTransformParent);
            gameObject.transform.SetAsLastSibling();
            SizeElement();
            ElementRectTransform.anchoredPosition = new Vector2(0, ElementRectTransform.anchoredPosition.y);
            CS_CampaignPlayerFunctions.CampaignPlayerFunctionsInstance.ReorderExistingElements();
            IsDirty = true;
        }

        /// <summary>
        /// Each path appends the element's file name to a format constant, then fills in the
        /// current game set and campaign IDs. An empty Image or URL puts NOPE in its place. Every
        /// delete is guarded by FileExists, so a missing file is skipped.
        /// </summary>
        private void RemoveAdditionalFiles()
        {
            var ImagePath = string.Format(
                CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__ + (string.IsNullOrEmpty(ElementData.Image) ? "NOPE" : ElementData.Image),
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            // The meta file name swaps .png for .meta ignoring case, so map.PNG becomes map.meta.
            var ImageMetaPath = string.Format(
                CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__ + (string.IsNullOrEmpty(ElementData.Image) ? "NOPE" : ElementData.Image.Replace(".png", ".meta", StringComparison.OrdinalIgnoreCase)),
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            var AudioPath = string.Format(
                CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_AUDIO__ + (string.IsNullOrEmpty(ElementData.URL) ? "NOPE" : ElementData.URL),
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID,
                CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID);

            if (CS_UtilitiesFileIO.FileExists(ImagePath))
                CS_UtilitiesFileIO.FileDelete(ImagePath);

            if (CS_UtilitiesFileIO.FileExists(ImageMetaPath))
                CS_UtilitiesFileIO.FileDelete(ImageMetaPath);

            if (CS_UtilitiesFileIO.FileExists(AudioPath))
                CS_UtilitiesFileIO.FileDelete(AudioPath);
        }

        /// <summary>
        /// While designer mode is on, this tells the user in an information box and returns false;
        /// otherwise it returns true.
        /// </summary>
        internal bool CanElementBeActivated()
        {
            if (CS_CampaignPlayerController.DesignerMode)
            {
                CS_DialogModule.DialogController.DisplayInformationBox("Designer Mode", "Elements cannot be activated while in designer mode.", 0);

                return false;
            }

            return true;
        }

        #endregion
    }
}
