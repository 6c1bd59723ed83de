/*
 * Drives a turntable from a set of records: BasePlayer members are passed straight to the
 * Turntable, and set queries go to the Set with a resolved RecordFilter. Start subscribes to both
 * objects' events and OnDestroy unsubscribes them. Update checks the global filter every frame
 * and, when it changes, loads a new record and raises the filter events. Playback of the next or
 * previous record is chained through onAudioEnd and onErrorInfo, guarded by the stopped flag. Play
 * is throttled and starts the turntable after a delay using Unity's Invoke.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using System.IO;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ
{
   /// <summary>Simple player which plays the records of a set on a turntable.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://docs.audiovendor.example/media/data/assets/DJ/api/class_crosstales_1_1_d_j_1_1_simple_player.html")]
   public class SimplePlayer : BasePlayer, Set.ISet
   {

      #region Variables

      /// <summary>
      /// When this is left unassigned, the Turntable property fills it from Turntable.Instance on
      /// first access.
      /// </summary>
      [FormerlySerializedAs("Turntable")]
      [Header("General Settings")]
      [Tooltip("'Turntable' from the scene (optional).")]
      [SerializeField] private Turntable turntable;

      /// <summary>
      /// Source of records. Most set-facing members return an empty list, 0 or null while it is
      /// unassigned.
      /// </summary>
      [FormerlySerializedAs("Set")]
      [Tooltip("'Set' from the scene.")]
      [SerializeField] private Set.BaseSet set;

      /// <summary>
      /// Used by getFilter only when no explicit filter is passed, or when the explicit one is not
      /// filtering. Update watches it for changes.
      /// </summary>
      [FormerlySerializedAs("Filter")]
      [Tooltip("Global RecordFilter (active if no explicit filter is given).")]
      [SerializeField] private RecordFilter filter;

      /// <summary>
      /// Acted on in onRecordsChange, not in Start, so it only takes effect once the set reports
      /// its records.
      /// </summary>
      [FormerlySerializedAs("PlayOnStart")]
      [Header("Behaviour Settings")]
      [Tooltip("Play the turntable on start (default: false).")]
      [SerializeField] private bool playOnStart = false;
      [FormerlySerializedAs("PlayEndless")]
      [Tooltip("Enable endless play (default: true).")]
      [SerializeField] private bool playEndless = true;
      [FormerlySerializedAs("PlayRandom")]
      [Tooltip("Plays the set in random order (default: false).")]
      [SerializeField] private bool playRandom = false;

      /// <summary>
      /// Makes sure PlayOnStart triggers Play at most once, even if the records change many times.
      /// </summary>
      private bool playedOnStart = false;
      /// <summary>
      /// True until Play runs and again after Stop. While it is true, playEndlessly does nothing,
      /// so a stopped player does not move on to another record.
      /// </summary>
      private bool stopped = true;
      /// <summary>
      /// Last filter state Update has seen, built from filter. It is null when filter is null.
      /// </summary>
      private RecordFilter currentFilter;

      #endregion


      #region Events        

      /// <summary>Called when the playback status changes async.</summary>
      [Header("Events")] public PlaybackStartEvent OnPlaybackStarted;
      /// <summary>Called when the playback status changes async.</summary>
      public PlaybackEndEvent OnPlaybackEnded;

      /// <summary>Called when the playback of an audiosource started async.</summary>
      public AudioStartEvent OnAudioStarted;

      /// <summary>Called when the playback of an audiosource ended async.</summary>
      public AudioEndEvent OnAudioEnded;

      /// <summary>Called if the record has changed.</summary>
      public RecordChangeEvent OnRecordChanged;

      /// <summary>Called if the records has changed.</summary>
      public RecordsChangeEvent OnRecordsChanged;

      /// <summary>Called if the filter has changed.</summary>
      public FilterChangeEvent OnFilterChanged;

      /// <summary>Called if information from the Provider is available.</summary>
      public ErrorProviderEvent OnErrorProviderInfo;

      /// <summary>Called when error information is available.</summary>
      public ErrorEvent OnError;

      /// <summary>
      /// Plain C# events, raised in editor mode as well. The UnityEvent fields above are skipped in
      /// editor mode.
      /// </summary>
      public event RecordChange OnRecordChange;
      public event FilterChange OnFilterChange;
      public event RecordsChange OnRecordsChange;
      public event ErrorProvider OnErrorProvider;

      #endregion


      #region Properties

      /// <summary>
      /// The getter caches Turntable.Instance into the field. After Start has read it, the field
      /// checked in OnDestroy is set whenever an instance was found.
      /// </summary>
      public Turntable Turntable
      {
         get
         {
            if (turntable == null)
               turntable = Turntable.Instance;

            return turntable;
         }
         set => turntable = value;
      }

      public Set.BaseSet Set
      {
         get => set;
         set => set = value;
      }

      public RecordFilter Filter
      {
         get => filter;
         set => filter = value;
      }

      public bool PlayOnStart
      {
         get => playOnStart;
         set => playOnStart = value;
      }

      public bool PlayEndless
      {
         get => playEndless;
         set => playEndless = value;
      }

      public bool PlayRandom
      {
         get => playRandom;
         set => playRandom = value;
      }

      /// <summary>
      /// These overrides give the base class this component's UnityEvent fields, so base callbacks
      /// invoke the inspector-configured listeners.
      /// </summary>
      protected override PlaybackStartEvent onPlaybackStarted => OnPlaybackStarted;
      protected override PlaybackEndEvent onPlaybackEnded => OnPlaybackEnded;

      protected override AudioStartEvent onAudioStarted => OnAudioStarted;
      protected override AudioEndEvent onAudioEnded => OnAudioEnded;

      protected override ErrorEvent onError => OnError;
      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Event wiring happens only when both a turntable and a set resolve. Otherwise none of the
      /// callbacks in this class will fire. The error is logged only outside editor mode.
      /// </summary>
      private void Start()
      {
         if (Turntable != null && Set != null)
         {
            // Every handler added here is removed again in OnDestroy, in the same groups.
            Turntable.OnPlaybackStart += onPlaybackStart;
            Turntable.OnPlaybackEnd += onPlaybackEnd;

            Turntable.OnAudioStart += onAudioStart;
            Turntable.OnAudioEnd += onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate += onAudioPlayTimeUpdate;

            Turntable.OnBufferingStart += onBufferingStart;
            Turntable.OnBufferingEnd += onBufferingEnd;
            Turntable.OnBufferingProgressUpdate += onBufferingProgressUpdate;

            Turntable.OnErrorInfo += onErrorInfo;

            // Set events drive record reloading (onFilterChange and onRecordsChange) and the
            // PlayOnStart trigger.
            Set.OnFilterChange += onFilterChange;
            Set.OnRecordsChange += onRecordsChange;
            Set.OnErrorProvider += onErrorProvider;
         }
         else 
         {
            if (!BaseHelper.isEditorMode)
               Debug.LogError("'Set' or 'Turntable' are null!", this);
         }

         // Seeding currentFilter means the first Update compares against a filter instead of
         // finding currentFilter null.
         if (filter != null)
            currentFilter = new RecordFilter(filter);
      }

      /// <summary>
      /// Polls the inspector filter, because it can be edited directly without any notification.
      /// Clearing it, or changing it so that Equals fails against currentFilter, calls
      /// onFilterChange once and refreshes the record.
      /// </summary>
      private void Update()
      {
         // Filter removed: forget the stored one so this branch fires only once.
         if (filter == null && currentFilter != null)
         {
            currentFilter = null;
            onFilterChange();
         }
         else if (filter != null && (currentFilter == null || !currentFilter.Equals(filter)))
         {
            // A fresh RecordFilter is stored so later edits to filter are detected by Equals.
            currentFilter = new RecordFilter(filter);
            onFilterChange();
         }
      }

      /// <summary>
      /// Checks the fields rather than the properties, so the Turntable getter does not look up
      /// Turntable.Instance during teardown.
      /// </summary>
      private void OnDestroy()
      {
         // Removes exactly the handlers added in Start.
         if (turntable != null)
         {
            Turntable.OnPlaybackStart -= onPlaybackStart;
            Turntable.OnPlaybackEnd -= onPlaybackEnd;

            Turntable.OnAudioStart -= onAudioStart;
            Turntable.OnAudioEnd -= onAudioEnd;
            Turntable.OnAudioPlayTimeUpdate -= onAudioPlayTimeUpdate;

            Turntable.OnBufferingStart -= onBufferingStart;
            Turntable.OnBufferingEnd -= onBufferingEnd;
            Turntable.OnBufferingProgressUpdate -= onBufferingProgressUpdate;

            Turntable.OnErrorInfo -= onErrorInfo;
         }

         // Removes the set handlers added in Start.
         if (set != null)
         {
            Set.OnFilterChange -= onFilterChange;
            Set.OnRecordsChange -= onRecordsChange;
            Set.OnErrorProvider -= onErrorProvider;
         }
      }

      #endregion


      #region Private methods

      private void play()
      {
         Turntable.Play();
      }

      /// <summary>
      /// Picks the filter in order: the explicit one if it is filtering, then the global one if it
      /// is filtering, otherwise null. Example: with an explicit filter whose isFiltering is false
      /// and a global filter that is filtering, the global filter is returned.
      /// </summary>
      private RecordFilter getFilter(RecordFilter _filter = null)
      {
         return _filter != null && _filter.isFiltering ? _filter : filter != null && filter.isFiltering ? filter : null;
      }

      /// <summary>
      /// Remembers the last direction chosen through Next or Previous, so chained playback keeps
      /// going the same way.
      /// </summary>
      private bool isDirectionNext = true;
      /// <summary>
      /// Starting at -float.MaxValue means the throttle check in Play always passes on the first
      /// call.
      /// </summary>
      private float lastPlaytime = -float.MaxValue;
      /// <summary>
      /// Chains to another record after the current one ends or fails. It goes through Next or
      /// Previous with the global filter, and those call Play, which resets stopped.
      /// </summary>
      private void playEndlessly()
      {
         if (!stopped && playEndless)
         {
            if (Config.DEBUG) Debug.Log("Endless: ", this);

            // The explicit filter is null, so getFilter falls back to the global filter.
            if (isDirectionNext)
            {
               Next(playRandom, null);
            }
            else
            {
               Previous(playRandom, null);
            }
         }
      }

      #endregion


      #region Callback methods

      protected override void onAudioStart(Record record)
      {
         onRecordChange(record);

         base.onAudioStart(record);
      }

      /// <summary>
      /// Moves on only when Turntable.Position is above 0.998. An audio end reported at a lower
      /// position, such as from a Stop, does not start another record.
      /// </summary>
      protected override void onAudioEnd(Record record)
      {
         // playEndlessly still checks stopped and playEndless itself.
         if (Turntable.Position > 0.998f)
            playEndlessly();

         base.onAudioEnd(record);
      }

      /// <summary>
      /// After the base class reports the error, it either skips to another record or stops. This
      /// way a failing record never leaves the player waiting.
      /// </summary>
      protected override void onErrorInfo(Record record, string info)
      {
         base.onErrorInfo(record, info);

         // With endless play on but stopped true, nothing happens here, and playback stays
         // stopped.
         if (playEndless)
         {
            playEndlessly();
         }
         else
         {
            Stop();
         }
      }

      #endregion


      #region Custom event functions

      /// <summary>
      /// The UnityEvent gets the artist, title and hash code, and the hash code can be turned back
      /// into a record through RecordFromHashCode. The C# event gets the Record object itself.
      /// </summary>
      protected virtual void onRecordChange(Record newRecord)
      {
         if (Config.DEBUG)
            Debug.Log("onRecordChange: " + newRecord, this);

         // newRecord is dereferenced here, and in the Debug.Log above it is converted to a string.
         if (!BaseHelper.isEditorMode)
            OnRecordChanged?.Invoke(newRecord.Artist, newRecord.Title, newRecord.GetHashCode());

         OnRecordChange?.Invoke(newRecord);
      }

      /// <summary>
      /// Reached from Update and from the set's filter event. It puts a record chosen under the
      /// effective filter on the turntable, passing -1 as the index.
      /// </summary>
      protected virtual void onFilterChange()
      {
         if (Config.DEBUG)
            Debug.Log("onFilterChange SP", this);

         // getFilter() with no argument uses the global filter, provided it is filtering.
         Turntable.Record = Set.RecordFromIndex(playRandom, -1, getFilter());

         if (!BaseHelper.isEditorMode)
            OnFilterChanged?.Invoke();

         OnFilterChange?.Invoke();
      }

      /// <summary>
      /// Raised by the set when its records change. It loads a record and, outside editor mode,
      /// starts autoplay once if PlayOnStart is set.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         if (Config.DEBUG)
            Debug.Log("onRecordsChange SP", this);

         Turntable.Record = Set.RecordFromIndex(playRandom, -1, getFilter());

         if (!BaseHelper.isEditorMode)
         {
            // playedOnStart is set before calling Play, so a later records change does not restart
            // playback.
            if (PlayOnStart && !playedOnStart)
            {
               playedOnStart = true;
               Play();
            }
         }

         if (!BaseHelper.isEditorMode)
            OnRecordsChanged?.Invoke();

         OnRecordsChange?.Invoke();
      }

      /// <summary>
      /// Passes provider information from the set on to this component's listeners.
      /// </summary>
      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
            Debug.Log("onErrorProvider: " + info, this);

         if (!BaseHelper.isEditorMode)
            OnErrorProviderInfo?.Invoke(info);

         OnErrorProvider?.Invoke(info);
      }

      #endregion


      #region Set methods

      /// <summary>
      /// When no set is assigned, each access returns a new empty list.
      /// </summary>
      public List<Record> Records => Set != null ? Set.Records : new List<Record>();

      public List<Record> RandomRecords => Set != null ? Set.RandomRecords : new List<Record>();

      public bool isReady => Set != null && Set.isReady;

      public double TotalPlaytime => Set != null ? Set.TotalPlaytime : 0.0;

      public long TotalSize => Set != null ? Set.TotalSize : 0L;

      /// <summary>
      /// Both accessors quietly do nothing when no set is assigned. The getter then reports 0.
      /// </summary>
      public int CurrentRecordIndex
      {
         get => Set != null ? Set.CurrentRecordIndex : 0;
         set
         {
            if (Set != null)
               Set.CurrentRecordIndex = value;
         }
      }

      public int CurrentRandomRecordIndex
      {
         get => Set != null ? Set.CurrentRandomRecordIndex : 0;
         set
         {
            if (Set != null)
               Set.CurrentRandomRecordIndex = value;
         }
      }

      public void Load()
      {
         if (Set != null)
            Set.Load();
      }

      /// <summary>
      /// Returns null without changing anything when the component is inactive or disabled.
      /// Otherwise it records the direction for playEndlessly, puts the set's next record on the
      /// turntable, and calls Play, which is itself throttled.
      /// </summary>
      public Record Next(bool random, RecordFilter _filter = null)
      {
         // In Unity, a destroyed component compares equal to null, so a destroyed instance gets
         // past this guard.
         if (this != null && !isActiveAndEnabled)
            return null;

         // Direction is set even when Set is null, and it then shapes later endless playback.
         isDirectionNext = true;
         if (Set != null)
         {
            Turntable.Record = Set.Next(random, getFilter(_filter));
            Play();
         }

         // Returns whatever the turntable holds, which is unchanged if there was no set.
         return Turntable.Record;
      }

      public Record Previous(bool random, RecordFilter _filter = null)
      {
         if (this != null && !isActiveAndEnabled)
            return null;

         isDirectionNext = false;
         if (Set != null)
         {
            Turntable.Record = Set.Previous(random, getFilter(_filter));
            Play();
         }

         return Turntable.Record;
      }

      public void RandomizeRecords(bool resetIndex = true)
      {
         if (Set != null)
            Set.RandomizeRecords(resetIndex);
      }

      /// <summary>
      /// An explicit filter that is not filtering is replaced by the global one, through getFilter.
      /// </summary>
      public List<Record> GetRecords(bool random = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.GetRecords(random, getFilter(_filter)) : new List<Record>();
      }

      public int CountRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.CountRecords(getFilter(_filter)) : 0;
      }

      public double PlaytimeRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.PlaytimeRecords(getFilter(_filter)) : 0.0;
      }

      public long SizeRecords(RecordFilter _filter = null)
      {
         return Set != null ? Set.SizeRecords(getFilter(_filter)) : 0L;
      }

      /// <summary>
      /// Passes the index through to the set unchanged. The default of -1 is the same value
      /// onFilterChange uses.
      /// </summary>
      public Record RecordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordFromIndex(random, index, getFilter(_filter)) : null;
      }

      public Record RecordFromHashCode(int hashCode)
      {
         return Set != null ? Set.RecordFromHashCode(hashCode) : null;
      }

      public List<Record> RecordsByFilePath(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFilePath(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByName(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByName(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByTitle(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByTitle(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByArtist(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByArtist(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByAlbum(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByAlbum(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByGenre(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByGenre(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByRating(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByRating(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByYear(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByYear(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByDuration(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByDuration(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByFileSize(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFileSize(desc, getFilter(_filter)) : new List<Record>();
      }

      public List<Record> RecordsByFormat(bool desc = false, RecordFilter _filter = null)
      {
         return Set != null ? Set.RecordsByFormat(desc, getFilter(_filter)) : new List<Record>();
      }

      #endregion


      #region BasePlayer methods

      /// <summary>
      /// Every BasePlayer property below reads from or writes to the resolved Turntable. This
      /// player keeps none of that state itself.
      /// </summary>
      public override Record Record
      {
         get => Turntable.Record;
         set => Turntable.Record = value;
      }

      public override bool isLoop
      {
         get => Turntable.isLoop;
         set => Turntable.isLoop = value;
      }

      public override bool HandleFocus
      {
         get => Turntable.HandleFocus;
         set => Turntable.HandleFocus = value;
      }

      public override bool Caching
      {
         get => Turntable.Caching;
         set => Turntable.Caching = value;
      }

      public override bool Streaming
      {
         get => Turntable.Streaming;
         set => Turntable.Streaming = value;
      }

      public override int ChunkSize
      {
         get => Turntable.ChunkSize;
         set => Turntable.ChunkSize = value;
      }

      public override int CacheStreamSize
      {
         get => Turntable.CacheStreamSize;
         set => Turntable.CacheStreamSize = value;
      }

      public override int BufferSize
      {
         get => Turntable.BufferSize;
         set => Turntable.BufferSize = value;
      }

      public override bool CaptureDataStream
      {
         get => Turntable.CaptureDataStream;
         set => Turntable.CaptureDataStream = value;
      }

      public override bool ForceInternalMP3Codec
      {
         get => Turntable.ForceInternalMP3Codec;
         set => Turntable.ForceInternalMP3Codec = value;
      }

      public override bool ForceInternalOGGCodec
      {
         get => Turntable.ForceInternalOGGCodec;
         set => Turntable.ForceInternalOGGCodec = value;
      }

      /// <summary>
      /// The setter is empty, so assigning through the base class has no effect.
      /// </summary>
      public override AudioSource Source
      {
         get => Turntable.Source;
         protected set
         {
            // read only
         }
      }

      public override float Position
      {
         get => Turntable.Position;
         set => Turntable.Position = value;
      }

      public override int SamplePosition
      {
         get => Turntable.SamplePosition;
         set => Turntable.SamplePosition = value;
      }

      public override float Elapsed
      {
         get => Turntable.Elapsed;
         set => Turntable.Elapsed = value;
      }

      public override float Duration => Turntable.Duration;

      public override int Samples => Turntable.Samples;

      public override AudioCodec Codec
      {
         get => Turntable.Codec;
         protected set
         {
            // read only
         }
      }

      public override float BufferProgress
      {
         get => Turntable.BufferProgress;
         protected set
         {
            // read only
         }
      }

      public override bool isPlayback => Turntable.isPlayback;

      public override bool isAudioPlaying
      {
         get => Turntable.isAudioPlaying;
         protected set
         {
            // read only
         }
      }

      public override bool isBuffering => Turntable.isBuffering;

      public override bool isPaused
      {
         get => Turntable.isPaused;
         set => Turntable.isPaused = value;
      }

      public override Stream DataStream
      {
         get => Turntable.DataStream;
         protected set
         {
            // read only
         }
      }

      public override int Channels => Turntable.Channels;

      public override int SampleRate => Turntable.SampleRate;

      public override float Volume
      {
         get => Turntable.Volume;
         set => Turntable.Volume = value;
      }

      public override float Pitch
      {
         get => Turntable.Pitch;
         set => Turntable.Pitch = value;
      }

      public override float StereoPan
      {
         get => Turntable.StereoPan;
         set => Turntable.StereoPan = value;
      }

      public override bool isMuted
      {
         get => Turntable.isMuted;
         set => Turntable.isMuted = value;
      }

      public override List<Record> PlayedRecords => Turntable.PlayedRecords;

      /// <summary>
      /// Throttled so that two calls closer together than Constants.PLAY_CALL_SPEED seconds only
      /// log a warning. It stops current audio, makes sure a playable record is loaded, clears
      /// stopped, and schedules play() after Constants.INVOKE_DELAY.
      /// </summary>
      public override void Play()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Real time since startup, so this also works while Time.timeScale is 0.
         float time = Time.realtimeSinceStartup;
         // Example: if the last accepted call was at t=10 and PLAY_CALL_SPEED is s, a call at
         // t=10+s or earlier is rejected, and any later call is accepted.
         if (lastPlaytime + Constants.PLAY_CALL_SPEED < time)
         {
            lastPlaytime = time;

            // Stop sets stopped to true. It is cleared again below, so an audio end caused by this
            // stop does not count as a real stop.
            Stop();

            // A record with no file path and no clip cannot be played, so the set's next record is
            // taken instead.
            if (Turntable.Record == null || (string.IsNullOrEmpty(Turntable.Record.FilePath) && Turntable.Record.Clip == null))
               Turntable.Record = Set.Next(playRandom, getFilter());

            // From here, onAudioEnd and onErrorInfo may chain to further records.
            stopped = false;

            if (!BaseHelper.isEditorMode)
            {
               // The deferred start means the turntable is started only after the Stop above. In
               // editor mode the record is set but nothing plays.
               Invoke(nameof(play), Constants.INVOKE_DELAY);
            }
         }
         else
         {
            // The rejected call leaves the current record and the stopped state unchanged.
            Debug.LogWarning("'Play' called too fast - please slow down!", this);
         }
      }

      /// <summary>
      /// Uses the inspector PlayRandom setting and the global filter.
      /// </summary>
      public override void Next()
      {
         Next(playRandom, null);
      }

      public override void Previous()
      {
         Previous(playRandom, null);
      }

      public override void Pause()
      {
         Turntable.Pause();
      }

      public override void UnPause()
      {
         Turntable.UnPause();
      }

      /// <summary>
      /// Sets stopped so that any audio-end or error callback that follows does not chain to
      /// another record.
      /// </summary>
      public override void Stop()
      {
         if (this != null && !isActiveAndEnabled)
            return;

         // Only the Turntable getter is used, so a missing field still falls back to
         // Turntable.Instance.
         if(Turntable != null)
            Turntable.Stop();

         stopped = true;
      }

      /// <summary>
      /// Passed straight to the turntable. Neither stopped nor the throttle in Play is involved.
      /// </summary>
      public override void Restart()
      {
         Turntable.Restart();
      }

      public override void Mute()
      {
         Turntable.Mute();
      }

      public override void UnMute()
      {
         Turntable.UnMute();
      }

      #endregion
   }
}
