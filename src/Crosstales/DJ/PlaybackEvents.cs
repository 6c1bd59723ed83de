using UnityEngine.Events;

namespace Crosstales.DJ
{
   /// <summary>Serializable event for playback start.</summary>
   [System.Serializable]
   public class PlaybackStartEvent : UnityEvent<string, string, int>
   {
   }

   /// <summary>Serializable event for playback end.</summary>
   [System.Serializable]
   public class PlaybackEndEvent : UnityEvent<string, string, int>
   {
   }
}
