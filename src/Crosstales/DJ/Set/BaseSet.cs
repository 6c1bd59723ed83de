/*
 * Holds a set of Record objects and answers queries on it: filtered views, twenty-two cached
 * sorted views, lookup by index and next/previous stepping, each for both a plain and a shuffled
 * order. Subclasses supply Records, RandomRecords, isReady, Load and the Unity event properties.
 * This base filters through filterRecords, which caches the last result per order together with a
 * copy of the filter that produced it. The sorted methods build on filterRecords and keep their
 * own caches per key and direction, which clearFilters and resetFilterLists wipe whenever a new
 * filter result is computed, the filter changes or the records change. A serialized global filter
 * is polled in Update and used by getFilter whenever a call brings no active filter of its own.
 * Changes are announced through C# events and, outside editor mode, through Unity events.
 */
using System.Collections.Generic; //List
using System.Linq; //OrderBy, Where, Sum, Aggregate
using UnityEngine;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;

namespace Crosstales.DJ.Set
{
   /// <summary>
   /// ExecuteInEditMode makes Start and Update run in the editor too, so edits to the serialized
   /// filter in the Inspector are detected and reported without entering play mode.
   /// </summary>
   [ExecuteInEditMode]
   /// <summary>Set of 'Records' and the connection to the stream.</summary>
   public abstract class BaseSet : MonoBehaviour, ISet
   {
      #region Variables

      /// <summary>
      /// Shuffled in place by RandomizeRecords; emptied together with allRecords by onFilterChange
      /// and onRecordsChange.
      /// </summary>
      protected List<Record> randomRecords = new List<Record>();

      /// <summary>
      /// Cleared on every filter change and every records change, alongside randomRecords.
      /// </summary>
      protected List<Record> allRecords = new List<Record>();

      /// <summary>
      /// Global filter edited in the Inspector. getFilter falls back to it when a call brings no
      /// active filter, and Update watches it for changes. FormerlySerializedAs lets data stored
      /// under the name Filter load into this field.
      /// </summary>
      [Tooltip("Global RecordFilter (active if no explicit filter is given)."), SerializeField]
      [UnityEngine.Serialization.FormerlySerializedAs("Filter")]
      private RecordFilter filter;

      /// <summary>
      /// Position in the plain order used by next, previous and recordFromIndex. -1 means before
      /// the first record, so the next call to next lands on index 0. The same field serves
      /// filtered and unfiltered calls, so switching filters keeps the number, not the record.
      /// </summary>
      private int recordIndex = -1;
      /// <summary>
      /// Same role as recordIndex, for the random order; RandomizeRecords can reset both to -1.
      /// </summary>
      private int randomRecordIndex = -1;
      /// <summary>
      /// Copies of the filters that produced lastFilteredRecords and lastFilteredRandomRecords.
      /// filterRecords returns the cached list when the incoming filter Equals the copy, and
      /// clearFilters nulls them to force a rebuild.
      /// </summary>
      private RecordFilter lastRecordFilter = null;
      private RecordFilter lastRandomRecordFilter = null;

      /// <summary>
      /// Filtered and limited results for the plain and the random order, reused only while the
      /// matching filter copy above is set.
      /// </summary>
      private List<Record> lastFilteredRecords = null;
      private List<Record> lastFilteredRandomRecords = null;

      /// <summary>
      /// True while no filtered call has happened since the last wipe. filterRecords sets it false
      /// on a filtered call and wipes the caches once on the next unfiltered call; clearedRandom
      /// does the same for the random order.
      /// </summary>
      private bool cleared = true;
      private bool clearedRandom = true;

      /// <summary>
      /// For each sort key and direction, a copy of the filter that the matching sorted list below
      /// was built with. Null means the list was built unfiltered or has been wiped; the sort
      /// methods tell these apart by whether the list is empty.
      /// </summary>
      private RecordFilter recordsByFilePathFilterDesc = null;
      private RecordFilter recordsByFilePathFilterAsc = null;
      private RecordFilter recordsByNameFilterDesc = null;
      private RecordFilter recordsByNameFilterAsc = null;
      private RecordFilter recordsByTitleFilterDesc = null;
      private RecordFilter recordsByTitleFilterAsc = null;
      private RecordFilter recordsByArtistFilterDesc = null;
      private RecordFilter recordsByArtistFilterAsc = null;
      private RecordFilter recordsByAlbumFilterDesc = null;
      private RecordFilter recordsByAlbumFilterAsc = null;
      private RecordFilter recordsByGenreFilterDesc = null;
      private RecordFilter recordsByGenreFilterAsc = null;
      private RecordFilter recordsByRatingFilterDesc = null;
      private RecordFilter recordsByRatingFilterAsc = null;
      private RecordFilter recordsByYearFilterDesc = null;
      private RecordFilter recordsByYearFilterAsc = null;
      private RecordFilter recordsByDurationFilterDesc = null;
      private RecordFilter recordsByDurationFilterAsc = null;
      private RecordFilter recordsByFileSizeFilterDesc = null;
      private RecordFilter recordsByFileSizeFilterAsc = null;
      private RecordFilter recordsByFormatFilterDesc = null;
      private RecordFilter recordsByFormatFilterAsc = null;
      
