/*
 * Builds the record list from the AudioClips assigned in the Inspector or through Clips, with one
 * Record for each non-null clip. Assigning Clips calls Load when auto-update applies to the
 * current mode. The base Load clears Records and then runs load, either directly in Editor mode or
 * through a delayed Invoke in play mode. load ends with onRecordsChange, which marks the provider
 * ready and raises the UnityEvent shown here and the C# event.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using Crosstales.Common.Util;

namespace Crosstales.DJ.Provider
{
   /// <summary>Collects records from AudioClips.</summary>
   [HelpURL("https://docs.example/dj/api/record_provider_clip.html")]
   public class RecordProviderClip : BaseRecordProvider
   {
      #region Variables

      [FormerlySerializedAs("Clips")]
      [Header("Specific Settings")]
      [Tooltip("All clips for this provider.")] [SerializeField]
      private List<AudioClip> clips = new List<AudioClip>();

      #endregion Variables


      #region Properties

      /// <summary>All clips for this provider.</summary>
      public List<AudioClip> Clips
      {
         get { return clips; }
         set
         {
            clips = value;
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
         // Null entries, such as empty Inspector slots, are skipped, so Records can hold fewer
         // entries than clips.
         foreach (AudioClip clip in clips.Where(clip => clip != null))
         {
            Records.Add(new Model.Record(clip));
         }

         onRecordsChange();
      }

      #endregion

   }
}
