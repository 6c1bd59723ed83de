/*
 * Combines the records of several record providers into one list with no duplicates, sorted by
 * file path, and relays the providers' record-change and error notifications through this set's
 * own events. The combined list is built lazily when Records or RandomRecords is first read and is
 * kept until the inherited allRecords is empty again. Provider subscriptions follow the
 * component's lifetime: they are added in OnEnable, removed in OnDisable, and moved over when
 * RecordProviders is assigned. Unlike the set-of-sets variant, only record and error events are
 * subscribed here, not filter changes.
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
   /// <summary>Multiple providers for DJs using records.</summary>
   [ExecuteInEditMode]
   [HelpURL("https://help.example/api/record_set.html")]
   public class RecordSet : BaseSet
   {
      #region Variables

      /// <summary>All record providers for this RecordSet.</summary>
      [HeaderAttribute("Specific Settings")]
      [Tooltip("All record providers for this RecordSet.")]
      [SerializeField]
      [FormerlySerializedAs("RecordProviders")]
      private BaseRecordProvider[] recordProviders = default;

      /// <summary>
      /// Serialized UnityEvents that the base class raises through the protected overrides below;
      /// they stay null unless filled in the inspector or by code.
      /// </summary>
      [HeaderAttribute("Events")]
      public RecordsChangeEvent OnRecordsChanged = null;
      public FilterChangeEvent OnFilterChanged = null;
      public ErrorProviderEvent OnErrorProviderInfo = null;

      #endregion


      #region Properties

      /// <summary>
      /// Assigning unhooks the handlers from the current providers first, then stores the new array
      /// and hooks them up, so a replaced provider no longer reaches this set and none is
      /// subscribed twice.
      /// </summary>
      public BaseRecordProvider[] RecordProviders
      {
         get
         {
            return recordProviders;
         }
         set
         {
            unregister();

            recordProviders = value;

            register();
         }
      }

      /// <summary>
      /// Exposes the serialized events to the base class.
      /// </summary>
      protected override RecordsChangeEvent onRecordsChanged => OnRecordsChanged;

      protected override FilterChangeEvent onFilterChanged => OnFilterChanged;

      protected override ErrorProviderEvent onErrorProviderInfo => OnErrorProviderInfo;

      public override List<Model.Record> Records
      {
         get
         {
            // The cached list is reused while it holds at least one record; an empty merge is
            // redone on each read.
            if (allRecords.Count < 1)
            {
               List<Model.Record> result = new List<Model.Record>();

               // Null arrays act as empty, and providers that are null or whose Records is null
               // are skipped before their records are read.
               foreach (BaseRecordProvider rp in (recordProviders ?? Enumerable.Empty<BaseRecordProvider>()).Where(rp => rp != null && rp.Records != null))
               {
                  foreach (Model.Record record in rp.Records.Where(record => !result.Contains(record)))
                  {
                     result.Add(record);
                  }
               }

               // Duplicates are dropped in the order the providers are listed, so the first
               // provider holding a matching record under Contains keeps it; for example,
               // providers giving x, y and y, z produce x, y, z before sorting by FilePath.
               allRecords = result.OrderBy(s => s.FilePath).ToList();

                // update randoms
                randomRecords.AddRange(allRecords);
               // The shuffle list is filled from the new merge before RandomizeRecords is called,
               // keeping both lists in step.
               RandomizeRecords(true);
            }

            return allRecords;
         }
      }

      /// <summary>
      /// Uses the same lazy merge as Records but returns the shuffled list.
      /// </summary>
      public override List<Model.Record> RandomRecords
      {
         get
         {
            if (allRecords.Count < 1)
            {
               List<Model.Record> result = new List<Model.Record>();

               foreach (BaseRecordProvider rp in (recordProviders ?? Enumerable.Empty<BaseRecordProvider>()).Where(rp => rp != null && rp.Records != null))
               {
                  foreach (Model.Record record in rp.Records.Where(record => !result.Contains(record)))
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
      /// True for a null or empty array, and otherwise only when every non-null provider is ready;
      /// null slots are ignored.
      /// </summary>
      public override bool isReady => recordProviders == null || recordProviders.All(provider => provider == null || provider.isReady);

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
      /// Each non-null provider that is active and enabled is told to load with the argument false;
      /// inactive or disabled providers are skipped.
      /// </summary>
      public override void Load()
      {
         if (recordProviders != null)
         {
            foreach (BaseRecordProvider rp in recordProviders.Where(rp => rp != null && rp.isActiveAndEnabled))
            {
               rp.Load(false);
            }
         }
      }

      public override string ToString()
      {
         StringBuilder result = new StringBuilder();

         result.Append(GetType().Name);
         result.Append(Constants.TEXT_TOSTRING_START);

         result.Append("RecordProviders='");
         // The providers dump is followed by the normal delimiter, and the filter is followed by
         // the closing one.
         result.Append(recordProviders.CTDump());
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
      /// Only record-change and error events are forwarded from providers; filter events are not
      /// subscribed here.
      /// </summary>
      private void register()
      {
         if (RecordProviders != null)
            foreach (BaseRecordProvider prov in RecordProviders.Where(rp => rp != null))
            {
               prov.OnRecordsChange += onRecordsChange;
               prov.OnErrorProvider += onErrorProvider;
            }
      }

      /// <summary>
      /// Mirrors register so that the same handlers come off the same non-null providers.
      /// </summary>
      private void unregister()
      {
         if (RecordProviders != null)
            foreach (BaseRecordProvider prov in RecordProviders.Where(rp => rp != null))
            {
               prov.OnRecordsChange -= onRecordsChange;
               prov.OnErrorProvider -= onErrorProvider;
            }
      }

      #endregion
   }
}
