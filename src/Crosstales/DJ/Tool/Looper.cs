/*
 * Keeps a player's playback inside a loop region. On each physics step, FixedUpdate compares the
 * player's current position with the loop end; once the end is reached, it raises both loop events
 * and jumps back to the loop start. The LoopPoint's Mode chooses whether positions are compared in
 * seconds, in samples or as normalized 0..1 values. When EnableStartPosition is set, the handler
 * on the player's OnAudioStart also moves each newly started record to the loop start. The wrapper
 * properties read and write the LoopPoint directly and fall back to defaults when no loop is
 * assigned, while OnValidate keeps the start before the end in the inspector.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Tool
{
    /// <summary>Looper for audio playback.</summary>
    [HelpURL("https://www.vendor.example/media/data/assets/DJ/api/class_vendor_1_1_d_j_1_1_tool_1_1_looper.html")]
    public class Looper : MonoBehaviour
    {
        #region Variables

        /// <summary>Player to apply the loop.</summary>
        [Tooltip("Player to apply the loop.")]
        [FormerlySerializedAs("Player")]
        [SerializeField]
        private BasePlayer player;

        /// <summary>Loop point definition.</summary>
        [Tooltip("Loop point definition.")]
        [FormerlySerializedAs("Loop")]
        [SerializeField]
        private LoopPoint loop;

        /// <summary>Automatically set the record to the start position of the loop (default: false).</summary>
        [Tooltip("Automatically set the record to the start position of the loop (default: false).")]
        [FormerlySerializedAs("EnableStartPosition")]
        [SerializeField]
        private bool enableStartPosition;

        #endregion


        #region Properties    

        /// <summary>Player to apply the loop.</summary>
        public BasePlayer Player
        {
            get {
                return player;
            }
            // Moves the OnAudioStart subscription from the old player to the new one, so only the
            // currently assigned player can trigger onAudioStart.
            set {
                if (Player != null)
                    Player.OnAudioStart -= onAudioStart;

                player = value;

                if (Player != null)
                    Player.OnAudioStart += onAudioStart;
            }
        }

        /// <summary>Loop point definition.</summary>
        public LoopPoint Loop
        {
            get {
                return loop;
            }
            set {
                loop = value;
            }
        }

        /// <summary>Automatically set the record to the start position of the loop (default: false).</summary>
        public bool EnableStartPosition
        {
            get {
                return enableStartPosition;
            }
            set {
                enableStartPosition = value;
            }
        }

        /// <summary>Loop seconds mode.</summary>
        public Model.Enum.PointMode Mode
        {
            get {
                // With no LoopPoint, the getters report fallbacks (the enum's default value, start
                // 0, end 1) and the setters do nothing.
                return loop?.Mode ?? default(Model.Enum.PointMode);
            }
            set {
                if (loop != null)
                    loop.Mode = value;
            }
        }

        /// <summary>Loop start position (in seconds).</summary>
        public float StartTimePosition
        {
            get {
                return loop?.StartTimePosition ?? 0f;
            }
            set {
                // Negative values are stored as their magnitude, e.g. -3 becomes 3, whereas the
                // normalized setters below clamp into 0..1, e.g. 1.4 becomes 1.
                if (loop != null)
                    loop.StartTimePosition = Mathf.Abs(value);
            }
        }

        /// <summary>Loop end position (in seconds).</summary>
        public float EndTimePosition
        {
            get {
                return loop?.EndTimePosition ?? 1f;
            }
            set {
                if (loop != null)
                    loop.EndTimePosition = Mathf.Abs(value);
            }
        }

        /// <summary>Loop start position (normalized).</summary>
        public float StartPosition
        {
            get {
                return loop?.StartPosition ?? 0f;
            }
            set {
                if (loop != null)
                    loop.StartPosition = Mathf.Clamp01(value);
            }
        }

        /// <summary>Loop end position (normalized).</summary>
        public float EndPosition
        {
            get {
                return loop?.EndPosition ?? 1f;
            }
            set {
                if (loop != null)
                    loop.EndPosition = Mathf.Clamp01(value);
            }
        }

        /// <summary>Loop start position (samples).</summary>
        public int StartSamplePosition
        {
            get {
                return loop?.StartSamplePosition ?? 0;
            }
            set {
                if (loop != null)
                    loop.StartSamplePosition = Mathf.Abs(value);
            }
        }

        /// <summary>Loop end position (samples).</summary>
        public int EndSamplePosition
        {
            get {
                return loop?.EndSamplePosition ?? 1;
            }
            set {
                if (loop != null)
                    loop.EndSamplePosition = Mathf.Abs(value);
            }
        }

        #endregion


        #region Events

        /// <summary>Raised when a loop-position reached.</summary>
        public event LoopPositionReached OnLoopPositionReached;

        /// <summary>
        /// Inspector-assignable counterpart of OnLoopPositionReached, invoked without arguments.
        /// </summary>
        [Header("Events")]
        public LoopPositionReachedEvent OnLoopPosition;

        #endregion


        #region MonoBehaviour Methods

        /// <summary>
        /// Subscribes the serialized player, which was assigned without going through the Player
        /// setter.
        /// </summary>
        private void Start()
        {
            if (Player != null)
                Player.OnAudioStart += onAudioStart;
        }

        private void OnDestroy()
        {
            if (Player != null)
                Player.OnAudioStart -= onAudioStart;
        }

        private void FixedUpdate()
        {
            // The end test uses >= because a fixed step seldom lands exactly on the end, so a
            // player that is slightly past it still loops.
            if (loop != null && player != null && player.isPlayback)
            {
                switch (Mode)
                {
                    case Model.Enum.PointMode.SECONDS:
                        if (player.Elapsed >= loop.EndTimePosition)
                        {
                            // The events fire before the jump, so listeners see the record still
                            // positioned at the loop end.
                            onLoopPositionReached(player.Record, loop);

                            player.Elapsed = loop.StartTimePosition;
                        }
                        break;
                    case Model.Enum.PointMode.SAMPLES:
                        if (player.SamplePosition >= loop.EndSamplePosition)
                        {
                            onLoopPositionReached(player.Record, loop);

                            player.SamplePosition = loop.StartSamplePosition;
                        }
                        break;
                    default:
                        // Normalized ends get 0.001 of tolerance: with EndPosition 1, the loop
                        // triggers once Position reaches 0.999, before the record itself finishes.
                        if (player.Position >= loop.EndPosition - 0.001f)
                        {
                            onLoopPositionReached(player.Record, loop);

                            player.Position = loop.StartPosition;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Inspector repair: negative starts become 0 and an end that is not after its start is
        /// pushed past it, e.g. a seconds start of 5 with an end of 3 becomes 5 and 6, and a
        /// samples start and end of 10 become 10 and 11.
        /// </summary>
        private void OnValidate()
        {
            if (loop != null)
            {
                if (loop.StartTimePosition < 0f)
                {
                    loop.StartTimePosition = 0f;
                }

                if (loop.StartTimePosition >= loop.EndTimePosition)
                {
                    loop.EndTimePosition = loop.StartTimePosition + 1f;
                }

                if (loop.StartSamplePosition < 0)
                {
                    loop.StartSamplePosition = 0;
                }

                if (loop.StartSamplePosition >= loop.EndSamplePosition)
                {
                    loop.EndSamplePosition = loop.StartSamplePosition + 1;
                }

                if (loop.StartPosition < 0f)
                {
                    loop.StartPosition = 0f;
                }

                // Normalized values are kept below 1 for the start and in 0.001..1 for the end,
                // and the last check leaves a gap of 0.001, e.g. start 0.5 with end 0.3 gives end
                // 0.501.
                if (loop.StartPosition >= 1f)
                {
                    loop.StartPosition = 0.999f;
                }

                if (loop.EndPosition < 0.001f)
                {
                    loop.EndPosition = 0.001f;
                }


                if (loop.EndPosition > 1f)
                {
                    loop.EndPosition = 1f;
                }

                if (loop.StartPosition >= loop.EndPosition)
                {
                    loop.EndPosition = loop.StartPosition + 0.001f;
                }
            }
        }

        #endregion


        #region Private methods

        /// <summary>
        /// Ignores the record argument; with EnableStartPosition on, it seeks the newly started
        /// audio to the loop start in the unit chosen by Mode, so playback begins inside the loop
        /// rather than at the record's beginning.
        /// </summary>
        private void onAudioStart(Record record)
        {
            if (loop != null)
            {
                if (enableStartPosition)
                {
                    switch (Mode)
                    {
                        case Model.Enum.PointMode.SECONDS:
                            player.Elapsed = loop.StartTimePosition;
                            break;
                        case Model.Enum.PointMode.SAMPLES:
                            player.SamplePosition = loop.StartSamplePosition;
                            break;
                        default:
                            player.Position = loop.StartPosition;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Passes one loop hit to the serialized UnityEvent (skipped in editor mode) and then to
        /// code subscribers of OnLoopPositionReached.
        /// </summary>
        private void onLoopPositionReached(Record record, LoopPoint lp)
        {
            if (Config.DEBUG)
                Debug.Log("onLoopPositionReached: " + record + " - " + lp, this);

            if (!BaseHelper.isEditorMode)
                OnLoopPosition.Invoke();

            OnLoopPositionReached?.Invoke(record, lp);
        }

        #endregion
    }
}
