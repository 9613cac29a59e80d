// Stand-in for Unity's object model base: UnityEngine.Object with its "destroyed equals null" rule,
// Destroy/DestroyImmediate, Instantiate (hierarchy copy with reference remapping), ScriptableObject,
// AssetBundle as a named asset table, and the serialization attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// Imitates UnityEngine's base object layer: an object counts as null once it is marked
    /// destroyed, destruction is passed on to EngineLoop, and Instantiate goes through Cloner. For
    /// a GameObject or component, Cloner rebuilds the whole hierarchy, copies component fields and
    /// points references inside it at their copies; any other object gets a memberwise copy.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;

        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public class Object
    {
        private static int nextId = 1;

        internal int id = nextId++;
        internal bool destroyed;
        private string objectName = "";

        public HideFlags hideFlags;

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public int GetInstanceID() => id;

        /// <summary>Called on a shallow copy made by Instantiate, to copy buffers the copy must own.</summary>
        protected virtual void OnCloned() { }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => id;
        public override string ToString() => name;

        public static void Destroy(Object obj, float t = 0f) => EngineLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (Component c in EngineLoop.AllComponents())
                if (c is T t && c.gameObject.activeInHierarchy) found.Add(t);
            if (typeof(T) == typeof(GameObject))
                foreach (GameObject root in EngineLoop.Roots())
                    foreach (Transform t in root.GetComponentsInChildren<Transform>(false)) found.Add(t.gameObject as T);
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            (T)Cloner.Clone(original, parent, position, rotation);

        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.id = nextId++;
            copy.destroyed = false;
            copy.OnCloned();
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Unity runs Awake and then OnEnable on a ScriptableObject made by CreateInstance, but
        /// this stub only calls the type's constructor through Activator, public or not.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>A named table of assets; the mod that owns it fills it with AddAsset.</summary>
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        /// <summary>
        /// Unity's AssetBundle has no such method and reads its assets from bundle files; here the
        /// table is filled by hand, and a repeated name replaces the earlier asset.
        /// </summary>
        public void AddAsset(string assetName, Object asset) => assets[assetName] = asset;

        public Object LoadAsset(string assetName) => assets.TryGetValue(assetName, out Object o) && o ? o : null;

        public T LoadAsset<T>(string assetName) where T : Object => LoadAsset(assetName) as T;

        /// <summary>
        /// Unity lists the asset paths stored in the bundle; this stub returns the names passed to
        /// AddAsset, unchanged.
        /// </summary>
        public string[] GetAllAssetNames() => new List<string>(assets.Keys).ToArray();
    }

    /// <summary>
    /// Instantiate's hierarchy copy: new component instances, fields copied as Unity serializes them,
    /// references into the copied hierarchy pointed at the copies.
    /// </summary>
    internal static class Cloner
    {
        private sealed class RefComparer : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, bool> pureValueTypes = new Dictionary<Type, bool>();

        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(new RefComparer());
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = BuildSkeleton(source, map, pairs);
            root.SetActiveRaw(false);
            foreach (var pair in pairs) CopyFields(pair.Key, pair.Value, map);

            if (parent) root.transform.AttachRaw(parent);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            root.name = source.name + "(Clone)";
            root.SetActive(source.activeSelf);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject BuildSkeleton(GameObject source, Dictionary<object, object> map,
            List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.SetActiveRaw(source.activeSelf);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.ComponentList())
            {
                if (c is Transform) continue;
                Component clone = copy.AttachRaw(c.GetType());
                map[c] = clone;
                pairs.Add(new KeyValuePair<Component, Component>(c, clone));
            }
            foreach (Transform child in source.transform)
            {
                GameObject childCopy = BuildSkeleton(child.gameObject, map, pairs);
                childCopy.transform.AttachRaw(copy.transform);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            for (Type t = source.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engineType = t.Assembly == typeof(Cloner).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized) continue;
                    if (!engineType && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object value = Remap(f.GetValue(source), map);
                    if (value != Skip) f.SetValue(target, value);
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || IsPureValue(type)) return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object element = Remap(array.GetValue(i), map);
                    if (element != Skip) copy.SetValue(element, i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    object element = Remap(item, map);
                    list.Add(element == Skip ? null : element);
                }
                return list;
            }
            bool serializableClass = type.IsClass && type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type)
                && !(type.Namespace ?? "").StartsWith("System");
            if (type.IsValueType || serializableClass)
            {
                object copy = FormatterServices.GetUninitializedObject(type);
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object element = Remap(f.GetValue(value), map);
                        if (element != Skip) f.SetValue(copy, element);
                    }
                return copy;
            }
            return Skip;
        }

        /// <summary>A struct that holds no references (Vector3, Color...) copies as it is.</summary>
        private static bool IsPureValue(Type type)
        {
            if (!type.IsValueType) return false;
            if (!pureValueTypes.TryGetValue(type, out bool pure))
                pureValueTypes[type] = pure = !HasReferenceFields(type);
            return pure;
        }

        private static bool HasReferenceFields(Type type)
        {
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && !HasReferenceFields(f.FieldType))))
                    return true;
            return false;
        }
    }
}
