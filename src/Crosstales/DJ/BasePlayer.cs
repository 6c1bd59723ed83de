using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ
{
   /// <summary>Common super-class for all players.</summary>
   public abstract class BasePlayer : MonoBehaviour, IPlayer
   {
      #region Static properties

      /// <summary>Any player currently in playback?</summary>
      /// <returns>True if any player is currently in playback.</returns>
      public static bool isAnyPlayback => playCounter > 0;

      /// <summary>Any player currently playing an audio source?</summary>
      /// <returns>True if any player is currently playing an audio source.</returns>
      public static bool isAnyAudioPlaying => audioCounter > 0;

      /// <summary>
      /// Shared across all players: subclasses increment and decrement this, and the setter clamps
      /// at 0 so an extra decrement can never make isAnyPlayback report a negative count.
      /// </summary>
      protected static int playCounter
      {
         // Reads the backing field, which is only ever assigned through the clamping setter below.
         get => playCount;
         // Negative values are stored as 0, e.g. decrementing from 0 leaves 0 rather than -1.
         set => playCount = value < 0 ? 0 : value;
      }

      /// <summary>
      /// Same clamping rule as playCounter, but this one backs isAnyAudioPlaying.
      /// </summary>
      protected static int audioCounter
      {
         get => audioCount;
         set => audioCount = value < 0 ? 0 : value;
      }


      /// <summary>
      /// Static, so the count spans every player instance in the scene, not one component.
      /// </summary>
      private static int playCount;
      private static int audioCount;

      #endregion

      #region Protected properties

      /// <summary>
      /// Inspector-facing UnityEvents supplied by each subclass; they receive artist, title and the
      /// record's hash code instead of the record object.
      /// </summary>
      protected abstract PlaybackStartEvent onPlaybackStarted { get; }
      protected abstract PlaybackEndEvent onPlaybackEnded { get; }

      protected abstract AudioStartEvent onAudioStarted { get; }
      protected abstract AudioEndEvent onAudioEnded { get; }

      /// <summary>
      /// Unlike the other inspector events, this also carries the error text as a fourth argument.
      /// </summary>
      protected abstract ErrorEvent onError { get; }

      #endregion

      #region Events

      /// <summary>An event triggered whenever a record is in playback.</summary>
      public event PlaybackStart OnPlaybackStart;

      /// <summary>An event triggered whenever a record stops in playback.</summary>
      public event PlaybackEnd OnPlaybackEnd;

      /// <summary>An event triggered whenever a record starts buffering.</summary>
      public event BufferingStart OnBufferingStart;

      /// <summary>An event triggered whenever a record ends buffering.</summary>
      public event BufferingEnd OnBufferingEnd;

      /// <summary>An event triggered whenever the buffering progress of a record changes.</summary>
      public event BufferingProgressUpdate OnBufferingProgressUpdate;

      /// <summary>An event triggered whenever a new audio clip starts.</summary>
      public event AudioStart OnAudioStart;

      /// <summary>An event triggered whenever a new audio clip ends.</summary>
      public event AudioEnd OnAudioEnd;

      /// <summary>An event triggered whenever the loop position is reached.</summary>
      public event LoopPositionReached OnLoopPositionReached;

      /// <summary>An event triggered whenever the audio play time was updated.</summary>
      public event AudioPlayTimeUpdate OnAudioPlayTimeUpdate;

      /// <summary>An event triggered whenever an error appears.</summary>
      public event ErrorInfo OnErrorInfo;

      #endregion

      #region Abstract properties

      /// <summary>Current record in playback or playback complete if parameter is NULL.</summary>
      public abstract Model.Record Record { get; set; }

      /// <summary>Can the player play in an endless loop?</summary>
      public abstract bool isLoop { get; set; }

      /// <summary>Sets focus handling on/off (default: on). Set it to false to handle the focus change yourself.</summary>
      public abstract bool HandleFocus { get; set; }

      /// <summary>Use caching to avoid multiple downloads of an audio file (default: on). Activate it if the URL is dynamically (e.g. random MP3 URL).</summary>
      public abstract bool Caching { get; set; }

      /// <summary>Use streaming for the play back (default: off). Activate it if the URL isn't constant (e.g. for (web) radios).</summary>
      public abstract bool Streaming { get; set; }

      /// <summary>Size of the streamed data chunks in seconds for the play back (default: 60).</summary>
      public abstract int ChunkSize { get; set; }

      /// <summary>Size of the stream cache in seconds (default: 30).</summary>
      public abstract int CacheStreamSize { get; set; }

      /// <summary>Buffer size to load the data (default: 1 MB).</summary>
      public abstract int BufferSize { get; set; }

      /// <summary>Capture the audio data stream into a stream (default: false).</summary>
      public abstract bool CaptureDataStream { get; set; }

      /// <summary>Forces the native MP3 codec as stream building strategy (default: false).</summary>
      public abstract bool ForceInternalMP3Codec { get; set; }

      /// <summary>Forces the native OGG Vorbis codec as stream building strategy (default: false).</summary>
      public abstract bool ForceInternalOGGCodec { get; set; }

      /// <summary>Audio source of the player.</summary>
      public abstract AudioSource Source { get; protected set; }

      /// <summary>Position of the current audio source in seconds.</summary>
      public abstract float Position { get; set; }

      /// <summary>Position of the current audio source in samples.</summary>
      public abstract int SamplePosition { get; set; }

      /// <summary>Elapsed time of the current audio source in seconds (equals 0.0f if the player isn't in playback mode).</summary>
      public abstract float Elapsed { get; set; }

      /// <summary>Duration of the current audio source in seconds (equals 0.0f if the player isn't in playback mode).</summary>
      public abstract float Duration { get; }

      /// <summary>Number of samples in the current audio source.</summary>
      public abstract int Samples { get; }

      /// <summary>Audio codec of the source.</summary>
      public abstract AudioCodec Codec { get; protected set; }

      /// <summary>Current buffering progress in percent.</summary>
      public abstract float BufferProgress { get; protected set; }

      /// <summary>Is the player currently buffering audio data?</summary>
      public abstract bool isBuffering { get; }

      /// <summary>Is the player currently in playback?</summary>
      public abstract bool isPlayback { get; }

      /// <summary>Is the player currently playing the audio?</summary>
      public abstract bool isAudioPlaying { get; protected set; }

      /// <summary>Is the player currently paused?</summary>
      public abstract bool isPaused { get; set; }

      /// <summary>Data stream of the audio source (only present if CaptureDataStream is True).</summary>
      public abstract Stream DataStream { get; protected set; }

      /// <summary>Returns the number of channels of the current audio source (1 = mono, 2 = stereo).</summary>
      public abstract int Channels { get; }

      /// <summary>Returns the samples per second of the current audio source.</summary>
      public abstract int SampleRate { get; }

      /// <summary>Volume of the player.</summary>
      public abstract float Volume { get; set; }

      /// <summary>Pitch of the player.</summary>
      public abstract float Pitch { get; set; }

      /// <summary>Stereopan of the player.</summary>
      public abstract float StereoPan { get; set; }

      /// <summary>Is the player muted?</summary>
      public abstract bool isMuted { get; set; }

      /// <summary>Last played records in playback.</summary>
      public abstract List<Model.Record> PlayedRecords { get; }

      #endregion

      #region Public methods

      /// <summary>Plays or stops the player.</summary>
      public virtual void PlayOrStop()
      {
         // The toggle relies on isPlayback, not isAudioPlaying, so a player that is buffering or
         // between clips still counts as playing and is stopped.
         if (isPlayback)
         {
            Stop();
         }
         else
         {
            Play();
         }
      }

      /// <summary>Pauses or unpauses the player.</summary>
      public virtual void PauseOrUnPause()
      {
         // Only decides between the two abstract calls; the subclass keeps the paused state
         // itself.
         if (isPaused)
         {
            UnPause();
         }
         else
         {
            Pause();
         }
      }

      /// <summary>Mutes or unmutes the player.</summary>
      public virtual void MuteOrUnMute()
      {
         // Delegates to Mute/UnMute so subclass side effects run, rather than writing isMuted
         // directly.
         if (isMuted)
         {
            UnMute();
         }
         else
         {
            Mute();
         }
      }



      /// <summary>Plays the player.</summary>
      public abstract void Play();

      /// <summary>Plays the next record.</summary>
      public abstract void Next();

      /// <summary>Plays the previous record.</summary>
      public abstract void Previous();

      /// <summary>Pauses the player.</summary>
      public abstract void Pause();

      /// <summary>UnPauses the player.</summary>
      public abstract void UnPause();

      /// <summary>Stops the player.</summary>
      public abstract void Stop();

      /// <summary>Restart the current record of the player.</summary>
      public abstract void Restart();

      /// <summary>Mutes the player.</summary>
      public abstract void Mute();

      /// <summary>UnMutes the player.</summary>
      public abstract void UnMute();

      #endregion



      #region Event-trigger methods

      /// <summary>Event-trigger for PlaybackStart</summary>
      protected virtual void onPlaybackStart(Model.Record record)
      {
         // Logging is gated by the global debug flag only; the C# event below fires regardless.
         if (Config.DEBUG)
            Debug.Log("onPlaybackStart: " + record, this);

         // Inspector events are skipped in editor mode. Outside it, record must not be null,
         // because Artist and Title are read without a check.
         if (!BaseHelper.isEditorMode)
            onPlaybackStarted?.Invoke(record.Artist, record.Title, record.GetHashCode());

         // The C# event fires in every mode and passes the record unchanged, even if it is null.
         OnPlaybackStart?.Invoke(record);
      }

      /// <summary>Event-trigger for PlaybackEnd</summary>
      protected virtual void onPlaybackEnd(Model.Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onPlaybackEnd: " + record, this);

         // Same editor-mode gate as playback start; record must be non-null outside the editor.
         if (!BaseHelper.isEditorMode)
            onPlaybackEnded?.Invoke(record.Artist, record.Title, record.GetHashCode());

         OnPlaybackEnd?.Invoke(record);
      }

      /// <summary>Event-trigger for start of buffering</summary>
      protected virtual void onBufferingStart(Model.Record record)
      {
         // Buffering has no inspector event, so only the C# event is raised.
         if (Config.DEBUG)
            Debug.Log("onBufferingStart: " + record, this);

         OnBufferingStart?.Invoke(record);
      }

      /// <summary>Event-trigger for end of buffering</summary>
      protected virtual void onBufferingEnd(Model.Record record)
      {
         // This message does not include the record, unlike the other debug logs.
         if (Config.DEBUG)
            Debug.Log("Buffering ended", this);

         OnBufferingEnd?.Invoke(record);
      }

      /// <summary>Event-trigger for buffering progress changes</summary>
      protected virtual void onBufferingProgressUpdate(Model.Record record, float progress)
      {
         // Not logged, since this event can fire many times during one buffering run.
         OnBufferingProgressUpdate?.Invoke(record, progress);
      }



      /// <summary>Event-trigger for AudioStart</summary>
      protected virtual void onAudioStart(Model.Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onAudioStart: " + record, this);

         // Outside editor mode, record.GetHashCode() is used as the numeric id, so listeners can
         // tell records apart only by that value.
         if (!BaseHelper.isEditorMode)
            onAudioStarted?.Invoke(record.Artist, record.Title, record.GetHashCode());

         OnAudioStart?.Invoke(record);
      }

      /// <summary>Event-trigger for AudioEnd</summary>
      protected virtual void onAudioEnd(Model.Record record)
      {
         if (Config.DEBUG)
            Debug.Log("onAudioEnd: " + record, this);

         // Same non-null requirement on record as onAudioStart outside editor mode.
         if (!BaseHelper.isEditorMode)
            onAudioEnded?.Invoke(record.Artist, record.Title, record.GetHashCode());

         OnAudioEnd?.Invoke(record);
      }



      /// <summary>Event-trigger for LoopPositionReached</summary>
      protected virtual void onLoopPositionReached(Model.Record record, Model.LoopPoint lp)
      {
         if (Config.DEBUG)
            Debug.Log("onLoopPositionReached: " + record + " - " + lp, this);

         // Only a C# event is raised here; the loop point is passed through unchanged.
         OnLoopPositionReached?.Invoke(record, lp);
      }

      /// <summary>Event-trigger for AudioPlayTimeUpdate</summary>
      protected virtual void onAudioPlayTimeUpdate(Model.Record record, float playtime)
      {
         // Not logged, because play time updates fire often.
         OnAudioPlayTimeUpdate?.Invoke(record, playtime);
      }



      /// <summary>Event-trigger for ErrorInfos</summary>
      protected virtual void onErrorInfo(Model.Record record, string info)
      {
         if (Config.DEBUG)
            Debug.LogWarning($"onErrorInfo: {record} - {info}", this);

         // This is the only trigger that accepts a null record: the inspector event is skipped,
         // but OnErrorInfo still fires below.
         if (!BaseHelper.isEditorMode && record != null)
            onError?.Invoke(record.Artist, record.Title, record.GetHashCode(), info);

         // Subscribers must handle a null record here.
         OnErrorInfo?.Invoke(record, info);
      }

      #endregion
   }
}
