// Stand-in for the Unity player loop (engine host not available headless): frames, lifecycle messages, coroutines, timers, destroys, cloning, placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Game time that every frame advances (fixed, so runs are repeatable).</summary>
        public const float FrameTime = 1f / 30f;
        /// <summary>How deep serialized-reference placeholders are filled in one go (deeper ones fill when the code asks a placeholder object).</summary>
        public static int PlaceholderDepth = 4;
        public static bool QuitRequested { get; internal set; }
        /// <summary>Runs once per frame after Update (for stand-ins that advance on their own, e.g. audio, tweens, web requests).</summary>
        public static event Action FrameUpdate;
        /// <summary>The host's part of the scene and prefab files (the start's scene table). SceneReference answers a null serialized reference
        /// before a blank placeholder is made (true: the scene gives it, the value may stay null); ScenePart runs when a component has its
        /// serialized fields, before it wakes.</summary>
        public delegate bool SceneReferenceHandler(Component owner, FieldInfo field, out Object value);
        public static SceneReferenceHandler SceneReference;
        public static Action<Component> ScenePart;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> assets = new List<ScriptableObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Timer> invokes = new List<Timer>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        internal static bool building;
        static int fillDepth;

        internal class Timer { public MonoBehaviour owner; public string method; public float due, rate; }
        enum Phase { Early, Fixed, Update, EndOfFrame }

        // ---------------- frames ----------------
        public static void Step()
        {
            Time.BeginFrame();
            Input.BeginFrame();
            Resume(Phase.Early);    // finished async operations hand back to their coroutines early in the frame (before Update), as in the engine
            foreach (MonoBehaviour m in Behaviours())
                if (!m.started && m.awoken && !m.destroyed && m.isActiveAndEnabled)
                {
                    m.started = true;
                    if (Call(m, "Start") is IEnumerator e) StartCoroutine(m, e, "Start");
                }
            Message("FixedUpdate");
            Resume(Phase.Fixed);
            Message("Update");
            Resume(Phase.Update);
            foreach (Timer t in invokes.ToArray())
            {
                if (t.owner.destroyed) { invokes.Remove(t); continue; }
                if (Time.time + 1e-5f < t.due) continue;
                if (t.rate < 0) invokes.Remove(t); else t.due += Math.Max(t.rate, FrameTime);
                Call(t.owner, t.method);
            }
            foreach (Action a in FrameUpdate?.GetInvocationList() ?? Array.Empty<Delegate>())
                try { a(); } catch (Exception ex) { Debug.LogException(ex); }
            Message("LateUpdate");
            Resume(Phase.EndOfFrame);
            foreach (var d in pendingDestroy.ToArray())
                if (d.Value <= Time.time + 1e-5f) { pendingDestroy.Remove(d); DestroyNow(d.Key); }
            SceneManager.ProcessPending();
        }

        public static void RunFrames(int n) { for (int i = 0; i < n && !QuitRequested; i++) Step(); }
        public static void RunSeconds(float s) => RunFrames(Math.Max(1, (int)Math.Ceiling(s / FrameTime - 1e-4)));

        /// <summary>Destroys every object and clears scenes, time, input and timers (for tests).</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToArray()) DestroyNow(g);
            foreach (ScriptableObject so in assets.ToArray()) DestroyNow(so);
            AssetBundle.UnloadAllAssetBundles(true);
            objects.Clear(); assets.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            building = false; fillDepth = 0; QuitRequested = false;
            SceneManager.Reset(); Time.Reset(); Input.Reset(); Application.Reset(); PlayerPrefs.Reset();
        }

        static List<MonoBehaviour> Behaviours() => objects.SelectMany(g => g.components).OfType<MonoBehaviour>().ToList();

        static void Message(string name)
        {
            foreach (MonoBehaviour m in Behaviours())
                if (m.started && !m.destroyed && m.isActiveAndEnabled) Call(m, name);
        }

        // ---------------- messages ----------------
        static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (methodCache.TryGetValue(key, out MethodInfo mi)) return mi;
            for (Type t = type; t != null && mi == null; t = t.BaseType)
                mi = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                      .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args && !m.IsGenericMethodDefinition);
            return methodCache[key] = mi;
        }

        /// <summary>Calls a message by name (private and inherited methods too); an exception is logged as the engine does.</summary>
        internal static object Call(object target, string name, object arg = null)
        {
            MethodInfo mi = (arg != null ? Find(target.GetType(), name, 1) : null) ?? Find(target.GetType(), name, 0);
            if (mi == null) return null;
            try { return mi.Invoke(target, mi.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); return null; }
        }

        internal static void Awaken(MonoBehaviour m)
        {
            m.awoken = true;
            Call(m, "Awake");
            if (m.enabled && !m.destroyed && m.gameObject.activeInHierarchy) Call(m, "OnEnable");
        }

        internal static void ActiveChanged(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (now == was) return;
            foreach (GameObject d in Affected(g).ToList())
                foreach (MonoBehaviour m in d.components.OfType<MonoBehaviour>().ToList())
                {
                    if (m.destroyed) continue;
                    if (now) { if (!m.awoken) Awaken(m); else if (m.enabled) Call(m, "OnEnable"); }
                    else { StopCoroutines(c => c.owner == m); if (m.awoken && m.enabled) Call(m, "OnDisable"); }
                }
        }

        static IEnumerable<GameObject> Affected(GameObject g)
        {
            yield return g;
            foreach (Transform c in g.transform.children.ToArray())
                if (c.gameObject.activeSelfValue) foreach (GameObject d in Affected(c.gameObject)) yield return d;
        }

        // ---------------- components ----------------
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: cannot add " + type); return null; }
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponents(r.m_Type0).Length == 0 && CanAdd(r.m_Type0)) AddComponent(go, Concrete(r.m_Type0));
            var c = (Component)Activator.CreateInstance(type, true);
            c.attach(go);
            go.components.Add(c);
            CreateSerializableFields(c);
            if ((building || go.isPlaceholder) && fillDepth < PlaceholderDepth) FillSerializedFields(c);
            if (c is MonoBehaviour m && go.activeInHierarchy) Awaken(m);
            return c;
        }

        internal static bool CanAdd(Type t) => typeof(Component).IsAssignableFrom(t) && !typeof(Transform).IsAssignableFrom(t) && Concrete(t) != null;

        static readonly Dictionary<Type, Type> concrete = new Dictionary<Type, Type>();
        /// <summary>The type itself, or for an abstract type its closest non-abstract subclass.</summary>
        internal static Type Concrete(Type t)
        {
            if (!t.IsAbstract && !t.IsInterface && !t.ContainsGenericParameters) return t;
            if (concrete.TryGetValue(t, out Type c)) return c;
            int Depth(Type x) { int d = 0; for (; x != null && x != t; x = x.BaseType) d++; return d; }
            c = AllTypes().Where(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsInterface && !x.ContainsGenericParameters)
                .OrderBy(x => t.IsInterface ? 0 : Depth(x)).ThenBy(x => x.FullName).FirstOrDefault();
            return concrete[t] = c;
        }

        static IEnumerable<Type> AllTypes() => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null).ToArray(); } });

        /// <summary>Fields that the engine serializes: public or [SerializeField], not static/readonly/[NonSerialized].</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        yield return f;
        }

        static bool IsSerializableClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray && !t.IsAbstract
            && (t.IsDefined(typeof(SerializableAttribute), false) || typeof(UnityEventBase).IsAssignableFrom(t)) && !typeof(IEnumerable).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null;

        /// <summary>The engine creates null fields of serializable class types (e.g. UnityEvents) when it makes a component.</summary>
        static void CreateSerializableFields(object o)
        {
            foreach (FieldInfo f in SerializedFields(o.GetType()))
                if (f.GetValue(o) == null && IsSerializableClass(f.FieldType))
                    try { f.SetValue(o, Activator.CreateInstance(f.FieldType)); } catch (Exception) { }
        }

        /// <summary>Fills each null serialized field of a UnityEngine.Object type with a blank placeholder named after the field (or what the
        /// host's scene part gives), then lets the scene part set the component up as its scene or prefab holds it.</summary>
        public static void FillSerializedFields(Component c)
        {
            Fill(c, c.transform);
            try { ScenePart?.Invoke(c); } catch (Exception ex) { Debug.LogException(ex); }
        }

        /// <summary>A blank object as a scene or prefab file holds it (it answers GetComponent by adding the kind asked for), made inactive.</summary>
        public static GameObject BlankObject(string name, Transform parent)
        {
            var g = new GameObject(name) { isPlaceholder = true };
            g.SetActive(false);
            if (parent != null) g.transform.SetParent(parent, false);
            return g;
        }

        /// <summary>Inactive, kept root that holds prefab assets: never awake and never found as scene objects.</summary>
        public static Transform PrefabShelf
        {
            get
            {
                if (shelf == null || shelf.destroyed) { shelf = new GameObject("PrefabAssets") { dontDestroy = true }; shelf.SetActive(false); }
                return shelf.transform;
            }
        }
        static GameObject shelf;
        static bool Shelved(GameObject g) => shelf != null && g.transform.root == shelf.transform;

        /// <summary>The component type a blank placeholder holds for T: T itself, or an abstract T's only concrete kind (several kinds: the
        /// scene or prefab file says which, so none is guessed).</summary>
        internal static Type Sole(Type t)
        {
            Type c = Concrete(t);
            if (c == null || c == t || t.IsInterface) return c;
            return AllTypes().Count(x => t.IsAssignableFrom(x) && !x.IsAbstract && !x.IsInterface && !x.ContainsGenericParameters) == 1 ? c : null;
        }

        static void Fill(Object target, Transform owner)
        {
            fillDepth++;
            try
            {
                foreach (FieldInfo f in SerializedFields(target.GetType()))
                    // a native component's parts (e.g. a dropdown's item image) are filled too; its assets (sprites) stay as made
                    if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(target) == null && (!StandIn(f.DeclaringType) || typeof(Component).IsAssignableFrom(f.FieldType)))
                    {
                        // a link to another of the object's own kind is set by the code at run time (a prefab holds none)
                        if (typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.IsInstanceOfType(target)) continue;
                        if (target is Component c && SceneReference != null && SceneReference(c, f, out Object given)) { if (given != null) f.SetValue(target, given); continue; }
                        Object v = Placeholder(f.FieldType, f.Name, owner);
                        if (v != null) f.SetValue(target, v);
                    }
            }
            finally { fillDepth--; }
        }

        static Object Placeholder(Type t, string name, Transform owner)
        {
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                Type ct = t == typeof(GameObject) || typeof(Transform).IsAssignableFrom(t) ? t : Sole(t);
                if (ct == null) return null;
                // a scene refers to the one instance (of a kind no class holds twice: ten Turntables are ten), to its root controllers, and (for
                // a kind no class holds twice) to the one part of a root controller (a panel the root and its parts share), or made before it
                bool Shared(Component c) => !StandIn(ct) && !c.transform.root.gameObject.dontDestroy && (SceneRoot(c.gameObject) || HeldOnce(t)
                    && (c.transform.parent != null && SceneRoot(c.transform.parent.gameObject) || owner != null && SceneRoot(owner.gameObject)));
                if (FindAll(ct, true).FirstOrDefault(o => o is Component c && (IsSingleton(ct) && HeldOnce(t) || Shared(c))) is Object one) return one;
                var g = new GameObject(name) { isPlaceholder = true };
                if (owner != null) g.transform.SetParent(owner, false);
                if (t == typeof(GameObject)) return g;
                return typeof(Transform).IsAssignableFrom(t) ? g.transform : AddComponent(g, ct);
            }
            Type at = Concrete(t);
            if (at == null) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(at))
            {
                ScriptableObject so = ScriptableObject.CreateInstance(at);
                so.name = name;
                if (fillDepth < PlaceholderDepth) Fill(so, null);
                return so;
            }
            if (at.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            var o = (Object)Activator.CreateInstance(at, true);
            o.name = name;
            return o;
        }

        static bool SceneRoot(GameObject g) => !g.isPlaceholder && !g.dontDestroy && g.transform.parent == null;

        static HashSet<Type> heldTwice;
        static bool HeldOnce(Type t) => !(heldTwice ??= new HashSet<Type>(AllTypes().Where(x => typeof(Object).IsAssignableFrom(x))
            .SelectMany(x => SerializedFields(x).GroupBy(f => f.FieldType).Where(g => g.Count() > 1).Select(g => g.Key)))).Contains(t);

        static readonly Dictionary<Type, bool> singletons = new Dictionary<Type, bool>();
        /// <summary>A class that keeps its one instance in a static field or property of its own type.</summary>
        static bool IsSingleton(Type t)
        {
            if (singletons.TryGetValue(t, out bool b)) return b;
            const BindingFlags st = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            return singletons[t] = t.GetFields(st).Any(f => f.FieldType == t) || t.GetProperties(st).Any(p => p.PropertyType == t);
        }

        // ---------------- find ----------------
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
                return assets.Where(a => !a.destroyed && type.IsInstanceOfType(a)).ToList();
            var live = objects.Where(g => !g.destroyed && (includeInactive || g.activeInHierarchy) && !Shelved(g)).ToList();
            if (type.IsAssignableFrom(typeof(GameObject)) && type != typeof(object)) return live;
            return live.SelectMany(g => g.components).Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToList<Object>();
        }

        // ---------------- destroy ----------------
        internal static void ScheduleDestroy(Object o, float t) => pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + t));

        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            switch (o)
            {
                case GameObject g:
                    var all = g.Walk(true).ToList();
                    foreach (GameObject d in all)
                        foreach (MonoBehaviour m in d.components.OfType<MonoBehaviour>().ToList())
                            if (m.awoken && m.isActiveAndEnabled && !m.destroyed) Call(m, "OnDisable");
                    foreach (GameObject d in all)
                        foreach (MonoBehaviour m in d.components.OfType<MonoBehaviour>().ToList())
                            if (m.awoken && !m.destroyed) Call(m, "OnDestroy");
                    foreach (GameObject d in all)
                    {
                        foreach (Component c in d.components) Gone(c);
                        d.destroyed = true;
                        objects.Remove(d);
                    }
                    g.transform.parent?.children.Remove(g.transform);
                    break;
                case Transform tr:
                    Debug.LogError("Can't destroy Transform component of '" + tr.name + "'.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb && mb.awoken)
                    {
                        if (mb.isActiveAndEnabled) Call(mb, "OnDisable");
                        Call(mb, "OnDestroy");
                    }
                    Gone(c);
                    c.gameObject?.components.Remove(c);
                    break;
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so.destroyed = true;
                    assets.Remove(so);
                    break;
                default:
                    o.destroyed = true;
                    break;
            }
        }

        static void Gone(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour m) { StopCoroutines(x => x.owner == m); invokes.RemoveAll(t => t.owner == m); }
        }

        // ---------------- coroutines ----------------
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method = null)
        {
            if (routine == null) return null;
            if (owner.destroyed || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, root = routine, method = method };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        internal static void StopCoroutines(Predicate<Coroutine> which)
        {
            foreach (Coroutine c in coroutines.Where(x => which(x)).ToList()) Finish(c);
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            coroutines.Remove(c);
            while (c.stack.Count > 0)
                try { (c.stack.Pop() as IDisposable)?.Dispose(); } catch (Exception ex) { Debug.LogException(ex); }
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); Finish(c); return; }
                if (c.done) return;     // the step stopped its own coroutine (its owner was hidden or destroyed)
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.done = true; coroutines.Remove(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is IEnumerator e && !(y is CustomYieldInstruction)) { c.stack.Push(e); continue; }
                c.wait = y;
                c.frame = Time.frameCount;
                if (y is WaitForSeconds w) c.resumeAt = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c, Phase p)
        {
            switch (c.wait)
            {
                case WaitForEndOfFrame _: return p == Phase.EndOfFrame;
                case WaitForFixedUpdate _: return p == Phase.Fixed && Time.frameCount > c.frame;
                case AsyncOperation op when p == Phase.Early: return Time.frameCount > c.frame && op.isDone;
            }
            if (p != Phase.Update || Time.frameCount <= c.frame) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time + 1e-5f >= c.resumeAt;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case Coroutine other: return other.done;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        static void Resume(Phase p)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                bool ready;
                try { ready = Ready(c, p); } catch (Exception ex) { Debug.LogException(ex); Finish(c); continue; }
                if (ready) Advance(c);
            }
        }

        // ---------------- Instantiate ----------------
        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation = default)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, map, 0);
                copy.name = so.name + "(Clone)";
                assets.Add(copy);
                Call(copy, "Awake"); Call(copy, "OnEnable");
                return copy;
            }
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { Object raw = original.Copy(); raw.name = original.name + "(Clone)"; return raw; }
            GameObject root = CloneTree(src, map);
            root.activeSelfValue = false;
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) { CopyFields(from, pair.Value, map, 0); CreateSerializableFields(pair.Value); }
            root.name = src.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (position.HasValue) { root.transform.position = position.Value; root.transform.rotation = rotation; }
            if (src.activeSelfValue) root.SetActive(true);
            return map[original];
        }

        static GameObject CloneTree(GameObject s, Dictionary<Object, Object> map)
        {
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer, isPlaceholder = s.isPlaceholder };
            g.activeSelfValue = s.activeSelfValue;
            map[s] = g;
            map[s.transform] = g.transform;
            g.transform.CopyFrom(s.transform);
            foreach (Component c in s.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.attach(g);
                g.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in s.transform.children)
                CloneTree(child.gameObject, map).transform.SetParentRaw(g.transform);
            return g;
        }

        /// <summary>A type of the stand-in assembly (in a one-assembly build: of the UnityEngine/TMPro namespaces).</summary>
        static bool StandIn(Type t) => t.Assembly == typeof(Engine).Assembly
            && (t.Assembly.GetName().Name == "Stubs" || (t.Namespace ?? "").StartsWith("UnityEngine") || (t.Namespace ?? "").StartsWith("TMPro"));

        static readonly Type[] engineBases = { typeof(Object), typeof(Component), typeof(MonoBehaviour), typeof(ScriptableObject) };

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                if (engineBases.Contains(t)) continue;
                bool stub = StandIn(t);    // stand-ins of native components keep all their state
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!stub && !((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false))) continue;
                    if (!stub && typeof(IDictionary).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, depth));
                }
            }
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string _: return v;
                case UnityEventBase _: return Activator.CreateInstance(v.GetType());
                case Array a:
                    Array na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth), i);
                    return na;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object x in (IList)v) nl.Add(CopyValue(x, map, depth));
                return nl;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && depth < 8 && !(v is IEnumerable) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                object n = Activator.CreateInstance(t);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
