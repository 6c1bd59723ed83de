/*
 * Builds the record list by scanning one directory for files of a single audio format, and can
 * cache the result in the database file inherited from the DB base class. Load passes through to
 * that base except on the web platform; the base either reads the DB file or calls load. load
 * stops any running scan and starts one of three coroutines: cmd dir on Windows, find on macOS and
 * Linux, or a worker thread using FileHelper.GetFiles. The process scans add Records line by line
 * from standard output, the thread scan fills them at once, and each coroutine ends in
 * onRecordsChange. Awake restores the path from CTPlayerPrefs, OnDestroy saves it, and an optional
 * FileSystemWatcher forces a full reload on matching changes.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;
using System.IO;
using Crosstales.DJ.Util;
using Crosstales.Common.Util;
using System.Collections;
using Crosstales.DJ.Model.Enum;
using System.Threading;
using System.Diagnostics;
using System.Text;
using Debug = UnityEngine.Debug;

namespace Crosstales.DJ.Provider
{
   /// <summary>Collects records from a path.</summary>
   [HelpURL("https://docs.example/dj/api/record_provider_path.html")]
   public class RecordProviderPath : BaseRecordProviderDB
   {
      #region Variables

      /// <summary>
      /// When set, Awake (outside Editor mode) and OnValidate replace path with the platform's
      /// music folder. On platforms that setMusicLibrary does not cover, path is left as it is.
      /// </summary>
      [FormerlySerializedAs("UseMusicLibrary")]
      [Header("Specific Settings")]
      [Tooltip("Use default music library - this overrides the 'Path'-setting on supported platforms (default: false).")] [SerializeField]
      private bool useMusicLibrary;

      [FormerlySerializedAs("Path")]
      [Tooltip("Path containing the records.")] [SerializeField]
      private string path;

      /// <summary>
      /// Mapped to a file pattern by determineAudioFormatExtension; for example, AIFF yields aif*,
      /// so both .aif and .aiff files match.
      /// </summary>
      [FormerlySerializedAs("Format")]
      [Tooltip("Audio format of the files.")] [SerializeField]
      private AudioFormat format = AudioFormat.MP3;

      [FormerlySerializedAs("Recursive")]
      [Tooltip("Scan the path recursively (incl. sub-directories) (default: true).")] [SerializeField]
      private bool recursive = true;

      /// <summary>
      /// When true, the thread scan is used on every platform. When false, desktop builds without
      /// IL2CPP start cmd or find instead.
      /// </summary>
      [FormerlySerializedAs("SlowAndSave")]
      [Tooltip("Use the slow but save scan method (default: true).")] [SerializeField]
      private bool slowAndSave = true;

      /// <summary>
      /// Read after each successful scan; changing it does not start or stop a watcher by itself.
      /// </summary>
      [FormerlySerializedAs("WatchDog")]
      [Tooltip("Add a watchdog to the path to be notified about changes, like new files etc. (default: false).")] [SerializeField]
      private bool watchDog;

      #endregion Variables


      #region Events

      [Header("Events")]
      public RecordsChangeEvent OnRecordsChanged;

      public ErrorProviderEvent OnErrorProviderInfo;

      #endregion


      #region Variables

      /// <summary>
      /// Created by watch after a scan. It is disposed in OnDestroy or when a later scan replaces
      /// it.
      /// </summary>
      private FileSystemWatcher watcher;
      /// <summary>
      /// The cmd or find process of the running scan; it is null when no process scan is active.
      /// </summary>
      private Process scanProcess;
      /// <summary>
      /// Background thread of the thread scan. Only one is kept, and an older one is joined before
      /// a new one starts.
      /// </summary>
      private Thread worker;

      private string KEY_PATH;

      #endregion Variables


      #region Properties

      /// <summary>Use the default music library (default: false).</summary>
      public bool UseMusicLibrary
      {
         get { return useMusicLibrary; }
         set { useMusicLibrary = value; }
      }


      /// <summary>Path containing the files.</summary>
      public string Path
      {
         get { return path; }
         set
         {
            // Only a changed value is stored. Load(true) bypasses the loading guard and the DB
            // file, so the new directory is really rescanned.
            if (Path != value)
            {
               path = FileHelper.ValidatePath(value);

               if (!BaseHelper.isWebPlatform && ((autoUpdate && !BaseHelper.isEditorMode) || (autoUpdateInEditor && BaseHelper.isEditorMode)))
                  Load(true);
            }
         }
      }


      /// <summary>Format of the files.</summary>
      public AudioFormat Format
      {
         get { return format; }
         set
         {
            if (Format != value)
            {
               format = value;
               // A new format forces a rescan, because the current records were filtered by the
               // old extension.
               if (!BaseHelper.isWebPlatform && ((autoUpdate && !BaseHelper.isEditorMode) || (autoUpdateInEditor && BaseHelper.isEditorMode)))
                  Load(true);
            }
         }
      }


      /// <summary>Scan the path recursive (default: true).</summary>
      public bool Recursive
      {
         get { return recursive; }
         // Takes effect on the next scan only; unlike Path and Format, setting it does not reload.
         set { recursive = value; }
      }


      /// <summary>Use the slow but save scan method (default: true).</summary>
      public bool SlowAndSave
      {
         get { return slowAndSave; }
         set { slowAndSave = value; }
      }


      /// <summary>Add or remove a watchdog to the given path to be notified about changes, like new or deleted files...</summary>
      public bool WatchDog
      {
         get { return watchDog; }
         set { watchDog = value; }
      }

      protected override RecordsChangeEvent onRecordsChanged
      {
         get { return OnRecordsChanged; }
      }

      protected override ErrorProviderEvent onErrorProviderInfo
      {
         get { return OnErrorProviderInfo; }
      }

      public string Extension
      {
         // Used by every scan and as the watcher filter. A format the switch does not cover yields
         // *, which matches any file.
         get { return determineAudioFormatExtension(Format); }
      }

      #endregion

      #region MonoBehaviour methods

      protected override void Awake()
      {
         base.Awake();

         // The key depends on uid, so each instance keeps its own saved path; for example, uid abc
         // gives DJ_CFG_abc_PATH.
         KEY_PATH = "DJ_CFG_" + uid + "_PATH";

         // A saved path overrides the serialized one. It is written to the field directly, so no
         // reload starts here.
         if (CTPlayerPrefs.HasKey(KEY_PATH))
            path = CTPlayerPrefs.GetString(KEY_PATH);

         // An empty path also falls back to the music library. setMusicLibrary goes through the
         // Path setter, so a changed path can start Load(true) here; the later Start call then
         // finds loading set and does nothing.
         if ((useMusicLibrary || string.IsNullOrEmpty(Path)) && !BaseHelper.isEditorMode)
            setMusicLibrary();
      }

      private void OnDestroy()
      {
         // The current path is persisted here so that the next Awake restores it.
         CTPlayerPrefs.SetString(KEY_PATH, Path);
         CTPlayerPrefs.Save();

         watcher?.Dispose();
         watcher = null;

         if (scanProcess != null && scanProcess.HasExited == false)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Kill scan", this);

            // A cmd or find process still running is killed so that it does not outlive the
            // component.
            scanProcess.Kill();
         }

         if (worker != null && worker.IsAlive)
         {
            if (BaseConstants.DEV_DEBUG)
               Debug.Log("Kill worker", this);

            // Join blocks the main thread until readPath returns; the thread is not aborted.
            worker.Join();
         }
      }

      /// <summary>
      /// Runs in the Editor when serialized values change. With useMusicLibrary set, the Path
      /// setter may reload if auto-update in Editor is on.
      /// </summary>
      public void OnValidate()
      {
         if (useMusicLibrary)
            setMusicLibrary();

         if (!string.IsNullOrEmpty(path))
            path = FileHelper.ValidatePath(path);
      }
      #endregion

      #region Interface implementations

      /// <summary>Load all Records according to this provider. Run in a thread for a (milli)second pass.</summary>
      /// <param name="forceReload">Force the reloading (default: false, optional)</param>
      public override void Load(bool forceReload = false)
      {
         // No scan is possible on the web platform, so Load only warns; neither the DB file nor
         // the path is read.
         if (BaseHelper.isWebPlatform)
         {
            Debug.LogWarning("'Load' is not supported for the current platform.", this);
         }
         else
         {
            base.Load(forceReload);
         }
      }

      #endregion

      #region Protected methods
      protected override void load()
      {
         // A process left over from an earlier load is killed first; the process coroutines repeat
         // this check themselves.
         if (scanProcess != null && scanProcess.HasExited == false)
         {
            scanProcess.Kill();
         }

         // Ends any scan coroutine still waiting from an earlier load, so only the coroutine
         // started below reaches onRecordsChange.
         StopAllCoroutines();

         if (Directory.Exists(Path))
         {
            // The cmd scan needs a Windows platform that is not a macOS or Linux Editor,
            // slowAndSave off and no IL2CPP. For example, a macOS build with slowAndSave true
            // falls through to the thread scan.
            if (!BaseHelper.isMacOSEditor && !BaseHelper.isLinuxEditor && BaseHelper.isWindowsPlatform && !slowAndSave && !BaseHelper.isIL2CPP)
            {
               StartCoroutine(scanWindows());
            }
            else if ((BaseHelper.isMacOSPlatform || BaseHelper.isLinuxPlatform || BaseHelper.isMacOSEditor || BaseHelper.isLinuxEditor) && !slowAndSave && !BaseHelper.isIL2CPP)
            {
               StartCoroutine(scanUnix());
            }
            else
            {
               StartCoroutine(scan());
            }
         }

         else
         {
            // Only the error event is raised on this branch; no records-change event follows.
            errorMessage = "Directory does not exists: " + Path + Environment.NewLine + "Please set 'Path' to a valid directory.";
            Debug.LogError(errorMessage, this);
            onErrorProvider(errorMessage);
         }
      }

      /// <summary>
      /// Sets Path through its property, so the value is validated and, when auto-update applies,
      /// reloaded. For example, USERPROFILE C:\Users\x becomes C:\Users\x\Music. Platforms outside
      /// these branches keep Path unchanged.
      /// </summary>
      private void setMusicLibrary()
      {
         if ((BaseHelper.isWindowsPlatform || BaseHelper.isWindowsEditor) && !BaseHelper.isMacOSEditor && !BaseHelper.isLinuxEditor)
         {
            Path = Environment.GetEnvironmentVariable("USERPROFILE") + "\\Music";
         }
         else if (BaseHelper.isMacOSPlatform || BaseHelper.isLinuxPlatform || BaseHelper.isMacOSEditor || BaseHelper.isLinuxEditor)
         {
            Path = Environment.GetEnvironmentVariable("HOME") + "/Music";
         }
         else if (BaseHelper.isAndroidPlatform)
         {
            Path = "/storage/sdcard0/Music";
         }
      }

      /// <summary>
      /// Scan the path for records and load them. 
      /// Run in a thread for a (milli)second pass.
      /// </summary>
      private IEnumerator scan()
      {
         // Only one worker thread may run; an older one is waited for before the new one replaces it.
         if (worker != null && worker.IsAlive)
            worker.Join();

         // readPath runs off the main thread and fills Records through fillRecords, which replaces
         // the list rather than appending to it.
         worker = new Thread(readPath);
         worker.Start();

         // Polling once per frame keeps the main thread responsive, and onRecordsChange is raised
         // only after the thread has ended.
         do
         {
            yield return null;
         } while (worker.IsAlive);

         // Each completed scan creates a new watcher and disposes the previous one.
         if (WatchDog)
            watch();

         if (Config.DEBUG)
            Debug.Log("Scan completed", this);

         onRecordsChange();
      }

      /// <summary>
      /// Scan the path for records and load them. 
      /// Run in a thread for a (milli)second pass.
      /// </summary>
      private IEnumerator scanWindows()
      {
         // A still-running process is killed, and one frame passes before a new process is
         // created.
         if (scanProcess != null && scanProcess.HasExited == false)
         {
            scanProcess.Kill();

            yield return null;
         }

         // The using block disposes the process; afterwards scanProcess is set to null, so later
         // checks see no running scan.
         using (scanProcess = new Process())
         {
            // cmd runs "dir *.mp3 /b" in Path; with /s it prints full paths, without it bare
            // names, which scanOutputHandler resolves against Path.
            string args = "/u /c dir *." + Extension + " /b";
            if (Recursive)
               args += " /s";

            if (Config.DEBUG)
               Debug.Log("Process arguments: '" + args + "'", this);

            scanProcess.StartInfo.FileName = "cmd.exe";
            scanProcess.StartInfo.WorkingDirectory = Path;
            scanProcess.StartInfo.Arguments = args;
            scanProcess.StartInfo.CreateNoWindow = true;
            scanProcess.StartInfo.RedirectStandardOutput = true;
            scanProcess.StartInfo.RedirectStandardError = true;
            // With /u cmd writes its output as UTF-16, so it is decoded as Unicode.
            scanProcess.StartInfo.StandardOutputEncoding = Encoding.Unicode;
            scanProcess.StartInfo.UseShellExecute = false;

            // Path.Combine returns a rooted second argument unchanged, so the absolute lines
            // printed with /s are not prefixed twice.
            scanProcess.OutputDataReceived += (s, e) => scanOutputHandler(e, Path);

            bool success = true;
            try
            {
               scanProcess.Start();

               scanProcess.BeginOutputReadLine();
               // stderr is read as well so that a full error pipe cannot stall the child process;
               // its lines are not used here.
               scanProcess.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
               // If the process fails to start, no records are added, but onRecordsChange still
               // runs at the end.
               success = false;
               errorMessage = "Could not start the scan process!" + Environment.NewLine + ex;
               Debug.LogError(errorMessage, this);
               onErrorProvider(errorMessage);
            }

            if (success)
            {
               do
               {
                  yield return null;
               } while (!scanProcess.HasExited);

               // After HasExited, WaitForExit also waits for the asynchronous output handlers to
               // drain, so no lines arrive after onRecordsChange.
               scanProcess.WaitForExit();

               // A non-zero exit code is not reported on this branch.
               if (scanProcess.ExitCode == 0)
               {
                  if (Config.DEBUG)
                     Debug.Log("Scan completed", this);
               }

               if (WatchDog)
                  watch();
            }
         }

         scanProcess = null;

         onRecordsChange();
      }

      /// <summary>
      /// Scan the path for records and load them. 
      /// Run in a thread for a (milli)second pass.
      /// </summary>
      private IEnumerator scanUnix()
      {
         if (scanProcess != null && scanProcess.HasExited == false)
         {
            scanProcess.Kill();

            yield return null;
         }

         using (scanProcess = new Process())
         {
            // The path is quoted with its embedded quotes escaped; for example, /home/a/My Music
            // with mp3 gives "/home/a/My Music" -type f -name "*.mp3".
            string args = "\"" + Path.Replace("\"", "\\\"") + "\" -type f -name \"*." + Extension + "\"";
            // Without recursion, -maxdepth 1 limits find to files that lie directly in Path.
            if (!Recursive)
               args += " -maxdepth 1";

            if (Config.DEBUG)
               Debug.Log("Process arguments: '" + args + "'", this);

            scanProcess.StartInfo.FileName = "find";
            scanProcess.StartInfo.Arguments = args;
            scanProcess.StartInfo.CreateNoWindow = true;
            scanProcess.StartInfo.RedirectStandardOutput = true;
            scanProcess.StartInfo.RedirectStandardError = true;
            scanProcess.StartInfo.StandardOutputEncoding = Encoding.Default;
            scanProcess.StartInfo.UseShellExecute = false;

            // find prints each match starting with the given Path, so no directory is prepended.
            scanProcess.OutputDataReceived += (s, e) => scanOutputHandler(e, string.Empty);

            // The lines are appended under a lock because ErrorDataReceived is raised on a thread
            // other than the coroutine's.
            StringBuilder errors = new StringBuilder();
            scanProcess.ErrorDataReceived += (s, e) =>
            {
               if (e.Data != null)
                  lock (errors) errors.AppendLine(e.Data);
            };

            bool success = true;
            try
            {
               scanProcess.Start();

               scanProcess.BeginOutputReadLine();
               scanProcess.BeginErrorReadLine();
            }
            catch (Exception ex)
            {
               success = false;
               errorMessage = "Could not start the scan process!" + Environment.NewLine + ex;
               Debug.LogError(errorMessage, this);
               onErrorProvider(errorMessage);
            }

            if (success)
            {
               do
               {
                  yield return null;
               } while (!scanProcess.HasExited);

               scanProcess.WaitForExit();

               if (scanProcess.ExitCode == 0)
               {
                  if (Config.DEBUG)
                     Debug.Log("Scan completed", this);
               }
               else
               {
                  // stderr is collected asynchronously while the process runs.
                  {
                     // A non-zero exit code, for example from a subfolder that cannot be read,
                     // reports the code and the collected stderr. Records found so far remain, and
                     // onRecordsChange still runs.
                     errorMessage = "Could not scan the path: " + scanProcess.ExitCode + Environment.NewLine + errors;
                     Debug.LogError(errorMessage, this);
                     onErrorProvider(errorMessage);
                  }
               }

               if (WatchDog)
                  watch();
            }
         }

         // Cleared after disposal so that load and OnDestroy see no running process.
         scanProcess = null;

         onRecordsChange();
      }

      /// <summary>Read the files of a path.</summary>
      private void readPath()
      {
         try
         {
            // Checked again because Path can change between load and the moment this thread runs.
            if (Directory.Exists(Path))
            {
               // GetFiles returns matching paths; fillRecords then drops entries whose Format is
               // UNKNOWN.
               string[] list = FileHelper.GetFiles(Path, Recursive, Extension);

               fillRecords(list);
            }
            else
            {
               Debug.LogWarning("Couldn't find the path: '" + Path + "'" + Environment.NewLine + "Did you set it correct in the 'Path' variable?", this);
            }
         }
         catch (Exception ex)
         {
            // Exceptions are only logged; the scan coroutine still raises onRecordsChange with
            // whatever Records holds.
            Debug.LogWarning($"Couldn't read the path: '{Path}': {ex}", this);
         }
      }

      private void watch()
      {
         watcher?.Dispose();

         // The watcher always includes subdirectories, even when Recursive is off, and takes the
         // raw path field.
         watcher = new FileSystemWatcher
         {
            Path = path,
            IncludeSubdirectories = true,
            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName,
            Filter = "*." + Extension
         };

         watcher.Deleted += onDeleted;
         watcher.Created += onCreated;
         watcher.Renamed += onRenamed;
         // Each event type forces a full rescan instead of patching Records.
         watcher.Changed += onChanged;

         watcher.EnableRaisingEvents = true;
      }

      private void onDeleted(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system delete: " + source + " - " + e, this);

         // Load(true) skips the DB file and the loading guard, so a fresh scan replaces the list.
         Load(true);
      }

      private void onCreated(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system create: " + source + " - " + e, this);

         Load(true);
      }

      private void onRenamed(object source, RenamedEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system rename: " + source + " - " + e, this);

         Load(true);
      }

      private void onChanged(object source, FileSystemEventArgs e)
      {
         if (Config.DEBUG)
            Debug.Log("File system change: " + source + " - " + e, this);

         Load(true);
      }

      /// <summary>
      /// Runs once per output line. Null Data marks the end of the stream and blank lines are
      /// ignored. Only lines that name an existing file become Records, so a line that is not a
      /// file path fails File.Exists and is dropped.
      /// </summary>
      private void scanOutputHandler(DataReceivedEventArgs outLine, string directory)
      {
         if (!string.IsNullOrEmpty(outLine?.Data))
         {
            string file = System.IO.Path.Combine(directory, outLine.Data.Trim());
            if (File.Exists(file))
               Records.Add(new Model.Record(file, LoadTag, ReadFileSize));
         }
      }

      #endregion

   }
}
