/*
 * Contract for a player of one Record. Its properties expose position, timing, volume and pause or
 * mute state, its events report playback, audio and errors through the delegate types, and its
 * methods drive transport and muting.
 */
using Crosstales.DJ.Model;

namespace Crosstales.DJ
{
   /// <summary>Interface for all players.</summary>
   public interface IPlayer
   {
      Record Record { get; set; }
      bool isLoop { get; set; }
      float Position { get; set; }
      float Elapsed { get; set; }
      float Duration { get; }
      bool isPlayback { get; }
      bool isAudioPlaying { get; }
      bool isPaused { get; set; }
      float Volume { get; set; }
      bool isMuted { get; set; }

      event PlaybackStart OnPlaybackStart;
      event PlaybackEnd OnPlaybackEnd;
      event AudioStart OnAudioStart;
      event AudioEnd OnAudioEnd;
      event ErrorInfo OnErrorInfo;

      void Play();
      void Next();
      void Previous();
      void Pause();
      void UnPause();
      void Stop();
      void Restart();
      void Mute();
      void UnMute();
   }
}