      /// <summary>
      /// Sorted results handed out by the RecordsBy methods. They are returned as these same list
      /// instances, so a list a caller holds is emptied when resetFilterLists clears it, and a
      /// caller's edits change what later cache hits return.
      /// </summary>
      private List<Record> recordsByFilePathDesc = new List<Record>();
      private List<Record> recordsByFilePathAsc = new List<Record>();
      private List<Record> recordsByNameDesc = new List<Record>();
      private List<Record> recordsByNameAsc = new List<Record>();
      private List<Record> recordsByTitleDesc = new List<Record>();
      private List<Record> recordsByTitleAsc = new List<Record>();
      private List<Record> recordsByArtistDesc = new List<Record>();
      private List<Record> recordsByArtistAsc = new List<Record>();
      private List<Record> recordsByAlbumDesc = new List<Record>();
      private List<Record> recordsByAlbumAsc = new List<Record>();
      private List<Record> recordsByGenreDesc = new List<Record>();
      private List<Record> recordsByGenreAsc = new List<Record>();
      private List<Record> recordsByRatingDesc = new List<Record>();
      private List<Record> recordsByRatingAsc = new List<Record>();
      private List<Record> recordsByYearDesc = new List<Record>();
      private List<Record> recordsByYearAsc = new List<Record>();
      private List<Record> recordsByDurationDesc = new List<Record>();
      private List<Record> recordsByDurationAsc = new List<Record>();
      private List<Record> recordsByFileSizeDesc = new List<Record>();
      private List<Record> recordsByFileSizeAsc = new List<Record>();
      private List<Record> recordsByFormatDesc = new List<Record>();
      private List<Record> recordsByFormatAsc = new List<Record>();

      /// <summary>
      /// Snapshot of filter as last seen, compared in Update to detect Inspector edits; null while
      /// no filter is set.
      /// </summary>
      private RecordFilter currentFilter;

      #endregion Variables


      #region MonoBehaviour methods

      /// <summary>
      /// Seeds the snapshot, so the first Update does not find currentFilter null beside a set
      /// filter and raise onFilterChange for a filter that was there from the start.
      /// </summary>
      private void Start()
      {
         if (filter != null)
            currentFilter = new RecordFilter(filter);
      }

      /// <summary>
      /// Polled once per frame. When the serialized filter has been removed, or no longer Equals
      /// the snapshot, it takes a new snapshot and raises onFilterChange, which wipes the sorted
      /// caches and the backing lists.
      /// </summary>
      private void Update()
      {
         // The filter was removed since the last frame. Dropping the snapshot makes this branch
         // fire once per removal instead of on every later frame.
         if (filter == null && currentFilter != null)
         {
            currentFilter = null;

            onFilterChange();
         }
         else if (filter != null && (currentFilter == null || !currentFilter.Equals(filter)))
         {
            // A separate object is kept rather than filter itself, so a later in-place edit of
            // filter can be compared against the old state.
            currentFilter = new RecordFilter(filter);

            onFilterChange();
         }
      }

      #endregion MonoBehaviour methods


      #region Public methods

      /// <summary>Force loading the set.</summary>
      public abstract void Load();
      
      #endregion Public methods


      #region Public properties

      /// <summary>Is the set ready?</summary>
      public abstract bool isReady { get; }

      /// <summary>Total playtime of the set in seconds.</summary>
      public double TotalPlaytime
      {
         get
         {
            // Sums Duration from a double seed, so an empty set yields 0. It walks the whole of
            // Records, not any filtered view.
            return Records.Aggregate(0d, (current, record) => current + record.Duration);
         }
      }

      /// <summary>Total file size of the set in bytes.</summary>
      public long TotalSize
      {
         get
         {
            // Enumerable.Sum over long is checked, so a total past long.MaxValue throws
            // OverflowException instead of wrapping; an empty set gives 0.
            return Records.Sum(record => record.FileSize);
         }
      }

      /// <summary>RecordFilter for the set.</summary>
      public RecordFilter Filter
      {
         get => filter;
         // Assigning from code raises onFilterChange at once, even for a value equal to the old
         // one, and refreshes the snapshot that Update compares against.
         set
         {
            filter = value;

            currentFilter = new RecordFilter(filter);

            onFilterChange();
         }
      }

      public int CurrentRecordIndex
      {
         get => recordIndex;
         // Clamped to 0 .. Records.Count - 1: with 10 records, 12 becomes 9 and -4 becomes 0. If
         // the index ends up beyond a shorter filtered list, next resets it to that list's start
         // and previous resets it to its end.
         set => recordIndex = Mathf.Clamp(value, 0, Records.Count - 1);
      }

      public int CurrentRandomRecordIndex
      {
         get => randomRecordIndex;
         // Clamped against Records.Count, the same bound CurrentRecordIndex uses.
         set => randomRecordIndex = Mathf.Clamp(value, 0, Records.Count - 1);
      }

      /// <summary>All records of the set.</summary>
      public abstract List<Record> Records { get; }

      /// <summary>All random records of the set.</summary>
      public abstract List<Record> RandomRecords { get; }

      /// <summary>Return records of the set.</summary>
      public List<Record> GetRecords(bool random = false, RecordFilter _filter = null)
      {
         // ToList copies the result, so unlike the RecordsBy methods the caller gets a list that
         // no cache holds.
         return filterRecords(random, getFilter(_filter)).ToList();
      }

      /// <summary>Count all records of the set.</summary>
      public int CountRecords(RecordFilter _filter = null)
      {
         // Uses the plain order. When the filter has a Limit, at most Limit records are counted,
         // because filterRecords truncates before returning.
         return filterRecords(false, getFilter(_filter)).Count();
      }

      /// <summary>Playtime of all records of the set in seconds.</summary>
      public double PlaytimeRecords(RecordFilter _filter = null)
      {
         // Same fold as TotalPlaytime, but over the filtered and limited records; an empty result
         // gives 0.
         return filterRecords(false, getFilter(_filter)).Aggregate(0d, (current, record) => current + record.Duration);
      }

      /// <summary>File size of all records of the set in bytes.</summary>
      public long SizeRecords(RecordFilter _filter = null)
      {
         // Checked long Sum over the filtered records, throwing OverflowException if the total
         // exceeds long.MaxValue.
         return filterRecords(false, getFilter(_filter)).Sum(record => record.FileSize);
      }

