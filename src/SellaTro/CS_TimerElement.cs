/*
 * Runs a timer element whose state lives in the shared CS_GlobalTimers instance, keyed by this
 * element. SetUpElementDisplay turns the options into flags and registers either a rounds timer
 * (TIMERRD:) or a real-time timer (TIMERRT:), then refreshes the description and the button label.
 * The button toggles start and pause, and for players the edit button resets the timer. OnDestroy
 * ends and removes the timer from the shared store. After each change the button text is read
 * again from ButtonDisplayFormat, so the label follows the global timer state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SellaTro
{
	public class CS_TimerElement : BC_CampaignPlayerElement
	{
		[Header("Timer Specific Components")]
        public Button StartStopTimerButton = null;
        [SerializeField] RectTransform StartStopTimerButtonRect = null;
        
        /// <summary>
        /// These flags are set from the options in SetUpElementDisplay; until then they keep their
        /// false defaults.
        /// </summary>
        internal bool IsAutoStartTimer         = false;
        internal bool IsGlobalTimer            = false;
        internal bool IsTimeSpliced            = false;
        internal bool IsContinuous             = false;
        internal bool IsRoundsTimer            = false;
		
		#region BC_CampaignPlayerElement Members
		internal override IEnumerator AfterAssetBundleIsLoaded(  )
		{
			SetUpListeners();
			yield return null;
		}
		
		// This is for setting up the listeners on the elements
		void SetUpListeners(  )
		{
			if ( IsBeingUpdated ) StartStopTimerButton.onClick.RemoveAllListeners();
			StartStopTimerButton.onClick.AddListener(
				() => {
					
					if ( !CanElementBeActivated() ) return;
						  
					CS_GlobalTimers.GlobalTimersInstance.StartPauseExistingTimer( this );
					StartStopTimerButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalTimers.GlobalTimersInstance.ButtonDisplayFormat( this );
					// The entry is fetched again after the toggle. Only when it is now stopped is
					// the footer set to its formatted time.
					CS_GlobalTimers.TimerEntry _Timer = CS_GlobalTimers.GlobalTimersInstance.GetTimer( this );
					if ( !_Timer.TimerRunning ) CS_GlobalTimers.GlobalTimersInstance.SetAreaFooterTimerText( CS_GlobalTimers.GlobalTimersInstance.TimerDisplayFormat( _Timer ) );
				}
			);
            
            // Auto start reads IsAutoStartTimer, which only SetUpElementDisplay sets, so it stays
            // off unless that ran first. It is also skipped in designer mode.
            if ( IsAutoStartTimer && !CS_CampaignPlayerController.DesignerMode )
            {
                CS_GlobalTimers.GlobalTimersInstance.StartExistingTimer( this, false );
                StartStopTimerButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalTimers.GlobalTimersInstance.ButtonDisplayFormat( this );
            }
            
		}

		internal override void SetUpElementDisplay()
		{
			string _String = "";
			string[] _StringArray;
			// Options are split on '|'. Null or empty gives one empty entry, and a single option
			// gives a one-item array. For example, "AUTOSTART|TIMERRD:10" gives two entries for
			// the GetOption checks below.
			if      ( string.IsNullOrEmpty( ElementData.Options ) )          _StringArray = new string[]   { "" };
			else if ( ElementData.Options.Contains( "|" ) )                  _StringArray = ElementData.Options.Split( '|' );
			else                                                             _StringArray = new string[]   { ElementData.Options };
			
            IsAutoStartTimer = CS_CampaignPlayerFunctions.GetOption( _StringArray, "AUTOSTART", ref _String );
            IsGlobalTimer    = CS_CampaignPlayerFunctions.GetOption( _StringArray, "TIMEGL",    ref _String );
            IsTimeSpliced    = CS_CampaignPlayerFunctions.GetOption( _StringArray, "TIMESP",    ref _String );
            IsContinuous     = CS_CampaignPlayerFunctions.GetOption( _StringArray, "CONTINUOUS", ref _String );
            
            // Rounds takes precedence: if both TIMERRD: and TIMERRT: are present, only a rounds
            // timer is set up. If neither is present, no timer is registered here and
            // IsRoundsTimer keeps its previous value.
            if      ( CS_CampaignPlayerFunctions.GetOption( _StringArray, "TIMERRD:", ref _String ) )
            {
                // The string GetOption wrote into _String for the matched option is what the timer
                // setup receives.
                CS_GlobalTimers.GlobalTimersInstance.SetUpNewRoundsTimer       ( this, _String );
                IsRoundsTimer = true;
            }
            else if ( CS_CampaignPlayerFunctions.GetOption( _StringArray, "TIMERRT:", ref _String ) )
            {
                CS_GlobalTimers.GlobalTimersInstance.SetUpNewRealTimeTimer       ( this, _String );
                IsRoundsTimer = false;
            }
            
            CS_GlobalTimers.GlobalTimersInstance.UpdateTimerDescription( this, ElementData );
            
			StartStopTimerButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalTimers.GlobalTimersInstance.ButtonDisplayFormat( this );
		}

        void OnDestroy()
        {
            // The IsGlobalTimer flag parsed from TIMEGL is handed to the shared store when the
            // timer is ended and removed.
            CS_GlobalTimers.GlobalTimersInstance.EndAndRemoveTimer( this, IsGlobalTimer );
        }

		internal override void SizeElement()
		{
			ElementRectTransform.sizeDelta = new Vector2( 0, 85 );
		}

		internal override void SetDesigner()
		{
			// The four arrange and delete buttons are toggled here directly instead of through
			// base.SetDesigner.
			MoveElementUp.gameObject.SetActive        ( CS_CampaignPlayerController.DesignerMode );
			DeleteElement.gameObject.SetActive        ( CS_CampaignPlayerController.DesignerMode );
			MoveElementDown.gameObject.SetActive      ( CS_CampaignPlayerController.DesignerMode );
			MoveElementToNewTrack.gameObject.SetActive( CS_CampaignPlayerController.DesignerMode );
			
			if ( CS_CampaignPlayerController.DesignerMode )
			{
				StartStopTimerButtonRect.transform.localPosition    = new Vector3  ( 0, -42.5f, 0 );
				StartStopTimerButtonRect.anchoredPosition           = new Vector2  ( 0,  0     );
				StartStopTimerButtonRect.sizeDelta                  = new Vector2  (-100, -20  );
			}
			else
			{
				// The play layout shifts the button 20 to the right and makes it 40 wider than the
				// designer layout.
				StartStopTimerButtonRect.transform.localPosition    = new Vector3  ( 20, -42.5f, 0 );
				StartStopTimerButtonRect.anchoredPosition           = new Vector2  ( 20, 0     );
				StartStopTimerButtonRect.sizeDelta                  = new Vector2  ( -60, -20  );
			}
		}
		
		// This is for setting up what happens when the edit element button is pressed
		internal override void EditElementClick(  )
		{
			// For Authors
			if ( CS_CampaignPlayerController.DesignerMode )
			{
				base.EditElementClick();
			}
			// FOR NON AUTHORS
			else 
			{
				// For players the edit button acts as a reset, followed by a fresh button label.
				CS_GlobalTimers.GlobalTimersInstance.ResetExistingTimer( this );
				StartStopTimerButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = CS_GlobalTimers.GlobalTimersInstance.ButtonDisplayFormat( this );
                
				// The footer is cleared only if the timer is not running after the reset.
				if ( !CS_GlobalTimers.GlobalTimersInstance.GetTimer( this ).TimerRunning ) CS_GlobalTimers.GlobalTimersInstance.SetAreaFooterTimerText( "" );
			}
			
		}
		#endregion
	}
}
