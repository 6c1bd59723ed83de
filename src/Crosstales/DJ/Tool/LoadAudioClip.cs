/*
 * Turns an MP3 or OGG record into an in-memory AudioClip by playing it silently on a Turntable and
 * capturing the decoded output. LoadClip assigns the record, mutes the player and starts playback.
 * When the player raises OnAudioStart, the captured data stream is read in full, converted to
 * floats and copied into a new AudioClip, and then OnLoadClipEnd fires. After that the player is
 * stopped and unmuted. OnPlaybackStart and OnPlaybackEnd set and clear isRunning, which makes
 * LoadClip reject overlapping requests. The player's capture and codec settings are applied both
 * when Awake runs and when a new player is assigned.
 */
using UnityEngine;
using System.Diagnostics.CodeAnalysis;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Tool
{
    /// <summary>Load the record as AudioClip.</summary>
    public class LoadAudioClip : MonoBehaviour
    {
        #region Variables

        /// <summary>Origin Player.</summary>
        [Tooltip("Origin Player.")]
        [SerializeField]
        private Turntable player;

       /// <summary>
       /// True from the player's playback start until its playback end; LoadClip refuses to start a
       /// new load while it is set.
       /// </summary>
       private bool isRunning;

        #endregion
        
        #region Properties

        /// <summary>Origin Player.</summary>
        public Turntable Player
        {
            get => player;
            set
            {
                // Detaches the handlers from the old player before replacing it, so that player
                // stops driving this component, then attaches them to the new one.
                unregister();
                player = value;
                register();

                if (player != null)
                {
                    // Captures the data stream with forced internal MP3/OGG codecs reading PCM and
                    // streaming off, so that onAudioStart can read raw samples from DataStream.
                    player.CaptureDataStream = true;
                    player.ForceInternalMP3Codec = true;
                    player.ForceInternalOGGCodec = true;
                    player.Streaming = false;
                    player.InternalCodecsReadPCM = true;
                }
            }
        }
        
        /// <summary>Last loaded (generated) AudioClip.</summary>
        public AudioClip LastAudioClip { get; private set; }

        #endregion
        
        #region Events

        public delegate void LoadClipStart(Model.Record record);
        public delegate void LoadClipEnd(Model.Record record, AudioClip clip);

        /// <summary>An event triggered whenever a clip is going to be loaded.</summary>
        public event LoadClipStart OnLoadClipStart;
        
        /// <summary>An event triggered whenever a clip is loaded.</summary>
        public event LoadClipEnd OnLoadClipEnd;

        #endregion
        
        #region MonoBehaviour methods

        /// <summary>Awake is called when the script instance is being loaded.</summary>
        private void Awake()
        {
            // Covers a player assigned in the inspector, which bypasses the property setter; the
            // settings match those applied by the setter.
            if (Player == null)
            {
                Debug.LogWarning("No 'Player' added to the LoadAudioClip!", this);
            }
            else
            {
                Player.CaptureDataStream = true;
                Player.ForceInternalMP3Codec = true;
                player.ForceInternalOGGCodec = true;
                Player.Streaming = false;
                Player.InternalCodecsReadPCM = true;
            }
        }

        /// <summary>OnEnable is called when the object becomes enabled and active.</summary>
        private void OnEnable()
        {
            register();
        }

        /// <summary>This function is called when the behaviour becomes disabled.</summary>
        private void OnDisable()
        {
            unregister();
        }

        #endregion

        #region Public methods

        /// <summary>Loads an AudioClip from record.</summary>
        /// <param name="record">Record as source</param>
        public void LoadClip(Model.Record record)
        {
            if (isRunning)
            {
                Debug.LogWarning("'LoadAudioClip' is already active - wait until it's finished!");
            } else
            {
                // Muting makes the decoding playback inaudible; onAudioStart unmutes the player
                // again once the clip is built.
                Player.Record = record;
                Player.isMuted = true;
                Player.Play();
            }
        }

        /// <summary>Loads an AudioClip from file path.</summary>
        /// <param name="filePath">Audio file path as source</param>
        public void LoadClip(string filePath)
        {
            LoadClip(new Model.Record(filePath, false, false));
        }
        
        #endregion

        #region Private methods

        private void register()
        {
            if (Player != null)
            {
                Player.OnPlaybackStart += onPlaybackStart;
                Player.OnPlaybackEnd += onPlaybackEnd;
                Player.OnAudioStart += onAudioStart;
            }
        }

        private void unregister()
        {
            if (Player != null)
            {
                Player.OnPlaybackStart -= onPlaybackStart;
                Player.OnPlaybackEnd -= onPlaybackEnd;
                Player.OnAudioStart -= onAudioStart;
            }
        }
        
        /// <summary>
        /// Only MP3 and OGG are accepted, the two formats whose internal codecs the player is
        /// forced to use.
        /// </summary>
        private void onAudioStart(Model.Record record)
        {
            if (record.Format == AudioFormat.MP3 || record.Format == AudioFormat.OGG)
            {
                byte[] data = Player.DataStream.CTReadFully();
                
                float[] data2 = data.CTToFloatArray();
                // AudioClip.Create expects samples per channel, so the interleaved float count is
                // divided by the channel count: 88200 floats in stereo give 44100 samples, one
                // second at 44100 Hz. Passing false builds a non-streamed clip that holds all of
                // its data.
                LastAudioClip = AudioClip.Create(record.FilePath, data2.Length / Player.Channels, Player.Channels, Player.SampleRate, false);
                LastAudioClip.SetData(data2, 0);
                OnLoadClipEnd?.Invoke(record, LastAudioClip);
            }
            else
            {
                Debug.LogWarning("Only MP3 and OGG-records are supported: " + record, this);
            }

            // Runs for every format, so an unsupported record still stops playing and the player
            // is left unmuted.
            Player.Stop();
            Player.isMuted = false;
        }
        
        private void onPlaybackStart(Model.Record record)
        {
            isRunning = true;
            OnLoadClipStart?.Invoke(record);
        }

        /// <summary>
        /// The parameter is unused but required for the handler to match the player's OnPlaybackEnd
        /// event signature.
        /// </summary>
        [SuppressMessage("ReSharper", "UnusedParameter.Local")]
        private void onPlaybackEnd(Model.Record record)
        {
            isRunning = false;
        }

        #endregion
    }
}