      /// <summary>
      /// Returns records sorted by FilePath through a cache with one slot per direction. With an
      /// active filter, the list is reused when the filter Equals the stored copy and is rebuilt
      /// otherwise. Without one, a non-empty list whose copy is null is reused; an empty list, or
      /// one built under a filter, is rebuilt. So a filtered call followed by an unfiltered one
      /// misses and rebuilds. FilePath, Name and Title sorts have no tie-break, so records with
      /// equal keys keep their source order, because OrderBy is stable.
      /// </summary>
      public List<Record> RecordsByFilePath(bool desc = false, RecordFilter _filter = null)
      {
         // Resolved once, so both directions test the same filter; null means no active filter
         // anywhere.
         RecordFilter recordFilter = getFilter(_filter);

         // desc selects a separate list and filter copy, so ascending and descending results never
         // overwrite each other.
         if (desc)
         {
            if (recordFilter != null)
            {
               // Hit when the filter Equals the copy stored at this slot's last filtered rebuild.
               if (recordFilter.Equals(recordsByFilePathFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFilePath with filter DESC: CACHED!", this);
                  return recordsByFilePathDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath with filter DESC: NOT cached!", this);
               // The new List is built from filterRecords before the field is assigned. A wipe
               // triggered inside filterRecords therefore empties the old list, not the fresh one.
               recordsByFilePathDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.FilePath));
               // Stored after the rebuild, so the clearFilters inside filterRecords cannot null
               // it. The key is a new object rather than the caller's filter.
               recordsByFilePathFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByFilePathFilterDesc == null && recordsByFilePathDesc?.Count > 0)
            {
               // A non-empty list with no filter copy was built unfiltered and is reused as is. An
               // empty set never reaches this branch, so it is re-sorted on each call.
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath without filter DESC: NOT cached!", this);
               // Unfiltered rebuild. Nulling the copy marks the list as unfiltered for the reuse
               // test above.
               recordsByFilePathDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.FilePath));
               recordsByFilePathFilterDesc = null;
            }

            return recordsByFilePathDesc;
         }
         
