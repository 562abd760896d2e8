// Stand-in for UnityEngine (Unity 3.5/4.0): Host, the player loop of the stand-in (not a Unity API); see README.md.
//
// Public members (for the start and the tests):
//   Host.levels[index] = (name, build)   the level table: build creates the level's GameObjects and components and sets
//                                        their fields; Awake/OnEnable of what it creates run after it returns, in order.
//   Host.prefabs[path] = obj             the table Resources.Load reads.
//   Host.NewAsset(name)                  a new asset (prefab) GameObject: not in the scene, gets no messages, is not
//                                        found by Find, survives LoadLevel; its children and components are assets too.
//   Host.Run(keyScript, dataDir, level)  loads PlayerPrefs from dataDir, loads the level, runs frames until the key script
//                                        ("-" = standard input) has ended and 40 more frames ran, or Application.Quit;
//                                        then saves PlayerPrefs and returns 0.
// A frame: the virtual clock advances; the key script's next instruction; Start of new behaviours; FixedUpdate; the
// rigidbodies' step; Update;
// coroutines; LateUpdate; the OnGUI passes (key events, Layout, Repaint) on the text screen;
// WaitForEndOfFrame coroutines; deferred Destroys; pending level loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static partial class Host
    {
        public static readonly Dictionary<int, (string name, Action build)> levels = new Dictionary<int, (string name, Action build)>();
        public static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();

        internal static readonly List<Object> all = new List<Object>();              // every Object, in creation order
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        internal static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static readonly List<(int index, bool additive, AsyncOperation op)> loads = new List<(int, bool, AsyncOperation)>();
        static bool building;
        internal static bool quit;

        public static GameObject NewAsset(string name) => new GameObject(name) { asset = true };

        public static int Run(string keyScript, string dataDir, int firstLevel)
        {
            PlayerPrefs.Load(dataDir);
            Input.Open(keyScript);
            Application.LoadLevel(firstLevel);
            ProcessLoads();
            for (int after = 0; !quit && after < 40; ) { Frame(); if (Input.ended) after++; }
            foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && Live(mb.gameObject)) Send(mb, "OnApplicationQuit", null, false);
            PlayerPrefs.Save();
            return 0;
        }

        internal static void Frame()
        {
            Time.Advance();
            Input.NextFrame();
            for (int i = 0; i < pendingStart.Count; i++)
            {
                var mb = pendingStart[i];
                if (mb.started || !mb.onEnabled || mb.destroyed) continue;
                mb.started = true;
                Send(mb, "Start", null, false);
            }
            pendingStart.Clear();
            // Unity runs FixedUpdate and the physics step zero or more times a frame at a fixed
            // timestep. Here each runs exactly once a frame, with the frame's deltaTime.
            Each("FixedUpdate");
            Physics.Simulate(Time.deltaTime);
            Each("Update");
            Resume(false);
            Each("LateUpdate");
            TextScreen.BeginFrame();
            var events = new List<Event>();
            // The key script gives at most one key-up and one key-down event a frame, up first.
            // Unity also sends a Layout event ahead of each other event, but here only the Repaint
            // pass is preceded by Layout.
            if (Input.up != KeyCode.None) events.Add(KeyEvent(Input.up, false));
            if (Input.down != KeyCode.None) events.Add(KeyEvent(Input.down, true));
            foreach (char ch in Input.inputString) events.Add(new Event { type = EventType.KeyDown, character = ch });
            events.Add(new Event { type = EventType.Layout });
            events.Add(new Event { type = EventType.Repaint });
            var mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); // GUI points go down from the top
            foreach (var e in events) { e.mousePosition = mouse; Event.current = e; TextScreen.BeginPass(); Each("OnGUI"); }
            TextScreen.EndFrame();
            Resume(true);
            for (int i = 0; i < destroyQueue.Count; i++)
                if (destroyQueue[i].at <= Time.now + 1e-6) { DestroyNow(destroyQueue[i].obj); destroyQueue.RemoveAt(i--); }
            ProcessLoads();
            all.RemoveAll(o => o.destroyed);
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(o => o.destroyed);
            routines.RemoveAll(c => c.done);
        }

        // a key of the script; a mouse button (Mouse0..Mouse6) is a click where the mouse is
        static Event KeyEvent(KeyCode k, bool down) => k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6
            ? new Event { type = down ? EventType.MouseDown : EventType.MouseUp, button = k - KeyCode.Mouse0, clickCount = 1 }
            : new Event { type = down ? EventType.KeyDown : EventType.KeyUp, keyCode = k };

        static void Each(string message)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (mb.started && mb.onEnabled && !mb.destroyed) Send(mb, message, null, false);
            }
        }

        // Levels: loaded at the end of the frame they are asked for.
        internal static void QueueLoad(int index, bool additive, AsyncOperation op) => loads.Add((index, additive, op));

        static void ProcessLoads()
        {
            while (loads.Count > 0)
            {
                var (index, additive, op) = loads[0];
                loads.RemoveAt(0);
                if (!levels.TryGetValue(index, out var level))
                    Debug.LogError("Level '" + index + "' couldn't be loaded because it has not been added to the build settings.");
                else
                {
                    if (!additive)
                    {
                        foreach (var go in objects.ToArray())
                            if (!go.destroyed && go.transform.parent is null && !go.asset && !go.keep && (go.hideFlags & HideFlags.DontSave) == 0) DestroyNow(go);
                        Application.loadedLevel = index;
                        Application.loadedLevelName = level.name;
                        Time.levelStart = Time.now;
                    }
                    building = true;
                    try { level.build(); } catch (Exception e) { Debug.Exception(e); }
                    building = false;
                    foreach (var mb in behaviours.ToArray()) if (!mb.awoken) Activate(mb);
                    if (!additive)
                        foreach (var mb in behaviours.ToArray()) if (mb.awoken && !mb.destroyed && Live(mb.gameObject)) Send(mb, "OnLevelWasLoaded", index, true);
                }
                if (op != null) op.isDone = true;
            }
        }

        // Messages, found by name through reflection (public or not, anywhere in the class hierarchy), cached per type.
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        internal static MethodInfo Method(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var found)) return found;
            MethodInfo none = null, one = null;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == 0 && none == null) none = m;
                    if (n == 1 && one == null) one = m;
                }
            return methods[(type, name, withArg)] = withArg && one != null ? one : none;
        }

        // Calls the message on the behaviour if it has it (an IEnumerator result runs as a coroutine); logs what it throws.
        internal static bool Send(MonoBehaviour mb, string name, object arg, bool withArg)
        {
            var m = Method(mb.GetType(), name, withArg);
            if (m == null) return false;
            try
            {
                var r = m.Invoke(mb, m.GetParameters().Length == 1 ? new[] { arg } : null);
                if (r is IEnumerator e) StartRoutine(mb, e, null);
            }
            catch (TargetInvocationException e) { Debug.Exception(e.InnerException); }
            catch (ArgumentException e) { Debug.Exception(e); }
            return true;
        }

        internal static bool Message(GameObject go, string name, object arg)
        {
            bool got = false;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) got |= Send(mb, name, arg, true);
            return got;
        }

        // Activation: Awake once, OnEnable/OnDisable as a behaviour comes to life or leaves it.
        internal static bool Live(GameObject go) => go is not null && !go.destroyed && go.inScene && go.activeInHierarchy;

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.destroyed || !Live(mb.gameObject)) return;
            if (!mb.awoken)
            {
                if (building) return;
                mb.awoken = true;
                Send(mb, "Awake", null, false);
                if (mb.destroyed || !Live(mb.gameObject)) return;
            }
            if (mb._enabled && !mb.onEnabled)
            {
                mb.onEnabled = true;
                if (!mb.started) pendingStart.Add(mb);
                Send(mb, "OnEnable", null, false);
            }
        }

        static void Deactivate(MonoBehaviour mb)
        {
            if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable", null, false); }
            StopRoutines(mb, null);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb._enabled) { if (mb.awoken) Activate(mb); }
            else if (mb.onEnabled) { mb.onEnabled = false; Send(mb, "OnDisable", null, false); }
        }

        static void Subtree(GameObject go, List<GameObject> to)
        {
            to.Add(go);
            foreach (var t in go.transform.children) Subtree(t.gameObject, to);
        }

        // Runs a change (SetActive, a new parent) and sends the activation messages it causes.
        internal static void Reactivate(GameObject go, Action change)
        {
            var list = new List<GameObject>();
            Subtree(go, list);
            var was = list.ConvertAll(Live);
            change();
            for (int i = 0; i < list.Count; i++)
            {
                bool now = Live(list[i]);
                if (now == was[i]) continue;
                foreach (var c in list[i].components.ToArray())
                    if (c is MonoBehaviour mb) { if (now) Activate(mb); else Deactivate(mb); }
            }
        }

        // Destroy: OnDisable, OnDestroy, children too; then the object counts as null.
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed || o.dying) return;
            if (o is Transform) { Debug.LogError("Can't destroy Transform component of '" + o.name + "'."); return; }
            if (o is GameObject go)
            {
                var list = new List<GameObject>();
                Subtree(go, list);
                foreach (var g in list) g.dying = true;
                foreach (var g in list) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb) Deactivate(mb);
                foreach (var g in list) foreach (var c in g.components.ToArray()) if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy", null, false);
                go.transform._parent?.children.Remove(go.transform);
                foreach (var g in list) { g.destroyed = true; foreach (var c in g.components) c.destroyed = true; }
                return;
            }
            if (o is Component comp)
            {
                comp.dying = true;
                if (comp is MonoBehaviour mb) { Deactivate(mb); if (mb.awoken) Send(mb, "OnDestroy", null, false); }
                comp.gameObject?.components.Remove(comp);
            }
            o.destroyed = true;
        }

        internal static Object[] Typed(Type type, List<Object> list)
        {
            var a = (Object[])Array.CreateInstance(type, list.Count);
            list.CopyTo(a);
            return a;
        }

        // Instantiate: a new object of each component type, the serialized fields copied (references inside the hierarchy
        // remapped to the clones), then Awake/OnEnable on the clones.
        internal static Object Clone(Object original, bool posed, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (!(original is GameObject) && !(original is Component))
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, original.GetType(), map);
                copy._name = original.name + "(Clone)";
                return copy;
            }
            var src = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<(GameObject, GameObject)>();
            CreateTree(src, null, map, pairs);
            foreach (var (s, d) in pairs)
            {
                d.layer = s.layer; d.tag = s.tag; d._active = s._active; d.hideFlags = s.hideFlags;
                d.transform.lp = s.transform.lp; d.transform.lr = s.transform.lr; d.transform.ls = s.transform.ls;
                for (int i = 1; i < s.components.Count; i++)
                {
                    Component sc = s.components[i], dc = (Component)map[sc];
                    if (sc is Behaviour sb) ((Behaviour)dc)._enabled = sb._enabled;
                    CopyFields(sc, dc, sc.GetType(), map);
                }
            }
            var root = pairs[0].Item2;
            root._name = src._name + "(Clone)";
            root.transform.lp = posed ? position : src.transform.position;
            root.transform.lr = posed ? rotation : src.transform.rotation;
            foreach (var (_, d) in pairs)
                foreach (var c in d.components.ToArray()) if (c is MonoBehaviour mb) Activate(mb);
            return (Object)map[original];
        }

        static void CreateTree(GameObject s, GameObject parent, Dictionary<object, object> map, List<(GameObject, GameObject)> pairs)
        {
            var d = new GameObject(s._name);
            map[s] = d;
            map[s.transform] = d.transform;
            pairs.Add((s, d));
            if (parent != null) { d.transform._parent = parent.transform; parent.transform.children.Add(d.transform); }
            for (int i = 1; i < s.components.Count; i++)
            {
                var c = (Component)New(s.components[i].GetType());
                map[s.components[i]] = c;
                d.Attach(c);
            }
            foreach (var t in s.transform.children) CreateTree(t.gameObject, d, map, pairs);
        }

        static object New(Type t)
        {
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            var o = RuntimeHelpers.GetUninitializedObject(t);
            (o as Object)?.Register();
            return o;
        }

        static bool Core(Type t) => t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object) || t == typeof(object) || t == null;

        // What Unity serializes: public or [SerializeField] fields, not [NonSerialized] nor readonly, of a serializable type;
        // in the engine's own types (namespace UnityEngine) also the fields behind auto-properties.
        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (var t = type; !Core(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && Serialized(f.FieldType) && ((t.Namespace == "UnityEngine" && f.Name.StartsWith("<")) ||
                        (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))))
                        f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        static bool Serialized(Type t)
        {
            if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
            // A list of lists or of arrays passes this check and is copied. Unity does not
            // serialize nested collections.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
            return t.Namespace == "UnityEngine" || (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.Assembly != typeof(object).Assembly);
        }

        /// <summary>
        /// Unity serializes plain classes inline, so shared references become separate copies and
        /// null fields become new instances. Here the map keeps shared references shared within one
        /// Clone, and nulls stay null.
        /// </summary>
        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType || v is Delegate) return v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Object) return v;
            var t = v.GetType();
            object r;
            if (v is Array a)
            {
                var n = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = n;
                for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                map[v] = n;
                foreach (var e in l) n.Add(Copy(e, map));
                return n;
            }
            if (!Serialized(t)) return v;
            map[v] = r = New(t);
            CopyFields(v, r, t, map);
            return r;
        }
    }
}
