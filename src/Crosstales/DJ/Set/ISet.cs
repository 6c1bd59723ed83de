/*
 * Contract for a set of Records kept in a plain and a shuffled order, each with its own current
 * index. Next, Previous and the lookups take the random flag and an optional RecordFilter, which
 * defaults to null.
 */
using System.Collections.Generic;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Set
{
   /// <summary>Interface for all sets of records.</summary>
   public interface ISet
   {
      List<Record> Records { get; }
      List<Record> RandomRecords { get; }
      bool isReady { get; }
      double TotalPlaytime { get; }
      long TotalSize { get; }
      int CurrentRecordIndex { get; set; }
      int CurrentRandomRecordIndex { get; set; }

      event FilterChange OnFilterChange;
      event RecordsChange OnRecordsChange;
      event ErrorProvider OnErrorProvider;

      void Load();
      Record Next(bool random = false, RecordFilter _filter = null);
      Record Previous(bool random = false, RecordFilter _filter = null);
      void RandomizeRecords(bool resetIndex = true);
      List<Record> GetRecords(bool random = false, RecordFilter _filter = null);
      int CountRecords(RecordFilter _filter = null);
      double PlaytimeRecords(RecordFilter _filter = null);
      long SizeRecords(RecordFilter _filter = null);
      Record RecordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null);
      /// <summary>
      /// Finds a record by its hash code instead of by position, so neither order nor filter is
      /// involved.
      /// </summary>
      Record RecordFromHashCode(int hashCode);
   }
}