         // The ascending half mirrors the descending one with its own list and copy, so both
         // directions can stay cached at the same time.
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByFilePathFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFilePath with filter ASC: CACHED!", this);
               return recordsByFilePathAsc;
            }
               
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFilePath with filter ASC: NOT cached!", this);
            recordsByFilePathAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.FilePath));
            recordsByFilePathFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByFilePathFilterAsc == null && recordsByFilePathAsc?.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFilePath without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFilePath without filter ASC: NOT cached!", this);
            // Unfiltered ascending rebuild. If a filtered call came first and no unfiltered call
            // has run since, filterRecords wipes every sorted cache before this list is built.
            recordsByFilePathAsc = new List<Record>(filterRecords().OrderBy(entry => entry.FilePath));
            recordsByFilePathFilterAsc = null;
         }

         return recordsByFilePathAsc;
      }

      /// <summary>
      /// Same cache protocol as RecordsByFilePath, keyed on Name. Name also serves as the tie-break
      /// for most of the sorts below.
      /// </summary>
      public List<Record> RecordsByName(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByNameFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByName with filter DESC: CACHED!", this);
                  return recordsByNameDesc;
               }

               
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName with filter DESC: NOT cached!", this);
               recordsByNameDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Name));
               recordsByNameFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByNameFilterDesc == null && recordsByNameDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName without filter DESC: NOT cached!", this);
               recordsByNameDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Name));
               recordsByNameFilterDesc = null;
            }

            return recordsByNameDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByNameFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByName with filter ASC: CACHED!", this);
               return recordsByNameAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName with filter ASC: NOT cached!", this);
            recordsByNameAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Name));
            recordsByNameFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByNameFilterAsc == null && recordsByNameAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByName without filter ASC: NOT cached!", this);
            recordsByNameAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Name));
            recordsByNameFilterAsc = null;
         }

         return recordsByNameAsc;
      }

      /// <summary>
      /// Same protocol keyed on Title, with no secondary key.
      /// </summary>
      public List<Record> RecordsByTitle(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByTitleFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByTitle with filter DESC: CACHED!", this);
                  return recordsByTitleDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle with filter DESC: NOT cached!", this);
               recordsByTitleDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Title));
               recordsByTitleFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByTitleFilterDesc == null && recordsByTitleDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle without filter DESC: NOT cached!", this);
               recordsByTitleDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Title));
               recordsByTitleFilterDesc = null;
            }

            return recordsByTitleDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByTitleFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByTitle with filter ASC: CACHED!", this);
               return recordsByTitleAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle with filter ASC: NOT cached!", this);
            recordsByTitleAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Title));
            recordsByTitleFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByTitleFilterAsc == null && recordsByTitleAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByTitle without filter ASC: NOT cached!", this);
            recordsByTitleAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Title));
            recordsByTitleFilterAsc = null;
         }

         return recordsByTitleAsc;
      }

      /// <summary>
      /// Sorted by Artist, then by Name ascending in both directions. Descending order therefore
      /// reverses only the artist groups, while the records within a group stay in ascending name
      /// order.
      /// </summary>
      public List<Record> RecordsByArtist(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByArtistFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByArtist with filter DESC: CACHED!", this);
                  return recordsByArtistDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist with filter DESC: NOT cached!", this);
               // ThenBy, not ThenByDescending: with artists A and B, and B's records named x and
               // y, the result is Bx, By, then A's records.
               recordsByArtistDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Artist).ThenBy(entry => entry.Name));
               recordsByArtistFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByArtistFilterDesc == null && recordsByArtistDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist without filter DESC: NOT cached!", this);
               recordsByArtistDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Artist).ThenBy(entry => entry.Name));
               recordsByArtistFilterDesc = null;
            }

            return recordsByArtistDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByArtistFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByArtist with filter ASC: CACHED!", this);
               return recordsByArtistAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist with filter ASC: NOT cached!", this);
            recordsByArtistAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Artist).ThenBy(entry => entry.Name));
            recordsByArtistFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByArtistFilterAsc == null && recordsByArtistAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByArtist without filter ASC: NOT cached!", this);
            recordsByArtistAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Artist).ThenBy(entry => entry.Name));
            recordsByArtistFilterAsc = null;
         }

         return recordsByArtistAsc;
      }

      /// <summary>
      /// Same as RecordsByArtist, with Album as the primary key and Name as the tie-break.
      /// </summary>
      public List<Record> RecordsByAlbum(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByAlbumFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByAlbum with filter DESC: CACHED!", this);
                  return recordsByAlbumDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum with filter DESC: NOT cached!", this);
               recordsByAlbumDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Album).ThenBy(entry => entry.Name));
               recordsByAlbumFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByAlbumFilterDesc == null && recordsByAlbumDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum without filter DESC: NOT cached!", this);
               recordsByAlbumDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Album).ThenBy(entry => entry.Name));
               recordsByAlbumFilterDesc = null;
            }

            return recordsByAlbumDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByAlbumFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByAlbum with filter ASC: CACHED!", this);
               return recordsByAlbumAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum with filter ASC: NOT cached!", this);
            recordsByAlbumAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Album).ThenBy(entry => entry.Name));
            recordsByAlbumFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByAlbumFilterAsc == null && recordsByAlbumAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByAlbum without filter ASC: NOT cached!", this);
            recordsByAlbumAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Album).ThenBy(entry => entry.Name));
            recordsByAlbumFilterAsc = null;
         }

         return recordsByAlbumAsc;
      }

      /// <summary>
      /// Genre is the primary key and Name the tie-break. The filter in filterRecords matches Genre
      /// against the Genres field.
      /// </summary>
      public List<Record> RecordsByGenre(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByGenreFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByGenre with filter DESC: CACHED!", this);
                  return recordsByGenreDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre with filter DESC: NOT cached!", this);
               recordsByGenreDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Genre).ThenBy(entry => entry.Name));
               recordsByGenreFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByGenreFilterDesc == null && recordsByGenreDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre without filter DESC: NOT cached!", this);
               recordsByGenreDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Genre).ThenBy(entry => entry.Name));
               recordsByGenreFilterDesc = null;
            }

            return recordsByGenreDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByGenreFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByGenre with filter ASC: CACHED!", this);
               return recordsByGenreAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre with filter ASC: NOT cached!", this);
            recordsByGenreAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Genre).ThenBy(entry => entry.Name));
            recordsByGenreFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByGenreFilterAsc == null && recordsByGenreAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByGenre without filter ASC: NOT cached!", this);
            recordsByGenreAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Genre).ThenBy(entry => entry.Name));
            recordsByGenreFilterAsc = null;
         }

         return recordsByGenreAsc;
      }

      /// <summary>
      /// Rating is the primary key. For ties, such as two records rated 4, Name decides their order
      /// in both directions.
      /// </summary>
      public List<Record> RecordsByRating(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByRatingFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByRating with filter DESC: CACHED!", this);
                  return recordsByRatingDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating with filter DESC: NOT cached!", this);
               recordsByRatingDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Rating).ThenBy(entry => entry.Name));
               recordsByRatingFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByRatingFilterDesc == null && recordsByRatingDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating without filter DESC: NOT cached!", this);
               recordsByRatingDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Rating).ThenBy(entry => entry.Name));
               recordsByRatingFilterDesc = null;
            }

            return recordsByRatingDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByRatingFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByRating with filter ASC: CACHED!", this);
               return recordsByRatingAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating with filter ASC: NOT cached!", this);
            recordsByRatingAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Rating).ThenBy(entry => entry.Name));
            recordsByRatingFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByRatingFilterAsc == null && recordsByRatingAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByRating without filter ASC: NOT cached!", this);
            recordsByRatingAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Rating).ThenBy(entry => entry.Name));
            recordsByRatingFilterAsc = null;
         }

         return recordsByRatingAsc;
      }

      /// <summary>
      /// Year is the primary key, with a Name tie-break and the same cache protocol.
      /// </summary>
      public List<Record> RecordsByYear(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByYearFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByYear with filter DESC: CACHED!", this);
                  return recordsByYearDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear with filter DESC: NOT cached!", this);
               recordsByYearDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Year).ThenBy(entry => entry.Name));
               recordsByYearFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByYearFilterDesc == null && recordsByYearDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear without filter DESC: NOT cached!", this);
               recordsByYearDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Year).ThenBy(entry => entry.Name));
               recordsByYearFilterDesc = null;
            }

            return recordsByYearDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByYearFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByYear with filter ASC: CACHED!", this);
               return recordsByYearAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear with filter ASC: NOT cached!", this);
            recordsByYearAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Year).ThenBy(entry => entry.Name));
            recordsByYearFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByYearFilterAsc == null && recordsByYearAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByYear without filter ASC: NOT cached!", this);
            recordsByYearAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Year).ThenBy(entry => entry.Name));
            recordsByYearFilterAsc = null;
         }

         return recordsByYearAsc;
      }

      /// <summary>
      /// Duration is the primary key. The same Duration values feed TotalPlaytime and
      /// PlaytimeRecords.
      /// </summary>
      public List<Record> RecordsByDuration(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByDurationFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByDuration with filter DESC: CACHED!", this);
                  return recordsByDurationDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration with filter DESC: NOT cached!", this);
               recordsByDurationDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Duration).ThenBy(entry => entry.Name));
               recordsByDurationFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByDurationFilterDesc == null && recordsByDurationDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration without filter DESC: NOT cached!", this);
               recordsByDurationDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Duration).ThenBy(entry => entry.Name));
               recordsByDurationFilterDesc = null;
            }

            return recordsByDurationDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByDurationFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByDuration with filter ASC: CACHED!", this);
               return recordsByDurationAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration with filter ASC: NOT cached!", this);
            recordsByDurationAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Duration).ThenBy(entry => entry.Name));
            recordsByDurationFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByDurationFilterAsc == null && recordsByDurationAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByDuration without filter ASC: NOT cached!", this);
            recordsByDurationAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Duration).ThenBy(entry => entry.Name));
            recordsByDurationFilterAsc = null;
         }

         return recordsByDurationAsc;
      }

      /// <summary>
      /// FileSize is the primary key, with a Name tie-break.
      /// </summary>
      public List<Record> RecordsByFileSize(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByFileSizeFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFileSize with filter DESC: CACHED!", this);
                  return recordsByFileSizeDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize with filter DESC: NOT cached!", this);
               recordsByFileSizeDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.FileSize).ThenBy(entry => entry.Name));
               recordsByFileSizeFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByFileSizeFilterDesc == null && recordsByFileSizeDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize without filter DESC: NOT cached!", this);
               recordsByFileSizeDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.FileSize).ThenBy(entry => entry.Name));
               recordsByFileSizeFilterDesc = null;
            }

            return recordsByFileSizeDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByFileSizeFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFileSize with filter ASC: CACHED!", this);
               return recordsByFileSizeAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize with filter ASC: NOT cached!", this);
            recordsByFileSizeAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.FileSize).ThenBy(entry => entry.Name));
            recordsByFileSizeFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByFileSizeFilterAsc == null && recordsByFileSizeAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFileSize without filter ASC: NOT cached!", this);
            recordsByFileSizeAsc = new List<Record>(filterRecords().OrderBy(entry => entry.FileSize).ThenBy(entry => entry.Name));
            recordsByFileSizeFilterAsc = null;
         }

         return recordsByFileSizeAsc;
      }

      /// <summary>
      /// Format is the primary key, with a Name tie-break. filterRecords, by contrast, matches
      /// Format through its ToString text.
      /// </summary>
      public List<Record> RecordsByFormat(bool desc = false, RecordFilter _filter = null)
      {
         RecordFilter recordFilter = getFilter(_filter);

         if (desc)
         {
            if (recordFilter != null)
            {
               if (recordFilter.Equals(recordsByFormatFilterDesc))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("RecordsByFormat with filter DESC: CACHED!", this);
                  return recordsByFormatDesc;
               }
                  
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat with filter DESC: NOT cached!", this);
               recordsByFormatDesc = new List<Record>(filterRecords(false, recordFilter).OrderByDescending(entry => entry.Format).ThenBy(entry => entry.Name));
               recordsByFormatFilterDesc = new RecordFilter(recordFilter);
            }
            else if (recordsByFormatFilterDesc == null && recordsByFormatDesc.Count > 0)
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat without filter DESC: CACHED!", this);
            }
            else
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat without filter DESC: NOT cached!", this);
               recordsByFormatDesc = new List<Record>(filterRecords().OrderByDescending(entry => entry.Format).ThenBy(entry => entry.Name));
               recordsByFormatFilterDesc = null;
            }

            return recordsByFormatDesc;
         }
         
         if (recordFilter != null)
         {
            if (recordFilter.Equals(recordsByFormatFilterAsc))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("RecordsByFormat with filter ASC: CACHED!", this);
               return recordsByFormatAsc;
            }
            
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat with filter ASC: NOT cached!", this);
            recordsByFormatAsc = new List<Record>(filterRecords(false, recordFilter).OrderBy(entry => entry.Format).ThenBy(entry => entry.Name));
            recordsByFormatFilterAsc = new RecordFilter(recordFilter);
         }
         else if (recordsByFormatFilterAsc == null && recordsByFormatAsc.Count > 0)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat without filter ASC: CACHED!", this);
         }
         else
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("RecordsByFormat without filter ASC: NOT cached!", this);
            recordsByFormatAsc = new List<Record>(filterRecords().OrderBy(entry => entry.Format).ThenBy(entry => entry.Name));
            recordsByFormatFilterAsc = null;
         }

         return recordsByFormatAsc;
      }

      /// <summary>
      /// Resolves the filter through getFilter. As a side effect, it moves the stored index of the
      /// chosen order.
      /// </summary>
      public Record RecordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
         return recordFromIndex(random, index, getFilter(_filter));
      }

      /// <summary>
      /// Searches only the unfiltered Records, whatever the global filter is.
      /// </summary>
      public Record RecordFromHashCode(int hashCode)
      {
         return recordFromHashCode(hashCode);
      }

      /// <summary>
      /// Advances the stored index of the chosen order within the view that getFilter selects; next
      /// handles the wrap-around.
      /// </summary>
      public Record Next(bool random = false, RecordFilter _filter = null)
      {
         return next(random, getFilter(_filter));
      }

      /// <summary>
      /// Steps back within the view that getFilter selects; previous handles the wrap-around.
      /// </summary>
      public Record Previous(bool random = false, RecordFilter _filter = null)
      {
         return previous(random, getFilter(_filter));
      }         

      /// <summary>Randomize the records.</summary>
      public void RandomizeRecords(bool resetIndex = true)
      {
         // The int overload of Random.Range excludes its upper bound, so seeds lie in 0 ..
         // int.MaxValue - 1.
         int seed = UnityEngine.Random.Range(0, int.MaxValue);

         // Works on the randomRecords field directly. A random filter result cached in
         // lastFilteredRandomRecords is not rebuilt here, so a repeated call with an equal filter
         // still returns the earlier list.
         randomRecords.CTShuffle(seed);

         // Both indices go to -1, so the next call to Next starts with the new first record.
         if (resetIndex)
         {
            randomRecordIndex = -1;
            recordIndex = -1;
         }
      }

      #endregion Public methods


      #region Protected methods

      /// <summary>Selects a record via index.</summary>
      /// <param name="random">Random or normal track selection (optional)</param>
      /// <param name="index">Index of the record (default: -1, optional)</param>
      /// <param name="_filter">Filter for the records (optional).</param>
      /// <returns>Returns a record for the given index.</returns>
      private Record recordFromIndex(bool random = false, int index = -1, RecordFilter _filter = null)
      {
         // Works on the filtered and limited view, so under a limited filter the index counts
         // within the first Limit matches.
         List<Record> records = new List<Record>(filterRecords(random, _filter));

         if (records.Count > 0)
         {
            if (random)
            {
               // An index outside 0 .. Count - 1 falls back to 0. With 5 records, index 7 or -1
               // selects the first record and sets the stored index to 0.
               if (index > -1 && index < records.Count)
               {
                  randomRecordIndex = index;
               }
               else
               {
                  randomRecordIndex = 0;
               }

               return records[randomRecordIndex];
            }
            if (index > -1 && index < records.Count)
            {
               recordIndex = index;
            }
            else
            {
               recordIndex = 0;
            }

            return records[recordIndex];
         }

         // The view has no records: returns null and leaves both stored indices unchanged.
         return null;
      }

      private Record recordFromHashCode(int hashCode)
      {
         // Returns the first record whose GetHashCode equals hashCode, so with duplicate hashes
         // the earliest in Records wins. Returns null when nothing matches or the set is empty.
         return Records.Count > 0 ? Records.FirstOrDefault(record => (record.GetHashCode() == hashCode)) : null;
      }

      /// <summary>Returns the next record.</summary>
      /// <param name="random">Random or normal next (optional)</param>
      /// <param name="_filter">Optional filter for the record (optional).</param>
      /// <returns>Returns the next record.</returns>
      private Record next(bool random = false, RecordFilter _filter = null)
      {
         // With 4 records, index -1 becomes 0 and 2 becomes 3, while 3 wraps to 0 because 3 + 1 <
         // 4 fails. An index left beyond a shorter filtered list also falls back to 0.
         List<Record> records = new List<Record>(filterRecords(random, _filter));

         if (random)
         {
            if (randomRecordIndex > -1 && randomRecordIndex + 1 < records.Count) // length - 1 -> nur bis vorletztem
            {
               randomRecordIndex++;
            }
            else
            {
               randomRecordIndex = 0;
            }

            // With an empty view, the index has still been reset to 0 before null is returned.
            if (records.Count > 0)
            {
               return records[randomRecordIndex];
            }
         }
         else
         {
            if (recordIndex > -1 && recordIndex + 1 < records.Count) // length - 1 -> nur bis vorletztem
            {
               recordIndex++;
            }
            else
            {
               recordIndex = 0;
            }

            if (records.Count > 0)
            {
               return records[recordIndex];
            }
         }

         return null;
      }

      /// <summary>Returns the previous record.</summary>
      /// <param name="random">Random or normal previous (optional)</param>
      /// <param name="_filter">Optional filter for the record (optional).</param>
      /// <returns>Returns the previous record.</returns>
      private Record previous(bool random = false, RecordFilter _filter = null)
      {
         // With 4 records, index 2 becomes 1 and 0 wraps to 3. The initial -1 also jumps to the
         // last record, since it fails the > 0 test.
         List<Record> records = new List<Record>(filterRecords(random, _filter));

         if (random)
         {
            if (randomRecordIndex > 0 && randomRecordIndex < records.Count)
            {
               randomRecordIndex--;
            }
            else
            {
               // For an empty view this sets the index to -1 and returns null below, so a later
               // call to next starts at index 0.
               randomRecordIndex = records.Count - 1;
            }

            if (records.Count > 0)
            {
               return records[randomRecordIndex];
            }
         }
         else
         {
            if (recordIndex > 0 && recordIndex < records.Count)
            {
               recordIndex--;
            }
            else
            {
               recordIndex = records.Count - 1;
            }

            if (records.Count > 0)
            {
               return records[recordIndex];
            }
         }

         return null;
      }

      private RecordFilter getFilter(RecordFilter _filter)
      {
         // The argument is used when it isFiltering; otherwise the serialized filter when it
         // isFiltering; otherwise null. A passed filter that is not filtering is ignored rather
         // than overriding the global one. ?? binds tighter than ?:, so the first test is
         // (_filter?.isFiltering ?? false).
         return _filter?.isFiltering ?? false ? _filter : ((filter?.isFiltering ?? false) ? filter : null);
      }

      /// <summary>Filters the records for the given filter.</summary>
      /// <param name="_filter">RecordFilter for the records (default: none, optional).</param>
      /// <returns>Filtered records.</returns>
      private IEnumerable<Record> filterRecords(bool random = false, RecordFilter _filter = null)
      {
         // Two mirrored paths. The random one reads RandomRecords with lastRandomRecordFilter,
         // lastFilteredRandomRecords and clearedRandom; the plain one reads Records with
         // lastRecordFilter, lastFilteredRecords and cleared.
         if (random)
         {
            // A null or inactive filter takes the unfiltered random path below.
            if (_filter?.isFiltering ?? false)
            {
               // Marks that the next unfiltered random call must wipe the caches once.
               clearedRandom = false;

               // A cache hit returns the stored list itself, without checking whether
               // RandomRecords has changed; onRecordsChange clears this cache for that case.
               if (_filter.Equals(lastRandomRecordFilter))
               {
                  if (BaseConstants.DEV_DEBUG)
                     Debug.Log("filterRecords RND: CACHED!", this);
                  return lastFilteredRandomRecords;
               }
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("filterRecords RND: NOT Cached!", this);
               // A string criterion that is null or empty is skipped, and numeric bounds are
               // inclusive: RatingMin 3 with RatingMax 5 keeps ratings 3, 4 and 5. Format has no
               // empty-string skip and is matched on Format.ToString(). The matching itself is
               // done by CTContainsAny.
               IEnumerable<Record> filtered =
                  from entry in RandomRecords
                  where ((string.IsNullOrEmpty(_filter.FilePath) || entry.FilePath.CTContainsAny(_filter.FilePath)) &&
                               (string.IsNullOrEmpty(_filter.Name) || entry.Name.CTContainsAny(_filter.Name)) &&
                               (string.IsNullOrEmpty(_filter.Title) || entry.Title.CTContainsAny(_filter.Title)) &&
                               (string.IsNullOrEmpty(_filter.Artist) || entry.Artist.CTContainsAny(_filter.Artist)) &&
                               (string.IsNullOrEmpty(_filter.Album) || entry.Album.CTContainsAny(_filter.Album)) &&
                               (string.IsNullOrEmpty(_filter.Genres) || entry.Genre.CTContainsAny(_filter.Genres)) &&
                               ((entry.Rating >= _filter.RatingMin) && (entry.Rating <= _filter.RatingMax) &&
                               (entry.Bitrate >= _filter.BitrateMin) && (entry.Bitrate <= _filter.BitrateMax) &&
                               (entry.Year >= _filter.YearMin) && (entry.Year <= _filter.YearMax)) &&
                               entry.Format.ToString().CTContainsAny(_filter.Format))
                  select entry;

               // Materialised, so Count and GetRange work and the query is not re-run when the
               // cache is read later.
               List<Record> filteredList = filtered.ToList();

               // Limit 0 means no cap. Otherwise the first Limit matches, in source order, are
               // kept: Limit 10 with 25 matches keeps the first 10, and 6 matches stay 6.
               lastFilteredRandomRecords = (_filter.Limit != 0 && filteredList.Count > _filter.Limit) ? filteredList.GetRange(0, _filter.Limit) : filteredList;
               // The cache key is a new RecordFilter built from the argument.
               lastRandomRecordFilter = new RecordFilter(_filter);
               // A new filtered result invalidates the sorted caches. Both last-result caches
               // survive (false, false), including the one just stored.
               clearFilters(false, false);

               return lastFilteredRandomRecords;
            }
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("filterRecords RND: No filtering!", this);
            // First unfiltered random call after a filtered one: a full clearFilters, which also
            // drops the plain order's last result; the flag then stops repeats.
            if (!clearedRandom)
            {
               clearFilters();
               clearedRandom = true;
            }

            // Returns the subclass's list itself, not a copy.
            return RandomRecords;
         }

         // Plain order, following the same steps as the random branch but against Records.
         if (_filter?.isFiltering ?? false)
         {
            cleared = false;

            if (_filter.Equals(lastRecordFilter))
            {
               if (BaseConstants.DEV_DEBUG)
                  Debug.Log("filterRecords: CACHED!", this);
               return lastFilteredRecords;
            }
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("filterRecords: NOT Cached!", this);
            // Same predicate as the random branch; the two must be changed together for both
            // orders to filter alike.
            IEnumerable<Record> filtered =
               from entry in Records
               where ((string.IsNullOrEmpty(_filter.FilePath) || entry.FilePath.CTContainsAny(_filter.FilePath)) &&
                               (string.IsNullOrEmpty(_filter.Name) || entry.Name.CTContainsAny(_filter.Name)) &&
                               (string.IsNullOrEmpty(_filter.Title) || entry.Title.CTContainsAny(_filter.Title)) &&
                               (string.IsNullOrEmpty(_filter.Artist) || entry.Artist.CTContainsAny(_filter.Artist)) &&
                               (string.IsNullOrEmpty(_filter.Album) || entry.Album.CTContainsAny(_filter.Album)) &&
                               (string.IsNullOrEmpty(_filter.Genres) || entry.Genre.CTContainsAny(_filter.Genres)) &&
                               ((entry.Rating >= _filter.RatingMin) && (entry.Rating <= _filter.RatingMax) &&
                               (entry.Bitrate >= _filter.BitrateMin) && (entry.Bitrate <= _filter.BitrateMax) &&
                               (entry.Year >= _filter.YearMin) && (entry.Year <= _filter.YearMax)) &&
                               entry.Format.ToString().CTContainsAny(_filter.Format))
               select entry;

            List<Record> filteredList = filtered.ToList();

            // Same Limit rule as the random branch.
            lastFilteredRecords = (_filter.Limit != 0 && filteredList.Count > _filter.Limit) ? filteredList.GetRange(0, _filter.Limit) : filteredList;
            lastRecordFilter = new RecordFilter(_filter);
            // Wipes the sorted caches but keeps lastFilteredRecords and lastRecordFilter, which
            // were just set.
            clearFilters(false, false);

            return lastFilteredRecords;
         }
         if (BaseConstants.DEV_DEBUG)
            Debug.Log("filterRecords: No filtering!", this);
         // Runs once per switch from filtered to unfiltered; it clears the sorted caches too,
         // because their unfiltered branches keep any non-empty list that no filter copy marks.
         if (!cleared)
         {
            clearFilters();
            cleared = true;
         }

         // The unfiltered plain view is Records itself; the sort methods read it through OrderBy,
         // which leaves it untouched.
         return Records;
      }

      /// <summary>
      /// The flags choose which last-result caches to drop; the sorted filter copies and lists are
      /// wiped in every case.
      /// </summary>
      protected void clearFilters(bool clearLastFilter = true, bool clearLastRandomFilter = true)
      {
         if (clearLastFilter)
         {
            lastFilteredRecords = null;
            lastRecordFilter = null;
         }

         if (clearLastRandomFilter)
         {
            lastFilteredRandomRecords = null;
            lastRandomRecordFilter = null;
         }

         // Nulling the copies makes filtered sort calls miss, and the emptied lists below make
         // unfiltered sort calls miss too.
         recordsByFilePathFilterDesc = null;
         recordsByFilePathFilterAsc = null;
         recordsByNameFilterDesc = null;
         recordsByNameFilterAsc = null;
         recordsByTitleFilterDesc = null;
         recordsByTitleFilterAsc = null;
         recordsByArtistFilterDesc = null;
         recordsByArtistFilterAsc = null;
         recordsByAlbumFilterDesc = null;
         recordsByAlbumFilterAsc = null;
         recordsByGenreFilterDesc = null;
         recordsByGenreFilterAsc = null;
         recordsByRatingFilterDesc = null;
         recordsByRatingFilterAsc = null;
         recordsByYearFilterDesc = null;
         recordsByYearFilterAsc = null;
         recordsByDurationFilterDesc = null;
         recordsByDurationFilterAsc = null;
         recordsByFileSizeFilterDesc = null;
         recordsByFileSizeFilterAsc = null;
         recordsByFormatFilterDesc = null;
         recordsByFormatFilterAsc = null;

         // The lists are cleared in place, so a list that a RecordsBy method handed out earlier is
         // emptied along with the cache.
         resetFilterLists();
      }

      /// <summary>
      /// Empties the 22 sorted lists in place but leaves their filter copies. Used alone, it would
      /// let a list with a surviving copy come back empty on a filtered cache hit.
      /// </summary>
      protected void resetFilterLists()
      {
         recordsByFilePathDesc.Clear();
         recordsByFilePathAsc.Clear();
         recordsByNameDesc.Clear();
         recordsByNameAsc.Clear();
         recordsByTitleDesc.Clear();
         recordsByTitleAsc.Clear();
         recordsByArtistDesc.Clear();
         recordsByArtistAsc.Clear();
         recordsByAlbumDesc.Clear();
         recordsByAlbumAsc.Clear();
         recordsByGenreDesc.Clear();
         recordsByGenreAsc.Clear();
         recordsByRatingDesc.Clear();
         recordsByRatingAsc.Clear();
         recordsByYearDesc.Clear();
         recordsByYearAsc.Clear();
         recordsByDurationDesc.Clear();
         recordsByDurationAsc.Clear();
         recordsByFileSizeDesc.Clear();
         recordsByFileSizeAsc.Clear();
         recordsByFormatDesc.Clear();
         recordsByFormatAsc.Clear();
      }

      /// <summary>
      /// Unity events supplied by the subclass, invoked only outside editor mode; they may be null.
      /// </summary>
      protected abstract RecordsChangeEvent onRecordsChanged { get; }

      protected abstract FilterChangeEvent onFilterChanged { get; }

      /// <summary>
      /// Keeps the last filtered results (false, false) but drops the sorted caches and empties
      /// allRecords and randomRecords, then notifies listeners. The C# event fires in editor mode
      /// as well.
      /// </summary>
      protected virtual void onFilterChange()
      {
         if (Config.DEBUG)
            Debug.Log("onFilterChange BaseSet", this);

         clearFilters(false, false);

         allRecords.Clear();
         randomRecords.Clear();

         // The Unity event is skipped in editor mode; the C# event below fires in both modes.
         if (!BaseHelper.isEditorMode)
            onFilterChanged?.Invoke();
         OnFilterChange?.Invoke();
      }

      /// <summary>
      /// Raised by onFilterChange after the caches are wiped, so handlers see the cleared state.
      /// </summary>
      public event FilterChange OnFilterChange;

      /// <summary>
      /// The records changed, so every cache is dropped, including both last filtered results,
      /// because each was computed from the old records.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         if (Config.DEBUG)
            Debug.Log("onRecordsChange BaseSet", this);

         // Clears the sorted lists before clearFilters nulls their copies.
         resetFilterLists();
         clearFilters();
         
         // Emptied as in onFilterChange.
         allRecords.Clear();
         randomRecords.Clear();

         if (!BaseHelper.isEditorMode)
            onRecordsChanged?.Invoke();
         OnRecordsChange?.Invoke();
      }

      /// <summary>
      /// Raised by onRecordsChange after all caches and both backing lists are emptied.
      /// </summary>
      public event RecordsChange OnRecordsChange;

      /// <summary>
      /// Unity event for error text, supplied by the subclass and invoked only outside editor mode.
      /// </summary>
      protected abstract ErrorProviderEvent onErrorProviderInfo { get; }

      /// <summary>
      /// Logs the text when Config.DEBUG is set, then passes it unchanged to the Unity event and to
      /// OnErrorProvider.
      /// </summary>
      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
            Debug.Log("onErrorProvider: " + info, this);

         if (!BaseHelper.isEditorMode)
            onErrorProviderInfo?.Invoke(info);
         OnErrorProvider?.Invoke(info);
      }

      /// <summary>
      /// C# event raised by onErrorProvider in both editor and play mode, with the same info
      /// string.
      /// </summary>
      public event ErrorProvider OnErrorProvider;

      #endregion Protected methods
   }
}
