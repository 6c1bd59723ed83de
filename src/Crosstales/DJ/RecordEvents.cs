using UnityEngine.Events;

namespace Crosstales.DJ
{
   /// <summary>Serializable event for record changes.</summary>
   [System.Serializable]
   public class RecordChangeEvent : UnityEvent<string, string, int>
   {
   }

   /// <summary>Serializable event for records changes.</summary>
   [System.Serializable]
   public class RecordsChangeEvent : UnityEvent
   {
   }
}
