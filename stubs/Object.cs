// Stand-in for the engine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject): fake null, components, activation and the messages it sends.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            // Any two destroyed objects compare equal here, even distinct ones, while the engine
            // treats them as equal only when they are the same reference.
            if (aNull || bNull) return aNull == bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return o != null; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj)
        {
            if (obj != null) Engine.pendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) Engine.DestroyNow(obj);
        }

        public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, false, default, default); }
        public static Object Instantiate(Object original, Transform parent) { return Cloner.Instantiate(original, parent, false, default, default); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<object>();
            foreach (var go in Engine.gameObjects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) found.Add(go);
                foreach (var c in go.components)
                    if (type.IsInstanceOfType(c) && !c.destroyed) found.Add(c);
            }
            var result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
            return (Object[])result;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType(typeof(T));
            return all.Length > 0 ? (T)all[0] : null;
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] Transform _transform;
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] public int layer;
        /// <summary>
        /// Any string is accepted as a tag here, also through Component.tag, while the engine
        /// throws for a tag not defined in the project.
        /// </summary>
        [NonSerialized] public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _transform = Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
            _transform._go = this;
            this.components.Add(_transform);
            Engine.gameObjects.Add(this);
            foreach (var t in components)
                if (t != typeof(RectTransform) && t != typeof(Transform)) AddComponent(t);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!_activeSelf || destroyed) return false;
                var p = _transform.parent;
                return (object)p == null || p._go.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            Engine.ActiveChanged(this, was);
        }


        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            Cloner.FillDefaults(c, 0);
            components.Add(c);
            Engine.Register(c);
            if (activeInHierarchy) Engine.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }

        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.destroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (c is T && !c.destroyed) found.Add((T)(object)c);
            foreach (var child in go.transform.children.ToArray()) Collect(child._go, found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; (object)t != null; t = t.parent)
            {
                // Inactive objects are searched too here, while the engine's GetComponentInParent
                // returns only components on active objects.
                var c = t._go.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default(T);
        }

        public void SendMessage(string methodName, object value = null)
        {
            // A message no method takes is dropped silently, while the engine's default
            // RequireReceiver option logs an error.
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Messages.Send(mb, methodName, value);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _go;

        public GameObject gameObject { get { return _go; } }
        public Transform transform { get { return _go.transform; } }
        public override string name { get { return _go.name; } set { _go.name = value; } }
        public string tag { get { return _go.tag; } set { _go.tag = value; } }

        public T GetComponent<T>() { return _go.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _go.GetComponent(type); }
        public Component GetComponent(string type) { return _go.GetComponent(type); }
        public T[] GetComponents<T>() { return _go.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return _go.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _go.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _go.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null) { _go.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        [NonSerialized] internal bool awoken;
        [NonSerialized] internal bool enableCalled;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (!awoken || !_go.activeInHierarchy) return;
                if (value && !enableCalled) { enableCalled = true; Messages.Send(this, "OnEnable"); Enabled(); }
                else if (!value && enableCalled) { enableCalled = false; Messages.Send(this, "OnDisable"); }
            }
        }

        // The stand-in's own components start playing here (particles, audio on awake).
        internal virtual void Enabled() { }

        public bool isActiveAndEnabled { get { return _enabled && !destroyed && _go.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool started;
        [NonSerialized] internal Dictionary<string, Action> calls;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // Starts even on an inactive object, while the engine refuses and logs an error when
            // the game object is inactive.
            var co = new Coroutine(this, routine);
            Engine.coroutines.Add(co);
            co.Step();
            return co;
        }

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var so = (T)Activator.CreateInstance(typeof(T), true);
            // No Awake or OnEnable is sent here, while the engine calls both on a newly created
            // instance.
            Cloner.FillDefaults(so, 0);
            return so;
        }
    }

    interface ITicking
    {
        void Tick();
    }

    // Finds a message by name at any access level, the most derived declaration first.
    static class Messages
    {
        static readonly Dictionary<(Type, string), System.Reflection.MethodInfo> cache = new Dictionary<(Type, string), System.Reflection.MethodInfo>();

        internal static System.Reflection.MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out var mi)) return mi;
            const System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public
                | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && mi == null; t = t.BaseType)
                mi = t.GetMethods(flags).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
            cache[(type, name)] = mi;
            return mi;
        }

        internal static void Send(Behaviour target, string name, object arg = null)
        {
            var mi = Find(target.GetType(), name);
            if (mi == null) return;
            var ps = mi.GetParameters();
            if (ps.Length == 1 && arg != null && !ps[0].ParameterType.IsInstanceOfType(arg)) return;
            try
            {
                mi.Invoke(target, ps.Length == 0 ? null : new[] { arg });
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // Update, FixedUpdate and LateUpdate go through a bound delegate, made once per object.
        internal static void Call(MonoBehaviour target, string name)
        {
            if (target.calls == null) target.calls = new Dictionary<string, Action>();
            if (!target.calls.TryGetValue(name, out var call))
            {
                var mi = Find(target.GetType(), name);
                call = mi == null || mi.GetParameters().Length != 0 ? null : (Action)mi.CreateDelegate(typeof(Action), target);
                target.calls[name] = call;
            }
            if (call == null) return;
            try { call(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
