// Stand-in for the Unity engine: Object with Unity's null rule, Instantiate with reference remapping,
// Destroy at the end of the frame, and the object queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool _destroyed;
        [NonSerialized] string _name = string.Empty;

        /// <summary>A component's name is its GameObject's.</summary>
        public string name
        {
            get
            {
                var component = this as Component;
                return component != null && component._gameObject != null ? component._gameObject.name : _name;
            }
            set
            {
                var component = this as Component;
                if (component != null && component._gameObject != null)
                {
                    component._gameObject.name = value;
                }
                else
                {
                    _name = value ?? string.Empty;
                }
            }
        }
        public HideFlags hideFlags { get; set; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        /// <summary>
        /// Gives the short type name, as in "Cube (GameObject)"; Unity's ToString includes the
        /// namespace, as in "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        #region Instantiate

        public static Object Instantiate(Object original)
        {
            // Only GameObjects and components can be cloned here. Any other Object, such as a
            // ScriptableObject or a Material, throws the null message, whereas Unity clones it.
            GameObject source = original is Component ? ((Component)original).gameObject : original as GameObject;
            if (source == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            Host.BeginBuild();
            GameObject clone;
            try
            {
                var map = new Dictionary<Object, Object>();
                clone = CloneTree(source, null, map);
                foreach (KeyValuePair<Object, Object> pair in map)
                {
                    if (pair.Key is Component)
                    {
                        CopyFields((Component)pair.Key, (Component)pair.Value, map);
                    }
                }

                clone.name = source.name + "(Clone)";
            }
            finally
            {
                Host.EndBuild();
            }

            return original is Component ? (Object)clone.GetComponent(original.GetType()) : clone;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // Unity throws an ArgumentException for a null original in every Instantiate overload.
            // This overload instead fails with a NullReferenceException on null, and with a cast
            // exception on an Object that is neither a component nor a GameObject.
            GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
            Vector3 oldPosition = source.transform.localPosition;
            Quaternion oldRotation = source.transform.localRotation;
            source.transform.localPosition = position;
            source.transform.localRotation = rotation;
            try
            {
                return Instantiate(original);
            }
            finally
            {
                source.transform.localPosition = oldPosition;
                source.transform.localRotation = oldRotation;
            }
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone._activeSelf = source._activeSelf;
            map[source] = clone;
            map[source.transform] = clone.transform;
            if (parent != null)
            {
                clone.transform._parent = parent;
                parent._children.Add(clone.transform);
            }

            foreach (Component component in source._components)
            {
                if (component is Transform)
                {
                    continue;
                }

                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                Host.Added(copy);
                map[component] = copy;
            }

            foreach (Transform child in source.transform._children)
            {
                CloneTree(child.gameObject, clone.transform, map);
            }

            return clone;
        }

        /// <summary>
        /// Copies what Unity would serialize: every field of the engine's own types, the public fields
        /// of the game's, never [NonSerialized] ones. References into the cloned tree go to the clones.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
            {
                bool isEngine = type.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false) || (!isEngine && !field.IsPublic && !field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly)
                    {
                        continue;
                    }

                    // Reference values other than Objects and arrays, such as lists or instances
                    // of serializable classes, end up shared by the original and the clone.
                    // Objects held inside them are not remapped. Unity's serialization copies such
                    // values deeply.
                    field.SetValue(to, Remap(field.GetValue(from), map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object && map.TryGetValue((Object)value, out mapped))
            {
                return mapped;
            }

            var array = value as Array;
            if (array != null)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(Remap(copy.GetValue(i), map), i);
                }

                return copy;
            }

            return value;
        }

        #endregion

        #region Destroy

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        /// <summary>Destroys the object at the end of the frame, or once t seconds have passed.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (obj != null)
            {
                Host.ScheduleDestroy(obj, t);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
            {
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj._destroyed)
            {
                return;
            }

            var component = obj as Component;
            if (component != null)
            {
                // Here a Transform takes its whole GameObject with it, whereas Unity refuses to
                // destroy a Transform and logs an error instead.
                if (component is Transform)
                {
                    DestroyNow(component.gameObject);
                    return;
                }

                component.Dispose();
                component.gameObject._components.Remove(component);
                return;
            }

            var go = obj as GameObject;
            if (go != null)
            {
                go.Dispose();
                return;
            }

            obj._destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component ? ((Component)target).gameObject : target as GameObject;
            if (go != null)
            {
                go.transform.root.gameObject._dontDestroyOnLoad = true;
            }
        }

        #endregion

        #region Queries

        /// <summary>Objects of the type on active objects in the loaded scenes, as a real T[].</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = Find(type);
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
            {
                result.SetValue(found[i], i);
            }

            return (Object[])result;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Find(typeof(T)).Cast<T>().ToArray();
        }

        public static Object FindObjectOfType(Type type) { return Find(type).FirstOrDefault(); }
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        static List<Object> Find(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in Host.LiveObjects)
            {
                if (!go.activeInHierarchy)
                {
                    continue;
                }

                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                else
                {
                    found.AddRange(go._components.Where(c => type.IsInstanceOfType(c)).Cast<Object>());
                }
            }

            return found;
        }

        #endregion
    }

    public enum HideFlags
    {
        HideAndDontSave = 61
    }

    public enum SendMessageOptions
    {
        RequireReceiver,
        DontRequireReceiver
    }

    public enum Space
    {
        Self = 1
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        LinuxPlayer = 13
    }

    public enum KeyCode
    {
        Mouse0 = 323,
        Mouse1 = 324
    }

    public enum ForceMode
    {
        Force = 0
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped, whereas Unity's RangeAttribute keeps them in its public min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }
}
