/*
 * Merges the records of several child sets into one list with no duplicates, sorted by file path,
 * and relays the children's filter, record and error notifications through this set's own events.
 * The merged list is built lazily on the first read of Records or RandomRecords and is then kept
 * until the inherited allRecords is empty again. Subscriptions to the children are added in
 * OnEnable, removed in OnDisable, and moved over whenever the Sets property is assigned, so each
 * child is wired to this set's handlers once while the component is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using Crosstales.DJ.Provider;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Set
{
   /// <summary>Multiple sets for DJs.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://help.example/api/dj_set.html")]
   public class DJSet : BaseSet
   {
      #region Variables

      /// <summary>All sets for this DJSet.</summary>
      [HeaderAttribute("Specific Settings")]
      [Tooltip("All sets for this DJSet.")]
      [SerializeField]
      [FormerlySerializedAs("Sets")]
      public BaseSet[] sets = default;

      /// <summary>
      /// Serialized UnityEvents that the base class reaches through the protected overrides below;
      /// null until Unity's serializer or the caller fills them.
      /// </summary>
      [HeaderAttribute("Events")]
      public RecordsChangeEvent OnRecordsChanged = null;
      public FilterChangeEvent OnFilterChanged = null;
      public ErrorProviderEvent OnErrorProviderInfo = null;

      #endregion


      #region Properties

      /// <summary>
      /// Setting this unhooks the handlers from the old children before the array is swapped and
      /// hooks them to the new ones, so old children stop forwarding events and no child gets the
      /// handlers twice.
      /// </summary>
      public BaseSet[] Sets
      {
         get
         {
            return sets;
         }
         set
         {
            unregister();

            sets = value;

            register();
         }
      }

      /// <summary>
      /// Hands the serialized events to the base class, which raises them through these overrides.
      /// </summary>
      protected override RecordsChangeEvent onRecordsChanged => OnRecordsChanged;

      protected override FilterChangeEvent onFilterChanged => OnFilterChanged;

      protected override ErrorProviderEvent onErrorProviderInfo => OnErrorProviderInfo;

      public override List<Record> Records
      {
         get
         {
            // The merge runs only while the cached list is empty, so an empty merge result is
            // rebuilt on every read.
            if (allRecords.Count < 1)
            {

               List<Record> result = new List<Record>();

               // A null array is treated as empty, and null entries are skipped.
               foreach (BaseSet rs in (sets ?? new BaseSet[0]).Where(rs => rs != null))
               {
                  foreach (Record record in rs.Records.Where(record => !result.Contains(record)))
                  {
                     result.Add(record);
                  }
               }

               // For example, child A giving files b and a, and child B giving a and c, yields b,
               // a, c before sorting and a, b, c after, provided the two a records match under
               // Contains.
               allRecords = result.OrderBy(s => s.FilePath).ToList();

                // update randoms
                randomRecords.AddRange(allRecords);
               // The shuffle list is filled from the fresh merge before RandomizeRecords runs, so
               // both lists come from the same records.
               RandomizeRecords(true);
            }

            return allRecords;
         }
      }

      /// <summary>
      /// Builds the merged list exactly as Records does, then returns the shuffled list in its
      /// place.
      /// </summary>
      public override List<Record> RandomRecords
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Record> result = new List<Record>();

               foreach (BaseSet rs in (sets ?? new BaseSet[0]).Where(rs => rs != null))
               {
                  foreach (Record record in rs.Records.Where(record => !result.Contains(record)))
                  {
                     result.Add(record);
                  }
               }

               allRecords = result.OrderBy(s => s.FilePath).ToList();

                // update randoms
                randomRecords.AddRange(allRecords);
               RandomizeRecords(true);
            }

            return randomRecords;
         }
      }

      /// <summary>
      /// True when there is no array, when it is empty, or when each non-null child reports ready;
      /// null entries count as ready.
      /// </summary>
      public override bool isReady => sets == null || sets.All(provider => provider == null || provider.isReady);

      #endregion


      #region MonoBehaviour methods

      private void OnEnable()
      {
         register();
      }

      private void OnDisable()
      {
         unregister();
      }

      #endregion


      #region Public methods

      /// <summary>
      /// Only children that are non-null and both active and enabled in Unity are asked to load;
      /// the merged list here is not rebuilt by this call.
      /// </summary>
      public override void Load()
      {
         if (sets != null)
         {
            foreach (BaseSet rs in sets.Where(rs => rs != null && rs.isActiveAndEnabled))
            {
               rs.Load();
            }
         }
      }

      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(Constants.TEXT_TOSTRING_START);

         result.Append("Sets='");
         // The filter text is closed with the end delimiter, while the sets dump is followed by
         // the normal one.
         result.Append(sets.CTDump());
         result.Append(Constants.TEXT_TOSTRING_DELIMITER);

         result.Append("Filter='");
         result.Append(Filter);
         result.Append(Constants.TEXT_TOSTRING_DELIMITER_END);

         result.Append(Constants.TEXT_TOSTRING_END);

         return result.ToString();
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Along with record changes and errors, child filter changes are forwarded too, through the
      /// base handlers.
      /// </summary>
      private void register()
      {
         if (Sets != null)
            foreach (BaseSet prov in Sets.Where(rs => rs != null))
            {
               prov.OnFilterChange += onFilterChange;

               prov.OnRecordsChange += onRecordsChange;
               prov.OnErrorProvider += onErrorProvider;
            }
      }

      /// <summary>
      /// Removes exactly the handlers that register added, for the current non-null children.
      /// </summary>
      private void unregister()
      {
         if (Sets != null)
            foreach (BaseSet prov in Sets.Where(rs => rs != null))
            {
               prov.OnFilterChange -= onFilterChange;

               prov.OnRecordsChange -= onRecordsChange;
               prov.OnErrorProvider -= onErrorProvider;
            }
      }

      #endregion
   }
}
