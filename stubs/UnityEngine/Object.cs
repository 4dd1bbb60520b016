// Stand-in for the Unity engine's object model (not served by any registry here): Object with the
// destroyed-equals-null rule, Instantiate copying a hierarchy with its references remapped, deferred
// Destroy, GameObject activation and the MonoBehaviour lifecycle.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName;
        public virtual string name { get { return objectName; } set { objectName = value; } }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return o != null; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj)
        {
            if (obj != null && !FrameLoop.toDestroy.Contains(obj)) FrameLoop.toDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj == null) return;
            // Destroying a Transform removes it like any other component here; Unity refuses to
            // destroy a Transform and logs an error instead.
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = (original as GameObject) ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A non-scene object is a shallow memberwise copy whose reference fields still
                // point at the original's objects, while Unity makes an independent copy of the
                // asset.
                var asset = (Object)original.MemberwiseClone();
                asset.name = original.name + "(Clone)";
                return (T)asset;
            }
            var map = new Dictionary<object, object>();
            var copy = source.CopyTree(map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) Serialization.CopyFields(from, pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, worldPositionStays);
            copy.SetActive(source.activeSelf);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        /// <summary>Stand-in only: raised when this object is destroyed.</summary>
        public event Action Destroyed;

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here; Unity gives a new GameObject a plain
            // Transform unless RectTransform is among the requested types.
            transform = new RectTransform { gameObject = this };
            this.components.Add(transform);
            roots.Add(this);
            foreach (var type in components) AddComponent(type);
        }

        /// <summary>Stand-in only: the scene's root objects, as the scene holds them.</summary>
        public static GameObject[] GetRootGameObjects() { return roots.Where(r => r != null).ToArray(); }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            ActivationChanged(was);
        }

        internal void ActivationChanged(bool was)
        {
            bool now = activeInHierarchy;
            if (now == was) return;
            foreach (var b in components.OfType<MonoBehaviour>().ToList())
            {
                if (now) b.Activate();
                else if (b.enabled) { FrameLoop.StopCoroutines(b); FrameLoop.Safe(() => b.Call("OnDisable")); }
            }
            foreach (var child in transform.children.ToList())
                child.gameObject.ActivationChanged(was && child.gameObject.active);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            if (c is MonoBehaviour b)
            {
                FrameLoop.behaviours.Add(b);
                if (activeInHierarchy) b.Activate();
            }
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            // Destroying a lone behaviour calls OnDestroy with no OnDisable first, while Unity
            // calls OnDisable on an enabled, active behaviour before OnDestroy; DestroyTree does
            // call it.
            if (c is MonoBehaviour b) b.Kill();
            components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c)); }
        public T[] GetComponents<T>() { return components.Where(c => !c.destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy)) return;
            found.AddRange(GetComponents<T>());
            foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        internal GameObject CopyTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name);
            copy.active = false;
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.CopyPlacement(transform);
            foreach (var c in components.Where(c => !(c is Transform) && !c.destroyed))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType());
                cc.gameObject = copy;
                copy.components.Add(cc);
                if (cc is MonoBehaviour b) FrameLoop.behaviours.Add(b);
                map[c] = cc;
            }
            foreach (var child in transform.children)
            {
                var childCopy = child.gameObject.CopyTree(map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.active = child.gameObject.active;
                childCopy.transform.CopyPlacement(child);
            }
            return copy;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            bool was = activeInHierarchy;
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var c in components.ToList())
            {
                if (c is MonoBehaviour b)
                {
                    if (was && b.enabled) FrameLoop.Safe(() => b.Call("OnDisable"));
                    b.Kill();
                }
                c.destroyed = true;
            }
            transform.SetParent(null, false);
            roots.Remove(this);
            destroyed = true;
            Destroyed?.Invoke();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Vector3 position
        {
            // World position is the sum of local positions up the chain, ignoring parents' scale
            // and having no rotation; Unity applies each parent's rotation and scale.
            get { return parentTransform is null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform is null ? value : value - parentTransform.position; }
        }

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount => children.Count;
        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            if (ReferenceEquals(parent, parentTransform)) return;
            bool was = gameObject.activeInHierarchy;
            var world = position;
            var old = parentTransform;
            if (old is null) GameObject.roots.Remove(gameObject); else old.children.Remove(this);
            parentTransform = parent;
            if (parent is null) GameObject.roots.Add(gameObject); else parent.children.Add(this);
            if (worldPositionStays) position = world;
            if (!(old is null)) old.ChildrenChanged();
            if (!(parent is null)) parent.ChildrenChanged();
            gameObject.ActivationChanged(was);
        }

        internal void CopyPlacement(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
            if (this is RectTransform r && from is RectTransform f) r.sizeDelta = f.sizeDelta;
        }

        void ChildrenChanged()
        {
            foreach (var b in gameObject.components.OfType<MonoBehaviour>().ToList())
                if (b.isActiveAndEnabled) FrameLoop.Safe(() => b.Call("OnTransformChildrenChanged"));
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 anchoredPosition
        {
            // This is just localPosition's x and y, as anchors and pivot are not modelled; in
            // Unity it is measured from the anchors, so the two can differ.
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
        /// <summary>
        /// The rect is centred as if the pivot were (0.5, 0.5) and sized by sizeDelta; in Unity the
        /// pivot sets the offset and stretched anchors add the parent's size.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;
        public bool isActiveAndEnabled => !destroyed && isEnabled && gameObject.activeInHierarchy;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour b && b.awoken && gameObject.activeInHierarchy)
                {
                    if (value) b.Activate(); else FrameLoop.Safe(() => b.Call("OnDisable"));
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal void Call(string method)
        {
            var key = (GetType(), method);
            if (!methods.TryGetValue(key, out var info))
            {
                for (var t = GetType(); t != null && info == null; t = t.BaseType)
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = info;
            }
            info?.Invoke(this, null);
        }

        internal void Activate()
        {
            if (!awoken)
            {
                awoken = true;
                FrameLoop.Safe(() => Call("Awake"));
            }
            if (!enabled || destroyed || !gameObject.activeInHierarchy) return;
            FrameLoop.Safe(() => Call("OnEnable"));
            if (!started && !FrameLoop.toStart.Contains(this)) FrameLoop.toStart.Add(this);
        }

        internal void Kill()
        {
            FrameLoop.StopCoroutines(this);
            if (awoken) FrameLoop.Safe(() => Call("OnDestroy"));
            FrameLoop.behaviours.Remove(this);
            FrameLoop.toStart.Remove(this);
        }

        /// <summary>
        /// Unity's StopCoroutine and StopAllCoroutines are absent: a routine ends when it finishes,
        /// throws, or its object is deactivated or destroyed.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return FrameLoop.StartCoroutine(routine, this);
        }

    }

    /// <summary>
    /// Stand-in only: copies a component's serialized state as Instantiate does, references into the
    /// copied hierarchy remapped to their copies.
    /// </summary>
    static class Serialization
    {
        static readonly Assembly engine = typeof(Object).Assembly;

        internal static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    bool builtIn = t.Assembly == engine;
                    if (!builtIn && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (Copy(f.GetValue(from), f.FieldType, map, builtIn, out var value)) f.SetValue(to, value);
                }
            }
        }

        static bool Copy(object value, Type type, Dictionary<object, object> map, bool builtIn, out object result)
        {
            result = value;
            // A null field of any other reference type keeps whatever the fresh copy's initializer
            // set; Unity would give a null [Serializable] class field a new instance.
            if (value == null) return type.IsValueType || typeof(Object).IsAssignableFrom(type) || type == typeof(string);
            if (value is Object o) { if (map.TryGetValue(o, out var mapped)) result = mapped; return true; }
            if (type.IsValueType || value is string) return true;
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (Copy(array.GetValue(i), type.GetElementType(), map, builtIn, out var e)) copy.SetValue(e, i);
                result = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                var elementType = type.GetGenericArguments()[0];
                foreach (var item in (IList)value)
                    list.Add(Copy(item, elementType, map, builtIn, out var e) ? e : null);
                result = list;
                return true;
            }
            if (!builtIn && type.GetCustomAttribute<SerializableAttribute>() != null && type.GetConstructor(Type.EmptyTypes) != null)
            {
                // The copy keeps the value's runtime type, whereas Unity's serializer writes such
                // a field as its declared type, dropping a subclass's extra fields.
                result = Activator.CreateInstance(value.GetType());
                CopyFields(value, result, map);
                return true;
            }
            return false;
        }
    }
}
