// Stand-in for UnityEngine.SceneManagement (no scene files headless): the host registers a builder per scene name that creates its root objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        readonly string sceneName;
        internal Scene(string name) { sceneName = name; }
        public string name => sceneName ?? "";
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static string activeName = "";
        static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> pending = new List<(string, LoadSceneMode, AsyncOperation)>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Registers the builder that creates the root objects of a scene (called by the start or a test).</summary>
        public static void RegisterScene(string name, Action build) => builders[name] = build;

        public static Scene GetActiveScene() => new Scene(activeName);

        /// <summary>Loads at the end of the current frame, as the engine does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => pending.Add((Check(sceneName), mode, null));
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            pending.Add((Check(sceneName), mode, op));
            return op;
        }

        static string Check(string name)
        {
            if (!builders.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings (no builder registered).");
            return name;
        }

        internal static void ProcessPending()
        {
            foreach (var p in pending.ToArray())
            {
                if (p.op != null && !p.op.allowSceneActivation) { p.op.progress = 0.9f; continue; }
                pending.Remove(p);
                Load(p.name, p.mode);
                if (p.op != null) p.op.isDone = true;
            }
        }

        // Single: the roots not kept by DontDestroyOnLoad go first; Additive: they stay and the active scene stays.
        static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject g in Engine.objects.Where(g => g.transform.parent == null && !g.dontDestroy).ToList()) Engine.DestroyNow(g);
                Time.LevelLoaded();
            }
            string keep = activeName;
            activeName = name;
            Engine.building = true;
            try { builders[name](); }
            catch (Exception ex) { Debug.LogException(ex); }
            finally { Engine.building = false; if (mode == LoadSceneMode.Additive) activeName = keep; }
            try { sceneLoaded?.Invoke(new Scene(name), mode); } catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void Reset() { pending.Clear(); activeName = ""; }
    }
}
