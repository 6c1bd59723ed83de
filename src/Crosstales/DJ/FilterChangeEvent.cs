using UnityEngine.Events;

namespace Crosstales.DJ
{
   /// <summary>Serializable event for filter changes.</summary>
   [System.Serializable]
   public class FilterChangeEvent : UnityEvent
   {
   }
}
