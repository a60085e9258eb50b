// Stand-in for the Unity engine (not to be had here): the object model that src/ and the other
// stand-ins call. All objects live in one loaded scene, Destroy acts at once, nothing is drawn, and
// Engine.RunFrame is the host's way to run a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

[assembly: InternalsVisibleTo("UnityEngine.UI")]

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();

        private string _name;
        private bool _destroyed;

        public Object()
        {
            Live.Add(this);
        }

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// A destroyed object compares equal to null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._destroyed;
            bool bNull = (object)b == null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => this == other as Object;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Copies the GameObject with its children and components under parent. With
        /// worldPositionStays the copy keeps the original's world position, else its local values.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays = false)
        {
            GameObject copy = GameObject.CloneTree(original, parent);
            if (worldPositionStays)
                copy.transform.position = original.transform.position;
            return copy;
        }

        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;

            var gameObject = obj as GameObject;
            if (gameObject != null)
                gameObject.transform.SetParent(null, false);
            obj.Kill();
        }

        internal virtual void Kill()
        {
            _destroyed = true;
            Live.Remove(this);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _active = true;

        /// <summary>
        /// The transform is a RectTransform when one is asked for, as for UI objects.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform);
            AddComponent(transformType);
            foreach (Type type in components.Where(t => t != transformType))
                AddComponent(type);
        }

        private GameObject()
        {
        }

        public Transform transform => (Transform)_components[0];

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(this != null);

        public void SetActive(bool value)
        {
            _active = value;
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            (component as MonoBehaviour)?.Send("Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component GetComponent(Type type) => _components.FirstOrDefault(c => c != null && type.IsInstanceOfType(c));

        public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

        public T[] GetComponents<T>() => _components.Where(c => c != null).OfType<T>().ToArray();

        internal static GameObject CloneTree(GameObject source, Transform parent)
        {
            var copy = new GameObject { name = source.name, _active = source._active };
            foreach (Component component in source._components)
            {
                Component clone = component.Copy();
                clone.gameObject = copy;
                copy._components.Add(clone);
            }

            copy.transform.SetParent(parent, false);
            foreach (Transform child in source.transform)
                CloneTree(child.gameObject, copy.transform);
            return copy;
        }

        /// <summary>
        /// Children go first; each MonoBehaviour gets OnDestroy before it is marked destroyed.
        /// </summary>
        internal override void Kill()
        {
            foreach (Transform child in transform)
                child.gameObject.Kill();

            foreach (Component component in _components)
            {
                (component as MonoBehaviour)?.Send("OnDestroy");
                component.Kill();
            }

            base.Kill();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        /// <summary>
        /// The copy that Instantiate puts on the cloned GameObject: field by field, registered as a
        /// live object of its own.
        /// </summary>
        protected internal virtual Component Copy()
        {
            var copy = (Component)MemberwiseClone();
            Live.Add(copy);
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Calls the engine message (Awake, Update, OnDestroy) when the script declares it.
        /// </summary>
        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(this, null);
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Every live object of the type, inactive ones too.
        /// </summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    /// <summary>
    /// The host's part of the engine's player loop.
    /// </summary>
    public static class Engine
    {
        /// <summary>
        /// Lets the given seconds pass, then calls Update on each live MonoBehaviour that is active
        /// in the hierarchy.
        /// </summary>
        public static void RunFrame(float seconds)
        {
            Time.unscaledTime += seconds;
            foreach (MonoBehaviour behaviour in Resources.FindObjectsOfTypeAll<MonoBehaviour>())
            {
                if (behaviour != null && behaviour.gameObject.activeInHierarchy)
                    behaviour.Send("Update");
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        private readonly bool _valid;

        internal Scene(bool valid)
        {
            _valid = valid;
        }

        public bool IsValid() => _valid;
    }
}
