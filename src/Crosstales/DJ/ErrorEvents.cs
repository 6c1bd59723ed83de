using UnityEngine.Events;

namespace Crosstales.DJ
{
   /// <summary>Serializable event for errors.</summary>
   [System.Serializable]
   public class ErrorEvent : UnityEvent<string, string, int, string>
   {
   }

   /// <summary>Serializable event for provider errors.</summary>
   [System.Serializable]
   public class ErrorProviderEvent : UnityEvent<string>
   {
   }
}
