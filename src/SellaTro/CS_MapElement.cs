/*
 * Shows a campaign map entry: a title, a description, an optional image and a button that sends
 * the map to players. SetUpElementDisplay chooses between two layouts, depending on whether an
 * image file or asset bundle item is set, and loads the image through the utilities module.
 * SizeElement then derives the element height from the same layout. SendTheMap lets the user pick
 * connected characters and sends each one a campaign instruction carrying the title, text and
 * image texture.
 */
#region Using Directives

using System.Collections.Generic;

using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

using SellaTro.Utilities;

#endregion Using Directives

namespace SellaTro
{
    /// <summary>
    /// The layout values set in SetUpElementDisplay (the image at 44 from the top and 150 high) are
    /// what SizeElement reads back, so the two methods must be changed together.
    /// </summary>
    public class CS_MapElement : BC_CampaignPlayerElement
    {
        #region Fields

        // Editor Attached Fields
        [Header("Map Specific")]

        // Map
        [SerializeField] private Button SendToPlayersButton = null;
        [SerializeField] private Image ElementImage = null;
        [SerializeField] private Button ElementImageButton = null;
        [SerializeField] private RectTransform ElementImageRT = null;
        [SerializeField] private TextMeshProUGUI Title = null;
        [SerializeField] private RectTransform DescriptionRT = null;

        #endregion Fields



        #region ByPass Methods

        internal override void SizeElement()
        {
            // Without an image the height is title plus description, at least 115. With an image
            // it is title, plus description (counted as 20 when empty), plus image height, at
            // least 185. For example, a title of 30, an empty description and a 150 image give
            // 200.
            if (!ElementImage.gameObject.activeSelf)
                ElementRectTransform.sizeDelta = new Vector2(0.0f, Mathf.Max(Title.preferredHeight + Description.preferredHeight, 115.0f));
            else
                ElementRectTransform.sizeDelta = new Vector2(0.0f, Mathf.Max(Title.preferredHeight + (Description.preferredHeight == 0.0f ? 20.0f : Description.preferredHeight) + ElementImageRT.sizeDelta.y, 185.0f));
        }

        internal override void SetUpElementDisplay()
        {
            // Old handlers are removed on a re-setup so repeated setups do not stack listeners on
            // the buttons.
            if (IsBeingUpdated)
            {
                // Clear Button Listerners
                ElementImageButton.onClick.RemoveAllListeners();
                SendToPlayersButton.onClick.RemoveAllListeners();
            }

            // Title Text
            Title.text = string.Format("<b><u>{0}</u></b>", ElementData.Title);
            Description.SetText(ElementData.Text);

            // Check if we have Options that need to be caparbilities
            SendToPlayersButton.gameObject.SetActive(!string.IsNullOrEmpty(ElementData.Options) && ElementData.Options.Contains("SEND_P"));
            // In go-alone server mode the send button stays visible but cannot be clicked.
            SendToPlayersButton.interactable = !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone;

            // Element Image
            if (!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID)))
            {
                // Get an Download The Image From Server
                StartCoroutine(CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage(ElementImage, string.IsNullOrEmpty(ElementData.Image) ? string.Empty : string.Format(CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID) + ElementData.Image, ElementData.BundleID, ElementData.BundleItemID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle, "newcampaignicon"));

                // An image is shown when either an image file name or both bundle IDs are set. The
                // campaign image path is built from the current game set and campaign IDs only
                // when a file name exists; otherwise an empty path is passed.
                ElementImage.gameObject.SetActive(true);

                // Metrics
                ElementImageRT.anchorMin = new Vector2(0.5f, 1.0f);
                ElementImageRT.anchorMax = new Vector2(0.5f, 1.0f);
                ElementImageRT.pivot = new Vector2(0.5f, 1.0f);
                // The image is anchored at the top centre, 44 below the top edge, as a 150 by 150
                // square.
                ElementImageRT.anchoredPosition = new Vector2(0.0f, -44.0f);
                ElementImageRT.sizeDelta = new Vector2(150.0f, 150.0f);

                DescriptionRT.anchorMin = new Vector2(0.0f, 0.0f);
                DescriptionRT.anchorMax = new Vector2(1.0f, 1.0f);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                // With stretched anchors, a centre pivot, a height delta of -194 and a shift of
                // -97, the top is inset by 194 (44 + 150) and the bottom by 0, so the description
                // fills the space under the image.
                DescriptionRT.anchoredPosition = new Vector2(0.0f, -97.0f);
                DescriptionRT.sizeDelta = new Vector2(0.0f, -194.0f);

                // Attach the button listrener
                ElementImageButton.onClick.AddListener(() => { if (!CanElementBeActivated()) return; CS_DialogModule.DialogController.OpenImagePreview(ElementData.Title, ElementImage, null); });
            }
            else
            {
                // Without an image the description keeps only the 44 gap at the top, which the -22
                // shift and -44 height delta produce.
                ElementImage.gameObject.SetActive(false);

                DescriptionRT.anchorMin = new Vector2(0.0f, 0.0f);
                DescriptionRT.anchorMax = new Vector2(1.0f, 1.0f);
                DescriptionRT.pivot = new Vector2(0.5f, 0.5f);
                DescriptionRT.anchoredPosition = new Vector2(0.0f, -22.0f);
                DescriptionRT.sizeDelta = new Vector2(0.0f, -44.0f);
            }

