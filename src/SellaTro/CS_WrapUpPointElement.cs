/*
 * Displays a wrap-up point with a title, text and an optional image, and can send it as a campaign
 * note to chosen connected players. SetUpElementDisplay fills the text, chooses between an image
 * layout and a text-only layout, and wires the image preview and send buttons. SizeElement then
 * derives the height from whichever layout is active. Sending opens a character multi-select
 * dialog and builds one instruction per selected player for the server character functions.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_WrapUpPointElement : BC_CampaignPlayerElement
	{
		[Header("Wrap Up Specific")]
		[SerializeField] Button SendToPlayersButton = null;
		
		[SerializeField] Image ElementImage = null;
		[SerializeField] Button ElementImageButton = null;
		[SerializeField] RectTransform ElementImageRT = null;
		[SerializeField] TextMeshProUGUI Title = null;
		[SerializeField] RectTransform DescriptionRT = null;
		
		#region BC_CampaignPlayerElement Members
		internal override void SizeElement()
		{
			// Without an image the height is the title plus the description, at least 115. With an
			// image it adds the image height and counts an empty description as 20, at least 185.
			// For example, a title of 30, an empty description and the 150 image set below give 30
			// + 20 + 150 = 200.
			if ( !ElementImage.gameObject.activeSelf ) ElementRectTransform.sizeDelta = new Vector2( 0, Mathf.Max( Title.preferredHeight + Description.preferredHeight, 115 ) );
			else                                       ElementRectTransform.sizeDelta = new Vector2( 0, Mathf.Max( Title.preferredHeight + (Description.preferredHeight == 0 ? 20 : Description.preferredHeight) + ElementImageRT.sizeDelta.y, 185 ) );
		}
		
		internal override void SetUpElementDisplay()
		{
			if ( IsBeingUpdated )
			{
				// On update both buttons are cleared before new handlers are added, so repeated
				// setup does not stack handlers.
				ElementImageButton.onClick.RemoveAllListeners();
				SendToPlayersButton.onClick.RemoveAllListeners();
			}
			
			Title.text = string.Format( "<b><u>{0}</u></b>", ElementData.Title);
			Description.SetText( ElementData.Text );
			
			// Contains is a substring check on the whole options string, so SEND_P anywhere in it
			// shows the button.
			SendToPlayersButton.gameObject.SetActive( !string.IsNullOrEmpty( ElementData.Options ) && ElementData.Options.Contains( "SEND_P" ) );
			// The button stays visible but disabled when IsServerGoAlone is set.
			SendToPlayersButton.interactable = !CS_GlobalNetworking.GlobalNetworkingInstance.IsServerGoAlone;

			// An image is shown when either a campaign image file or both bundle IDs are given.
			// The file path is used when present, and otherwise an empty path is passed along with
			// the bundle IDs.
			if ( !string.IsNullOrEmpty( ElementData.Image ) || (!string.IsNullOrEmpty( ElementData.BundleID ) && !string.IsNullOrEmpty( ElementData.BundleItemID )) )
			{
				StartCoroutine( CS_UtilitiesModule.UtilitiesModuleInstance.GetCurrentImage
				(
					ElementImage,
					string.IsNullOrEmpty( ElementData.Image ) ? "" : string.Format( CS_GlobalConst.__JSON_GAMESET_CAMPAIGN_IMAGES__, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetID, CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentCampaignID ) + ElementData.Image,
					ElementData.BundleID,
					ElementData.BundleItemID,
					CS_GlobalData.GlobalDataInstance.GameStatesData.GameStatesJSON.CurrentGameSetAssetBundle,
					"newcampaignicon"
				));
				ElementImage.gameObject.SetActive( true );

				ElementImageRT.anchorMin        = new Vector2( 0.5f, 1 );
				ElementImageRT.anchorMax        = new Vector2( 0.5f, 1 );
				ElementImageRT.pivot            = new Vector2( 0.5f, 1 );
				ElementImageRT.anchoredPosition = new Vector2( 0, -44 );
				ElementImageRT.sizeDelta        = new Vector2( 150, 150 );

				// With vertical anchors from 0 to 1 and a centre pivot, a height change of -194
				// with an offset of -97 moves only the top edge down by 194. That is the image's
				// 44 offset plus its 150 height, and the bottom stays in place.
				DescriptionRT.anchorMin        = new Vector2( 0, .0f );
				DescriptionRT.anchorMax        = new Vector2( 1, 1 );
				DescriptionRT.pivot            = new Vector2( 0.5f, 0.5f );
				DescriptionRT.anchoredPosition = new Vector2( 0, -97 );
				DescriptionRT.sizeDelta        = new Vector2( 0, -194 );

				ElementImageButton.onClick.AddListener(
					() => {
						if ( !CanElementBeActivated() ) return;

						CS_DialogModule.DialogController.OpenImagePreview( ElementData.Title, ElementImage );
					}
				);
			}
			else
			{
				ElementImage.gameObject.SetActive( false );

				DescriptionRT.anchorMin        = new Vector2( 0, .0f );
				DescriptionRT.anchorMax        = new Vector2( 1, 1 );
				DescriptionRT.pivot            = new Vector2( 0.5f, 0.5f );
				// The same top-edge shift as the image layout, here 44 with an offset of -22.
				DescriptionRT.anchoredPosition = new Vector2( 0, -22 );
				DescriptionRT.sizeDelta        = new Vector2( 0, -44 );
			}
			
			// This handler is added whether or not the send button is visible.
			SendToPlayersButton.onClick.AddListener(
				() => {
					
					if ( !CanElementBeActivated() ) return;
					
					SendTheWrapUpPoint();
				}
			);
			
			// When updating, the size is recomputed here because the layout may have switched
			// between image and text-only.
			if ( IsBeingUpdated ) SizeElement();
		}
		
		void SendTheWrapUpPoint()
		{
			ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>> _PanelDetails = new ModalPanelDetails<UnityAction<List<CS_ConnectedPlayerData>>>( "Who do you want to send the wrap up point to?",
			                                                                                                                                             "Connected Player Compendium" );
			_PanelDetails.Button1Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>( "Cancel",
			                                                               delegate( List<CS_ConnectedPlayerData> _ChosenCharacters ){} );	
			_PanelDetails.Button2Details = new EventButtonDetails<UnityAction<List<CS_ConnectedPlayerData>>>(
				"Send Wrap Up",
				delegate( List<CS_ConnectedPlayerData> _ChosenCharacters )
				{
					// Options are read again at send time, so the current options are used rather
					// than those seen at display.
					string _OptionString = "";
					string[] _StringArray;
					if      ( string.IsNullOrEmpty( ElementData.Options ) )          _StringArray = new string[]   { "" };
					else if ( ElementData.Options.Contains( "|" ) )                  _StringArray = ElementData.Options.Split( '|' );
					else                                                             _StringArray = new string[]   { ElementData.Options };
			
					bool _IsRequireAck = CS_CampaignPlayerFunctions.GetOption( _StringArray, "REQUIREACK", ref _OptionString );
					// An empty selection sends nothing. Each selected player gets its own
					// instruction carrying their network and character IDs, plus the element's
					// unique ID, title and text.
					foreach ( CS_ConnectedPlayerData _ConnectedPlayer in _ChosenCharacters )
					{
						CS_ConnectedInstructionData _InstructionData = new CS_ConnectedInstructionData();
						_InstructionData.NetworkID = _ConnectedPlayer.NetworkID;
						_InstructionData.CharacterID = _ConnectedPlayer.CharacterSheet.CharacterID;
						_InstructionData.CharacterUniqueID = _ConnectedPlayer.CharacterUniqueID;
						_InstructionData.StringArray = new string[] { GetUniqueElementID(), ElementData.Title, ElementData.Text };
						_InstructionData.BoolArray = new bool[] { true };
						_InstructionData.IntArray = new int[] { 4 };
						
						// The image is attached only under the same condition that showed it in
						// SetUpElementDisplay, taken from the displayed sprite's texture through
						// Decompress.
						if ( !string.IsNullOrEmpty( ElementData.Image ) || ( !string.IsNullOrEmpty( ElementData.BundleID ) && !string.IsNullOrEmpty( ElementData.BundleItemID ) ) )
							_InstructionData.Texture2DImage = ElementImage.sprite.texture.Decompress();
						
						CS_ServerCharacterFunctions.ServerCharacterFunctionsInstance.CampaignNoteToPlayer( _InstructionData );
					}
				}
			);
			CS_DialogGameModule.DialogController.CharacterMultiSelectDialog( _PanelDetails, false, null, null, true );
		}
		#endregion
	}
}
