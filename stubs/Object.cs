// Stand-in for the Unity engine, written for this project from its callers: Object, the scene's
// objects and components, their messages and copies. Not Unity's own code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        /// <summary>A destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);
        /// <summary>
        /// Gives only the name, unlike Unity, whose ToString adds the type in brackets after the
        /// name.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => Engine.Destroy(obj, t);
        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go != null) go.transform.Root().gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, t => { t.position = position; t.rotation = rotation; });

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);

        static T Clone<T>(T original, Transform parent, Action<Transform> place) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyHierarchy(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map);
            if (parent != null) copy.transform.Attach(parent);
            place?.Invoke(copy.transform);
            Engine.Register(copy);
            return (T)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false) { layer = source.layer, tag = source.tag };
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component component in source.components)
                if (!(component is Transform))
                    map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            foreach (Transform child in source.transform.children)
                CopyHierarchy(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        /// <summary>Copies what the serializer would keep: the engine's own fields, and public or
        /// [SerializeField] fields of the game's classes.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(field)) field.SetValue(to, CopyValue(field.GetValue(from), map));
        }

        static bool IsSerialized(FieldInfo field)
        {
            if (field.IsDefined(typeof(NonSerializedAttribute)) || field.IsInitOnly) return false;
            return field.DeclaringType.Assembly == typeof(Object).Assembly || field.IsPublic || field.IsDefined(typeof(SerializeField));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                // The copy gets a new, empty event, so listeners set on the original are not
                // carried over, unlike Unity, which copies an event's persistent listeners into
                // the clone.
                case UnityEventBase:
                    return Activator.CreateInstance(value.GetType());
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) newArray.SetValue(CopyValue(array.GetValue(i), map), i);
                    return newArray;
                case IList list when value.GetType().IsGenericType:
                    var newList = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (type.IsValueType || type == typeof(string) || !type.IsDefined(typeof(SerializableAttribute))) return value;
            object copy = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, copy, map);
            return copy;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        /// <summary>The scene's objects on active GameObjects, in the order they were made.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.SceneObjects().Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>()).ToArray();
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only constructs the object, unlike Unity, whose CreateInstance also calls Awake and
        /// OnEnable on the new instance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public enum PrimitiveType { Cube }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isAsset, persistent;

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool register)
        {
            this.name = name;
            transform = (Transform)Attach(new Transform());
            if (register) Engine.Register(this);
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// The type argument is ignored and no MeshFilter is added, unlike Unity, which builds the
        /// asked-for shape with a MeshFilter, MeshRenderer and matching collider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var cube = new GameObject("Cube");
            cube.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            cube.AddComponent<BoxCollider>();
            return cube;
        }

        /// <summary>The active scene object with this name.</summary>
        public static GameObject Find(string name) =>
            Engine.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            foreach (RequireComponent require in typeof(T).GetCustomAttributes<RequireComponent>(true))
                if (!components.Any(c => require.type.IsInstanceOfType(c)))
                    Engine.Wake((Component)Attach((Component)Activator.CreateInstance(require.type)));
            T added = (T)Attach(new T());
            Engine.Wake(added);
            return added;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>This object first, then its children depth first; active objects only.</summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public void SetActive(bool value)
        {
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            // Deactivating returns here with no engine call, whereas Unity calls OnDisable on the
            // object's enabled scripts.
            if (wasActive || !activeInHierarchy || !Engine.InScene(this)) return;
            Engine.Activated(this);
            TMPro.TMP_Text.Shown(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so setting it sends no message, unlike Unity, whose enabled property
        /// calls OnEnable or OnDisable when it changes.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke() => Engine.CancelInvokes(this);
        public void CancelInvoke(string methodName) => Engine.CancelInvokes(this, methodName);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal double resumeAt;
        internal int resumeFrame;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent => parentTransform;

        Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        internal Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);

        internal Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }

        /// <summary>Moves this object under parent, keeping where it stands in the world.</summary>
        public void SetParent(Transform parent)
        {
            Vector3 worldPosition = position, worldScale = lossyScale;
            Quaternion worldRotation = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            Attach(parent);
            position = worldPosition;
            rotation = worldRotation;
            Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            if (parent != null && parent.gameObject.isAsset) Engine.MakePrefab(gameObject);
            else if (!wasActive && gameObject.activeInHierarchy) Engine.Activated(gameObject);
        }

        internal void Attach(Transform newParent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
        }

        internal Transform Root() => parent == null ? this : parent.Root();

        internal IEnumerable<GameObject> Hierarchy() =>
            new[] { gameObject }.Concat(children.ToList().SelectMany(c => c.Hierarchy()));

        /// <summary>The direct child with this name.</summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        /// <summary>True for this transform itself and for anything below parent.</summary>
        public bool IsChildOf(Transform parent) => this == parent || (this.parent != null && this.parent.IsChildOf(parent));

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }
}