            // Attached event to send map lisener
            SendToPlayersButton.onClick.AddListener(() => { if (!CanElementBeActivated()) return; SendTheMap(); });

            // DRESS WINDOW
            if (IsBeingUpdated) SizeElement();
        }

        /// <summary>
        /// Sending goes through a character multi-select dialog; all work happens in the Send Map
        /// callback.
        /// </summary>
        private void SendTheMap()
        {
            // Opening the Character Compendium for Sending Cards
            ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _CharacterSelection = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Who do you want to send the map to?", "Connected Player Compendium");
            // Cancel closes the selector without sending anything.
            _CharacterSelection.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Cancel", (List<CS_ConnectedPlayerData> _) => { });
            _CharacterSelection.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>("Send Map", (List<CS_ConnectedPlayerData> _ChosenCharacters) =>
            {
                // GET OPTIONS
                string _FetchedOptions = string.Empty;
                string[] _Options;
                // Options are normalised to an array: empty becomes one empty string, a '|'
                // separated value is split, and a single value becomes one entry.
                if (string.IsNullOrEmpty(ElementData.Options)) _Options = new string[1] { string.Empty };
                else if (ElementData.Options.Contains("|")) _Options = ElementData.Options.Split('|');
                else _Options = new string[1] { ElementData.Options };

                bool _RequireAcknowledgment = CS_CampaignPlayerFunctions.GetOption(_Options, "REQUIREACK", ref _FetchedOptions);

                // GENERATE THE PACKAGE SERVER SIDE AND COMMAND PLAYER TO DISPLAY THE INFORMATION
                foreach (CS_ConnectedPlayerData _ConnectedPlayer in _ChosenCharacters)
                {
                    // SETUP INSTRUCTIONS TO TARGETED CHARACTERS
                    CS_ConnectedInstructionData _ConnectedInstructionData = new CS_ConnectedInstructionData();
                    // Each chosen character gets its own instruction addressed by network ID,
                    // character ID and unique ID, so an empty selection sends nothing.
                    _ConnectedInstructionData.NetworkID = _ConnectedPlayer.NetworkID;
                    _ConnectedInstructionData.CharacterID = _ConnectedPlayer.CharacterSheet.CharacterID;
                    _ConnectedInstructionData.CharacterUniqueID = _ConnectedPlayer.CharacterUniqueID;
                    _ConnectedInstructionData.StringArray = new string[3] { GetUniqueElementID(), ElementData.Title, ElementData.Text };  // NoteElementID, NoteTitle, NoteText
                    _ConnectedInstructionData.BoolArray = new bool[1] { true };                               // Note Image?

                    // MAP ONLY DATA
                    _ConnectedInstructionData.IntArray = new int[1] { 7 };   // CampaignInstructions
                    // The texture comes from the sprite currently shown in ElementImage, under the
                    // same image condition used in setup, so it is whatever GetCurrentImage has
                    // loaded by then.
                    if (!string.IsNullOrEmpty(ElementData.Image) || (!string.IsNullOrEmpty(ElementData.BundleID) && !string.IsNullOrEmpty(ElementData.BundleItemID))) _ConnectedInstructionData.Texture2DImage = ElementImage.sprite.texture.Decompress();  // NOTE IMAGE

                    // DO COMMAND
                    CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignNoteToPlayer(_ConnectedInstructionData);
                }
            });

            // The parameters match the loot element's character selection call.
            CS_DialogGameModule.DialogController.CharacterMultiSelectDialog(_CharacterSelection, false, null, null, true, "", false);
        }

        #endregion ByPass Methods
    }
}
