using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.Common.Util;
using Crosstales.DJ.Util;

namespace Crosstales.DJ
{
   /// <summary>Global cache for shared data.</summary>
   [ExecuteInEditMode]
   [DisallowMultipleComponent]
   [HelpURL("https://docs.example/media/data/assets/DJ/api/class_d_j_1_1_global_cache.html")]
   public class GlobalCache : Singleton<GlobalCache>
   {
      #region Variables

      /// <summary>
      /// The serialized value is in megabytes; FormerlySerializedAs keeps scenes saved under the
      /// old public field name.
      /// </summary>
      [FormerlySerializedAs("ClipCacheSize")] [Header("Cache Settings")] [Tooltip("Size of the clip cache in MB (default: 256)")] [Range(16, 1024)] [SerializeField]
      private int clipCacheSize = 256;

      /// <summary>
      /// Also stored in megabytes and limited to 16..1024 in the inspector.
      /// </summary>
      [FormerlySerializedAs("DataCacheSize")] [Tooltip("Size of the data cache in MB (default: 128)")] [Range(16, 1024)] [SerializeField]
      private int dataCacheSize = 128;

      /// <summary>Access to all cached clips.</summary>
      public static readonly Dictionary<string, AudioClip> Clips = new Dictionary<string, AudioClip>();

      /// <summary>Access to all cached audio datas.</summary>
      public static readonly Dictionary<string, byte[]> AudioDatas = new Dictionary<string, byte[]>();

      /// <summary>
      /// Insertion order of clip keys, used for eviction: index 0 is always the oldest remaining
      /// entry.
      /// </summary>
      private static readonly List<string> clipKeys = new List<string>();

      /// <summary>
      /// Insertion order for raw data keys, evicted oldest-first like clipKeys.
      /// </summary>
      private static readonly List<string> audioDataKeys = new List<string>();

      private Transform tf;

      #endregion

      #region Properties

      /// <summary>Size of the clip cache in bytes (default: 256 * 1024 * 1024).</summary>
      public int ClipCacheSize
      {
         // Converts MB to bytes. The maximum is 1024 * 1048576 = 1073741824, which still fits in
         // an int.
         get => clipCacheSize * 1048576;
         // Integer division truncates to whole MB, e.g. 300000000 bytes gives 286 MB; values under
         // 16 MB, including negatives, become 16.
         set => clipCacheSize = Mathf.Clamp(value / 1048576, 16, 1024);
      }

      /// <summary>Size of the data cache in bytes (default: 128 * 1024 * 1024).</summary>
      public int DataCacheSize
      {
         // Same MB-to-byte conversion as ClipCacheSize; the default 128 gives 134217728 bytes.
         get => dataCacheSize * 1048576;
         // The input is clamped to 16..1024 MB after truncating to whole megabytes.
         set => dataCacheSize = Mathf.Clamp(value / 1048576, 16, 1024);
      }

      /// <summary>Current size of the data cache in bytes.</summary>
      public int CurrentDataCacheSize => AudioDatas.Sum(pair => pair.Value.Length);

      /// <summary>Current size of the clip cache in bytes.</summary>
      public int CurrentClipCacheSize => Clips.Sum(pair => pair.Value.samples * 2 * 4); // *2 and *4 because of stereo & float (2 * (32 / 8)))

      #endregion

      #region MonoBehaviour methods

      /// <summary>
      /// Inspector edits bypass the property setters, so the same 16..1024 bounds are enforced
      /// here.
      /// </summary>
      private void OnValidate()
      {
         if (clipCacheSize <= 16)
            clipCacheSize = 16;
         else if (clipCacheSize > 1024)
            clipCacheSize = 1024;

         if (dataCacheSize <= 16)
            dataCacheSize = 16;
         else if (dataCacheSize > 1024)
            dataCacheSize = 1024;
      }

      /// <summary>
      /// Clips are destroyed before the base singleton shutdown runs.
      /// </summary>
      protected override void OnApplicationQuit()
      {
         ClearCache();

         base.OnApplicationQuit();
      }

      #endregion

      #region Public methods

      /// <summary>Resets the instance to the default prefab values.</summary>
      public static void ResetObject()
      {
         // Deleting the singleton lets the next access recreate it with default values. The static
         // dictionaries are not cleared by this call.
         DeleteInstance();
      }

