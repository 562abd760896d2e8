// Stand-in for UnityEngine (Unity 3.5/4.0): Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject, TextAsset; see README.md.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's Object, GameObject and component classes over shared lists kept in Host.
    /// Every Object registers there when created, and a destroyed one compares equal to null.
    /// Lookups scan each GameObject's component list and then recurse through its transform's
    /// children. Activation, messages and coroutines are handed on to Host.
    /// </summary>
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public class Object
    {
        static int nextId;
        internal int id;
        internal bool destroyed, dying;
        internal string _name = "";
        public HideFlags hideFlags;

        public Object() { Register(); }
        internal void Register() { id = ++nextId; Host.all.Add(this); }

        public string name
        {
            get { return this is Component c && c.gameObject is not null ? c.gameObject._name : _name; }
            set { if (this is Component c && c.gameObject is not null) c.gameObject._name = value; else _name = value; }
        }
        public int GetInstanceID() => id;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => this == o as Object;
        public override int GetHashCode() => base.GetHashCode();

        // Unity's "destroyed equals null".
        public static bool operator ==(Object x, Object y)
        {
            bool xn = x is null, yn = y is null;
            if (xn && yn) return true;
            if (yn) return x.destroyed;
            if (xn) return y.destroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object o) => o != null;

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (obj != null) Host.destroyQueue.Add((obj, Time.now + t)); }
        public static void DestroyImmediate(Object obj) { if (obj != null) Host.DestroyNow(obj); }
        public static Object Instantiate(Object original) => Host.Clone(original, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Host.Clone(original, true, position, rotation);
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        // Live scene objects of the type (GameObjects and components on active objects; other Objects as loaded).
        public static Object[] FindObjectsOfType(Type type)
        {
            var r = new List<Object>();
            foreach (var go in Host.objects)
            {
                if (go.destroyed || !go.activeInHierarchy || !go.inScene) continue;
                if (type.IsInstanceOfType(go)) r.Add(go);
                foreach (var c in go.components) if (type.IsInstanceOfType(c)) r.Add(c);
            }
            if (!typeof(Component).IsAssignableFrom(type))
                foreach (var o in Host.all) if (!o.destroyed && !(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o)) r.Add(o);
            return Host.Typed(type, r);
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool asset, keep, _active = true;
        readonly Transform _transform;
        /// <summary>
        /// Any int is kept as the layer here, while Unity reports an error for layers outside 0 to
        /// 31.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, also through Component.tag, unlike Unity, which
        /// throws when the tag is not defined in the project.
        /// </summary>
        public string tag = "Untagged";

        public GameObject(string name)
        {
            _name = name;
            Host.objects.Add(this);
            _transform = new Transform();
            Attach(_transform);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour mb) Host.behaviours.Add(mb);
        }

        public Transform transform => _transform;
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (_transform.parent is null || _transform.parent.gameObject.activeInHierarchy);
        internal bool inScene => !_transform.root.gameObject.asset;
        public void SetActive(bool value) { if (_active != value) Host.Reactivate(this, () => _active = value); }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (c is MonoBehaviour mb) Host.Activate(mb);
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in components) if (c.GetType().Name == type) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : Component
        {
            var r = new List<T>();
            foreach (var c in components) if (c is T t) r.Add(t);
            return r.ToArray();
        }
        public Component GetComponentInChildren(Type type)
        {
            var r = new List<Component>();
            Collect(type, false, r, true);
            return r.Count > 0 ? r[0] : null;
        }
        public T GetComponentInChildren<T>() where T : Component => (T)GetComponentInChildren(typeof(T));
        public Component[] GetComponentsInChildren(Type type) => GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var r = new List<Component>();
            Collect(type, includeInactive, r, false);
            return r.ToArray();
        }
        public T[] GetComponentsInChildren<T>() where T : Component => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
        {
            var r = new List<Component>();
            Collect(typeof(T), includeInactive, r, false);
            return r.ConvertAll(c => (T)c).ToArray();
        }
        // Depth first from this object; inactive objects (and their children) only when asked.
        void Collect(Type type, bool inactive, List<Component> to, bool first)
        {
            if (!inactive && !activeInHierarchy) return;
            Walk(this, type, inactive, to, first);
        }
        static bool Walk(GameObject g, Type type, bool inactive, List<Component> to, bool first)
        {
            foreach (var c in g.components)
                if (type.IsInstanceOfType(c)) { to.Add(c); if (first) return true; }
            foreach (var t in g._transform.children)
                if ((inactive || t.gameObject._active) && Walk(t.gameObject, type, inactive, to, first)) return true;
            return false;
        }

        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = activeInHierarchy && Host.Message(this, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
        /// <summary>
        /// Only this three-argument form exists here; Unity also has overloads taking just the
        /// method name, or the name and a value.
        /// </summary>
        public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
        {
            bool got = false;
            if (activeInHierarchy) foreach (var t in _transform.GetComponentsInChildren<Transform>()) got |= Host.Message(t.gameObject, methodName, value);
            if (!got && options == SendMessageOptions.RequireReceiver) Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
        }

        // Active scene object by name, or by path ("A/B", "/Root/Child").
        public static GameObject Find(string name)
        {
            bool rooted = name.StartsWith("/");
            string[] parts = (rooted ? name.Substring(1) : name).Split(new[] { '/' }, 2);
            foreach (var go in Host.objects)
            {
                if (go.destroyed || go._name != parts[0] || !go.inScene || (rooted && go._transform.parent is not null)) continue;
                var t = parts.Length > 1 ? go._transform.Find(parts[1]) : go._transform;
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var r = new List<GameObject>();
            foreach (var go in Host.objects) if (!go.destroyed && go.tag == tag && go.inScene && go.activeInHierarchy) r.Add(go);
            return r.ToArray();
        }

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();
        public Light light => GetComponent<Light>();
        public Camera camera => GetComponent<Camera>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Collider collider => GetComponent<Collider>();
        public NetworkView networkView => GetComponent<NetworkView>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() where T : Component => gameObject.GetComponents<T>();
        public Component GetComponentInChildren(Type type) => gameObject.GetComponentInChildren(type);
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
        public Component[] GetComponentsInChildren(Type type) => gameObject.GetComponentsInChildren(type, false);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => gameObject.GetComponentsInChildren(type, includeInactive);
        public T[] GetComponentsInChildren<T>() where T : Component => gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component => gameObject.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => gameObject.SendMessage(methodName, value);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => gameObject.SendMessage(methodName, value, options);
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => gameObject.BroadcastMessage(methodName, parameter, options);

        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Renderer renderer => GetComponent<Renderer>();
        public Animation animation => GetComponent<Animation>();
        public ParticleEmitter particleEmitter => GetComponent<ParticleEmitter>();
        public Light light => GetComponent<Light>();
        public Camera camera => GetComponent<Camera>();
        public AudioSource audio => GetComponent<AudioSource>();
        public Collider collider => GetComponent<Collider>();
        public NetworkView networkView => GetComponent<NetworkView>();
        public GUITexture guiTexture => GetComponent<GUITexture>();
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        public bool enabled
        {
            get { return _enabled; }
            set { if (_enabled != value) { _enabled = value; if (this is MonoBehaviour mb) Host.EnabledChanged(mb); } }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, onEnabled, started;

        public Coroutine StartCoroutine(IEnumerator routine) => Host.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine_Auto(IEnumerator routine) => Host.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Host.Method(GetType(), methodName, value != null);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            return Host.StartRoutine(this, m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator, methodName);
        }
        public void StopCoroutine(string methodName) => Host.StopRoutines(this, methodName);
    }

    public class ScriptableObject : Object { }

    public class TextAsset : Object
    {
        [SerializeField] string _text;
        /// <summary>
        /// Unity's TextAsset of this era has no public constructor taking text; here the text is
        /// set directly through one.
        /// </summary>
        public TextAsset(string text) { _text = text; }
        public string text => _text;
    }
}
