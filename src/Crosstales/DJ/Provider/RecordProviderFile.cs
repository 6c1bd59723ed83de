/*
 * Builds the record list from full file paths, creating one Record for each non-empty entry with
 * the inherited LoadTag and ReadFileSize settings. Assigning Files calls Load when auto-update
 * applies to the current mode. load finishes with onRecordsChange, so listeners on
 * OnRecordsChanged and on the base event learn that the list is ready.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Provider
{
   /// <summary>Collects records from files.</summary>
   [HelpURL("https://docs.example/dj/api/record_provider_file.html")]
   public class RecordProviderFile : BaseRecordProvider
   {
      #region Variables

      [FormerlySerializedAs("Files")]
      [Header("Specific Settings")]
      [Tooltip("Files (records) with full path.")] [SerializeField]
      private List<string> files = new List<string>();

      #endregion Variables


      #region Properties

      /// <summary>Files (records) with full path.</summary>
      public List<string> Files
      {
         get { return files; }
         set
         {
            files = value;
            if (autoUpdate && !BaseHelper.isEditorMode || (autoUpdateInEditor && BaseHelper.isEditorMode))
            {
               Load();
            }
         }
      }

      #endregion Properties


      #region Events

      [Header("Events")]
      public RecordsChangeEvent OnRecordsChanged;

      public ErrorProviderEvent OnErrorProviderInfo;

      #endregion


      #region Protected methods

      protected override RecordsChangeEvent onRecordsChanged
      {
         get { return OnRecordsChanged; }
      }

      protected override ErrorProviderEvent onErrorProviderInfo
      {
         get { return OnErrorProviderInfo; }
      }

      protected override void load()
      {
         // Null and empty strings are skipped. Unlike fillRecords, no Format filter is applied
         // here, so each remaining entry is added.
         foreach (string url in files.Where(url => !string.IsNullOrEmpty(url)))
         {
            Records.Add(new Model.Record(url, LoadTag, ReadFileSize));
         }

         onRecordsChange();
      }

      #endregion

   }
}
