using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;
using System.Linq;
using Crosstales.Common.Util;
using Crosstales.DJ.Model.Enum;
using Crosstales.DJ.Util;
using Crosstales.DJ.Model;

namespace Crosstales.DJ.Provider
{
   /// <summary>Base for all record providers.</summary>
   [ExecuteInEditMode]
   public abstract class BaseRecordProvider : MonoBehaviour, IRecordProvider
   {
      #region Variables

      [FormerlySerializedAs("LoadTag")]
      [Header("General Settings")]
      [Tooltip("Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")]
      [SerializeField]
      protected bool loadTag;

      [FormerlySerializedAs("ReadFileSize")]
      [Tooltip("Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).")] [SerializeField]
      protected bool readFileSize;

      [FormerlySerializedAs("AutoUpdate")]
      [Header("General Behaviour")]
      [Tooltip("Auto-update the record list (default: true).")] [SerializeField]
      protected bool autoUpdate = true;

      [FormerlySerializedAs("AutoUpdateInEditor")]
      [Tooltip("Auto-update the record list in Editor (default: false).")] [SerializeField]
      protected bool autoUpdateInEditor;

      protected bool loading;

      protected List<Record> records = new List<Record>();

      protected string errorMessage;

      #endregion Variables


      #region Properties

      /// <summary>All records of this provider.</summary>
      public List<Record> Records
      {
         get { return records; }
         private set { records = value; }
      }

      /// <summary>Total playtime for all records in this provider.</summary>
      public double TotalPlaytime
      {
         // Sums Duration in seconds as a double; an empty list yields 0.
         get { return Records.Aggregate(0d, (current, record) => current + record.Duration); }
      }

      /// <summary>Total size in bytes of all Records in this provider.</summary>
      public long TotalSize
      {
         // An empty list yields 0; records read without readFileSize add whatever FileSize they
         // hold.
         get { return Records.Sum(record => record.FileSize); }
      }

      /// <summary>Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
      public bool LoadTag
      {
         get { return loadTag; }
         set { loadTag = value; }
      }

      /// <summary>Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
      public bool ReadFileSize
      {
         get { return readFileSize; }
         set { readFileSize = value; }
      }

      /// <summary>Auto-update the record list (default: true).</summary>
      public bool AutoUpdate
      {
         get { return autoUpdate; }
         set { autoUpdate = value; }
      }

      /// <summary>Auto-update the record list in Editor (default: false).</summary>
      public bool AutoUpdateInEditor
      {
         get { return autoUpdateInEditor; }
         set { autoUpdateInEditor = value; }
      }

      #endregion Properties

      #region Events

      /// <summary>An event triggered when a record changed.</summary>
      public event RecordsChange OnRecordsChange;

      /// <summary>An event triggered when an error occured.</summary>
      public event ErrorProvider OnErrorProvider;

      #endregion


      #region MonoBehaviour methods

      /// <summary>
      /// Caches the play state for BaseHelper before any subclass reads the editor/runtime mode in
      /// its own Awake.
      /// </summary>
      protected virtual void Awake()
      {
         BaseHelper.ApplicationIsPlaying = Application.isPlaying;
      }

      protected virtual void Start()
      {
         // Loads only when the flag matching the current mode is set: autoUpdate at runtime,
         // autoUpdateInEditor in the Editor.
         if (autoUpdate && !BaseHelper.isEditorMode || (autoUpdateInEditor && BaseHelper.isEditorMode))
            Load();
      }

      #endregion


      #region Interface methods

      /// <summary>Load the tag of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
      public bool isLoadTag
      {
         get { return loadTag; }
         set { loadTag = value; }
      }

      /// <summary>Read the file size of every Record in the constructor. This is a time-costly operation and can lead to stuttering (default: false).</summary>
      public bool isReadFileSize
      {
         get { return readFileSize; }
         set { readFileSize = value; }
      }

      /// <summary>Auto-update the record list (default: true).</summary>
      public bool isAutoUpdate
      {
         get { return autoUpdate; }
         set { autoUpdate = value; }
      }

      /// <summary>Returns true if all Records are ready.</summary>
      public bool isReady { get; set; }

