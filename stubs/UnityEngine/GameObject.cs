// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour, with the
// lifecycle messages, SendMessage and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> _components = new List<Component>();
        [NonSerialized] internal bool _activeSelf = true;
        [NonSerialized] internal bool _dontDestroyOnLoad;
        [NonSerialized] internal bool _isPrefab;
        [NonSerialized] internal long _order;
        [NonSerialized] Transform _transform;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            tag = "Untagged";
            _transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(_transform);
            Host.Register(this);
            foreach (Type type in components.Where(t => t != typeof(RectTransform) && t != typeof(Transform)))
            {
                AddComponent(type);
            }
        }

        public string tag { get; set; }
        public int layer { get; set; }
        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = _transform; t != null; t = t._parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }

                return !_destroyed;
            }
        }

        /// <summary>Whether this object lives in the loaded scenes (not a prefab, not destroyed).</summary>
        internal bool IsLive { get { return !_isPrefab && !_destroyed; } }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }

        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            if (!IsLive || wasActive == activeInHierarchy)
            {
                return;
            }

            if (value)
            {
                Host.Activate(this);
            }
            else
            {
                Host.Deactivate(this);
            }
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws.
            return Host.LiveObjects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public static GameObject Find(string name)
        {
            // The name is compared whole, so a path with slashes finds nothing here; Unity's Find
            // treats slashes as a path through the hierarchy.
            return Host.LiveObjects.FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }

        #region Components

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            // Only the first required type, m_Type0, is added; Unity also adds the types in
            // m_Type1 and m_Type2.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.m_Type0) == null)
                {
                    AddComponent(require.m_Type0);
                }
            }

            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            Host.Added(component);
            return component;
        }

        public Component GetComponent(Type type) { return _components.FirstOrDefault(c => type.IsInstanceOfType(c)); }
        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public T[] GetComponentsInChildren<T>() { return _transform.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _transform.GetComponentsInChildren<T>(includeInactive); }

        #endregion

        #region Messages

        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        /// <summary>
        /// Calls the named method, at any access level, on every MonoBehaviour of this object: with
        /// the value where the method takes one, else without it.
        /// </summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            // The object's active state is not checked, whereas Unity sends no message to an
            // inactive GameObject.
            foreach (MonoBehaviour behaviour in _components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour._destroyed)
                {
                    continue;
                }

                MethodInfo method = Host.FindMessage(behaviour.GetType(), methodName, value);
                if (method == null)
                {
                    continue;
                }

                received = true;
                Host.Invoke(behaviour, method, method.GetParameters().Length == 1 ? new[] { value } : null);
            }

            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Host.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        #endregion

        internal void Dispose()
        {
            if (_destroyed)
            {
                return;
            }

            if (IsLive && activeInHierarchy)
            {
                Host.Deactivate(this);
            }

            foreach (Transform child in _transform._children.ToArray())
            {
                child.gameObject.Dispose();
            }

            foreach (Component component in _components.ToArray())
            {
                component.Dispose();
            }

            if (_transform._parent != null)
            {
                _transform._parent._children.Remove(_transform);
            }

            _destroyed = true;
            Host.Unregister(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }

        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return transform.GetComponentsInChildren<T>(includeInactive); }

        public T GetComponentInParent<T>()
        {
            // The walk includes inactive objects, unlike Unity, whose GetComponentInParent passes
            // over components on inactive GameObjects.
            for (Transform t = transform; t != null; t = t._parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }

            return default(T);
        }

        /// <summary>Ends the component: OnDisable and OnDestroy where they are due.</summary>
        internal virtual void Dispose()
        {
            _destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                {
                    return;
                }

                _enabled = value;
                var behaviour = this as MonoBehaviour;
                if (behaviour != null && gameObject != null && gameObject.IsLive && gameObject.activeInHierarchy && behaviour._awoken)
                {
                    if (value)
                    {
                        Host.Enable(behaviour);
                    }
                    else
                    {
                        Host.Disable(behaviour);
                    }
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool _awoken;
        [NonSerialized] internal bool _started;
        [NonSerialized] internal bool _onEnableCalled;

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        /// <summary>Starts the named IEnumerator method, at any access level, with the value if it takes one.</summary>
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = Host.FindMessage(GetType(), methodName, value);
            if (method == null)
            {
                Host.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }

            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 1 ? new[] { value } : null);
            return Host.StartCoroutine(this, routine, methodName);
        }

        public void StopCoroutine(string methodName) { Host.StopCoroutines(this, methodName); }
        public void StopAllCoroutines() { Host.StopCoroutines(this, null); }

        internal override void Dispose()
        {
            if (_destroyed)
            {
                return;
            }

            if (gameObject.IsLive && _awoken)
            {
                Host.Disable(this);
                Host.StopCoroutines(this, null);
                Host.Call(this, "OnDestroy");
            }

            _destroyed = true;
        }
    }
}
