/*
 * Shows an image entry with a title, text and an optional image from a campaign image path or an
 * asset bundle; clicking the image opens a preview. SetUpElementDisplay sets the text, picks one
 * of two layouts by whether an image source exists, wires the buttons and resizes at once on
 * updates. When Options contains SEND_P, a send button opens a multi-select dialog of connected
 * players. For each chosen player it builds an instruction holding the element ID, title and text,
 * plus the image texture when there is one, and hands it to the server character functions.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace SellaTro
{
    public class CS_ImageElement : BC_CampaignPlayerElement
    {
        #region Variables

        [HeaderAttribute("Image Specific")]
        [SerializeField] private Button SendToPlayersButton = null;

        [SerializeField] private Image ElementImage = null;
        [SerializeField] private Button ElementImageButton = null;

        [SerializeField] private RectTransform ElementImageRT = null;

        [SerializeField] private TextMeshProUGUI Title = null;

        [SerializeField] private RectTransform DescriptionRT = null;

        #endregion variables

        #region Base Overrides

        /// <summary>
        /// Size the element with this.
        /// </summary>
        internal override void SizeElement()
        {
            // Height sums the title and description, with a minimum of 115 without an image. With
            // an image, its height is added and the minimum is 185: title 20, empty description
            // (counted as 20) and image 150 give 190.
            if (!ElementImage.gameObject.activeSelf) ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Title.preferredHeight + Description.preferredHeight, 115));
            else ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Title.preferredHeight + (Description.preferredHeight == 0 ? 20: Description.preferredHeight)+ElementImageRT.sizeDelta.y, 185));
        }
        
        /// <summary>
        /// Sets up the display.
        /// </summary>
        internal override void SetUpElementDisplay()
        {
            // Both listeners are cleared on refresh, because each setup adds them again below.
            if (IsBeingUpdated)
            {
                ElementImageButton.onClick.RemoveAllListeners();
                SendToPlayersButton.onClick.RemoveAllListeners();
            }

            Title.text = string.Format("<b><u>{0}</u></b>", ElementData.Title);
            Description.SetText(ElementData.Text);

            // SEND_P is a plain substring test on the whole Options string, not a key lookup.
            SendToPlayersButton.gameObject.SetActive(!string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P"));
            // The send button stays visible but disabled while IsServerGoAlone is set.
            SendToPlayersButton.interactable = !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone;

            // && binds tighter than ||: an image is used when Image is set, or when both bundle
            // IDs are set. The coroutine may finish loading after this method returns.
            if (!string.IsNullOrEmpty(ElementData.Image) || !string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))
            {
                //Load the image.
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, (string.IsNullOrEmpty(ElementData.Image) ? "" : string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image), ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));
                ElementImage.gameObject.SetActive(true);

                ElementImageRT.anchorMin = new Vector2(0.5f, 1);
                ElementImageRT.anchorMax = new Vector2(0.5f, 1);
                ElementImageRT.pivot = new Vector2(0.5f, 1);
                // The image sits top-centre, 44 below the top and 150x150, so its bottom edge is
                // 194 down.
                ElementImageRT.anchoredPosition = new Vector2(0, -44);
                ElementImageRT.sizeDelta = new Vector2(150, 150);

                DescriptionRT.anchorMin = new Vector2(0, 0);
                DescriptionRT.anchorMax = new Vector2(1, 1);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                // With full-stretch anchors and a centre pivot, position -97 and size -194 give a
                // top inset of 194 and a bottom inset of 0, so the description starts at the
                // image's bottom edge.
                DescriptionRT.anchoredPosition = new Vector2(0, -97);
                DescriptionRT.sizeDelta = new Vector2(0, -194);

                ElementImageButton.onClick.AddListener(delegate
                {
                    if (!CanElementBeActivated()) return;
                    CS_DialogModule.DialogController.OpenImagePreview(ElementData.Title, ElementImage);
                });
            }
            else
            {
                ElementImage.gameObject.SetActive(false);
                DescriptionRT.anchorMin = new Vector2(0, 0);
                DescriptionRT.anchorMax = new Vector2(1, 1);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                // Position -22 and size -44 give a top inset of 44 and a bottom inset of 0,
                // leaving the top strip for the title.
                DescriptionRT.anchoredPosition = new Vector2(0, -22);
                DescriptionRT.sizeDelta = new Vector2(0, -44);
            }

            // Added in both layouts; the button's active state set above decides whether it can be
            // clicked.
            SendToPlayersButton.onClick.AddListener(delegate
            {
                if (!CanElementBeActivated()) return;
                SendTheImage();
            });

            // On updates the height is recomputed at once, since the image may have just been
            // shown or hidden.
            if (IsBeingUpdated) SizeElement();
        }

        #endregion

        #region Standard Function Calls

        /// <summary>
        /// Starts the Image Send Process.
        /// </summary>
        private void SendTheImage()
        {
            ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>> Details = new ModalPanelDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Who do you want to send the image to?", "Connected Player Compendium");
            Details.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Cancel", new UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>((System.Collections.Generic.List<CS_ConnectedPlayerData> _) => { }));
            Details.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>>("Send Image", new UnityEngine.Events.UnityAction<System.Collections.Generic.List<CS_ConnectedPlayerData>>((System.Collections.Generic.List<CS_ConnectedPlayerData> _ChosenCharacters) =>
            {
                string Options = "";
                string[] OptionsArray = string.IsNullOrEmpty(ElementData.Options) ? new string[] { "" } : ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new string[] { ElementData.Options };

                bool RequireAck = CS_CampaignPlayerFunctions.GetOption(OptionsArray, "REQUIREACK", ref Options);
                
                // One instruction per chosen player; an empty selection sends nothing.
                foreach (CS_ConnectedPlayerData ChosenCharacter in _ChosenCharacters)
                {
                    CS_ConnectedInstructionData CD = new CS_ConnectedInstructionData();
                    CD.NetworkID = ChosenCharacter.NetworkID;
                    CD.CharacterID = ChosenCharacter.CharacterSheet.CharacterID;
                    CD.CharacterUniqueID = ChosenCharacter.CharacterUniqueID;
                    // Strings go in the order unique element ID, title, text, with a fixed true
                    // flag and the integer 5.
                    CD.StringArray = new string[] {
                            GetUniqueElementID(),
                            ElementData.Title,
                            ElementData.Text
                    };

                    CD.BoolArray = new bool[]
                    {
                        true
                    };

                    CD.IntArray = new int[]
                    {
                        5
                    };
                    
                    if (!string.IsNullOrEmpty(ElementData.Image) || !string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))
                    {
                        // Attached only when an image source exists; it uses the sprite already
                        // loaded into ElementImage, so it reflects whatever has loaded at send
                        // time.
                        CD.Texture2DImage = ElementImage.sprite.texture.Decompress();
                    }

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignNoteToPlayer(CD);
                }
            }));
            // The dialog calls the Send Image action with the chosen players' list.
            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(Details);
        }

        #endregion
    }
}
