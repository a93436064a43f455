// Stand-in for the Unity 4 engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour), written for this project from the calls its scripts make; not Unity's code.
// Unity's rules that the scripts rely on are kept: a destroyed object equals null, Destroy takes
// effect at the end of the frame, Instantiate deep-copies a tree and points its inner references at
// the copies, and the life-cycle messages are found by name, private ones included.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string _name = "";
        internal bool destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags;

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public override bool Equals(object o)
        {
            if (o == null) return IsNull(this);
            return ReferenceEquals(this, o);
        }

        public override int GetHashCode() { return id; }

        public static Object Instantiate(Object original)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Instantiate(original, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            return Cloner.Instantiate(original, position, rotation);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity keeps only a root object, or a component on one, and warns otherwise; here the
            // root above whatever object is given is marked, so its whole tree is kept.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            var result = new List<Object>();
            foreach (var go in Scene.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) { result.Add(go); continue; }
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c)) result.Add(c);
            }
            return result.ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }
    }

    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSave = 4, NotEditable = 8, HideAndDontSave = 13 }

    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    /// <summary>The root objects of the loaded scene.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        /// <summary>While a prefab file is read, new objects are assets: outside the scene, no life cycle.</summary>
        internal static bool loadingAsset;

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (var r in roots.ToArray())
                foreach (var go in r.Tree()) yield return go;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform _transform;
        bool _activeSelf = true;
        internal bool isAsset;
        internal bool keepOnLoad;
        public int layer;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Scene.loadingAsset;
            _transform = new Transform();
            _transform._go = this;
            this.components.Add(_transform);
            if (!isAsset) Scene.roots.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any string is taken as a tag here, unlike Unity, which throws when the tag is not
        /// defined in the project.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !_activeSelf) return false;
                var p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        [Obsolete("GameObject.active is obsolete. Use GameObject.SetActive(), GameObject.activeSelf or GameObject.activeInHierarchy.")]
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public bool CompareTag(string tag) { return _tag == tag; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was && !now) LifeCycle.Deactivate(this);
            else if (!was && now) LifeCycle.Activate(this);
        }

        internal void SetActiveQuietly(bool value) { _activeSelf = value; }

        internal IEnumerable<GameObject> Tree()
        {
            yield return this;
            foreach (var child in _transform.children.ToArray())
                foreach (var go in child.gameObject.Tree()) yield return go;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Serialization.FillDefaults(c);
            if (activeInHierarchy) LifeCycle.Activate(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c._go = this;
            components.Add(c);
            var mb = c as MonoBehaviour;
            if (mb != null && !isAsset) PlayerLoop.behaviours.Add(mb);
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component[] GetComponents(Type type)
        {
            return components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();
        }

        bool ActiveForSearch(GameObject from)
        {
            // Searches skip inactive objects, as Unity does; a prefab asset counts its own flags.
            if (!isAsset) return activeInHierarchy;
            for (var t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject._activeSelf) return false;
                if (t.gameObject == from) break;
            }
            return true;
        }

        public Component GetComponentInChildren(Type type)
        {
            foreach (var go in Tree())
            {
                if (!go.ActiveForSearch(this)) continue;
                var c = go.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var result = new List<Component>();
            foreach (var go in Tree())
                if (includeInactive || go.ActiveForSearch(this)) result.AddRange(go.GetComponents(type));
            return result.ToArray();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var parts = name.Trim('/').Split('/');
                foreach (var r in Scene.roots.ToArray())
                {
                    if (r.name != parts[0] || !r.activeInHierarchy) continue;
                    var t = parts.Length == 1 ? r.transform : r.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            return Scene.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            // No active check is made here, so an inactive object still receives the message,
            // unlike Unity, which sends no messages to inactive objects.
            foreach (var c in components.ToArray())
            {
                var mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                received |= LifeCycle.CallWithOptionalArg(mb, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject _go;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go == null ? null : _go._transform; } }
        public override string name { get { return _go == null ? base.name : _go.name; } set { if (_go != null) _go.name = value; else base.name = value; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }
        public bool CompareTag(string tag) { return _go.CompareTag(tag); }

        public Component GetComponent(Type type) { return _go.GetComponent(type); }
        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return _go.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }

        public Renderer renderer { get { return _go.renderer; } }
        public Collider collider { get { return _go.collider; } }
        public Camera camera { get { return _go.camera; } }
        public Animation animation { get { return _go.animation; } }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                var mb = this as MonoBehaviour;
                if (mb != null && mb.awoken && _go != null && _go.activeInHierarchy)
                {
                    if (value) LifeCycle.Enable(mb);
                    else LifeCycle.Disable(mb);
                }
            }
        }

        internal void SetEnabledQuietly(bool value) { _enabled = value; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;

        public Coroutine StartCoroutine(IEnumerator routine) { return Coroutine.Start(this, routine, null); }

        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var m = LifeCycle.FindMethod(GetType(), methodName);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            var routine = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null);
            return Coroutine.Start(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Coroutine.Stop(this, c => c.methodName == methodName); }
        public void StopAllCoroutines() { Coroutine.Stop(this, c => true); }
    }

    /// <summary>The life-cycle messages, found by name as Unity finds them.</summary>
    internal static class LifeCycle
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (cache.TryGetValue((type, name), out m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= 1 && !x.IsGenericMethod)
                    .OrderBy(x => x.GetParameters().Length).FirstOrDefault();
                if (m != null) break;
            }
            cache[(type, name)] = m;
            return m;
        }

        internal static bool Has(MonoBehaviour mb, string name) { return FindMethod(mb.GetType(), name) != null; }

        /// <summary>Calls a message method; an exception is logged and the game goes on, as in Unity.</summary>
        internal static bool Call(MonoBehaviour mb, string name, params object[] args)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            var ps = m.GetParameters();
            Invoke(mb, m, ps.Length == 0 ? null : new[] { args.Length > 0 ? args[0] : (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) });
            return true;
        }

        internal static bool CallWithOptionalArg(MonoBehaviour mb, string name, object value)
        {
            var m = FindMethod(mb.GetType(), name);
            if (m == null) return false;
            Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { value });
            return true;
        }

        internal static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(mb, args);
            }
            catch (TargetInvocationException e)
            {
                PlayerLoop.ReportException(e.InnerException);
                return null;
            }
        }

        internal static void Activate(GameObject root)
        {
            foreach (var go in ActiveTree(root))
                foreach (var c in go.components.ToArray())
                    if (go.activeInHierarchy && !c.destroyed) Activate(c);
        }

        static IEnumerable<GameObject> ActiveTree(GameObject go)
        {
            yield return go;
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (var g in ActiveTree(child.gameObject)) yield return g;
        }

        internal static void Activate(Component c)
        {
            var mb = c as MonoBehaviour;
            if (mb == null)
            {
                var ps = c as ParticleSystem;
                if (ps != null && ps.playOnAwake) ps.Play(false);
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                Call(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        internal static void Enable(MonoBehaviour mb)
        {
            if (mb.onEnableCalled) return;
            mb.onEnableCalled = true;
            Call(mb, "OnEnable");
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        internal static void Deactivate(GameObject root)
        {
            foreach (var go in root.Tree())
                foreach (var c in go.components.ToArray())
                {
                    var mb = c as MonoBehaviour;
                    if (mb == null) continue;
                    Coroutine.Stop(mb, x => true);
                    Disable(mb);
                }
        }
    }
}
