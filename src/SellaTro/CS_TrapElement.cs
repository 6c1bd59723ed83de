/*
 * Shows a trap element whose options name a trap category (TRAPT:) and a trap (TRAPN:), looked up
 * in the global trap list data. SetUpElementDisplay labels the button, shows a placeholder and
 * starts GetTrapData. GetTrapData stores the matching trap in TrapData and rewrites the
 * description with the name, category and element text. Clicking opens an information scroller
 * with the trap's description, disarm and damage, prefixed by user notes when the element has
 * text, or a setup notice when no trap was found. SizeElement grows the element to the
 * description's preferred height.
 */
using System.Collections;
using System.Text;
using SellaTro.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_TrapElement : BC_CampaignPlayerElement
	{
		[Header("Experience Specific Components")]
		[SerializeField] Button TriggerTrapButton = null;
		
		/// <summary>
		/// This stays null until GetTrapData finds a match; the click handler treats null as a trap
		/// that is not set up.
		/// </summary>
		DS_TrapsJSON.DS_TrapDataItemData TrapData = null;			
		
		
		#region BC_CampaignPlayerElement Members
		internal override IEnumerator AfterAssetBundleIsLoaded(  )
		{
			SetUpListeners();
			yield return null;
		}
		
		// This is for setting up the listeners on the elements
		void SetUpListeners(  )
		{
			if ( IsBeingUpdated ) TriggerTrapButton.onClick.RemoveAllListeners();
			
			// Without a title no handler is added, so the trigger button does nothing.
			if ( !string.IsNullOrEmpty( ElementData.Title ) )
			{
				TriggerTrapButton.onClick.AddListener(
					() => {
						
						if ( !CanElementBeActivated() ) return;
						
						if ( TrapData == null )
						{
							CS_DialogModule.DialogController.DisplayInformationBox( "<color=yellow>No Trap Selected</color><br>This trap element is not set up correctly.", 0.0f );
						}
						else if ( !string.IsNullOrEmpty( ElementData.Text ) )
						{
							CS_DialogModule.DialogController.DisplayInformationScroller( ElementData.Title,
							                                                             string.Format ("<b><u>User Notes:</u></b><br>{0}<br><br><align=\"center\"><b><u>{1}</u></b></style><br>{2}<br><br><b><u>Disarm:</u></b><br>{3}<br><br><b><u>Damage:</u></b><br>{4}", 
							                                                                            ElementData.Text, 
							                                                                            TrapData.Name, 
							                                                                            TrapData.Description,
							                                                                            TrapData.Disarm,
							                                                                            TrapData.Damage ),
							                                                             0
							                                                           );
						}
						else
						{
							CS_DialogModule.DialogController.DisplayInformationScroller( ElementData.Title,
							                                                             string.Format ("<align=\"center\"><b><u>{0}</u></b></style><br>{1}<br><br><b><u>Disarm:</u></b><br>{2}<br><br><b><u>Damage:</u></b><br>{3}", 
							                                                                            TrapData.Name, 
							                                                                            TrapData.Description,
							                                                                            TrapData.Disarm,
							                                                                            TrapData.Damage ),
							                                                             0
							                                                           );
						}
					}
				);
			}
		}
		
		internal override void SizeElement()
		{
			// Height follows the text but never drops below 115: a preferred height of 80 gives
			// 115, and one of 200 gives 200.
			ElementRectTransform.sizeDelta = new Vector2( 0, Mathf.Max( Description.preferredHeight, 115 ) );
		}
		
		internal override void SetUpElementDisplay()
		{
			string _String = "";
			string[] _StringArray;
			if      ( string.IsNullOrEmpty( ElementData.Options ) )          _StringArray = new string[]   { "" };
			else if ( ElementData.Options.Contains( "|" ) )                  _StringArray = ElementData.Options.Split( '|' );
			else                                                             _StringArray = new string[]   { ElementData.Options };
			
			string _TrapType = null;
			string _TrapName = null;
			if      ( CS_CampaignPlayerFunctions.GetOption( _StringArray, "TRAPT:", ref _String ) ) _TrapType = _String;
			if      ( CS_CampaignPlayerFunctions.GetOption( _StringArray, "TRAPN:", ref _String ) ) _TrapName = _String;
			
			// The label reports a problem when either the name or the category is missing, yet the
			// lookup below still runs with those values.
			if ( string.IsNullOrEmpty( _TrapType ) || string.IsNullOrEmpty( _TrapName ) )           TriggerTrapButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "<size=14>Trap Problem</size><br>(No Trap Selected)";
			else                                                                                    TriggerTrapButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = "<size=14><u>Trigger Trap</u></size><br>" + ElementData.Title;
			Description.SetText( "<align=\"center\"><b><u>Looking Up Trap Data</u></b></align>" );
			
			// Unity runs a coroutine up to its first yield inside StartCoroutine. GetTrapData does
			// all its work before its single yield, so the placeholder text is already replaced
			// when this call returns.
			StartCoroutine( GetTrapData( _TrapType, _TrapName ) );
		}

		internal override void SetDesigner()
		{
			base.SetDesigner();
			
			// This is in here because the text needs to be centered in the table if the buttons are showing
			if ( CS_CampaignPlayerController.DesignerMode ) Description.margin = new Vector4( 40, 120, 40, 10 );
			else                                            Description.margin = new Vector4( 10, 120, 10, 10 );
		}
		
		IEnumerator GetTrapData( string _Type, string _Name )
		{
			// Only the first category equal to _Type is searched: the outer break stops after it
			// whether or not a trap with that name was found. When nothing matches, TrapData keeps
			// whatever value it already had.
			foreach ( DS_TrapsJSON.DS_TrapData _TrapNames in CS_GlobalData.GlobalDataInstance.TrapListData.TrapsJSON.TrapData )
			{
				if ( _TrapNames.Category == _Type )
				{
					foreach ( DS_TrapsJSON.DS_TrapDataItemData _Items in _TrapNames.TrapItem )
					{
						if ( _Items.Name == _Name )
						{
							TrapData = _Items;
							break;
						}
					}
					break;
				}
			}
			
			StringBuilder _StringBuilder = new StringBuilder();
			// The heading is built from the requested name and type rather than from TrapData, so
			// it shows them even when the lookup failed.
			_StringBuilder.Append("<align=\"center\"><b><u>");
			_StringBuilder.Append(_Name);
			_StringBuilder.Append("<br>(");
			_StringBuilder.Append(_Type);
			_StringBuilder.Append(")</u></b></align>");
			_StringBuilder.Append("<br>");
			_StringBuilder.Append(ElementData.Text);
			Description.SetText( _StringBuilder.ToString() );
			
			yield return null;
		}
		#endregion
	}
}
