// Stand-in for the Unity engine's object model: Object (with "fake null"), GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane }
    public enum Space { World, Self }

    public class Object
    {
        private static int nextInstanceId;
        private static readonly List<WeakReference<Object>> assets = new List<WeakReference<Object>>();
        private readonly int instanceId;
        private string objectName = "";
        internal bool destroyed;

        public Object()
        {
            instanceId = System.Threading.Interlocked.Increment(ref nextInstanceId);
            if (!(this is GameObject) && !(this is Component))
            {
                lock (assets) assets.Add(new WeakReference<Object>(this));
            }
        }

        public virtual string name { get => objectName; set => objectName = value ?? ""; }
        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o == null);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => instanceId;
        /// <summary>
        /// Only the short type name follows the object name here; Unity writes the
        /// namespace-qualified type name, as in UnityEngine.GameObject.
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float delay)
        {
            if (obj is null) return;
            PlayerLoop.ScheduleDestroy(obj, delay);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so assets are destroyed whatever it
        /// is; Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (obj is null) return;
            PlayerLoop.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Here a child object moves its root into the don't-destroy scene; Unity applies
            // DontDestroyOnLoad only to root GameObjects, or components on them, and only warns
            // for any other object.
            if (go != null) go.transform.root.gameObject.sceneHandle = SceneManagement.SceneManager.DontDestroyOnLoadHandle;
        }

        // Destruction of assets and components; GameObject overrides it to take its hierarchy along.
        internal virtual void OnDestroyedByEngine() { destroyed = true; }

        public static T Instantiate<T>(T original) where T : Object => (T)CloneObject(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)CloneObject(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)CloneObject(original, null, false, (position, rotation));

        private static Object CloneObject(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                Object copy = (Object)original.MemberwiseCloneObject();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject clone = GameObject.CloneHierarchy(srcGo, parent, worldStays);
            if (pose.HasValue) { clone.transform.position = pose.Value.Item1; clone.transform.rotation = pose.Value.Item2; }
            clone.name = srcGo.name + "(Clone)";
            if (original is GameObject) return clone;
            int idx = Array.IndexOf(srcGo.ComponentsInternal.ToArray(), (Component)original);
            return clone.ComponentsInternal[idx];
        }

        internal object MemberwiseCloneObject()
        {
            Object copy = (Object)MemberwiseClone();
            copy.SetFreshId();
            return copy;
        }

        private void SetFreshId()
        {
            typeof(Object).GetField(nameof(instanceId), BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(this, System.Threading.Interlocked.Increment(ref nextInstanceId));
            if (!(this is GameObject) && !(this is Component))
            {
                lock (assets) assets.Add(new WeakReference<Object>(this));
            }
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>(false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var result = new List<Object>();
            foreach (GameObject go in PlayerLoop.LiveGameObjects())
            {
                if (!go.sceneHandle.IsScene) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) { result.Add(go); continue; }
                foreach (Component c in go.ComponentsInternal)
                {
                    if (c == null || !type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    result.Add(c);
                }
            }
            if (!typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
            {
                foreach (Object a in LiveAssets()) if (type.IsInstanceOfType(a)) result.Add(a);
            }
            return result.ToArray();
        }

        // Every live object: scene objects, prefabs kept out of scenes, inactive objects and assets.
        internal static List<Object> AllLiveObjects(Type type)
        {
            var result = new List<Object>();
            foreach (GameObject go in PlayerLoop.LiveGameObjects())
            {
                if (type.IsInstanceOfType(go)) result.Add(go);
                foreach (Component c in go.ComponentsInternal) if (c != null && type.IsInstanceOfType(c)) result.Add(c);
            }
            foreach (Object a in LiveAssets()) if (type.IsInstanceOfType(a)) result.Add(a);
            return result;
        }

        private static List<Object> LiveAssets()
        {
            var list = new List<Object>();
            lock (assets)
            {
                assets.RemoveAll(w => !w.TryGetTarget(out Object o) || o.destroyed);
                foreach (var w in assets) if (w.TryGetTarget(out Object o)) list.Add(o);
            }
            return list;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        private bool activeSelfFlag = true;
        internal SceneManagement.SceneHandle sceneHandle;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }

        public GameObject(string name, params Type[] componentTypes)
        {
            base.name = name;
            sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            bool rect = componentTypes != null && componentTypes.Contains(typeof(RectTransform));
            Transform t = rect ? new RectTransform() : new Transform();
            t.AttachTo(this);
            components.Add(t);
            PlayerLoop.Register(this);
            if (componentTypes != null)
                foreach (Type ct in componentTypes) if (ct != typeof(RectTransform) && ct != typeof(Transform)) AddComponent(ct);
        }

        internal List<Component> ComponentsInternal => components;
        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any layer value is accepted here; Unity allows only layers 0 to 31 and reports an error
        /// for any other value.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.sceneHandle);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value) return;
            var before = SnapshotActive();
            activeSelfFlag = value;
            PlayerLoop.ActivationChanged(before);
        }

        // Behaviours in this hierarchy with their active-and-enabled state before a change.
        internal List<(Behaviour, bool)> SnapshotActive()
        {
            var list = new List<(Behaviour, bool)>();
            foreach (Behaviour b in GetComponentsInChildren<Behaviour>(true)) list.Add((b, b.isActiveAndEnabled));
            return list;
        }

        public Component AddComponent(Type type)
        {
            if (destroyed) return null;
            if (type == typeof(RectTransform) && !(transform is RectTransform))
            {
                var rt = new RectTransform();
                rt.AttachTo(this);
                rt.TakeOver(transform);
                components[0] = rt;
                return rt;
            }
            if (type == typeof(Transform) || type == typeof(RectTransform)) return transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.AttachTo(this);
            components.Add(c);
            c.OnAttached();
            PlayerLoop.ComponentAdded(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T[] GetComponents<T>() => transform.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Primitive(type);
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.DefaultMaterial;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }

        internal override void OnDestroyedByEngine()
        {
            // Children first, then this object's components.
            foreach (Transform child in transform.Children.ToArray()) PlayerLoop.DestroyNow(child.gameObject);
            foreach (Component c in components.ToArray()) if (!c.destroyed) PlayerLoop.DestroyComponent(c);
            destroyed = true;
            if (transform.parent != null) transform.parent.Children.RemoveAll(x => ReferenceEquals(x, transform));
            PlayerLoop.Unregister(this);
        }

        internal void RemoveComponent(Component c) => components.RemoveAll(x => ReferenceEquals(x, c));

        internal static GameObject CloneHierarchy(GameObject src, Transform parent, bool worldStays)
        {
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneNode(src, map);
            // Point references between members of the cloned hierarchy at their clones.
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) RemapFields(c, map);
            if (parent != null) clone.transform.SetParent(parent, worldStays);
            foreach (var pair in map)
                if (pair.Value is GameObject g) PlayerLoop.Register(g);
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) PlayerLoop.ComponentAdded(c);
            return clone;
        }

        private static GameObject CloneNode(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = (GameObject)src.MemberwiseCloneObject();
            go.sceneHandle = SceneManagement.SceneManager.ActiveHandle;
            var comps = new List<Component>();
            typeof(GameObject).GetField(nameof(components), BindingFlags.Instance | BindingFlags.NonPublic).SetValue(go, comps);
            map[src] = go;
            foreach (Component c in src.components)
            {
                Component cc = (Component)c.MemberwiseCloneObject();
                if (cc is MonoBehaviour) FreshReadonlyFields(cc);
                cc.AttachTo(go);
                comps.Add(cc);
                map[c] = cc;
            }
            Transform t = (Transform)comps[0];
            t.ResetChildren();
            foreach (Transform child in src.transform.Children)
            {
                GameObject childClone = CloneNode(child.gameObject, map);
                childClone.transform.SetParentRaw(t);
            }
            foreach (Component cc in comps) cc.OnCloned();
            return go;
        }

        // Unity copies no readonly field of a script: the copy keeps what its own field initializers give it (its own SyncVar, say).
        private static void FreshReadonlyFields(Component copy)
        {
            object fresh = null;
            for (Type t = copy.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsInitOnly) f.SetValue(copy, f.GetValue(fresh ??= Activator.CreateInstance(copy.GetType(), true)));
            }
        }

        private static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    if (f.GetValue(c) is Object v && map.TryGetValue(v, out Object repl)) f.SetValue(c, repl);
                }
            }
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        internal void AttachTo(GameObject go) { owner = go; }
        internal virtual void OnAttached() { }
        internal virtual void OnCloned() { }

        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }
        public bool CompareTag(string t) => owner.tag == t;

        public T GetComponent<T>()
        {
            foreach (Component c in owner.ComponentsInternal) if (c is T t && !c.destroyed) return t;
            return default;
        }

        public T[] GetComponents<T>() => owner.ComponentsInternal.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectChildren(transform, includeInactive, c => { if (c is T t) list.Add(t); });
            return list.ToArray();
        }

        private static void CollectChildren(Transform t, bool includeInactive, Action<Component> add)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.ComponentsInternal.ToArray()) if (!c.destroyed) add(c);
            foreach (Transform child in t.Children.ToArray()) CollectChildren(child, includeInactive, add);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive) => GetComponentsInParentList(includeInactive).OfType<T>().ToArray();

        private List<Component> GetComponentsInParentList(bool includeInactive)
        {
            var list = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                list.AddRange(t.gameObject.ComponentsInternal.Where(c => !c.destroyed));
            }
            return list;
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                bool before = isActiveAndEnabled;
                enabledFlag = value;
                PlayerLoop.ActivationChanged(new List<(Behaviour, bool)> { (this, before) });
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && gameObject != null && gameObject.activeInHierarchy;
    }

    /// <summary>
    /// This stub's MonoBehaviour adds nothing to Behaviour; Unity's MonoBehaviour adds script
    /// members such as StartCoroutine and Invoke.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
    }
}
