/*
 * Plays one Record through the AudioSource on the same GameObject, either by decoding MP3 or OGG
 * itself with NLayer, NAudio or NVorbis or by letting Unity load an AudioClip. playOrCache picks
 * the route: bytes from AudioData, from the GlobalCache or from a fresh download go through
 * ctPlayWithData to the ctPlayAudio coroutine, while clips and other formats go through
 * unityPlayWithClip to unityPlayAudio. On the internal route a streamed AudioClip pulls samples
 * from the active reader through the readPCMData callback, or, on web platforms or with
 * InternalCodecsReadPCM, the whole file is decoded first into a fixed clip. The playback, stopped,
 * bufferAvailable, error and ms fields are shared by the coroutine, the download worker thread,
 * the timer thread and the PCM callback, and clearing playback through Stop ends all of their
 * loops. Each coroutine raises the playback, buffering and audio events in order and releases its
 * clip, reader and data stream when it ends.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Text;
using System.Net;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using NLayer;
using NAudio.Wave;
using NVorbis;
using Crosstales.Common.Util;
using Context = Crosstales.DJ.Util.Context;

namespace Crosstales.DJ
{
   /// <summary>Turntable for playback of music.</summary>
   [ExecuteInEditMode]
   [RequireComponent(typeof(AudioSource))]
   [HelpURL("https://www.crosstales.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_turntable.html")]
   public class Turntable : BasePlayer
   {
      #region Variables

      /// <summary>
      /// Record that Play and Cache act on. playOrCache may replace it with the equal instance
      /// already held in Context.AllPlayedRecords, and the decoders write SampleRate, Channels and
      /// Duration back into it.
      /// </summary>
      [FormerlySerializedAs("Record")]
      [Tooltip("Record for this Turntable.")]
      [SerializeField]
      private Record record;

      /// <summary>
      /// Seconds that Start waits before it invokes Play. Negative input is turned positive by the
      /// Delay setter, and OnValidate clamps an inspector value below zero to zero.
      /// </summary>
      [FormerlySerializedAs("Delay")]
      [Tooltip("Delay in seconds until the Turntable starts playing (default: 0.1).")]
      [SerializeField]
      private float delay = 0.1f;

      /// <summary>
      /// Only read in Start, and only outside edit mode, so it has no effect when set after Start
      /// has run.
      /// </summary>
      [FormerlySerializedAs("PlayOnStart")]
      [Header("Behaviour Settings")]
      [Tooltip("Play the Turntable on start on/off (default: false).")]
      [SerializeField]
      private bool playOnStart = false;

      /// <summary>
      /// Read in OnApplicationFocus, which pauses on focus loss and resumes on focus gain, but only
      /// on mobile platforms or when the application does not run in the background.
      /// </summary>
      [FormerlySerializedAs("HandleFocus")]
      [Tooltip("Starts and stops the Turntable depending on the focus and running state (default: false).")]
      [SerializeField]
      private bool handleFocus = false;

      /// <summary>
      /// When on, a finished record is stored in the GlobalCache: raw file bytes on the internal
      /// route, the loaded AudioClip on the Unity route. Cache() switches it on and leaves it on.
      /// </summary>
      [FormerlySerializedAs("Caching")]
      [Header("Memory Settings")]
      [Tooltip("Caches the tracks if possible on/off (default: true).")]
      [SerializeField]
      private bool caching = true;

      /// <summary>
      /// Raw inspector flag. The Streaming property also returns false on web and WSA platforms and
      /// whenever InternalCodecsReadPCM is on, so ctPlayAudio then downloads the whole file before
      /// decoding.
      /// </summary>
      [Tooltip("Enable or disable the streaming of audio files (default: true).")]
      [SerializeField]
      private bool streaming = true;

      /// <summary>
      /// Stored in KB; ChunkSize multiplies by 1024, and readStream allocates a byte array of that
      /// many bytes for each Read from the response stream.
      /// </summary>
      [FormerlySerializedAs("ChunkSize")]
      [Tooltip("Size of the streaming-chunk in KB (default: 4096, CT-decoder only).")]
      [SerializeField]
      private int chunkSize = Config.DEFAULT_CHUNKSIZE;

      /// <summary>
      /// When on, ctPlayAudio sets CacheStreamSize to the file size plus 1024 bytes before it
      /// creates the stream that receives the download.
      /// </summary>
      [FormerlySerializedAs("UseAutomaticCacheStreamSize")]
      [Tooltip("Automatically set the size of the cache stream (default: true, CT-decoder only).")]
      [SerializeField]
      private bool useAutomaticCacheStreamSize = true;

      /// <summary>
      /// Stored in KB; it is the first size argument of the MemoryCacheStream used while streaming,
      /// and a buffer larger than it aborts playback with an error.
      /// </summary>
      [FormerlySerializedAs("CacheStreamSize")]
      [Tooltip("Size of the cache stream in KB (default: 32768, CT-decoder only).")]
      [SerializeField]
      private int cacheStreamSize = Config.DEFAULT_CACHESTREAMSIZE;

      /// <summary>
      /// When on, the buffer equals the whole file size, so streaming playback starts only after
      /// the full download, and the duration is taken from the reader instead of being refreshed
      /// while data arrives.
      /// </summary>
      [Tooltip("Automatically set the size of the buffer (default: true, CT-decoder only).")]
      [SerializeField]
      private bool useAutomaticBufferSize = true;

      /// <summary>
      /// Stored in KB; the number of downloaded bytes ms must hold before the reader is created and
      /// playback begins, unless the automatic size replaces it.
      /// </summary>
      [Tooltip("Size of the cache stream in KB (default: 64, CT-decoder only).")]
      [SerializeField]
      private int bufferSize = Config.DEFAULT_BUFFERSIZE;

      /// <summary>
      /// When on, the decoded float samples are also written as bytes to DataStream, either once
      /// for a fully decoded file or per callback for a streamed clip.
      /// </summary>
      [FormerlySerializedAs("CaptureDataStream")]
      [Tooltip("Capture the encoded PCM-stream from this Turntable (default: false).")]
      [SerializeField]
      private bool captureDataStream = false;

      /// <summary>
      /// The ForceInternalMP3Codec property ignores this field on web and WSA platforms and then
      /// reports false.
      /// </summary>
      [Header("Advanced Settings")]
      [Tooltip("Force internal MP3 codec instead of FMOD (Unity) (default: true)")]
      [SerializeField]
      private bool forceInternalMP3Codec = true;

      /// <summary>
      /// The ForceInternalOGGCodec property reports true whenever InternalCodecsReadPCM is on, even
      /// on web and WSA platforms.
      /// </summary>
      [Tooltip("Force internal OGG codec instead of FMOD (Unity) (default: true)")]
      [SerializeField]
      private bool forceInternalOGGCodec = true;

      /// <summary>
      /// When on, the internal reader decodes the whole file on a separate thread into a float
      /// array and a non-streamed AudioClip is built from it. Awake clears it on WSA players
      /// outside the editor.
      /// </summary>
      [Tooltip("Read PCM data directly with the internal codecs (default: false). This is the standard behaviour for WebGL.")]
      [SerializeField]
      private bool internalCodecsReadPCM = false;

      /// <summary>
      /// True while the internal decoders drive playback (set in ctPlayWithData) and false on the
      /// Unity route (set in unityPlayWithClip). Position, SamplePosition, Elapsed and Samples
      /// branch on it to read either the reader or the AudioSource.
      /// </summary>
      private bool ctdecoder;

      /// <summary>
      /// Set by the coroutine, by readStream on the worker thread and by logDataError from the PCM
      /// callback; ctPlayAudio reports it once through onErrorInfo when it finishes.
      /// </summary>
      private bool error = false;
      private string errorMessage;

      /// <summary>
      /// At most the reader that matches Codec is in use; ctPlayAudio creates it over ms and
      /// disposes and clears it when the coroutine ends.
      /// </summary>
      private Mp3FileReader nAudioReader;

      private VorbisReader nVorbisReader;
      private MpegFile nLayerReader;

      /// <summary>
      /// worker runs readStream for streamed downloads and timer runs timerTask; killWorker waits
      /// for both before a new download starts and in OnDestroy.
      /// </summary>
      private Thread worker;
      private Thread timer;

      /// <summary>
      /// False while data is still arriving. readPCMData returns silence until it is true, and
      /// isBuffering reports its inverse.
      /// </summary>
      private bool bufferAvailable = false;
      /// <summary>
      /// True when no record is active or after Stop. Every wait loop of both coroutines ends as
      /// soon as it turns true.
      /// </summary>
      private bool stopped = true;
      /// <summary>
      /// Passed by ref to readStream and timerTask, so clearing this field ends their loops on the
      /// other threads as well as the coroutine loops.
      /// </summary>
      private bool playback;
      /// <summary>
      /// Holds the compressed file bytes. While streaming, the worker thread appends to it while
      /// the reader on the main side decodes from it; at the end its content is copied into the
      /// GlobalCache.
      /// </summary>
      private Stream ms;
      /// <summary>
      /// Last normalised position given to the Position setter, clamped to 0..1; Position returns
      /// it whenever no record is in playback.
      /// </summary>
      private float ctPosition = 0f;
      /// <summary>
      /// Only mirrors the last value given to isPaused; the AudioSource holds the real pause state.
      /// </summary>
      private bool paused = false;

      /// <summary>
      /// Used only in edit mode: Update compares the record's clip and path with these to notice
      /// inspector changes.
      /// </summary>
      private AudioClip lastClip;
      private string lastPath;

      /// <summary>
      /// Records started by this turntable, each added once by playOrCache; the global list in
      /// Context is kept next to it.
      /// </summary>
      private List<Record> playedRecords = new List<Record>();

      #endregion


      #region Properties

      /// <summary>Singleton of the Turntable.</summary>
      public static Turntable Instance
      {
         // While quitting in the editor the current value is returned without searching or
         // creating anything.
         get
         {
            if (SingletonHelper.isQuitting && BaseHelper.isEditorMode)
            {
               return instance;
            }
            else
            {
               // Lookup order: the cached instance, any Turntable in the loaded scenes, an
               // instance of the resource prefab, and, outside edit mode only, a new GameObject
               // with the component added.
               if (instance == null)
               {
                  instance = FindObjectOfType(typeof(Turntable)) as Turntable;

                  // The string tested here is a constant, so this branch depends only on whether
                  // the scene search found nothing.
                  if (instance == null && !string.IsNullOrEmpty("Prefabs/Turntable"))
                  {
                     //check if a resource prefab exists to instantiate
                     Turntable pref = Resources.Load<Turntable>("Prefabs/Turntable");

                     if (pref == null)
                     {
                        Debug.LogWarning("Prefab missing: Prefabs/Turntable");
                     }
                     else
                     {
                        instance = Instantiate(pref) as Turntable;
                     }
                  }

                  // In edit mode no GameObject is created, so the getter can return null there.
                  if (instance == null)
                  {
                     if (!BaseHelper.isEditorMode)
                     {
                        instance = new GameObject("Turntable (Singleton)").AddComponent<Turntable>();
                     }
                  }
               }

               return instance;
            }
         }

         // Awake assigns the newly awakened component and OnDestroy clears it, so with several
         // turntables the last one awakened is returned.
         private set
         {
            instance = value;
         }
      }

      public override Record Record
      {
         get
         {
            return record;
         }

         set
         {
            record = value;
         }
      }

      /// <summary>Play the Turntable on start on/off (default: false).</summary>
      public bool PlayOnStart
      {
         get
         {
            return playOnStart;
         }

         set
         {
            playOnStart = value;
         }
      }

      /// <summary>Delay in seconds until the Turntable starts playing (default: 0.1).</summary>
      public float Delay
      {
         get
         {
            return delay;
         }

         // Stores the absolute value, so -0.5 becomes a delay of 0.5 seconds.
         set
         {
            delay = Mathf.Abs(value);
         }
      }

      /// <summary>Audio data for the current track.</summary>
      public byte[] AudioData { get; set; }
      public override bool HandleFocus
      {
         get
         {
            return handleFocus;
         }

         set
         {
            handleFocus = value;
         }
      }

      public override bool Caching
      {
         get
         {
            return caching;
         }

         set
         {
            caching = value;
         }
      }

      public override bool Streaming
      {
         get
         {
            // Streaming is reported false on web and WSA platforms and when InternalCodecsReadPCM
            // is on; only then does the inspector flag count.
            return !(BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform) && !InternalCodecsReadPCM && streaming;
         }
         set
         {
            streaming = value;
         }
      }

      public override int ChunkSize
      {
         get
         {
            // Converts the stored KB to bytes: 4 KB is returned as 4096.
            return chunkSize * 1024;
         }

         // Takes bytes and stores whole KB, so 8192 stores 8 and 1500 stores 1. Zero or negative
         // input restores the default, and input above the maximum stores the maximum in KB.
         set
         {
            if (value <= 0)
            {
               chunkSize = Config.DEFAULT_CHUNKSIZE;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               chunkSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               chunkSize = value / 1024;
            }
         }
      }

      public bool UseAutomaticCacheStreamSize
      {
         get
         {
            return useAutomaticCacheStreamSize;
         }

         set
         {
            useAutomaticCacheStreamSize = value;
         }
      }

      public override int CacheStreamSize
      {
         get
         {
            // Returned in bytes; ctPlayAudio compares it with the buffer size in bytes.
            return cacheStreamSize * 1024;
         }

         // Takes bytes with a floor of 64 KB: any value up to 65536 stores 64. Larger values are
         // cut to whole KB, e.g. 3001024 stores 2930, which reads back as 3000320 bytes.
         set
         {
            if (value <= 64 * 1024)
            {
               cacheStreamSize = 64;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               cacheStreamSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               cacheStreamSize = value / 1024;
            }
         }
      }

      public bool UseAutomaticBufferSize
      {
         get
         {
            return useAutomaticBufferSize;
         }

         set
         {
            useAutomaticBufferSize = value;
         }
      }

      public override int BufferSize
      {
         get
         {
            // Returned in bytes, like the other size properties.
            return bufferSize * 1024;
         }

         // Takes bytes with a floor of 16 KB: any value up to 16384 stores 16, and larger values
         // are cut to whole KB up to the maximum.
         set
         {
            if (value <= 16 * 1024)
            {
               bufferSize = 16;
            }
            else if (value > Config.MAX_CACHESTREAMSIZE * 1024)
            {
               bufferSize = Config.MAX_CACHESTREAMSIZE;
            }
            else
            {
               bufferSize = value / 1024;
            }
         }
      }

      public override bool CaptureDataStream
      {
         get
         {
            return captureDataStream;
         }
         set
         {
            captureDataStream = value;
         }
      }

      public override bool ForceInternalMP3Codec
      {
         get
         {
            // Reports false on web and WSA platforms regardless of the inspector flag, which sends
            // MP3 records to the Unity route there.
            return !(BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform) && forceInternalMP3Codec;
         }
         set
         {
            forceInternalMP3Codec = value;
         }
      }

      public override bool ForceInternalOGGCodec
      {
         get
         {
            // InternalCodecsReadPCM forces the internal OGG decoder on every platform; otherwise
            // the flag counts only off web and WSA.
            return InternalCodecsReadPCM || (!(BaseHelper.isWebPlatform || BaseHelper.isWSABasedPlatform) && forceInternalOGGCodec);
         }
         set
         {
            forceInternalOGGCodec = value;
         }
      }

      /// <summary>
      /// Also decides, together with the web-platform check, whether ctPlayAudio decodes everything
      /// first and whether the position properties read the AudioSource instead of the reader.
      /// </summary>
      public bool InternalCodecsReadPCM
      {
         get
         {
            return internalCodecsReadPCM;
         }
         set
         {
            internalCodecsReadPCM = value;
         }
      }

      public override bool isLoop
      {
         get
         {
            // Always false in edit mode or without an AudioSource; both coroutines read it to
            // decide between looping and stopping at the end.
            return !BaseHelper.isEditorMode && existsSource && Source.loop;
         }
         set
         {
            if (!BaseHelper.isEditorMode && existsSource)
               Source.loop = value;
         }
      }

      public override AudioSource Source
      {
         get
         {
            return source;
         }
         // existsSource is kept in step with every assignment, and the rest of the class tests
         // that flag instead of comparing Source to null.
         protected set
         {
            existsSource = value != null;
            source = value;
         }
      }

      public override float Position
      {
         get
         {
            // The reader-driven branch applies only while the internal decoders stream into a
            // clip, i.e. not on web platforms and not with InternalCodecsReadPCM, where a fixed
            // clip on the AudioSource holds the samples.
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               // During playback the position is frames read divided by total frames: 176400 of
               // 7960050 gives about 0.022. Outside playback the last set value is returned.
               return playback ? (float)SamplePosition / (float)Samples : ctPosition;
            }

            if (playback)
            {
               // The Unity route and the fully decoded clip both use the AudioSource's sample
               // counter against the clip's length.
               if (existsSource && Source.clip != null)
                  return (float)Source.timeSamples / (float)Source.clip.samples;
            }
            else
            {
               return ctPosition;
            }

            return 0;
         }

         // The value is clamped to 0..1 and stored even when nothing plays, so a later read
         // outside playback returns it.
         set
         {
            ctPosition = Mathf.Clamp01(value);

            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  // Converts the fraction to time: a 200 s record set to 0.25 seeks the active
                  // reader to 50 s.
                  TimeSpan ts = TimeSpan.FromSeconds(Duration * ctPosition);

                  if (Codec == Model.Enum.AudioCodec.MP3_NLayer && nLayerReader != null)
                  {
                     nLayerReader.Time = ts;
                  }
                  else if (Codec == Model.Enum.AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.CurrentTime = ts;
                  }
                  else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedTime = ts;
                  }
               }
            }
            else
            {
               if (existsSource && Source.clip != null)
               {
                  AudioClip clip = Source.clip;
                  // Converts the fraction to a sample index: 200 s at 44100 Hz and 0.25 gives
                  // timeSamples 2205000. A clip frequency of zero falls back to 44100.
                  Source.timeSamples = (int)(Duration * (clip.frequency > 0 ? clip.frequency : 44100) * ctPosition);
               }
            }
         }
      }

      /// <summary>
      /// Counted in frames per channel, not in interleaved samples.
      /// </summary>
      public override int SamplePosition
      {
         get
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  if (Codec == Model.Enum.AudioCodec.MP3_NLayer && nLayerReader != null)
                  {
                     // The code treats the NLayer position as bytes of 32-bit floats, so it
                     // divides by 4 per channel: 1411200 in stereo gives 176400 frames, 4 s at
                     // 44100 Hz.
                     return (int)(nLayerReader.Position / (4 * Channels));
                  }
                  else if (Codec == Model.Enum.AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     // NAudio delivers 16-bit output, so 2 bytes per channel make one frame.
                     return (int)(nAudioReader.Position / (2 * Channels));
                  }
                  else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     return (int)nVorbisReader.DecodedPosition;
                  }
               }
            }
            else
            {
               if (playback)
               {
                  if (existsSource && Source.clip != null)
                     return Source.timeSamples;
               }
            }

            // Zero whenever nothing plays or no matching reader or clip exists.
            return 0;
         }

         set
         {
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  if (Codec == Model.Enum.AudioCodec.MP3_NLayer && nLayerReader != null)
                  {
                     // Inverse of the getter: frame 176400 in stereo seeks NLayer to byte 1411200
                     // and NAudio to byte 705600.
                     nLayerReader.Position = value * 4 * Channels;
                  }
                  else if (Codec == Model.Enum.AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.Position = value * 2 * Channels;
                  }
                  else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedPosition = value;
                  }
               }
            }
            else
            {
               // Unlike the reader branch, this one also applies when no playback is running, as
               // long as a clip is assigned.
               if (existsSource && Source.clip != null)
                  Source.timeSamples = value;
            }
         }
      }

      public override float Elapsed
      {
         get
         {
            // Adds a constant 0.01 s while a record is in playback; the seconds themselves come
            // from elapsedDuration.
            return elapsedDuration() + (isPlayback ? 0.01f : 0f);
         }
         set
         {
            // Seeks by seconds, using the same reader and AudioSource branches as the Position
            // setter.
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  TimeSpan ts = TimeSpan.FromSeconds(value);

                  if (Codec == Model.Enum.AudioCodec.MP3_NLayer && nLayerReader != null)
                  {
                     nLayerReader.Time = ts;
                  }
                  else if (Codec == Model.Enum.AudioCodec.MP3_NAudio && nAudioReader != null)
                  {
                     nAudioReader.CurrentTime = ts;
                  }
                  else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis && nVorbisReader != null)
                  {
                     nVorbisReader.DecodedTime = ts;
                  }
               }
            }
            else
            {
               if (existsSource && Source.clip != null)
               {
                  AudioClip clip = Source.clip;
                  // 12.5 s on a 48000 Hz clip sets timeSamples to 600000; a frequency of zero
                  // falls back to 44100.
                  Source.timeSamples = (int)(value * (clip.frequency > 0 ? clip.frequency : 44100));
               }
            }
         }
      }

      /// <summary>
      /// Zero without a record; the decoders overwrite the record's value once they have read the
      /// file header.
      /// </summary>
      public override float Duration => Record?.Duration ?? 0f;

      public override int Samples
      {
         get
         {
            // For the streamed clip the total is derived from metadata: 180.5 s at 44100 Hz gives
            // 7960050 frames. Outside playback it is zero on both routes.
            if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
            {
               if (playback)
               {
                  return (int)(Duration * SampleRate);
               }
            }
            else
            {
               if (playback)
               {
                  if (existsSource && Source.clip != null)
                     return Source.clip.samples;
               }
            }
            return 0;
         }
      }

      public override int Channels => Record?.Channels ?? 0;

      public override int SampleRate => Record?.SampleRate ?? 0;

      public override Model.Enum.AudioCodec Codec { get; protected set; }

      public override float BufferProgress { get; protected set; }

      public override bool isPlayback => playback;

      public override bool isAudioPlaying { get; protected set; }

      /// <summary>
      /// True from the start of a download until the buffer is filled, and never during in-memory
      /// playback.
      /// </summary>
      public override bool isBuffering => !bufferAvailable;

      public override bool isPaused
      {
         get
         {
            return paused;
         }

         // Pauses or resumes the AudioSource directly; the coroutines do not read this flag, so
         // their loops keep polling while paused.
         set
         {
            if (existsSource)
            {
               if (value)
               {
                  Source.Pause();
               }
               else
               {
                  Source.UnPause();
               }
            }

            paused = value;
         }
      }

      /// <summary>
      /// Written by readPCMData per callback, replaced by writeDataStream after a full decode, and
      /// disposed when ctPlayAudio ends.
      /// </summary>
      public override Stream DataStream { get; protected set; }

      public override float Volume
      {
         // Without an AudioSource these getters return neutral values instead of failing, and the
         // setters do nothing.
         get => existsSource ? Source.volume : 1f;

         set
         {
            if (existsSource)
               Source.volume = value;
         }
      }

      public override float Pitch
      {
         get => existsSource ? Source.pitch : 1f;

         set
         {
            if (existsSource)
               Source.pitch = value;
         }
      }

      public override float StereoPan
      {
         get => existsSource ? Source.panStereo : 1f;

         set
         {
            if (existsSource)
               Source.panStereo = value;
         }
      }

      public override bool isMuted
      {
         get => existsSource && Source.mute;

         set
         {
            if (existsSource)
               Source.mute = value;
         }
      }

      /// <summary>
      /// Returns the live list, not a copy.
      /// </summary>
      public override List<Record> PlayedRecords => playedRecords;

      /// <summary>Request headers for streamed records.</summary>
      public Dictionary<string, string> RequestHeaders { get; } = new Dictionary<string, string>();

      /// <summary>
      /// Backing field of Source; existsSource must change with it, which the Source setter does.
      /// </summary>
      private AudioSource source;
      private bool existsSource;
      /// <summary>
      /// Update copies Pitch here each frame while audio plays, so timerTask on its own thread
      /// reads a plain float instead of the AudioSource.
      /// </summary>
      private float pitch;
      /// <summary>
      /// Extra floats added to each buffer size in the readPCM methods, on top of the rounded-up
      /// duration.
      /// </summary>
      private const int sampleReserve = 256;

      private static Turntable instance = null;

      #endregion


      #region Events

      /// <summary>
      /// The base class raises its events through these overrides, which return the
      /// inspector-visible UnityEvents below.
      /// </summary>
      protected override PlaybackStartEvent onPlaybackStarted => OnPlaybackStarted;
      protected override PlaybackEndEvent onPlaybackEnded => OnPlaybackEnded;
      protected override AudioStartEvent onAudioStarted => OnAudioStarted;
      protected override AudioEndEvent onAudioEnded => OnAudioEnded;

      protected override ErrorEvent onError => OnError;

      [Header("Events")]
      public PlaybackStartEvent OnPlaybackStarted;
      public PlaybackEndEvent OnPlaybackEnded;

      public AudioStartEvent OnAudioStarted;
      public AudioEndEvent OnAudioEnded;

      public ErrorEvent OnError;
      /// <summary>
      /// Raised only by onCached, after a record's bytes or clip entered the GlobalCache.
      /// </summary>
      public event Cached OnCached;

      #endregion


      #region MonoBehaviour methods

      private void Awake()
      {
         // Stored for the helper's later isEditorMode checks.
         BaseHelper.ApplicationIsPlaying = Application.isPlaying;

         // The newly awakened component becomes the singleton, replacing any earlier one.
         Instance = this;

         Source = GetComponent<AudioSource>();
         if (existsSource)
         {
            // Disabled so nothing plays until Play is called; the Stop ends anything the source
            // had already started.
            Source.playOnAwake = false;
            Source.Stop();
         }
         else
         {
            Debug.LogError("No 'AudioSource' found on the gameobject! Please attach one.", this);
         }

         // On WSA players internal PCM reading is switched off, so those players use the streamed
         // clip with the PCM callback instead.
         if (BaseHelper.isWSABasedPlatform && !BaseHelper.isEditorMode)
            InternalCodecsReadPCM = false; //disable for WSA players (see https://issuetracker.unity3d.com/issues/uwp-audioclip-dot-getdata-returns-only-zeros)
      }

      private void Start()
      {
         // Invoke calls the parameterless Play by name after Delay seconds, so a Record must be
         // set by then.
         if (PlayOnStart && !BaseHelper.isEditorMode)
            Invoke("Play", Delay);
      }

      private void Update()
      {
         // In edit mode the Record is rebuilt whenever its clip or file path changes, so inspector
         // edits produce a fresh record object.
         if (BaseHelper.isEditorMode && !isAudioPlaying)
         {
            if (Record != null && (Record.Clip != lastClip || Record.FilePath != lastPath))
            {
               lastPath = Record.FilePath;
               lastClip = Record.Clip;

               // With no path the new record wraps the clip; otherwise it is built from the path.
               Record = string.IsNullOrEmpty(Record.FilePath) ? new Record(lastClip) : new Record(lastPath, false, false);
            }
         }

         if (isAudioPlaying)
         {
            pitch = Pitch;

            // Play time is counted here only while no timer thread runs; on the streamed route
            // timerTask counts it, so it is not added twice.
            if (timer?.IsAlive != true)
               Context.TotalPlayTime += Time.deltaTime * Source.pitch;

            // Raised every frame with the current Elapsed value while audio plays.
            onAudioPlayTimeUpdate(Record, Elapsed);
         }
      }

      private void OnDisable()
      {
         // Stop still acts on a disabled component as long as a record is active, so disabling
         // ends playback.
         Stop();
      }

      /// <summary>
      /// Keeps the KB fields consistent: chunk ≤ buffer ≤ cache stream, all within the maximum. For
      /// example chunk 4096, buffer 64 and cache 1000 end as buffer 4096 and cache 4096.
      /// </summary>
      private void OnValidate()
      {
         if (Delay < 0f)
            Delay = 0f;

         if (chunkSize <= 0)
         {
            chunkSize = Config.DEFAULT_CHUNKSIZE;
         }
         else if (chunkSize > Config.MAX_CACHESTREAMSIZE)
         {
            chunkSize = Config.MAX_CACHESTREAMSIZE;
         }

         if (bufferSize <= 0)
         {
            bufferSize = Config.DEFAULT_BUFFERSIZE;
         }
         else
         {
            // A buffer below 64 KB is raised to 64 before it is compared with the chunk size.
            if (bufferSize < 64)
               bufferSize = 64;

            if (bufferSize < chunkSize)
            {
               bufferSize = chunkSize;
            }
            else if (bufferSize > Config.MAX_CACHESTREAMSIZE)
            {
               bufferSize = Config.MAX_CACHESTREAMSIZE;
            }
         }

         if (cacheStreamSize <= 0)
         {
            cacheStreamSize = Config.DEFAULT_CACHESTREAMSIZE;
         }
         else if (cacheStreamSize <= bufferSize)
         {
            // A cache stream not larger than the buffer is raised to the buffer size, so the
            // buffer never exceeds the stream.
            cacheStreamSize = bufferSize; //cache > buffer
         }
         else if (cacheStreamSize > Config.MAX_CACHESTREAMSIZE)
         {
            cacheStreamSize = Config.MAX_CACHESTREAMSIZE;
         }
      }

      private void OnApplicationFocus(bool hasFocus)
      {
         // Focus is handled only on mobile platforms or when the application stops running in the
         // background, and only when HandleFocus is on.
         if ((BaseHelper.isMobilePlatform || !Application.runInBackground) && HandleFocus)
         {
            if (hasFocus)
            {
               UnPause();
            }
            else
            {
               Pause();
            }
         }
      }

      private void OnDestroy()
      {
         // Decoder threads are ended and coroutines are stopped, so nothing writes to fields
         // after destruction.
         killWorker();
         StopAllCoroutines();

         // Only the component that is the singleton clears it, so destroying a second turntable
         // leaves the first one registered.
         if (instance == this)
         {
            Instance = null;
         }
      }

      #endregion


      #region Public methods

      /// <summary>Loads and play an AudioRecord with the internal MP3-codec or FMOD (WINDOWS).</summary>
      /// <param name="_record">AudioRecord to play.</param>
      public void Play(Record _record)
      {
         // `this != null` is Unity's check for a destroyed component; an inactive or disabled
         // turntable ignores the call, as do the other public methods with the same guard.
         if (this != null && !isActiveAndEnabled)
            return;

         // The record is replaced before the guard in playOrCache runs, so a call while the source
         // is playing changes Record and then restarts with it.
         Record = _record;
         Play();
      }

      public override void Play()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Does nothing when the AudioSource is already playing except Restart.
         playOrCache();
      }

      /// <summary>Just cache an AudioRecord (no playback).</summary>
      /// <param name="_record">AudioRecord to cache.</param>
      public void Cache(Record _record)
      {
         if (this != null && !isActiveAndEnabled)
            return;

         Record = _record;
         Cache();
      }

      /// <summary>Just cache an AudioRecord (no playback).</summary>
      public void Cache()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Caching stays on after the call, so later plays also store their data.
         Caching = true;
         // Cache mode loads but does not start audio; for MP3 or OGG data already in AudioData or
         // the cache it only counts the hit.
         playOrCache(true);
      }

      public override void Next()
      {
         // Next and Previous both restart the current Record.
         Play();
      }

      public override void Previous()
      {
         Play();
      }

      public override void Pause()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Goes through isPaused, which pauses the AudioSource itself.
         isPaused = true;
      }

      public override void UnPause()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isPaused = false;
      }

      public override void Stop()
      {
         // On a disabled component only a stopped turntable ignores the call, so OnDisable still
         // ends a record that plays or downloads.
         if (this != null && !isActiveAndEnabled && stopped)
            return;

         // Clearing playback ends the coroutine wait loops at their next frame and the readStream
         // and timerTask loops at their next check.
         playback = false;

         if (existsSource)
         {
            Source.Stop();
            // The clip is removed from the source, but it stays alive until the coroutine that
            // created it destroys it.
            Source.clip = null;
         }

         stopped = true;
      }

      public override void Restart()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Stop first ends the active record; its coroutine then runs its own teardown on a later
         // frame.
         Stop();

         if (!BaseHelper.isEditorMode)
         {
            // Play is invoked after a delay: a new coroutine started in the same frame would still
            // face the old coroutine's teardown, whose Stop() sets stopped and would end the new
            // record too.
            Invoke("Play", Constants.INVOKE_DELAY);
         }
      }

      public override void Mute()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isMuted = true;
      }

      public override void UnMute()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         isMuted = false;
      }
      #endregion


      #region Private methods
      /// <summary>
      /// Chooses the playback route for Record. MP3 and OGG records without a clip use the internal
      /// decoders when the matching Force flag is on; everything else goes to Unity's loader. In
      /// cache mode data is only fetched and stored, not played.
      /// </summary>
      private void playOrCache(bool cache = false)
      {
         if (Helper.isSupportedPlatform)
         {
            // A record starts only when the source is not playing; otherwise the turntable
            // restarts.
            if (existsSource && !Source.isPlaying)
            {
               // && binds tighter than ||, so the error case is a null record, or a record with
               // neither a file path nor a clip.
               if (Record == null || string.IsNullOrEmpty(Record.FilePath) && Record.Clip == null)
               {
                  errorMessage = "'Record', 'FilePath' or 'Clip' is null! Please add a valid record before calling 'Play()'!";
                  onErrorInfo(Record, errorMessage);
                  Debug.LogError(errorMessage, this);
               }
               else
               {
                  if (!PlayedRecords.Contains(Record))
                     PlayedRecords.Add(Record);

                  // If an equal record was played before, the stored instance is used, so metadata
                  // written by an earlier decode carries over to this play.
                  if (!Context.AllPlayedRecords.Contains(Record))
                  {
                     Context.AllPlayedRecords.Add(Record);
                  }
                  else
                  {
                     Record = Context.AllPlayedRecords[Context.AllPlayedRecords.IndexOf(Record)];
                  }

                  // Rewinds and unpauses the source before the new record starts.
                  Source.timeSamples = 0;
                  isPaused = false;
                  Context.TotalRecordsPlayed++;

                  if (Record.Clip == null)
                  {
                     if (Record.Format == Model.Enum.AudioFormat.MP3)
                     {
                        if (ForceInternalMP3Codec)
                        {
                           // AudioData takes priority over the GlobalCache, and it is not cleared
                           // here, so while it is set it is used for every MP3 or OGG play.
                           byte[] data = AudioData ?? Singleton<GlobalCache>.Instance.GetData(Record.FilePath);

                           if (data != null)
                           {
                              if (Config.DEBUG) Debug.Log(AudioData != null ? "Data from AudioData" : "Data CACHED: " + Record.FilePath, this);

                              Context.NumberOfCachedData++;

                              // In cache mode the bytes are already present, so nothing else
                              // happens.
                              if (!cache)
                                 ctPlayWithData(data);
                           }
                           else
                           {
                              if (Config.DEBUG) Debug.Log("Data NOT cached: " + Record.FilePath, this);

                              Context.NumberOfNonCachedData++;

                              // No bytes yet: ctPlay downloads the file, streaming or at once
                              // depending on Streaming.
                              ctPlay(cache);
                           }

                           // Returning here keeps the record off the Unity route below.
                           return;
                        }
                     }
                     else if (Record.Format == Model.Enum.AudioFormat.OGG)
                     {
                        if (ForceInternalOGGCodec)
                        {
                           byte[] data = AudioData ?? Singleton<GlobalCache>.Instance.GetData(Record.FilePath);

                           if (data != null)
                           {
                              if (Config.DEBUG) Debug.Log(AudioData != null ? "Data from AudioData" : "Data CACHED: " + Record.FilePath, this);

                              Context.NumberOfCachedData++;

                              if (!cache)
                                 ctPlayWithData(data);
                           }
                           else
                           {
                              if (Config.DEBUG) Debug.Log("Data NOT cached: " + Record.FilePath, this);

                              Context.NumberOfNonCachedData++;

                              ctPlay(cache);
                           }

                           return;
                        }
                     }
                  }

                  // Reached for records with a clip, for MP3 or OGG without the Force flag, and
                  // for every other format.
                  if (Record.Clip == null)
                  {
                     AudioClip clip = Singleton<GlobalCache>.Instance.GetClip(Record.FilePath);

                     if (clip != null)
                     {
                        if (Config.DEBUG) Debug.Log("Clip CACHED: " + Record.FilePath, this);

                        Context.NumberOfCachedClips++;

                        if (!cache)
                           unityPlayWithClip(clip);
                     }
                     else
                     {
                        if (Config.DEBUG) Debug.Log("Clip NOT cached: " + Record.FilePath, this);

                        Context.NumberOfNonCachedClips++;

                        // Passes the cache flag on, so unityPlayAudio downloads and stores the
                        // clip without starting it.
                        unityPlay(cache);
                     }
                  }
                  else
                  {
                     if (Config.DEBUG) Debug.Log("Clip: " + Record.Clip, this);

                     // The cache flag is not passed on, so a record with its own clip starts
                     // playing even from Cache().
                     unityPlayWithClip(Record.Clip);
                  }
               }
            }
            else
            {
               if (Config.DEBUG) Debug.Log("Restart: " + Record, this);

               if (!cache)
                  Restart();
            }
         }
         else
         {
            logUnsupportedPlatform();
         }
      }

      private void logUnsupportedPlatform()
      {
         errorMessage = "'DJ' is not supported on the current platform!";
         Debug.LogWarning(errorMessage, this);
         onErrorInfo(Record, errorMessage);
      }

      /// <summary>
      /// Called from readPCMData when a reader throws; clearing playback ends the coroutine's wait
      /// loop, and ctPlayAudio raises onErrorInfo for the stored message when it finishes.
      /// </summary>
      private void logDataError(Exception ex)
      {
         error = true;
         errorMessage = $"{Record}{Environment.NewLine}Could not read audio after {BaseHelper.FormatSecondsToHRF(Elapsed)}! This is typically a sign of a buffer underun:{Environment.NewLine}{ex}";
         Debug.LogError(errorMessage, this);
         playback = false;
      }

      /// <summary>
      /// Reads the time from the active reader on the streamed internal route, or from the
      /// AudioSource otherwise; zero when neither is set.
      /// </summary>
      private float elapsedDuration()
      {
         float elapsed = 0f;

         if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
         {
            if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
            {
               if (nLayerReader != null)
                  elapsed = (float)nLayerReader.Time.TotalSeconds;
            }
            else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
                  elapsed = (float)nAudioReader.CurrentTime.TotalSeconds;
            }
            else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
                  elapsed = (float)nVorbisReader.DecodedTime.TotalSeconds;
            }
         }
         else
         {
            if (existsSource && Source.clip != null)
            {
               float pos = Source.timeSamples;
               AudioClip clip = Source.clip;

               // 88200 samples on a 44100 Hz clip give 2 s; a frequency of zero falls back to
               // 44100.
               elapsed = pos / (clip.frequency > 0 ? clip.frequency : 44100);
            }
         }

         return elapsed;
      }

      /// <summary>
      /// Used by waitController when looping: the active reader goes back to its first sample and
      /// so does the AudioSource.
      /// </summary>
      private void resetReaderPosition()
      {
         if (ctdecoder && !BaseHelper.isWebPlatform && !InternalCodecsReadPCM)
         {
            if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
            {
               if (nLayerReader != null)
                  nLayerReader.Position = 0;
            }
            else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
                  nAudioReader.Position = 0;
            }
            else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
                  nVorbisReader.DecodedPosition = 0;
            }
         }

         if (existsSource && Source.clip != null)
            Source.timeSamples = 0;
      }

      /// <summary>
      /// PCM callback of the streamed AudioClip. Unity calls it whenever the clip needs more
      /// samples, and it fills the given array in place from the reader that matches Codec.
      /// </summary>
      private void readPCMData(float[] data)
      {
         if (data != null)
         {
            // Samples are read only while a record plays, has not been stopped and has finished
            // buffering.
            if (playback && !stopped && bufferAvailable)
            {
               if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
               {
                  if (nLayerReader != null)
                  {
                     try
                     {
                        nLayerReader.ReadSamples(data, 0, data.Length);
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
               else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
               {
                  if (nAudioReader != null)
                  {
                     // NAudio writes 16-bit samples, so each requested float needs 2 bytes: 4096
                     // floats make an 8192-byte request, converted back to at most 4096 floats.
                     byte[] tmp = new byte[data.Length * 2]; //32bit as input, 16bit as output
                     try
                     {
                        int read = nAudioReader.Read(tmp, 0, tmp.Length);

                        if (read > 0)
                        {
                           float[] pcmData = ExtensionMethods.CTToFloatArray(tmp, read);
                           System.Array.Copy(pcmData, 0, data, 0, pcmData.Length);
                        }
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
               else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
               {
                  if (nVorbisReader != null)
                  {
                     try
                     {
                        nVorbisReader.ReadSamples(data, 0, data.Length);
                     }
                     catch (Exception ex)
                     {
                        logDataError(ex);
                     }
                  }
               }
            }
            else
            {
               // Outside playback the array is overwritten with zeros, which Unity plays as
               // silence.
               System.Array.Copy(new float[data.Length], 0, data, 0, data.Length);
            }

            // When capturing, the samples just delivered, or the silence, are appended to
            // DataStream as bytes.
            if (CaptureDataStream && DataStream != null)
            {
               byte[] tmp = ExtensionMethods.CTToByteArray(data, 0);
               DataStream.Write(tmp, 0, tmp.Length);
            }
         }
      }

      /// <summary>
      /// Runs on the timer thread: every 100 ms it adds the elapsed wall-clock time times the pitch
      /// copied by Update to the total play time, e.g. 0.1 s at pitch 1.5 adds 0.15 s. Time spent
      /// buffering is skipped.
      /// </summary>
      private void timerTask(ref bool _playback)
      {
         int sleepingTime = 100;

         DateTime prevTime = DateTime.Now;

         DateTime currentTime;
         float diffTime = 0f;
         float tickTime = 0f;

         do
         {
            currentTime = DateTime.Now;

            if (!isBuffering)
            {
               diffTime = (float)(currentTime - prevTime).TotalSeconds;

               tickTime = diffTime * pitch;

               Context.TotalPlayTime += tickTime;
            }

            prevTime = currentTime;

            Thread.Sleep(sleepingTime);
         } while (_playback);
      }

      /// <summary>
      /// Runs on the worker thread. All ref parameters refer to the component's own fields, so
      /// every write here is at once visible to the coroutine waiting in ctPlayAudio.
      /// </summary>
      private void readStream(ref Record _record, ref bool _playback, ref Stream _ms, ref bool _error, ref string _errorMessage, ref bool _buffered)
      {
         if (_record != null)
         {
            try
            {
               // CTWebClient is a disposable helper that builds the request for the trimmed record
               // URL.
               using (CTWebClient client = new CTWebClient(int.MaxValue, 20))
               {
                  WebRequest request = client.CTGetWebRequest(_record.Url.Trim());

                  // Custom headers replace any headers already on the request.
                  if (RequestHeaders.Count > 0)
                  {
                     request.Headers.Clear();

                     foreach (KeyValuePair<string, string> kvp in RequestHeaders)
                     {
                        if (!string.IsNullOrEmpty(kvp.Key) && !string.IsNullOrEmpty(kvp.Value))
                           request.Headers.Add(kvp.Key, kvp.Value);
                     }
                  }

                  using (WebResponse response = request.GetResponse())
                  {
                     using (Stream stream = response.GetResponseStream())
                     {
                        if (stream != null)
                        {
                           byte[] data = new byte[ChunkSize];
                           // Setting playback lets the coroutine's first wait loop move on; in
                           // cache mode this is the first time it becomes true.
                           _playback = true;

                           do
                           {
                              int read = stream.Read(data, 0, data.Length);
                              if (read > 0)
                              {
                                 // A chunk that arrives after Stop is dropped, and the loop ends
                                 // at its next check.
                                 if (_playback)
                                    _ms.Write(data, 0, read);
                              }
                              else
                              {
                                 // A read of zero bytes means the response ended; playback stays
                                 // true so the buffering loop can still finish.
                                 break;
                              }
                           } while (_playback);
                        }
                     }
                  }
               }
            }
            catch (ThreadAbortException)
            {
               _playback = false;
            }
            catch (Exception ex)
            {
               // Any other failure sets the error fields, which the coroutine reports when it
               // finishes, and clears playback to end the wait loops.
               _error = true;
               _errorMessage = $"{_record}{Environment.NewLine}Could not read file after {BaseHelper.FormatSecondsToHRF(Elapsed)}!{Environment.NewLine}{ex}";
               Debug.LogError(_errorMessage, this);
               _playback = false;
            }
         }

         // Set after the download ends, whether it finished, failed or was cut short, and also for
         // a null record.
         _buffered = true;
      }

      /// <summary>
      /// Maps the record format to Unity's AudioType for the clip download; unmapped formats give
      /// UNKNOWN, which unityPlayAudio reports as having no decoder.
      /// </summary>
      private static AudioType determineAudioType(Model.Enum.AudioFormat audioFormat)
      {
         AudioType audioType = AudioType.UNKNOWN;

         switch (audioFormat)
         {
            case Model.Enum.AudioFormat.MP3:
               audioType = AudioType.MPEG;
               break;
            case Model.Enum.AudioFormat.OGG:
               audioType = AudioType.OGGVORBIS;
               break;
            case Model.Enum.AudioFormat.XM:
               audioType = AudioType.XM;
               break;
            case Model.Enum.AudioFormat.IT:
               audioType = AudioType.IT;
               break;
            case Model.Enum.AudioFormat.MOD:
               audioType = AudioType.MOD;
               break;
            case Model.Enum.AudioFormat.S3M:
               audioType = AudioType.S3M;
               break;
            case Model.Enum.AudioFormat.WAV:
               audioType = AudioType.WAV;
               break;
            case Model.Enum.AudioFormat.AIFF:
               audioType = AudioType.AIFF;
               break;
            default:
               Debug.LogWarning("Could not determine audio type from format: " + audioFormat);
               break;
         }

         return audioType;
      }
      #endregion


      #region CTDecoder methods

      /// <summary>
      /// Null data tells ctPlayAudio to download the file first.
      /// </summary>
      private void ctPlay(bool cache)
      {
         ctPlayWithData(null, cache);
      }

      private void ctPlayWithData(byte[] data, bool cache = false)
      {
         // From here on the position properties read the internal reader instead of the
         // AudioSource.
         ctdecoder = true;

         switch (Record.Format)
         {
            case Model.Enum.AudioFormat.MP3:
               // MP3 uses the Windows default codec on Windows when not in a macOS or Linux
               // editor, and NLayer everywhere else.
               Codec = BaseHelper.isWindowsPlatform && !BaseHelper.isMacOSEditor && !BaseHelper.isLinuxEditor ? Constants.DEFAULT_CODEC_MP3_WINDOWS : Model.Enum.AudioCodec.MP3_NLayer;
               break;
            case Model.Enum.AudioFormat.OGG:
               Codec = Model.Enum.AudioCodec.OGG_NVorbis;
               break;
            // Formats other than MP3 and OGG report an error and start no coroutine.
            default:
               errorMessage = $"{Record}{Environment.NewLine}Audio format not supported: {Record.Format}";
               Debug.LogError(errorMessage, this);
               onErrorInfo(Record, errorMessage);
               return;
         }

         StartCoroutine(ctPlayAudio(data, cache));
      }

      /// <summary>
      /// Runs a record on the internal decoders in one of three branches: a full download when
      /// Streaming is off, a buffered download on the worker thread when it is on, or the bytes
      /// passed in. Each then creates the reader, writes metadata into the record, builds the clip,
      /// polls waitController each frame and caches the bytes; the finally block always releases
      /// everything.
      /// </summary>
      private IEnumerator ctPlayAudio(byte[] data, bool cache)
      {
         // A local reference, so changes to Record during playback do not affect this run.
         Record _record = Record;
         AudioClip ac = null;
         // playback starts false; onPlaybackStart sets it true, but in cache mode it is skipped
         // and playback stays false until readStream sets it.
         playback = false;
         error = false;
         errorMessage = string.Empty;
         // With playback false this only resets the stored position to zero.
         Position = 0f;
         int totalSamples = 0;
         stopped = false;

         if (!cache)
            onPlaybackStart(_record);

         try
         {
            if (data == null)
            {
               // Local files need no network; remote files need a connection.
               if (_record.isLocalFile || NetworkHelper.isInternetAvailable)
               {
                  // Whole-file branch: the response is downloaded completely before decoding
                  // starts.
                  if (!Streaming)
                  {
                     //Caching
                     BufferProgress = 0f;
                     bufferAvailable = false;
                     float[] pcmData = null;
                     onBufferingStart(_record);

                     using (var www = UnityWebRequest.Get(Record.Url))
                     {
                        yield return www.SendWebRequest();

                        if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                        {
                           // The downloaded bytes become ms, which the using block disposes at the
                           // end of this branch.
                           ms = new MemoryStream(www.downloadHandler.data);
                           using (ms)
                           {
                              // Buffering finishes in one step, since all data is present at once.
                              BufferProgress = 1f;
                              onBufferingProgressUpdate(_record, BufferProgress);
                              bufferAvailable = true;
                              onBufferingEnd(_record);

                              // Skipped in cache mode, where playback is still false.
                              if (playback && !stopped)
                              {
                                 bool success = true;

                                 if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
                                 {
                                    try
                                    {
                                       // Reading the header fills the record's metadata;
                                       // SampleRate and Channels on this component read it back
                                       // from the record.
                                       nLayerReader = new MpegFile(ms);

                                       _record.SampleRate = nLayerReader.SampleRate;
                                       _record.Channels = nLayerReader.Channels;
                                       _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NLayer!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    // NLayer accepts rates from 32000 to 48000 Hz, so 44100 passes
                                    // and 22050 is refused.
                                    if (SampleRate < 32000 || SampleRate > 48000)
                                    {
                                       error = true;
                                       playback = false;
                                       success = false;
                                       errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                                       Debug.LogError(errorMessage, this);
                                    }
                                    else
                                    {
                                       // On web platforms the file is decoded in this frame; with
                                       // InternalCodecsReadPCM a thread decodes it while the
                                       // coroutine yields every frame until the thread ends.
                                       if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                                       {
                                          readPCMNLayer(out pcmData, (int)_record.Duration);
                                       }
                                       else if (InternalCodecsReadPCM)
                                       {
                                          int duration = (int)_record.Duration;
                                          // The lambda assigns the captured pcmData through the
                                          // out parameter, so the coroutine sees the result once
                                          // the thread has ended.
                                          Thread reader = new Thread(() => readPCMNLayer(out pcmData, duration));
                                          reader.Start();

                                          do
                                          {
                                             yield return null;

                                          } while (reader.IsAlive);
                                       }
                                    }
                                 }
                                 else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
                                 {
                                    try
                                    {
                                       nAudioReader = new Mp3FileReader(ms);

                                       _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                                       _record.Channels = nAudioReader.WaveFormat.Channels;
                                       _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NAudio!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                                    {
                                       readPCMNAudio(out pcmData, (int)_record.Duration);
                                    }
                                    else if (InternalCodecsReadPCM)
                                    {
                                       int duration = (int)_record.Duration;
                                       Thread reader = new Thread(() => readPCMNAudio(out pcmData, duration));
                                       reader.Start();
                                       do
                                       {
                                          yield return null;

                                       } while (reader.IsAlive);
                                    }
                                 }
                                 else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                                 {
                                    try
                                    {
                                       nVorbisReader = new VorbisReader(ms, false);

                                       _record.SampleRate = nVorbisReader.SampleRate;
                                       _record.Channels = nVorbisReader.Channels;
                                       _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                                    }
                                    catch (Exception ex)
                                    {
                                       Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NVorbis!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                                       success = false;
                                    }

                                    if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                                    {
                                       readPCMNVorbis(out pcmData, (int)_record.Duration);
                                    }
                                    else if (InternalCodecsReadPCM)
                                    {
                                       int duration = (int)_record.Duration;
                                       Thread reader = new Thread(() => readPCMNVorbis(out pcmData, duration));
                                       reader.Start();
                                       do
                                       {
                                          yield return null;

                                       } while (reader.IsAlive);
                                    }
                                 }
                                 else
                                 {
                                    success = false;

                                    errorMessage = _record + Environment.NewLine + "Unsupported codec: " + Codec.ToString();
                                    Debug.LogError(errorMessage, this);
                                 }

                                 // Frames per channel of the whole record: 180.5 s at 44100 Hz
                                 // give 7960050.
                                 totalSamples = (int)(_record.Duration * SampleRate);

                                 if (!success)
                                 {
                                    error = true;

                                    errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                                    Debug.LogError(errorMessage, this);
                                    playback = false;
                                 }
                                 else
                                 {
                                    if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                                       ms.Position = 0;

                                    if (!cache)
                                    {
                                       // Fixed clip from the decoded array, with one frame per
                                       // channel group: 529200 floats in stereo give 264600
                                       // frames.
                                       if (BaseHelper.isWebPlatform || InternalCodecsReadPCM)
                                       {
                                          ac = AudioClip.Create(_record.FilePath, pcmData.Length / Channels, Channels, SampleRate, false);
                                          ac.SetData(pcmData, 0);
                                          yield return null;
                                       }
                                       else
                                       {
                                          // Streamed clips append to this stream in readPCMData; a
                                          // full decode has already replaced DataStream in
                                          // writeDataStream.
                                          if (CaptureDataStream)
                                             DataStream = new MemoryCacheStream(128 * 1024, 512 * 1024);

                                          // Streamed clip of totalSamples frames; Unity pulls its
                                          // samples through readPCMData.
                                          ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);
                                       }

                                       Source.clip = ac;
                                       Source.Play();

                                       onAudioStart(_record);
                                    }
                                    else
                                    {
                                       // In cache mode playback stays false, so the wait loop
                                       // below ends after one frame.
                                       playback = false;
                                    }
                                 }

                                 // Each frame waitController checks for the end of the record and
                                 // either loops or stops.
                                 do
                                 {
                                    yield return null;
                                    waitController(_record);

                                 } while (playback && !stopped && ExtensionMethods.CTHasActiveClip(Source));

                                 if (success && !error)
                                 {
                                    // The whole file is copied from ms into the GlobalCache under
                                    // the record's path, only once per path; playOrCache later
                                    // finds it there and skips the download.
                                    if (Caching)
                                    {
                                       if (!GlobalCache.AudioDatas.ContainsKey(_record.FilePath))
                                       {
                                          if (Config.DEBUG) Debug.Log("Adding record to data-cache: " + _record, this);

                                          ms.Position = 0;

                                          byte[] outputData = new byte[ms.Length];
                                          ms.Read(outputData, 0, (int)ms.Length);

                                          Singleton<GlobalCache>.Instance.AddData(_record.FilePath, outputData);

                                          onCached(_record);
                                       }
                                    }

                                    // onAudioEnd is raised only after success and only outside
                                    // cache mode.
                                    if (!cache)
                                       onAudioEnd(_record);
                                 }
                              }
                           }
                        }
                        else
                        {
                           // A failed download sets the error, which the finally block reports.
                           error = true;
                           errorMessage = $"{_record}{Environment.NewLine}Could not download the file: {www.error}";
                           Debug.LogError(errorMessage, this);
                        }
                     }
                  }
                  else
                  {
                     // Streaming branch: the worker thread downloads into ms while playback starts
                     // as soon as bufferSize bytes are present.
                     BufferProgress = 0f;
                     bufferAvailable = false;

                     float bufferCurrentProgress = 0f;
                     bool buffered = false;

                     // FileSize is read only after it has finished loading; the first read
                     // starts the load unless another thread is already loading it.
                     _ = _record.FileSize;

                     do
                     {
                        yield return null;
                     } while (!_record.isFileSizeLoaded);

                     // The file size is cast to int, which limits the buffer and cache stream to
                     // files below 2 GB.
                     int fileSize = (int)_record.FileSize;
                     int bufferSize = BufferSize;

                     // With the automatic size the buffer is the whole file, so playback waits for
                     // the complete download.
                     if (UseAutomaticBufferSize)
                        bufferSize = fileSize;

                     // Adds 1024 bytes so that cutting to whole KB still leaves room: 3000000
                     // bytes give 3001024, stored as 2930 KB, which reads back as 3000320, still
                     // larger than the file.
                     if (UseAutomaticCacheStreamSize)
                        if (fileSize > 0)
                           CacheStreamSize = fileSize + (1024); //to be safe

                     // The stream gets CacheStreamSize and the maximum size in bytes as its two
                     // size arguments.
                     using (ms = new MemoryCacheStream(CacheStreamSize, Config.MAX_CACHESTREAMSIZE * 1024))
                     {
                        // A size of zero or less, for example an unknown file size with the
                        // automatic buffer, aborts with an error.
                        if (bufferSize <= 0)
                        {
                           errorMessage = "File has an invalid size: " + _record;
                           Debug.LogError(errorMessage, this);
                           error = true;
                           playback = false;
                        }
                        else if (bufferSize > CacheStreamSize)
                        {
                           errorMessage = "File is larger than the 'Cache Stream Size'! Please increase the 'Cache Stream Size' or choose another file: " + _record;
                           Debug.LogError(errorMessage, this);
                           error = true;
                           playback = false;
                        }
                        else
                        {
                           onBufferingStart(_record);
                           onBufferingProgressUpdate(_record, BufferProgress);
                           // Any earlier download and timer thread are ended before a new worker
                           // writes to ms.
                           killWorker();
                           // The ref arguments refer to this component's fields, so the thread
                           // writes playback, ms, error and errorMessage directly.
                           worker = new Thread(() => readStream(ref _record, ref playback, ref ms, ref error, ref errorMessage, ref buffered));

                           worker.Start();

                           // Waits until readStream has opened the response and set playback, or
                           // until Stop or an error. Outside cache mode playback is already true,
                           // so this ends after one frame.
                           do
                           {
                              yield return null;
                           } while (!playback && !stopped && !error);

                           // BUFFERING
                           do
                           {
                              // Progress is the downloaded share of the buffer: 1048576 of 4194304
                              // bytes gives 0.25.
                              BufferProgress = (float)ms.Length / (float)bufferSize;

                              // The progress event fires only when the value moved by more than
                              // 0.0001.
                              if (Mathf.Abs(BufferProgress - bufferCurrentProgress) > 0.0001f)
                              {
                                 onBufferingProgressUpdate(_record, BufferProgress);
                                 bufferCurrentProgress = BufferProgress;
                              }
                              yield return null;
                           } while ((playback && !stopped && ms.Length < bufferSize));

                           // Reported as complete even when the loop ended through Stop or an
                           // error.
                           BufferProgress = 1f;
                           onBufferingProgressUpdate(_record, BufferProgress);
                           bufferAvailable = true;
                           onBufferingEnd(_record);
                           if (playback && !stopped)
                           {
                              bool success = true;

                              // The timer thread counts play time from here on; Update skips its
                              // own counting while the thread is alive.
                              timer = new Thread(() => timerTask(ref playback));
                              timer.Start();

                              try
                              {
                                 if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
                                 {
                                    // The reader works on ms while the worker thread is still
                                    // appending to it.
                                    nLayerReader = new MpegFile(ms);

                                    _record.SampleRate = nLayerReader.SampleRate;
                                    if (SampleRate < 32000 || SampleRate > 48000)
                                    {
                                       error = true;
                                       playback = false;
                                       success = false;
                                       errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                                       Debug.LogError(errorMessage, this);
                                    }
                                    else
                                    {
                                       _record.Channels = nLayerReader.Channels;

                                       // Without the automatic buffer the record keeps its prior
                                       // duration, and updateDuration refreshes it while data
                                       // arrives.
                                       if (UseAutomaticBufferSize)
                                          _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                                    }
                                 }
                                 else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
                                 {
                                    nAudioReader = new Mp3FileReader(ms);

                                    _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                                    _record.Channels = nAudioReader.WaveFormat.Channels;

                                    if (UseAutomaticBufferSize)
                                       _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                                    else
                                       _record.Bitrate = nAudioReader.Mp3WaveFormat.AverageBytesPerSecond / 125;
                                 }
                                 else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                                 {
                                    nVorbisReader = new VorbisReader(ms, false);

                                    _record.SampleRate = nVorbisReader.SampleRate;
                                    _record.Channels = nVorbisReader.Channels;

                                    if (UseAutomaticBufferSize)
                                       _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                                    else
                                       _record.Bitrate = nVorbisReader.NominalBitrate / 1000;
                                 }
                                 else
                                 {
                                    success = false;

                                    errorMessage = _record + Environment.NewLine + "Unsupported codec: " + Codec.ToString();
                                    Debug.LogError(errorMessage, this);
                                 }

                                 // Derived from the record's duration, which may still be a prior
                                 // value when the buffer is not the whole file.
                                 totalSamples = (int)(_record.Duration * SampleRate);
                              }
                              catch (Exception ex)
                              {
                                 Debug.LogError(_record + Environment.NewLine + "Could not read data from file!" + Environment.NewLine + ex, this);
                                 success = false;
                              }

                              if (!success)
                              {
                                 error = true;

                                 errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                                 Debug.LogError(errorMessage, this);
                                 playback = false;
                              }
                              else
                              {
                                 if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                                    ms.Position = 0;

                                 if (!cache)
                                 {
                                    if (CaptureDataStream)
                                       DataStream = new MemoryCacheStream(128 * 1024, 512 * 1024);

                                    ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);
                                    Source.clip = ac;
                                    Source.Play();

                                    onAudioStart(_record);
                                 }
                                 else
                                 {
                                    playback = false;
                                 }
                              }

                              // Every half second of frame time, if more bytes arrived and the
                              // buffer is not the whole file, the duration is recomputed from the
                              // data so far.
                              float elapsed = 0f;
                              long currentSize = 0;
                              do
                              {
                                 yield return null;
                                 waitController(_record);

                                 elapsed += Time.deltaTime;
                                 if (!UseAutomaticBufferSize &&
                                     playback &&
                                     elapsed >= 0.5f && currentSize < ms.Length)
                                 {
                                    currentSize = ms.Length;
                                    updateDuration();
                                    elapsed = 0f;
                                 }
                              } while (playback && !stopped && ExtensionMethods.CTHasActiveClip(Source));

                              if (success && !error)
                              {
                                 // Only a complete download is cached: either the file size is
                                 // unknown or ms holds at least that many bytes.
                                 if (Caching && (fileSize <= 0 || ms.Length >= fileSize))
                                 {
                                    if (!GlobalCache.AudioDatas.ContainsKey(_record.FilePath))
                                    {
                                       if (Config.DEBUG) Debug.Log("Adding record to data-cache: " + _record, this);

                                       ms.Position = 0;

                                       byte[] outputData = new byte[ms.Length];
                                       ms.Read(outputData, 0, (int)ms.Length);

                                       Singleton<GlobalCache>.Instance.AddData(_record.FilePath, outputData);

                                       onCached(_record);
                                    }
                                 }

                                 if (!cache)
                                    onAudioEnd(_record);
                              }
                           }
                        }
                     }
                  }
               }
               else
               {
                  // Remote record without a connection: only the error is reported, and the
                  // finally block still ends the playback.
                  errorMessage = "No internet connection available! Can't play (stream) the record!";
                  Debug.LogError(errorMessage, this);
                  onErrorInfo(_record, errorMessage);
               }
            }
            else
            {
               // In-memory branch: the bytes are already present, so there is no buffering.
               bufferAvailable = true;
               float[] pcmData = null;
               using (ms = new MemoryStream(data))
               {
                  // Without data the branch does nothing; in this branch cache mode is never used,
                  // because playOrCache passes data only when playing.
                  if (playback && !stopped)
                  {
                     bool success = true;

                     if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
                     {
                        try
                        {
                           nLayerReader = new MpegFile(ms);

                           _record.SampleRate = nLayerReader.SampleRate;
                           _record.Channels = nLayerReader.Channels;
                           _record.Duration = (float)nLayerReader.Duration.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NLayer!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (SampleRate < 32000 || SampleRate > 48000)
                        {
                           error = true;
                           playback = false;
                           success = false;
                           errorMessage = $"Only MP3 with layer 3 specs is supported! MPEG-1 (Audio Layer III) allows the following sample rates: 32kHz, 44.1kHz and 48kHz! Data has a sample rate of {SampleRate}kHz";
                           Debug.LogError(errorMessage, this);
                        }
                        else
                        {
                           if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                           {
                              readPCMNLayer(out pcmData, (int)_record.Duration);
                           }
                           else if (InternalCodecsReadPCM)
                           {
                              int duration = (int)_record.Duration;
                              Thread reader = new Thread(() => readPCMNLayer(out pcmData, duration));
                              reader.Start();
                              do
                              {
                                 yield return null;
                              } while (reader.IsAlive);
                           }
                        }
                     }
                     else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
                     {
                        try
                        {
                           nAudioReader = new Mp3FileReader(ms);

                           _record.SampleRate = nAudioReader.WaveFormat.SampleRate;
                           _record.Channels = nAudioReader.WaveFormat.Channels;
                           _record.Duration = (float)nAudioReader.TotalTime.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NAudio!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                        {
                           readPCMNAudio(out pcmData, (int)_record.Duration);
                        }
                        else if (InternalCodecsReadPCM)
                        {
                           int duration = (int)_record.Duration;
                           Thread reader = new Thread(() => readPCMNAudio(out pcmData, duration));
                           reader.Start();
                           do
                           {
                              yield return null;
                           } while (reader.IsAlive);
                        }
                     }
                     else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                     {
                        try
                        {
                           nVorbisReader = new VorbisReader(ms, false);

                           _record.SampleRate = nVorbisReader.SampleRate;
                           _record.Channels = nVorbisReader.Channels;
                           _record.Duration = (float)nVorbisReader.TotalTime.TotalSeconds;
                        }
                        catch (Exception ex)
                        {
                           Debug.LogError($"{_record}{Environment.NewLine}Could not read data from file with NVorbis!{Environment.NewLine}{Environment.NewLine}{ex}", this);
                           success = false;
                        }

                        if (BaseHelper.isWebPlatform) //also possible for local WINDOWS builds
                        {
                           readPCMNVorbis(out pcmData, (int)_record.Duration);
                        }
                        else if (InternalCodecsReadPCM)
                        {
                           int duration = (int)_record.Duration;
                           Thread reader = new Thread(() => readPCMNVorbis(out pcmData, duration));
                           reader.Start();
                           do
                           {
                              yield return null;
                           } while (reader.IsAlive);
                        }
                     }
                     else
                     {
                        success = false;

                        errorMessage = _record + Environment.NewLine + "Unsupported codec: " + Codec.ToString();
                        Debug.LogError(errorMessage, this);
                     }

                     // Same frame count as in the download branches, e.g. 180.5 s at 44100 Hz give
                     // 7960050.
                     totalSamples = (int)(_record.Duration * SampleRate);

                     if (!success)
                     {
                        error = true;

                        errorMessage = _record + Environment.NewLine + "Could not play the file -> Please try another one!";
                        Debug.LogError(errorMessage, this);
                        playback = false;
                     }
                     else
                     {
                        if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
                           ms.Position = 0;

                        // As in the whole-file branch, a fixed clip is built from the decoded
                        // array on web platforms or with InternalCodecsReadPCM, otherwise a
                        // streamed clip reads through readPCMData.
                        if (BaseHelper.isWebPlatform || InternalCodecsReadPCM)
                        {
                           ac = AudioClip.Create(_record.FilePath, pcmData.Length / Channels, Channels, SampleRate, false);
                           ac.SetData(pcmData, 0);
                           yield return null;
                        }
                        else
                        {
                           if (CaptureDataStream)
                              DataStream = new MemoryCacheStream(128 * 1024, 512 * 1024);

                           ac = AudioClip.Create(_record.FilePath, totalSamples, Channels, SampleRate, true, readPCMData);
                        }

                        Source.clip = ac;
                        Source.Play();

                        onAudioStart(_record);
                     }

                     do
                     {
                        yield return null;
                        waitController(_record);

                     } while (playback && !stopped && ExtensionMethods.CTHasActiveClip(Source));

                     // Bytes passed in were taken from AudioData or the cache, so they are not
                     // cached again.
                     if (success && !error)
                        onAudioEnd(_record);
                  }
               }
            }
         }
         finally
         {
            // Teardown for every outcome: stop the source, destroy the clip created here, dispose
            // the reader of the current Codec and the data stream, report a pending error and end
            // the playback.
            Stop();

            if (ac != null)
               Destroy(ac);

            // Only the reader matching the current Codec is disposed and cleared.
            if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
            {
               if (nLayerReader != null)
               {
                  nLayerReader.Dispose();
                  nLayerReader = null;
               }
            }
            else if (Codec == Model.Enum.AudioCodec.MP3_NAudio)
            {
               if (nAudioReader != null)
               {
                  nAudioReader.Dispose();
                  nAudioReader = null;
               }
            }
            else if (Codec == Model.Enum.AudioCodec.OGG_NVorbis)
            {
               if (nVorbisReader != null)
               {
                  nVorbisReader.Dispose();
                  nVorbisReader = null;
               }
            }

            DataStream?.Dispose();

            // Errors from the worker thread and the PCM callback are reported here, once per run.
            if (error)
               onErrorInfo(_record, errorMessage);

            // Cache mode raised no start event, so it raises no end event either.
            if (!cache)
               onPlaybackEnd(_record);

            playback = false;
            stopped = true;
         }
      }

      /// <summary>
      /// Rebuilds an NLayer reader over the partial stream to re-estimate the duration; other
      /// codecs are left alone, and a failure keeps the previous duration.
      /// </summary>
      private void updateDuration()
      {
         if (Codec == Model.Enum.AudioCodec.MP3_NLayer)
         {
            try
            {
               using (MpegFile reader = new MpegFile(ms))
               {
                  Record.Duration = (float)reader.Duration.TotalSeconds;
               }
            }
            catch (Exception)
            {
            }
         }
      }

      /// <summary>Detects the end of the decoded record.</summary>
      private void waitController(Record _record)
      {
         // Fires in the last 128 frames: with 7960050 frames in total it triggers from frame
         // 7959922.
         if (isPlayback && SamplePosition >= Samples - 128)
         {
            if (isLoop)
            {
               // Looping rewinds the reader and the source instead of stopping.
               onLoopPositionReached(_record, null);
               resetReaderPosition();
            }
            else
            {
               // Without looping, Stop clears playback first, so the Position setter then only
               // stores 1 in ctPosition for later reads.
               Stop();
               Position = 1f;
            }
         }
      }

      private void readPCMNLayer(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nLayerReader != null)
         {
            // The size is the whole-second duration rounded up times the rate times the channel
            // count, plus a small reserve. For example, 2.5 s at 44100 Hz stereo gives 264600 + 256
            // = 264856 floats. Only the number actually read is copied out.
            int bufferSize = (duration + 1) * SampleRate * Channels + sampleReserve;

            float[] pcm = new float[bufferSize];

            // The reader may return fewer samples than asked, so only the count it read is copied
            // into the result.
            int read = nLayerReader.ReadSamples(pcm, 0, bufferSize);
            pcmData = new float[read];

            System.Array.Copy(pcm, 0, pcmData, 0, read);

            // Runs on the reader thread when InternalCodecsReadPCM is on; with capturing enabled
            // the whole decoded array becomes DataStream.
            writeDataStream(pcmData);
         }
      }

      private void readPCMNAudio(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nAudioReader != null)
         {
            // Same size rule as readPCMNLayer, e.g. 264856 floats for 2.5 s at 44100 Hz in stereo.
            int bufferSize = (duration + 1) * SampleRate * Channels + sampleReserve;

            int read;
            // 16-bit output needs 2 bytes per float: 264856 floats make 529712 bytes.
            byte[] tmp = new byte[bufferSize * 2];

            // When nothing could be read, pcmData stays null.
            if ((read = nAudioReader.Read(tmp, 0, tmp.Length)) > 0)
            {
               float[] pcm = ExtensionMethods.CTToFloatArray(tmp, read);
               pcmData = new float[pcm.Length];

               System.Array.Copy(pcm, 0, pcmData, 0, pcm.Length);
            }

            writeDataStream(pcmData);
         }
      }

      private void readPCMNVorbis(out float[] pcmData, int duration)
      {
         pcmData = null;

         if (nVorbisReader != null)
         {
            // Same size rule as readPCMNLayer; only the samples actually read are kept.
            int bufferSize = (duration + 1) * SampleRate * Channels + sampleReserve;

            float[] pcm = new float[bufferSize];

            int read = nVorbisReader.ReadSamples(pcm, 0, bufferSize);
            pcmData = new float[read];

            System.Array.Copy(pcm, 0, pcmData, 0, read);

            writeDataStream(pcmData);
         }
      }

      /// <summary>
      /// Replaces DataStream with a memory stream holding the decoded floats as bytes; does nothing
      /// when capturing is off.
      /// </summary>
      private void writeDataStream(float[] pcmData)
      {
         if (CaptureDataStream)
            DataStream = new MemoryStream(ExtensionMethods.CTToByteArray(pcmData, 0));
      }
      #endregion

      #region Unity methods

      /// <summary>
      /// A null clip tells unityPlayAudio to download the record first.
      /// </summary>
      private void unityPlay(bool cache)
      {
         unityPlayWithClip(null, cache);
      }

      private void unityPlayWithClip(AudioClip clip, bool cache = false)
      {
         // From here on the position properties read the AudioSource.
         ctdecoder = false;
         StartCoroutine(unityPlayAudio(clip, cache));
      }

      private IEnumerator unityPlayAudio(AudioClip clip, bool cache)
      {
         // create a local copy of the song that's being played, to protect agains changes in the external record.
         Record _record = Record;

         // Unlike ctPlayAudio, playback is set true here even in cache mode, so the download below
         // also runs for Cache().
         Codec = Model.Enum.AudioCodec.FMOD;
         Position = 0f;
         stopped = false;
         playback = true;

         if (!cache)
            onPlaybackStart(_record);

         Source.clip = clip;

         // Without a clip the record is downloaded through UnityWebRequestMultimedia and decoded
         // by Unity.
         if (Source.clip == null)
         {
            bufferAvailable = false;
            onBufferingStart(_record);

            AudioType audioType = determineAudioType(_record.Format);
            // Formats without an AudioType are reported as having no decoder.
            if (audioType != AudioType.UNKNOWN)
            {
               using (var www = UnityWebRequestMultimedia.GetAudioClip(_record.Url, audioType))
               {
                  yield return www.SendWebRequest();

                  if (www.result != UnityWebRequest.Result.ConnectionError && www.result != UnityWebRequest.Result.ProtocolError)
                  {
                     AudioClip ac = DownloadHandlerAudioClip.GetContent(www);

                     // Waits while Unity is still loading the clip data.
                     do
                     {
                        yield return ac;
                     } while (ac != null && ac.loadState == AudioDataLoadState.Loading);

                     BufferProgress = 1f;
                     onBufferingProgressUpdate(_record, BufferProgress);

                     // The clip is used once loaded; on WebGL it is used whatever its load state.
                     if (ac != null && (ac.loadState == AudioDataLoadState.Loaded || BaseHelper.isWebGLPlatform))
                     {
                        ac.name = _record.Name;

                        Source.clip = ac;
                        // One frame passes before bufferAvailable is set and the clip length is
                        // read as the record's duration.
                        yield return null;
                        bufferAvailable = true;
                        _record.Duration = Source.clip.length;
                        onBufferingEnd(_record);

                        // Stores the AudioClip itself, keyed by the record's path, only once per
                        // path; playOrCache later finds it with GetClip.
                        if (Caching)
                        {
                           if (!GlobalCache.Clips.ContainsKey(_record.FilePath))
                           {
                              if (Config.DEBUG) Debug.Log("Adding record to clips-cache: " + _record, this);

                              Singleton<GlobalCache>.Instance.AddClip(_record.FilePath, ac);

                              onCached(_record);
                           }
                        }

                        if (!cache)
                        {
                           Source.Play();
                           onAudioStart(_record);
                        }
                        else
                        {
                           // In cache mode the clip is loaded and stored but not played, and the
                           // wait loop below ends at once.
                           playback = false;
                        }

                        yield return null;

                        do
                        {
                           yield return null;

                           // Near the end, within 1024 samples, a looping source raises the loop
                           // event; the AudioSource repeats the clip itself.
                           if (playback && Source.clip != null && Source.timeSamples > Source.clip.samples - 1024)
                           {
                              if (isLoop)
                                 onLoopPositionReached(_record, null);
                           }
                        } while (playback && !stopped && ExtensionMethods.CTHasActiveClip(Source));

                        // stopped is still false only when the loop ended because the clip stopped
                        // being active, not through Stop.
                        if (!stopped)
                           Position = 0.999999f;

                        Stop();

                        // A cached clip stays alive because the GlobalCache keeps it; an uncached
                        // one is destroyed.
                        if (!Caching && ac != null)
                           Destroy(ac);
                     }
                     else
                     {
                        // A load failure is only logged; no error event is raised, but the end
                        // events still follow.
                        Debug.LogError($"Could not load the record: {_record} ({(ac == null ? "fail" : ac.loadState.ToString())})", this);
                     }

                     if (!cache)
                        onAudioEnd(_record);
                  }
                  else
                  {
                     errorMessage = $"Could not play the record: {_record} ({www.error})";
                     Debug.LogError(errorMessage, this);
                     onErrorInfo(_record, errorMessage);
                  }
               }
            }
            else
            {
               errorMessage = $"Could not play record because there is no valid decoder available: {_record}";
               Debug.LogError(errorMessage, this);
               onErrorInfo(_record, errorMessage);
            }
         }
         else
         { //play non-virtual AudioClip
            // A clip that is already loaded plays at once without buffering; it is neither cached
            // nor destroyed here.
            bufferAvailable = true;
            Source.Play();
            onAudioStart(_record);
            yield return null;

            do
            {
               yield return null;

            } while (playback && !stopped && ExtensionMethods.CTHasActiveClip(Source));

            if (!stopped)
               Position = 0.999999f;

            Stop();
            onAudioEnd(_record);
         }

         if (!cache)
            onPlaybackEnd(_record);

         // Both flags are set again after the end events, so the next Play sees a stopped
         // turntable.
         playback = false;
         stopped = true;
      }
      #endregion


      #region Private methods

      protected void killWorker()
      {
         // Does nothing unless one of the two threads is still alive.
         if (worker?.IsAlive == true || timer?.IsAlive == true)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Killing worker and timer", this);

            // .NET has no Thread.Abort: the download and timer loops end once playback is false,
            // so it is cleared while they finish and then restored.
            bool _playback = playback;
            playback = false;
            // Each Join waits at most one second; a thread still running after that is left alone
            // and playback is restored anyway.
            worker?.Join(1000);
            timer?.Join(1000);
            playback = _playback;
         }
      }
      #endregion

      #region Overridden methods

      /// <summary>
      /// Lists the configuration; the size entries are the byte values returned by the properties,
      /// not the stored KB.
      /// </summary>
      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(BaseConstants.TEXT_TOSTRING_START);

         result.Append("Record='");
         result.Append(Record);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("PlayOnStart='");
         result.Append(PlayOnStart);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("Delay='");
         result.Append(Delay);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("HandleFocus='");
         result.Append(HandleFocus);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("Caching='");
         result.Append(Caching);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("ChunkSize='");
         result.Append(ChunkSize);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("CacheStreamSize='");
         result.Append(CacheStreamSize);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("CaptureDataStream='");
         result.Append(CaptureDataStream);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("ForceInternalMP3Codec='");
         result.Append(ForceInternalMP3Codec);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("ForceInternalOGGCodec='");
         result.Append(ForceInternalOGGCodec);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER);
         result.Append("InternalCodecsReadPCM='");
         result.Append(InternalCodecsReadPCM);
         result.Append(BaseConstants.TEXT_TOSTRING_DELIMITER_END);
         result.Append(BaseConstants.TEXT_TOSTRING_END);

         result.Append("}");

         return result.ToString();
      }

      /// <summary>
      /// Marks the start of a record for both coroutines and the base class, and increments the
      /// base playCounter before the event is raised.
      /// </summary>
      protected override void onPlaybackStart(Record _record)
      {
         playback = true;
         stopped = false;
         playCounter++;

         base.onPlaybackStart(_record);
      }

      /// <summary>
      /// Mirrors onPlaybackStart: clears the flags and decrements the counter before the event.
      /// </summary>
      protected override void onPlaybackEnd(Record _record)
      {
         playback = false;
         stopped = true;
         playCounter--;

         base.onPlaybackEnd(_record);
      }

      /// <summary>
      /// isAudioPlaying drives Update's play-time counting and per-frame progress event until
      /// onAudioEnd clears it.
      /// </summary>
      protected override void onAudioStart(Record _record)
      {
         isAudioPlaying = true;
         audioCounter++;

         base.onAudioStart(_record);
      }

      protected override void onAudioEnd(Record _record)
      {
         isAudioPlaying = false;
         audioCounter--;

         base.onAudioEnd(_record);
      }

      /// <summary>
      /// Raised after a record entered the GlobalCache; OnCached subscribers get the record.
      /// </summary>
      protected virtual void onCached(Record _record)
      {
         if (Config.DEBUG)
            Debug.Log("onCached: " + _record, this);

         OnCached?.Invoke(_record);
      }
      #endregion
   }
}