      /// <summary>Load all Records according to this provider. Run in a thread for a (milli)second pass.</summary>
      /// <param name="forceReload">Force the reloading (default: false, optional)</param>
      public virtual void Load(bool forceReload = false)
      {
         // A load already running is skipped unless forced; a forced call clears Records and
         // schedules another load while the first may still be running.
         if (forceReload || !loading)
         {
            loading = true;
            isReady = false;

            // Records is cleared before the deferred load runs, so readers see an empty list and
            // isReady false until onRecordsChange.
            Records.Clear();

            // In Editor mode the load runs directly inside the caller, since Invoke is not
            // scheduled there.
            if (BaseHelper.isEditorMode)
            {
               load();
            }
            else
            {
               // Deferred by 0.1 seconds through Invoke, so the abstract load runs on a later
               // frame, not inside the caller.
               Invoke("load", Constants.INVOKE_DELAY);
            }
         }
      }

      #endregion


      #region Protected methods

      /// <summary>
      /// Maps a format to the bare extension used in file patterns, e.g. MP3 gives "mp3" and so
      /// "*.mp3". AIFF gives "aif*" to match both .aif and .aiff; an unmapped format logs a warning
      /// and returns "*", which matches every extension.
      /// </summary>
      protected static string determineAudioFormatExtension(AudioFormat audioFormat = AudioFormat.MP3)
      {
         string ext = "*";

         switch (audioFormat)
         {
            case AudioFormat.MP3:
               ext = "mp3";
               break;
            case AudioFormat.OGG:
               ext = "ogg";
               break;
            case AudioFormat.XM:
               ext = "xm";
               break;
            case AudioFormat.IT:
               ext = "it";
               break;
            case AudioFormat.MOD:
               ext = "mod";
               break;
            case AudioFormat.S3M:
               ext = "s3m";
               break;
            case AudioFormat.WAV:
               ext = "wav";
               break;
            case AudioFormat.AIFF:
               ext = "aif*";
               break;
            default:
               Debug.LogWarning("Could not determine audio format!");
               break;
         }

         return ext;
      }

      /// <summary>
      /// Replaces Records with a new list instead of filling it in place; a null list leaves
      /// Records untouched. This can run on a worker thread, so readers on the main thread may
      /// still hold the old list.
      /// </summary>
      protected void fillRecords(string[] list)
      {
         if (list != null)
         {
            Records = new List<Record>(list.Length);

            foreach (Record record in list.Select(entry => new Record(entry, loadTag, readFileSize)))
            {
               // Entries whose format resolves to UNKNOWN are dropped, so Records can be shorter
               // than the input list.
               if (record.Format != AudioFormat.UNKNOWN)
               {
                  Records.Add(record);
                  if (Config.DEBUG)
                     Debug.Log("Record added: " + record, this);
               }
               else
               {
                  if (Config.DEBUG)
                     Debug.Log("Record was invalid: " + record, this);
               }
            }
         }
      }

      /// <summary>
      /// Must run after every load path, including failed scans, because it is what resets loading
      /// and sets isReady.
      /// </summary>
      protected virtual void onRecordsChange()
      {
         isReady = true;
         loading = false;

         if (Config.DEBUG)
            Debug.Log("onRecordsChange BaseRecordProvider", this);

         // The serialized UnityEvent fires only at runtime; the plain C# event fires in both
         // modes.
         if (!BaseHelper.isEditorMode)
            onRecordsChanged?.Invoke();

         OnRecordsChange?.Invoke();
      }

      protected virtual void onErrorProvider(string info)
      {
         if (Config.DEBUG)
            Debug.Log("onErrorProvider: " + info, this);

         // Same split as onRecordsChange: the UnityEvent fires at runtime only, the C# event
         // always.
         if (!BaseHelper.isEditorMode)
            onErrorProviderInfo?.Invoke(info);

         OnErrorProvider?.Invoke(info);
      }

      protected abstract RecordsChangeEvent onRecordsChanged { get; }

      protected abstract ErrorProviderEvent onErrorProviderInfo { get; }

      protected abstract void load();

      #endregion

   }
}
