using UnityEngine;
using UnityEngine.Serialization;
using Crosstales.DJ.Util;
using System.Collections.Generic;
using Crosstales.Common.Util;
using Crosstales.DJ.Model;
using Crosstales.DJ.Model.Enum;
using System.IO;
using System;

namespace Crosstales.DJ.Provider
{
   /// <summary>Base for all record providers with a database.</summary>
   [ExecuteInEditMode]
   public abstract class BaseRecordProviderDB : BaseRecordProvider, IRecordProviderDB
   {
      #region Variables

      [FormerlySerializedAs("UseDatabase")]
      [Tooltip("Use a database file to store the processed records (default: true).")] [SerializeField]
      private bool useDatabase = true;

      [HideInInspector] public string uid;

      #endregion Variables


      #region Properties

      /// <summary>Use a database file to store the processed records (default: true).</summary>
      public bool UseDatabase
      {
         get { return useDatabase; }
         set { useDatabase = value; }
      }

      #endregion Properties


      #region MonoBehaviour methods

      /// <summary>
      /// The current records are written on quit so the next start can skip the scan by reading the
      /// DB-file.
      /// </summary>
      protected virtual void OnApplicationQuit()
      {
         if (useDatabase && !BaseHelper.isEditorMode)
            SaveDB();
      }

      #endregion

      #region Interface methods

      /// <summary>Checks if the provider DB-file exists.</summary>
      /// <returns>True if the DB-file exists.</returns>
      public bool hasDBFile
      {
         get { return File.Exists(DBFilePath); }
      }

      /// <summary>Returns the path to the provider DB-file.</summary>
      /// <returns>The path to the provider DB-file.</returns>
      public string DBFilePath
      {
         // The file name comes from uid, so providers sharing a uid, or an empty one, share one
         // file.
         get { return Application.persistentDataPath + "/" + uid + ".djdb"; }
      }

      /// <summary>
      /// Load all Records according to this provider.
      /// </summary>
      /// <param name="forceReload">Force the reloading (default: false, optional)</param>
      public override void Load(bool forceReload = false)
      {
         if (forceReload || !loading)
         {
            // The DB-file is used only for unforced loads; forcing always rescans through the base
            // path.
            if (useDatabase && !forceReload && hasDBFile)
            {
               Records.Clear();
               loading = true;
               isReady = false;

               // In the Editor the file is read at once; at runtime the read is deferred 0.2
               // seconds by name through Invoke.
               if (BaseHelper.isEditorMode)
               {
                  loadFile();
               }
               else
               {
                  Invoke("loadFile", 0.2f);
               }
            }
            else
            {
               base.Load(forceReload);
            }
         }
      }

      /// <summary>Saves the current records to the (named) provider DB-file.</summary>
      /// <param name="filePath">Full path to the file where the provider DB-file will be saved (optional).</param>
      public virtual void SaveDB(string filePath = "")
      {
         // An empty filePath falls back to DBFilePath.
         XmlHelper.SerializeToFile<List<Record>>(records, string.IsNullOrEmpty(filePath) ? DBFilePath : filePath);
      }

      /// <summary>Loads a (named) provider DB-file.</summary>
      /// <param name="filePath">Full path to the file from which the provider DB-file will be loaded (optional).</param>
      public virtual void LoadDB(string filePath = "")
      {
         // These flags are set here because loadFile itself does not set them; onRecordsChange
         // resets them afterwards.
         loading = true;
         isReady = false;

         loadFile(filePath);
      }

      /// <summary>Deletes the provider DB-file and (re)load it when it exists.</summary>
      public void DeleteDB()
      {
         try
         {
            if (hasDBFile)
            {
               File.Delete(DBFilePath);

               // The forced reload bypasses the DB-file, which has just been deleted, and rescans.
               Load(true);
            }
         }
         catch (Exception ex)
         {
            Debug.LogError("Could not delete the DB-file: " + ex, this);
         }
      }

      #endregion


      #region Private methods

      /// <summary>
      /// Parameterless overload kept so Invoke can call it by name.
      /// </summary>
      private void loadFile()
      {
         loadFile(DBFilePath);
      }

      private void loadFile(string filePath)
      {
         // The deserialized list replaces the records field directly rather than being copied into
         // the existing list.
         records = XmlHelper.DeserializeFromFile<List<Record>>(string.IsNullOrEmpty(filePath) ? DBFilePath : filePath, false);

         onRecordsChange();
      }

      #endregion

   }
}
