using UnityEngine.Events;

namespace Crosstales.DJ
{
   /// <summary>Serializable event for audio start.</summary>
   [System.Serializable]
   public class AudioStartEvent : UnityEvent<string, string, int>
   {
   }

   /// <summary>Serializable event for audio end.</summary>
   [System.Serializable]
   public class AudioEndEvent : UnityEvent<string, string, int>
   {
   }
}
