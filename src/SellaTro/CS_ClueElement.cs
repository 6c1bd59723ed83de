/*
 * Shows a clue element with a bold, underlined title, its text, and an optional image loaded by a
 * coroutine from a campaign image file or an asset bundle item. When an image is present, the
 * description is laid out under a 150x150 image, and clicking the image opens a preview. Otherwise
 * the description fills the space under the title. An option containing SEND_P shows a send
 * button. It opens a multi-select of connected players and gives each chosen player a campaign
 * note with the element ID, title, text and, when there is an image, its texture. SizeElement
 * relies on the image-visible state set in SetUpElementDisplay.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro {
    public class CS_ClueElement : BC_CampaignPlayerElement {
        [Header("Clue Specific")]
        [SerializeField] private Button SendToPlayersButton = default;
        [SerializeField] private Image ElementImage = default;
        [SerializeField] private Button ElementImageButton = default;
        [SerializeField] private RectTransform ElementImageRT = default;
        [SerializeField] private TextMeshProUGUI Title = default;
        [SerializeField] private RectTransform DescriptionRT = default;

        // Used to set the proper size of the entry
        internal override void SizeElement() {
            if(!ElementImage.gameObject.activeSelf) {
                // Without an image the minimum height is 115. With an image, its height is added,
                // an empty description counts as 20, and the minimum is 185. For example, a title
                // of 30 and an empty description give 30 + 20 + 150 = 200.
                ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Title.preferredHeight + Description.preferredHeight, 115));
            } else {
                ElementRectTransform.sizeDelta = new Vector2(0, Mathf.Max(Title.preferredHeight + (Description.preferredHeight == 0 ? 20 : Description.preferredHeight) + ElementImageRT.sizeDelta.y, 185));
            }
        }

        internal override void SetUpElementDisplay() {
            // Both buttons get a new listener on every call, so on an update the old ones are
            // removed first.
            if(IsBeingUpdated) {
                ElementImageButton.onClick.RemoveAllListeners();
                SendToPlayersButton.onClick.RemoveAllListeners();
            }

            Title.text = string.Format("<b><u>{0}</u></b>", ElementData.Title);
            Description.SetText(ElementData.Text);

            // This is a substring test, so any option text containing "SEND_P" shows the button.
            SendToPlayersButton.gameObject.SetActive(!string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P"));
            // When IsServerGoAlone is set, the button is still shown but can't be clicked.
            SendToPlayersButton.interactable = !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone;

            // An image counts as present if there is a direct image name, or if both the bundle ID
            // and the bundle item ID are set. SendTheClue uses the same test.
            if(!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))) {
                // When Image is empty, the path argument is an empty string and only the bundle
                // IDs identify the image. Otherwise the path is the formatted campaign image
                // folder for the current game set and campaign, followed by the file name.
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, (string.IsNullOrEmpty(ElementData.Image) ? "" : string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image), ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

                ElementImage.gameObject.SetActive(true);
                ElementImageRT.anchorMin = new Vector2(0.5f, 1);
                ElementImageRT.anchorMax = new Vector2(0.5f, 1);
                ElementImageRT.pivot = new Vector2(0.5f, 1);
                // The image is anchored top-centre, 44 below the top. The description shrinks by
                // 194 (44 + 150) and shifts down 97, half of that, so its top starts under the
                // image.
                ElementImageRT.anchoredPosition = new Vector2(0, -44);
                ElementImageRT.sizeDelta = new Vector2(150, 150);

                DescriptionRT.anchorMin = new Vector2(0, 0);
                DescriptionRT.anchorMax = new Vector2(1, 1);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                DescriptionRT.anchoredPosition = new Vector2(0, -97);
                DescriptionRT.sizeDelta = new Vector2(0, -194);

                ElementImageButton.onClick.AddListener(delegate {
                    if(!CanElementBeActivated()) { return; }

                    CS_DialogModule.DialogController.OpenImagePreview(ElementData.Title, ElementImage);
                });
            } else {
                ElementImage.gameObject.SetActive(false);

                DescriptionRT.anchorMin = new Vector2(0, 0);
                DescriptionRT.anchorMax = new Vector2(1, 1);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                // With no image, the description's top moves down 44 (shift 22, half of 44) to
                // leave room for the title.
                DescriptionRT.anchoredPosition = new Vector2(0, -22);
                DescriptionRT.sizeDelta = new Vector2(0, -44);
            }

            SendToPlayersButton.onClick.AddListener(delegate {
                if(!CanElementBeActivated()) { return; }

                SendTheClue();
            });

            //Refresh the layout
            if(IsBeingUpdated) {
                // Only on an update does the element resize itself here.
                SizeElement();
            }
        }

        #region Clue Gift Stuff
        private void SendTheClue() {
            // The callback for this dialog type receives the list of players the user selected.
            ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>> _ModalObj = new ModalPanelDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Who do you want to send the clue to?", "Connected Player Compendium");
            _ModalObj.Button1Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", delegate {
            });
            _ModalObj.Button2Details = new EventButtonDetails<UnityEngine.Events.UnityAction<List<CS_ConnectedPlayerData>>>("Send Clue", delegate (List<CS_ConnectedPlayerData> _ChosenCharacters) {
                //Get the options that may have been set up in the designer 
                string _Option = "";
                string[] _Options = (string.IsNullOrEmpty(ElementData.Options) ? new string[] { "" } : (ElementData.Options.Contains("|") ? ElementData.Options.Split('|') : new string[] { ElementData.Options }));
                bool _RequireAck = CS_CampaignPlayerFunctions.GetOption(_Options, "REQUIREACK", ref _Option);

                // One instruction is sent for each selected player, so an empty selection sends
                // nothing.
                foreach(CS_ConnectedPlayerData _CharacterToMood in _ChosenCharacters) {
                    CS_ConnectedInstructionData _NewInstructionData = new CS_ConnectedInstructionData();
                    _NewInstructionData.NetworkID = _CharacterToMood.NetworkID;
                    _NewInstructionData.CharacterID = _CharacterToMood.CharacterSheet.CharacterID;
                    _NewInstructionData.CharacterUniqueID = _CharacterToMood.CharacterUniqueID;
                    // The string payload order is unique element ID, title, text.
                    _NewInstructionData.StringArray = new string[] { GetUniqueElementID(), ElementData.Title, ElementData.Text };
                    _NewInstructionData.BoolArray = new bool[] { true };
                    _NewInstructionData.IntArray = new int[] { 3 };

                    if(!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))) {
                        // The texture is taken from the sprite currently shown in ElementImage
                        // rather than loaded again from its source.
                        _NewInstructionData.Texture2DImage = CS_Texture2DExtensions.Decompress(ElementImage.sprite.texture);
                    }

                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignNoteToPlayer(_NewInstructionData);
                }
            });

            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_ModalObj);
        }
        #endregion Clue Gift Stuff
    }
}
