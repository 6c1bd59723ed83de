using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Util;
using UnityEngine;
using UnityEngine.Events;

namespace Crosstales.DJ.Tool
{
    /// <summary>
    /// Serializable so the event appears in the inspector and its persistent listeners are saved
    /// with the component.
    /// </summary>
    [System.Serializable]
    public class EventPositionReachedEvent : UnityEvent { }

    /// <summary>Unity event in a playing audio-file at a fixed point ('Event.EventTimePosition' relative to the playback).</summary>
    [HelpURL("https://docs.example/dj/api/class_tool_eventer.html")]
    public class Eventer : MonoBehaviour
    {
        #region Variables

        /// <summary>Player to apply the loop.</summary>
        [Tooltip("Player to apply the loop.")]
        public BasePlayer Player;

        /// <summary>Event point definition.</summary>
        [Tooltip("Event point definition.")]
        public EventPoint Event;

        #endregion

        #region Delegates

        public delegate void EventPositionReached(Record record, EventPoint eventPoint);

        /// <summary>An event which is fired when the event position of the event point is reached.</summary>
        public event EventPositionReached OnEventPositionReached;

        #endregion

        #region Public methods
        
        /// <summary>Mode of the event point for the event position (default: normalized position).</summary>
        public Crosstales.DJ.Model.Enum.PointMode Mode
        {
            // Without an Event, the getters return the defaults (normalized mode, 0) and the
            // setters do nothing.
            get => Event?.Mode ?? Crosstales.DJ.Model.Enum.PointMode.NORMALIZED;
            set
            {
                if (Event != null) Event.Mode = value;
            }
        }
        
        /// <summary>Event position of the event point (default: 0, relative to the playback).</summary>
        public float StartTimePosition
        {
            get => Event?.EventTimePosition ?? 0;
            set
            {
                // A negative input is stored as its magnitude, so -3 becomes 3. OnValidate instead
                // sets negative values to 0.
                if (Event != null) Event.EventTimePosition = Mathf.Abs(value);
            }
        }

        /// <summary>Normalized event position of the event point (default: 0).</summary>
        public float EventPosition
        {
            get => Event?.EventPosition ?? 0f;
            set
            {
                // Values outside 0..1 are clamped, so 1.5 stores 1.
                if (Event != null) Event.EventPosition = Mathf.Clamp01(value);
            }
        }
        
        /// <summary>Event sample position of the event point (default: 0).</summary>
        public int EventSamplePosition
        {
            get => Event?.EventSamplePosition ?? 0;
            set
            {
                if (Event != null) Event.EventSamplePosition = Mathf.Abs(value);
            }
        }


        #endregion

        #region Private variables

        /// <summary>
        /// This latch makes the event fire only once per playback. It is reset on any fixed frame
        /// where Event is null or the player is not in playback.
        /// </summary>
        private bool isEventFired;

        #endregion

        #region Events

        [Header("Events")] public EventPositionReachedEvent OnEventPosition;

        #endregion

        #region MonoBehaviour methods

        /// <summary>Start is called before the first frame update.</summary>
        private void Start()
        {
            if (Player == null)
            {
                Debug.LogWarning("No 'Player' added to the Eventer!", this);
            }
        }

        /// <summary>FixedUpdate is called every fixed frame-rate frame.</summary>
        private void FixedUpdate()
        {
            if (Event != null && Player.isPlayback)
            {
                switch (Mode)
                {
                    case Crosstales.DJ.Model.Enum.PointMode.SECONDS:
                        // The checks use >=, so if playback is already past the point, the event
                        // fires on the first fixed frame.
                        if (!isEventFired && Player.Elapsed >= Event.EventTimePosition)
                        {
                            onEventPositionReached(Player.Record, Event);
                        }
                        break;

                    case Crosstales.DJ.Model.Enum.PointMode.SAMPLES:
                        if (!isEventFired && Player.SamplePosition >= Event.EventSamplePosition)
                        {
                            onEventPositionReached(Player.Record, Event);
                        }
                        break;

                    default:
                        // The 0.001 tolerance lets the event fire just short of the target. For
                        // example, a target of 0.5 fires at 0.499.
                        if (!isEventFired && Player.Position >= Event.EventPosition - 0.001f)
                        {
                            onEventPositionReached(Player.Record, Event);
                        }
                        break;
                }
            }
            else
            {
                // Clearing the latch here lets the next playback fire the event again.
                isEventFired = false;
            }
        }

        /// <summary>OnValidate is called when the script is loaded or a value is changed in the inspector (Called in the editor only).</summary>
        private void OnValidate()
        {
            // These are editor-only corrections. Negative values become 0 and the normalized
            // position is kept within 0..1.
            if (Event?.EventTimePosition < 0) Event.EventTimePosition = 0;
            if (Event?.EventSamplePosition < 0) Event.EventSamplePosition = 0;
            if (Event?.EventPosition < 0) Event.EventPosition = 0;
            if (Event?.EventPosition > 1) Event.EventPosition = 1;
        }

        #endregion
        
        #region Private methods

        /// <summary>Event which is fired when the event position of the event point is reached.</summary>
        private void onEventPositionReached(Record record, EventPoint ep)
        {
            // The latch is set before the listeners run, so the event is not raised again on the
            // next fixed frame even if a listener throws.
            isEventFired = true;

            if (Config.DEBUG)
                Debug.Log("onEventPositionReached: " + record + " - " + ep, this);
            
            // The inspector UnityEvent is skipped in editor mode, but the C# event below always
            // fires.
            if (!BaseHelper.isEditorMode)
                OnEventPosition?.Invoke();

            OnEventPositionReached?.Invoke(record, ep);
        }
        
        #endregion
    }
}