      /// <summary>Returns the audio clip for a specified key.</summary>
      /// <param name="key">Key for the audio clip.</param>
      /// <returns>The audio clip for the specified key.</returns>
      public AudioClip GetClip(string key)
      {
         if (key != null)
         {
            Clips.TryGetValue(key, out AudioClip value);
            return value;
         }

         return null;
      }

      /// <summary>Removes a specified cached clip.</summary>
      /// <param name="key">Key of the clip.</param>
      public void RemoveClip(string key)
      {
         // Destroys the Unity object as well as dropping the entry, so callers must not keep using
         // the clip afterwards.
         if (key != null && Clips.ContainsKey(key))
         {
            Destroy(Clips[key]);
            Clips.Remove(key);
            clipKeys.Remove(key);
         }
      }

      /// <summary>Adds an audio clip to the cache.</summary>
      /// <param name="key">Key of the clip</param>
      /// <param name="data">Audio clip to cache.</param>
      public void AddClip(string key, AudioClip data)
      {
         // A duplicate key is ignored rather than replaced, so the first clip cached under a key
         // stays.
         if (key != null && data != null && !Clips.ContainsKey(key))
         {
            // Evicts oldest-first until the current size drops below the limit. The new clip's own
            // size is not counted before it is added. An empty cache sums to 0, so this loop never
            // indexes an empty list.
            while (CurrentClipCacheSize >= ClipCacheSize)
            {
               // Removes the oldest entry; RemoveClip also deletes it from clipKeys, so the loop
               // moves forward each pass.
               RemoveClip(clipKeys[0]);
            }

            // The dictionary and the key list are updated together, keeping them in step for
            // eviction.
            Clips.Add(key, data);
            clipKeys.Add(key);
         }
      }

      /// <summary>Returns the audio data for a specified key.</summary>
      /// <param name="key">Key for the audio data.</param>
      /// <returns>The audio data for the specified key.</returns>
      public byte[] GetData(string key)
      {
         if (key != null)
         {
            AudioDatas.TryGetValue(key, out byte[] value);
            return value;
         }

         return null;
      }

      /// <summary>Removes a specified cached data.</summary>
      /// <param name="key">Key of the data.</param>
      public void RemoveData(string key)
      {
         if (key != null && AudioDatas.ContainsKey(key))
         {
            AudioDatas.Remove(key);
            audioDataKeys.Remove(key);
         }
      }

      /// <summary>Adds an audio data to the cache.</summary>
      /// <param name="key">Key of the data</param>
      /// <param name="data">Audio data to cache.</param>
      public void AddData(string key, byte[] data)
      {
         // Duplicate keys and null data are ignored; the existing entry stays.
         if (key != null && data != null && !AudioDatas.ContainsKey(key))
         {
            // Size is the total byte length of all stored arrays, checked before adding, so the
            // new array can push the total over the limit.
            while (CurrentDataCacheSize >= DataCacheSize)
            {
               RemoveData(audioDataKeys[0]);
            }

            AudioDatas.Add(key, data);
            audioDataKeys.Add(key);
         }
      }

      /// <summary>Clear the data cache.</summary>
      public void ClearDataCache()
      {
         // The statistics counters are reset together with the contents.
         Context.NumberOfCachedData = 0;
         Context.NumberOfNonCachedData = 0;

         AudioDatas.Clear();
         audioDataKeys.Clear();
      }

      /// <summary>Clear the clip cache.</summary>
      public void ClearClipCache()
      {
         Context.NumberOfCachedClips = 0;
         Context.NumberOfNonCachedClips = 0;

         // Every clip is destroyed before the dictionary is cleared, so the AudioClip objects are
         // released, not just unreferenced.
         foreach (KeyValuePair<string, AudioClip> pair in Clips)
         {
            Destroy(pair.Value);
         }

         Clips.Clear();
         clipKeys.Clear();
      }

      /// <summary>Clear all caches.</summary>
      public void ClearCache()
      {
         // Clears both caches; only the clip cache destroys Unity objects.
         ClearClipCache();
         ClearDataCache();
      }

      #endregion
   }
}
