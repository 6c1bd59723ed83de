/*
 * Runs a singleton list of timers, each keyed by its element's chapter, location, area and element
 * IDs. Real-time timers count down in Update by frame time multiplied by their multiplier. Rounds
 * timers move only when UpdateRoundsTurns is called. Time-spliced timers freeze while splicing is
 * on and step six seconds per UpdateTimeSplice call. Setup methods create or refresh an entry, the
 * start, pause, reset and remove methods find it again through GetTimer, and the formatting
 * methods turn its state into button, footer and list text. Nothing counts in Update until the
 * global active flag is set.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using SellaTro.Data;
using static SellaTro.CS_DialogModule;


namespace SellaTro
{
    /// <summary>
    /// Only the first instance is kept; any later copy destroys its own GameObject in Awake.
    /// </summary>
    public class CS_GlobalTimers : MonoBehaviour
    {
        // *** PROPERTIES **************************************************
        public List<TimerEntry> GlobalTimerList = new List<TimerEntry>();

        // *** STATIC OBJECTS **********************************************
        public static CS_GlobalTimers GlobalTimersInstance;

        // *** UI OBJECTS **************************************************
        private bool GlobalTimersActive = false;
        /// <summary>
        /// While true, Update skips entries flagged TimeSpliced, so only UpdateTimeSplice moves
        /// them.
        /// </summary>
        private bool TimeSplicingActive = false;
        /// <summary>
        /// Footer text target; the display methods return early or skip writing while it is null.
        /// </summary>
        private TextMeshProUGUI TimerDisplayText = null;

        #region *** MAIN METHODS **************************************************

        private void Awake()
        {
            if (GlobalTimersInstance == null)
                GlobalTimersInstance = this;
            else if (GlobalTimersInstance != this)
                Destroy(gameObject);
        }

        private void Update()
        {
            if (!GlobalTimersActive)
                return;

            // Iterates backwards so that an entry removed by TimerIsUpEvent during UpdateDisplay
            // does not shift the indices still to visit.
            for (int i = GlobalTimerList.Count - 1; i >= 0; i--)
            {
                // Frame time never ticks rounds timers. Stopped timers are skipped too, and so are
                // spliced timers while splicing is on.
                if (!GlobalTimerList[i].TimerRunning || (GlobalTimerList[i].IsRoundsTimer) || (TimeSplicingActive && GlobalTimerList[i].TimeSpliced))
                    continue;

                // With TimeMultiplier 2, a 0.5 s frame removes 1 s. TimeLeft can drop below zero
                // in a frame before the time-up check sees it.
                GlobalTimerList[i].TimeLeft -= (Time.deltaTime * GlobalTimerList[i].TimeMultiplier);

                UpdateDisplay(i);
            }

            // After every entry has ticked, the footer is refreshed with the running real-time
            // timer closest to running out.
            if(GlobalTimerList.Count > 0)
                DisplayTimerWithLeastTime();

        }

        public void ToggleGlobalActive()
        {
            GlobalTimersActive = !GlobalTimersActive;
        }

        /// <summary>
        /// Passing true for the second argument empties the list, dropping all timer state at once.
        /// </summary>
        public void SetGlobalTimerActive(bool _GlobalTimersActive, bool _ClearAllTimers = false)
        {
            GlobalTimersActive = _GlobalTimersActive;

            if(_ClearAllTimers)
                GlobalTimerList.Clear();
        }

        #endregion

        #region *** TIMER METHODS **************************************************
        /// <summary>
        /// Builds the key that links an element to its entry; e.g. chapter 1, location 2, area 3,
        /// element 4 gives "C1L2A3E4". Elements with the same four IDs share one entry.
        /// </summary>
        private string _GetTimerID(CS_TimerElement _TimerElement)
        {
            return string.Format("C{0}L{1}A{2}E{3}", _TimerElement.ElementData.ChapterID, _TimerElement.ElementData.LocationID, _TimerElement.ElementData.AreaID, _TimerElement.ElementData.ElementID);
        }

        public void AssignTimerDisplay(TextMeshProUGUI _TimerDisplay)
        {
            TimerDisplayText = _TimerDisplay;
        }

        /// <summary>
        /// Creates an entry the first time an element is seen. If the entry exists and is stopped,
        /// its totals are re-read from the options and TimeLeft is refilled. If it is running, only
        /// the element reference is swapped, so the countdown continues. Title, description and
        /// flags are set only at creation.
        /// </summary>
        public void SetUpNewRealTimeTimer(CS_TimerElement _TimerElement, string _Options)
        {
            TimerEntry ExistingTimer = GetTimer(_TimerElement);

            if (ExistingTimer == null)
            {

                TimerEntry Entry = new TimerEntry();
                Entry.TimerElement = _TimerElement;

                Entry.ID = _GetTimerID(_TimerElement);
                Entry.Title = _TimerElement.ElementData.Title;
                Entry.Description = _TimerElement.ElementData.Text;
                Entry.IsRoundsTimer = false;
                Entry.IsGlobalTimer = _TimerElement.IsGlobalTimer;
                Entry.TimeSpliced = _TimerElement.IsTimeSpliced;
                Entry.IsContinuous = _TimerElement.IsContinuous;

                _SetTime(_Options, out Entry.MinutesRoundsTotal, out Entry.SecondsTurnsTotal);

                // Options "2:30" give 2 minutes and 30 seconds, so TimeTotal is 150.
                Entry.TimeTotal = Entry.SecondsTurnsTotal + (Entry.MinutesRoundsTotal * 60);
                Entry.TimeLeft = Entry.TimeTotal;

                GlobalTimerList.Add(Entry);
            }
            else if(!ExistingTimer.TimerRunning)
            {
                ExistingTimer.TimerElement = _TimerElement;

                _SetTime(_Options, out ExistingTimer.MinutesRoundsTotal, out ExistingTimer.SecondsTurnsTotal);

                ExistingTimer.TimeTotal = ExistingTimer.SecondsTurnsTotal + (ExistingTimer.MinutesRoundsTotal * 60);
                ExistingTimer.TimeLeft = ExistingTimer.TimeTotal;
            }
            else
                ExistingTimer.TimerElement = _TimerElement;

        }

        /// <summary>
        /// Follows the same create and refresh rules as the real-time setup. The difference is that
        /// the entry counts rounds and turns: TimeTotal stays 0, splicing is off, and the left
        /// counts start at the totals.
        /// </summary>
        public void SetUpNewRoundsTimer(CS_TimerElement _TimerElement, string _Options)
        {
            TimerEntry ExistingTimer = GetTimer(_TimerElement);

            if (ExistingTimer == null)
            {

                TimerEntry Entry = new TimerEntry();
                Entry.TimerElement = _TimerElement;

                Entry.ID = _GetTimerID(_TimerElement);
                Entry.Title = _TimerElement.ElementData.Title;
                Entry.Description = _TimerElement.ElementData.Text;
                Entry.IsRoundsTimer = true;
                Entry.IsGlobalTimer = _TimerElement.IsGlobalTimer;
                Entry.TimeSpliced = false;
                Entry.IsContinuous = _TimerElement.IsContinuous;

                _SetTime(_Options, out Entry.MinutesRoundsTotal, out Entry.SecondsTurnsTotal);

                Entry.TimeTotal = 0f;
                Entry.TimeLeft = Entry.TimeTotal;

                Entry.MinutesRoundsLeft = Entry.MinutesRoundsTotal;
                Entry.SecondsTurnsLeft = Entry.SecondsTurnsTotal;

                GlobalTimerList.Add(Entry);
            }
            else if (!ExistingTimer.TimerRunning)
            {
                ExistingTimer.TimerElement = _TimerElement;

                _SetTime(_Options, out ExistingTimer.MinutesRoundsTotal, out ExistingTimer.SecondsTurnsTotal);

                // Refreshing a stopped rounds timer here leaves its left counts as they were.
                // UpdateTimerDescription refills them for stopped rounds timers.
                ExistingTimer.TimeTotal = 0f;
                ExistingTimer.TimeLeft = ExistingTimer.TimeTotal;
            }
            else
                ExistingTimer.TimerElement = _TimerElement;

        }

        /// <summary>
        /// Toggles running, except that a timer already out of time is reset and started instead.
        /// </summary>
        public void StartPauseExistingTimer(CS_TimerElement _TimerElement)
        {
            TimerEntry Entry = GetTimer(_TimerElement);

            if (Entry != null)
            {
                if (Entry.IsRoundsTimer)
                {
                    // A rounds timer counts as expired when both counts are at zero or below, or
                    // when it has a rounds total and its rounds count has reached zero.
                    // TimerDisplayFormat and ButtonDisplayFormat use the same test.
                    if ((Entry.MinutesRoundsLeft <= 0f && Entry.SecondsTurnsLeft <= 0f) || (Entry.MinutesRoundsTotal > 0 && Entry.MinutesRoundsLeft <= 0))
                    {
                        ResetExistingTimer(Entry);
                        Entry.TimerRunning = true;
                    }
                    else
                        Entry.TimerRunning = !Entry.TimerRunning;
                }
                else
                {

                    if (Entry.TimeLeft <= 0f)
                    {
                        ResetExistingTimer(Entry);
                        Entry.TimerRunning = true;
                    }
                    else
                        Entry.TimerRunning = !Entry.TimerRunning;
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown element; otherwise it optionally refills the timer and then
        /// sets it running without toggling.
        /// </summary>
        public void StartExistingTimer(CS_TimerElement _TimerElement, bool _ResetTimerFirst)
        {
            TimerEntry Entry = GetTimer(_TimerElement);

            if (Entry != null)
            {
                if (_ResetTimerFirst)
                    ResetExistingTimer(Entry);

                Entry.TimerRunning = true;
            }
        }


        public void ResetExistingTimer(CS_TimerElement _TimerElement)
        {
            ResetExistingTimer(GetTimer(_TimerElement));
        }

        /// <summary>
        /// Refills TimeLeft and both left counts from the totals and clears the footer text. A null
        /// entry is ignored, which covers unknown elements passed through the overload.
        /// </summary>
        public void ResetExistingTimer(TimerEntry _TimerEntry)
        {
            if(_TimerEntry != null)
            {
                _TimerEntry.TimeLeft = _TimerEntry.TimeTotal;
                _TimerEntry.MinutesRoundsLeft = _TimerEntry.MinutesRoundsTotal;
                _TimerEntry.SecondsTurnsLeft = _TimerEntry.SecondsTurnsTotal;

                SetAreaFooterTimerText("");
            }
        }

        /// <summary>
        /// With _EndOnlyIfNotActive false, the entry is removed whether or not it is running; with
        /// it true, a running timer is kept. An unknown element does nothing.
        /// </summary>
        public void EndAndRemoveTimer(CS_TimerElement _TimerElement, bool _EndOnlyIfNotActive)
        {
            TimerEntry Entry = GetTimer(_TimerElement);

            if (Entry != null && !_EndOnlyIfNotActive)
                GlobalTimerList.Remove(Entry);
            else if ((Entry != null && !Entry.TimerRunning) && _EndOnlyIfNotActive)
                GlobalTimerList.Remove(Entry);
        }

        /// <summary>
        /// Linear search by the composite ID, which is rebuilt for each comparison; returns null
        /// when no entry matches.
        /// </summary>
        public TimerEntry GetTimer(CS_TimerElement _TimerElement)
        {
            for (int i = 0; i < GlobalTimerList.Count; i++)
                if (GlobalTimerList[i].ID == _GetTimerID(_TimerElement))
                    return GlobalTimerList[i];

            return null;
        }


        /// <summary>
        /// Splits "first:second" into two ints; e.g. "1:45" gives 1 and 45. A null, empty or
        /// colon-free string yields 0 and 0. A part that fails to parse becomes 0, because TryParse
        /// writes 0 on failure. Parts after the second are ignored.
        /// </summary>
        private void _SetTime(string _TimeSettingsString, out int _MinutesRoundsTotal, out int _SecondsTurnsTotal)
        {
            string[] TimeSettingArray;

            if (string.IsNullOrEmpty(_TimeSettingsString))
                TimeSettingArray = new string[] { "" };
            else if (_TimeSettingsString.Contains(":"))
                TimeSettingArray = _TimeSettingsString.Split(':');
            else
                TimeSettingArray = new string[] { _TimeSettingsString };

            if (TimeSettingArray.Length < 2)
            {
                _MinutesRoundsTotal = 0;
                _SecondsTurnsTotal = 0;
            }
            else
            {
                int.TryParse(TimeSettingArray[0], out _MinutesRoundsTotal);
                int.TryParse(TimeSettingArray[1], out _SecondsTurnsTotal);
            }
        }


        /// <summary>
        /// Adds one line per timer. Rounds timers are listed only while running, and real-time
        /// timers only once TimeLeft differs from the total, so untouched real-time timers are left
        /// out.
        /// </summary>
        public string DisplayAllTimersInList()
        {
            StringBuilder TheTimerList = new StringBuilder();

            for (int i = 0; i < GlobalTimerList.Count; i++)
            {
                if (GlobalTimerList[i].IsRoundsTimer)
                {
                    if (GlobalTimerList[i].TimerRunning)
                        TheTimerList.AppendLine(TimerDisplayFormat(GlobalTimerList[i]));
                }
                else
                {
                    if (GlobalTimerList[i].TimeLeft != GlobalTimerList[i].TimeTotal)
                        TheTimerList.AppendLine(TimerDisplayFormat(GlobalTimerList[i]));
                }
                
            }

            return TheTimerList.ToString();
        }

        /// <summary>
        /// Shows the first running real-time timer in list order; nothing is written if none is
        /// running.
        /// </summary>
        public void DisplayFirstActiveTimer()
        {
            if (TimerDisplayText == null)
                return;

            for (int i = 0; i < GlobalTimerList.Count; i++)
            {
                if (GlobalTimerList[i].TimerRunning && (!GlobalTimerList[i].IsRoundsTimer))
                {
                    TimerDisplayText.text = TimerDisplayFormat(GlobalTimerList[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Picks the running real-time timer with the smallest TimeLeft; on a tie the earlier one
        /// wins because the comparison is strictly less-than. The text stays unchanged when no
        /// timer qualifies.
        /// </summary>
        public void DisplayTimerWithLeastTime()
        {
            if (TimerDisplayText == null)
                return;

            float MinTime = float.MaxValue;
            int DisplayTime = -1;

            for (int i = 0; i < GlobalTimerList.Count; i++)
            {
                if (GlobalTimerList[i].TimerRunning && (!GlobalTimerList[i].IsRoundsTimer) && GlobalTimerList[i].TimeLeft < MinTime)
                {
                    MinTime =  GlobalTimerList[i].TimeLeft;
                    DisplayTime = i;
                }
            }

            if(DisplayTime >= 0)
                TimerDisplayText.text = TimerDisplayFormat(GlobalTimerList[DisplayTime]);

        }


        /// <summary>
        /// For rounds timers the result is time's up, the running counts, the paused counts once
        /// they differ from the totals, or empty text. Real-time timers are checked in order: out
        /// of time, spliced while splicing is on, normal speed, multiplied speed, then paused. The
        /// minutes and seconds shown are the values UpdateDisplay last wrote.
        /// </summary>
        public string TimerDisplayFormat(TimerEntry _TimerEntry)
        {
            if(_TimerEntry.IsRoundsTimer)
            {
                if ((_TimerEntry.MinutesRoundsLeft <= 0 && _TimerEntry.SecondsTurnsLeft <= 0) || (_TimerEntry.MinutesRoundsTotal > 0 && _TimerEntry.MinutesRoundsLeft <= 0))
                    return string.Format("\"{0}\" RND Timer: !! TIME\'S UP !!", _TimerEntry.Title);
                else if (_TimerEntry.TimerRunning)
                    return string.Format("\"{0}\" Timer: {1:0} Rnds {2:0} Turns", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft);
                else if ((_TimerEntry.MinutesRoundsLeft != _TimerEntry.MinutesRoundsTotal || _TimerEntry.SecondsTurnsLeft != _TimerEntry.SecondsTurnsTotal) && !_TimerEntry.TimerRunning)
                    return string.Format("\"{0}\" Timer: {1:0} Rnds {2:0} Turns (paused)", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft);
                else
                    return "";
            }
            else
            {
                if (_TimerEntry.TimeLeft <= 0)
                    return string.Format("\"{0}\" Timer: !! TIME\'S UP !!", _TimerEntry.Title);
                else if (_TimerEntry.TimerRunning && _TimerEntry.TimeSpliced && TimeSplicingActive)
                    return string.Format("\"{0}\" Timer: {1:00}:{2:00} (spliced)", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft);
                else if (_TimerEntry.TimerRunning && _TimerEntry.TimeMultiplier == 1f)
                    return string.Format("\"{0}\" Timer: {1:00}:{2:00}", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft);
                else if (_TimerEntry.TimerRunning)
                    return string.Format("\"{0}\" Timer: {1:00}:{2:00} (x{3})", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft, _TimerEntry.TimeMultiplier);
                else if (_TimerEntry.TimeLeft != _TimerEntry.TimeTotal && !_TimerEntry.TimerRunning)
                    return string.Format("\"{0}\" Timer: {1:00}:{2:00} (paused)", _TimerEntry.Title, _TimerEntry.MinutesRoundsLeft, _TimerEntry.SecondsTurnsLeft);
                else
                    return "";
            }
           
        }

        /// <summary>
        /// Copies the new title and text onto the entry. A stopped rounds timer also has its counts
        /// refilled from the totals, so changed totals show before it runs again.
        /// </summary>
        public void UpdateTimerDescription(CS_TimerElement _TimerElement, DS_CampaignElementsJSON.DS_CampaignElementData ElementData)
        {
            TimerEntry ExistingTimer = GetTimer(_TimerElement);

            if(ExistingTimer != null)
            {
                ExistingTimer.Title = ElementData.Title;
                ExistingTimer.Description = ElementData.Text;

                if(ExistingTimer.IsRoundsTimer && !ExistingTimer.TimerRunning)
                {
                    ExistingTimer.MinutesRoundsLeft = ExistingTimer.MinutesRoundsTotal;
                    ExistingTimer.SecondsTurnsLeft = ExistingTimer.SecondsTurnsTotal;
                }

            }

        }

        /// <summary>
        /// Builds a rich-text button label: a global or local heading with a stage tag, placed
        /// above the title. An element with no entry is labelled invalid.
        /// </summary>
        public string ButtonDisplayFormat(CS_TimerElement _TimerElement)
        {
            TimerEntry Entry = GetTimer(_TimerElement);

            if (Entry != null)
            {
                if (Entry.IsRoundsTimer)
                {
                    string TimerStage = "";
                    if ((Entry.MinutesRoundsLeft <= 0 && Entry.SecondsTurnsLeft <= 0) || (Entry.MinutesRoundsTotal > 0 && Entry.MinutesRoundsLeft <= 0))
                        TimerStage = " (Time's Up)";
                    else if (Entry.TimerRunning)
                        TimerStage = " (Running)";
                    else if ((Entry.MinutesRoundsLeft != Entry.MinutesRoundsTotal || Entry.SecondsTurnsLeft != Entry.SecondsTurnsTotal) && !Entry.TimerRunning)
                        TimerStage = " (Paused)";
                    else
                        TimerStage = "";


                    // Invalid means neither total is positive, as with options "0:0" or options
                    // without a colon.
                    if (Entry.MinutesRoundsTotal <= 0 && !(Entry.SecondsTurnsTotal > 0))
                        return Entry.Title + "<br><size=12>(Invalid Rnd Timer)</size>";
                    else if (Entry.IsGlobalTimer)
                        return string.Format("<size=14><u>Global Rnd Timer{0}</u></size><br>{1}", TimerStage, Entry.Title);
                    else
                        return string.Format("<size=14><u>Rnd Timer{0}</u></size><br>{1}", TimerStage, Entry.Title);

                }
                else
                {
                    string TimerStage = "";
                    if (Entry.TimeLeft <= 0)
                        TimerStage = " (Time's Up)";
                    else if (Entry.TimerRunning)
                        TimerStage = " (Running)";
                    else if (Entry.TimeLeft != Entry.TimeTotal && !Entry.TimerRunning)
                        TimerStage = " (Paused)";
                    else
                        TimerStage = "";


                    if (Entry.MinutesRoundsTotal <= 0 && !(Entry.SecondsTurnsTotal > 0))
                        return Entry.Title + "<br><size=12>(Invalid Timer)</size>";
                    else if (Entry.IsGlobalTimer)
                        return string.Format("<size=14><u>Global Timer{0}</u></size><br>{1}", TimerStage, Entry.Title);
                    else
                        return string.Format("<size=14><u>Timer{0}</u></size><br>{1}", TimerStage, Entry.Title);

                }
            }
            else
                return _TimerElement.ElementData.Title + "<br><size=12>(Invalid Timer)</size>";
        }

        /// <summary>
        /// Splits TimeLeft into whole minutes and seconds; e.g. 150.7 gives 2 and 30. It then fires
        /// the time-up event when the countdown is at zero or below.
        /// </summary>
        private void UpdateDisplay(int _Index)
        {
            GlobalTimerList[_Index].MinutesRoundsLeft = Mathf.FloorToInt(GlobalTimerList[_Index].TimeLeft / 60);
            GlobalTimerList[_Index].SecondsTurnsLeft = Mathf.FloorToInt(GlobalTimerList[_Index].TimeLeft % 60);

            // Requiring TimerRunning makes a non-continuous timer fire only once, because
            // StopTimer clears the flag. A continuous timer is refilled and keeps running.
            if(GlobalTimerList[_Index].TimeLeft <= 0 && GlobalTimerList[_Index].TimerRunning)
            {
                TimerIsUpEvent(GlobalTimerList[_Index]);
            }
        }

        /// <summary>
        /// Continuous timers are reset and keep running. Other timers are stopped, and a global
        /// timer whose element reference is null is also removed from the list. In both cases a
        /// dialog names the timer.
        /// </summary>
        private void TimerIsUpEvent(TimerEntry _TimerEntry)
        {
            if(_TimerEntry.IsContinuous)
            {
                ResetExistingTimer(_TimerEntry);
                DialogController.DisplayInformationBox("Timer Is Up on:<br>" + _TimerEntry.Title + "<br>Restarting continuous timer.");
            }
            else
            {
                StopTimer(_TimerEntry);
                DialogController.DisplayInformationBox("Timer Is Up on:<br>" + _TimerEntry.Title);

                if ((_TimerEntry.IsGlobalTimer) && _TimerEntry.TimerElement == null)
                    GlobalTimerList.Remove(_TimerEntry);
            }
        }

        /// <summary>
        /// Besides clearing the running flag, this relabels the element's start/stop button through
        /// ButtonDisplayFormat and clears the footer text.
        /// </summary>
        private void StopTimer(TimerEntry _TimerEntry)
        {
            _TimerEntry.TimerRunning = false;

            if (_TimerEntry.TimerElement != null)
                _TimerEntry.TimerElement.StartStopTimerButton.gameObject.GetComponentInChildren<TextMeshProUGUI>().text = ButtonDisplayFormat(_TimerEntry.TimerElement);

            SetAreaFooterTimerText("");
        }

        /// <summary>
        /// Moves every running rounds timer one step back or forward. Rounds are counted when a
        /// rounds total is set, otherwise turns. With 3 rounds total, three forward calls reach 0
        /// and fire the time-up event.
        /// </summary>
        public void UpdateRoundsTurns(bool _IncreaseTurn = true)
        {
            // Runs backwards because TimerIsUpEvent may remove an entry.
            for (int i = GlobalTimerList.Count - 1; i >= 0; i--)
                if (GlobalTimerList[i].IsRoundsTimer && GlobalTimerList[i].TimerRunning)
                {
                    if (GlobalTimerList[i].MinutesRoundsTotal > 0)
                        GlobalTimerList[i].MinutesRoundsLeft += (_IncreaseTurn) ? -1 : 1;
                    else if (GlobalTimerList[i].SecondsTurnsTotal > 0)
                        GlobalTimerList[i].SecondsTurnsLeft += (_IncreaseTurn) ? -1 : 1;

                    if ((GlobalTimerList[i].MinutesRoundsTotal > 0 && GlobalTimerList[i].MinutesRoundsLeft <= 0) || (GlobalTimerList[i].SecondsTurnsTotal > 0 && GlobalTimerList[i].SecondsTurnsLeft <= 0))
                        TimerIsUpEvent(GlobalTimerList[i]);
                }
        }

        /// <summary>
        /// Sets the flag that freezes spliced timers in Update; passing false lets them count with
        /// frame time again.
        /// </summary>
        public void PauseTimeSplicedTimers(bool _TimeSplicingActive = true)
        {
            TimeSplicingActive = _TimeSplicingActive;
        }

        /// <summary>
        /// Moves every time-spliced timer by six seconds, whether running or not; e.g. 10 s left
        /// and one decrease leaves 4 s.
        /// </summary>
        public void UpdateTimeSplice(bool _Decrease = true)
        {
            for (int i = GlobalTimerList.Count - 1; i >= 0; i--)
                if (GlobalTimerList[i].TimeSpliced)
                {
                    GlobalTimerList[i].TimeLeft += (_Decrease) ? -6 : 6;

                    // Only a timer that still has time is switched on. One pushed to zero or below
                    // keeps its running state, so UpdateDisplay fires the time-up event only if it
                    // was already running.
                    if (GlobalTimerList[i].TimeLeft > 0f)
                        GlobalTimerList[i].TimerRunning = true;

                    UpdateDisplay(i);
                }

            if(GlobalTimerList.Count > 0)
                DisplayTimerWithLeastTime();
        }

        public void SetAreaFooterTimerText(string _NewText)
        {
            if(TimerDisplayText != null)
                TimerDisplayText.text = _NewText;
        }

        #endregion


        #region *** SUB-CLASSES **************************************************
        /// <summary>
        /// Holds the mutable state of one timer. For real-time timers the MinutesRounds and
        /// SecondsTurns fields hold minutes and seconds derived from TimeLeft. For rounds timers
        /// they hold rounds and turns counted directly, and TimeTotal stays 0.
        /// </summary>
        public class TimerEntry
        {
            internal string ID;
            internal string Title;
            internal string Description;
            internal bool TimerRunning = false;
            internal bool TimeSpliced = false;
            internal bool IsRoundsTimer = false;
            internal bool IsGlobalTimer = false;
            internal bool IsContinuous = false;
            internal float TimeLeft = 0f;
            internal float TimeTotal = 0f;
            internal int MinutesRoundsLeft = 0;
            internal int SecondsTurnsLeft = 0;
            internal int MinutesRoundsTotal = 0;
            internal int SecondsTurnsTotal = 0;
            /// <summary>
            /// Scales frame time in Update; TimerDisplayFormat shows "(xN)" when this is not 1.
            /// </summary>
            internal float TimeMultiplier = 1f;
            /// <summary>
            /// Link back to the UI element. Each setup call replaces it, and StopTimer uses it to
            /// relabel the element's button.
            /// </summary>
            internal CS_TimerElement TimerElement = null;
        }

        #endregion
    }
}
