/*
 * Sends a stored URL through the server's RESTful call to all network targets, either when the
 * element's button is clicked or on display when the options carry AUTOSTART. Listeners are wired
 * after the asset bundle has loaded. Display setup reads the pipe-separated options, and
 * SetDesigner moves the button between the designer and play layouts. Automatic play and editing
 * both check the Total Immersion sub-mode and show an upgrade notice below it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_SyrinscapeElement : BC_CampaignPlayerElement
	{
		[Header("Syrinscape Element Specific Components")]
		public Button PlaySyrinscape = null;
		[SerializeField] private RectTransform PlaySyrinscapeRect = null;
		[Range(0.0f, 1.0f)] public float PlayMaxVolume = 1.0f;
		
		#region BC_CampaignPlayerElement Members
		internal override IEnumerator AfterAssetBundleIsLoaded(  )
		{
			SetUpListeners();
			yield return null;
		}
		
		// This is for setting up the listeners on the elements
		void SetUpListeners(  )
		{
			// When the element is being updated, the old handlers are cleared first so a rebuilt
			// element does not stack a second click handler. With an empty URL the button is then
			// left with no handler at all.
			if ( IsBeingUpdated ) PlaySyrinscape.onClick.RemoveAllListeners();
			
			if ( !string.IsNullOrEmpty( ElementData.URL ) )
			{
				PlaySyrinscape.onClick.AddListener(
					() => {
						if ( !CanElementBeActivated() ) return;
							
						CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL( TNet.Target.All, ElementData.URL, false );
					}
				);
			}
		}
		void Play()
		{
			// Designer mode returns before the tier check, so neither the upgrade notice nor the
			// request happens while authoring.
			if ( CS_CampaignPlayerController.DesignerMode ) return;
			
			if ( CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_TOTALIMMERSION__ && !string.IsNullOrEmpty( ElementData.URL ) )
			{
				CS_DialogModule.DialogController.DisplayInformationBox( "<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.", 0.0f );
			}
			else if ( !string.IsNullOrEmpty( ElementData.URL ) )
				CS_ServerGeneralFunctions.ServerGeneralFunctionsInstance.RestfulURL( TNet.Target.All, ElementData.URL, false );
		}

		internal override void SizeElement()
		{
			ElementRectTransform.sizeDelta = new Vector2( 0, 85 );
		}

		internal override void SetUpElementDisplay()
		{
			Description.SetText(ElementData.Title);
			string _String = "";
			string[] _StringArray;
			// Options are split on '|'. Null or empty gives one empty entry, a single option gives
			// a one-item array, and "AUTOSTART|X" gives two entries for GetOption to check.
			if      ( string.IsNullOrEmpty( ElementData.Options ) )          _StringArray = new string[]   { "" };
			else if ( ElementData.Options.Contains( "|" ) )                  _StringArray = ElementData.Options.Split( '|' );
			else                                                             _StringArray = new string[]   { ElementData.Options };
			
			// AUTOSTART is acted on only when the element is not being updated, so editing it does
			// not send the URL again.
			if ( !IsBeingUpdated && CS_CampaignPlayerFunctions.GetOption( _StringArray, "AUTOSTART", ref _String ) ) Play();
		}
		
		internal override void SetDesigner()
		{
			base.SetDesigner();
			
			if ( CS_CampaignPlayerController.DesignerMode )
			{
				PlaySyrinscapeRect.transform.localPosition    = new Vector3  ( 0, -42.5f, 0 );
				PlaySyrinscapeRect.anchoredPosition           = new Vector2  ( 0,  0     );
				PlaySyrinscapeRect.sizeDelta                  = new Vector2  (-100, -20  );
			}
			else
			{
				// The play layout shifts the button 20 to the right and makes it 40 wider than the
				// designer layout (-60 against a -100 size delta).
				PlaySyrinscapeRect.transform.localPosition    = new Vector3  ( 20, -42.5f, 0 );
				PlaySyrinscapeRect.anchoredPosition           = new Vector2  ( 20, 0     );
				PlaySyrinscapeRect.sizeDelta                  = new Vector2  ( -60, -20  );
			}
		}
		
		// This is for setting up what happens when the edit element button is pressed
		internal override void EditElementClick(  )
		{
			if ( CS_Globals.SubMode < CS_GlobalConst.___SUBMODE_TOTALIMMERSION__ )
			{
				CS_DialogModule.DialogController.DisplayInformationBox( "<color=yellow><b><u>Upgrade for Total Immersion</u></b></color><br>Mood, Music and SFX are only available for the Total Immersion Tier.", 0.0f );
			}
			else
			{
				base.EditElementClick();
			}
			
		}
		#endregion
	}
}
