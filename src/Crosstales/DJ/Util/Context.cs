using System.Collections.Generic;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Util
{
   /// <summary>Runtime statistics of all players.</summary>
   public static class Context
   {
      /// <summary>All records played so far.</summary>
      public static readonly List<Record> AllPlayedRecords = new List<Record>();

      public static int NumberOfCachedClips;
      public static int NumberOfNonCachedClips;
      public static int NumberOfCachedData;
      public static int NumberOfNonCachedData;
      public static int TotalRecordsPlayed;

      /// <summary>Total play time in seconds.</summary>
      public static float TotalPlayTime;
   }
}
