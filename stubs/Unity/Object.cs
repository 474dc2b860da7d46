// Part of the Unity stand-in (Unity can't be had here): the base object with Unity's "fake null",
// destruction at the end of the frame, and Instantiate copying a whole hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        [NonSerialized] private int _id;
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] private string _name;

        public string name
        {
            get => this is Component c && c._gameObject is GameObject g && !ReferenceEquals(g, this) ? g.name : _name ?? "";
            set { if (this is Component c && c._gameObject != null) c._gameObject.name = value; else _name = value; }
        }

        /// <summary>
        /// Ids are handed out on first request, counting up from 1, so their order follows the
        /// first calls rather than creation; Unity gives each object its id as it is made.
        /// </summary>
        public int GetInstanceID() => _id != 0 ? _id : _id = ++_nextId;
        public override int GetHashCode() => GetInstanceID();
        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            return xn || yn ? xn && yn : ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        /// <summary>Destroyed at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Host.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) Host.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Unity only honours this call for root objects and warns otherwise; this stub instead
            // carries the root of the given object's whole hierarchy into the persistent scene.
            if (go != null) go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject go in Host.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) found.Add(t);
                foreach (Component c in go._components)
                    if (c is T ct && (!(c is Behaviour b) || b.enabled)) found.Add(ct);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return (T)Clone(original, parent, instantiateInWorldSpace, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
            => (T)Clone(original, parent, true, position, rotation);

        private static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // An asset (a mesh, a ScriptableObject): a copy of its fields.
                Object copy = (Object)NewInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<object, object>(ReferenceEqualityComparer.Instance), false);
                copy._name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CopyHierarchy(source, map);
            foreach (KeyValuePair<object, object> pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map, from.GetType().Assembly == typeof(Object).Assembly);
            root.name = source.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldStays);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            Host.WakeHierarchy(root);
            return ReferenceEquals(original, source) ? root : (Object)map[original];
        }

        private static GameObject CopyHierarchy(GameObject from, Dictionary<object, object> map)
        {
            var to = new GameObject(from.name, from.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            to.tag = from.tag;
            to.layer = from.layer;
            to._activeSelf = from._activeSelf;
            map[from] = to;
            map[from.transform] = to.transform;
            from.transform.CopyLocalTo(to.transform);
            foreach (Component c in from._components)
            {
                if (c is Transform) continue;
                Component copy = to.AttachComponent(c.GetType());
                map[c] = copy;
            }
            foreach (Transform child in from.transform)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(to.transform, false);
                child.CopyLocalTo(childCopy.transform);
            }
            return to;
        }

        /// <summary>
        /// Copies what Unity would serialize: the public and [SerializeField] fields of the project's
        /// classes, and every field of the stand-in's own that is not [NonSerialized]. References to
        /// objects inside the copied hierarchy are pointed at their copies.
        /// </summary>
        internal static void CopyFields(object from, object to, Dictionary<object, object> map, bool allFields)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool own = allFields || t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !own) continue;
                    if (!own && !IsSerialized(f)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null) return Serializable(f.FieldType);
            return false;
        }

        internal static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            // An array of arrays or a multidimensional array passes here when its element type
            // does, and a list of lists passes the same way below, although Unity serializes
            // neither; the stub copies them.
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !t.IsGenericType
                || t.Assembly == typeof(Object).Assembly && t.IsValueType;
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null array, list or serializable class stays null in the copy, whereas Unity's
                // serializer fills such fields with an empty or new instance.
                case null: return null;
                case Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    {
                        Array copy = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                        for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                        return copy;
                    }
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list) copy.Add(CopyValue(item, map));
                        return copy;
                    }
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || !t.IsSerializable && t.Assembly != typeof(Object).Assembly) return value;
            if (t.IsValueType && t.Assembly == typeof(Object).Assembly && t.Namespace == "UnityEngine") return value;
            object clone = NewInstance(t);
            CopyFields(value, clone, map, false);
            return clone;
        }

        /// <summary>A new object as Unity makes one before filling it: constructor and field initialisers run.</summary>
        internal static object NewInstance(Type t)
        {
            return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        /// <summary>
        /// Only the constructor runs; Unity also calls Awake and OnEnable on a ScriptableObject
        /// made this way.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    public sealed class RangeAttribute : PropertyAttribute { public readonly float min, max; public RangeAttribute(float min, float max) { this.min = min; this.max = max; } }
    public sealed class TextAreaAttribute : PropertyAttribute { }
    /// <summary>
    /// The item name is discarded, whereas Unity keeps it in the attribute's menuItem field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } }

    /// <summary>Read by reflection (m_Type0..2), as the project's preview code does.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1 }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute() { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}
