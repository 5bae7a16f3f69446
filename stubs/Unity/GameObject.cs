// Stand-in for Unity (GameObject, Component, Behaviour, MonoBehaviour): objects made of
// components, with Awake/Start/Update/OnDestroy called as Unity calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new();
        internal readonly List<Component> m_components = new();
        internal bool m_activeSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            var t = new Transform { gameObject = this };
            m_components.Add(t);
            s_live.Add(this);
        }

        public Transform transform => (Transform)m_components[0];
        public int layer { get; set; }
        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    if (!t.gameObject.m_activeSelf) return false;
                return !m_destroyed;
            }
        }

        /// <summary>
        /// Only Awake is sent on activation; Unity also sends OnEnable here and OnDisable on
        /// deactivation, and neither ever runs in this stub.
        /// </summary>
        public void SetActive(bool value)
        {
            m_activeSelf = value;
            if (value) AwakeIfActive();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            m_components.Add(component);
            if (activeInHierarchy) component.RunAwake();
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_components.OfType<T>().ToArray();

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too, unlike Unity's GetComponentsInChildren,
        /// GetComponentInChildren and GetComponentInParent, which skip inactive objects unless
        /// includeInactive is passed.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => Hierarchy().SelectMany(g => g.m_components.OfType<T>()).ToArray();

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal IEnumerable<GameObject> Hierarchy()
        {
            yield return this;
            foreach (var child in transform.m_children.ToArray())
            foreach (var go in child.gameObject.Hierarchy())
                yield return go;
        }

        internal void AwakeIfActive()
        {
            if (!activeInHierarchy) return;
            foreach (var go in Hierarchy().ToArray())
            {
                if (!go.m_activeSelf) continue;
                foreach (var c in go.m_components.ToArray())
                    if (!c.m_awoken && !c.m_destroyed) c.RunAwake();
            }
        }

        internal void RemoveComponent(Component c) => m_components.Remove(c);

        internal void DestroyHierarchy()
        {
            foreach (var child in transform.m_children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (var c in m_components.ToArray()) c.DestroyComponent();
            transform.SetParent(null);
            m_destroyed = true;
            s_live.Remove(this);
            s_all.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool m_awoken;
        internal bool m_started;

        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();

        internal void RunAwake()
        {
            m_awoken = true;
            Engine.Register(this);
            Engine.Invoke(this, "Awake");
        }

        internal void DestroyComponent()
        {
            if (m_destroyed) return;
            if (m_awoken) Engine.Invoke(this, "OnDestroy");
            m_destroyed = true;
            s_all.Remove(this);
            Engine.Unregister(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> m_children = new();
        private Transform _parent;
        private Vector3 _position;
        /// <summary>
        /// Rotation is stored per transform, so setting it neither turns the children nor moves
        /// them around this one, unlike Unity.
        /// </summary>
        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => _position;
            set => MoveBy(value - _position);
        }

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public void SetParent(Transform newParent)
        {
            _parent?.m_children.Remove(this);
            _parent = newParent;
            newParent?.m_children.Add(this);
        }

        /// <summary>
        /// Only a direct child's exact name matches; Unity's Transform.Find also accepts a path
        /// such as "a/b".
        /// </summary>
        public Transform Find(string childName) => m_children.FirstOrDefault(c => c.name == childName);

        /// <summary>
        /// Moves this transform and its children by the same offset, keeping their layout.
        /// </summary>
        internal void MoveBy(Vector3 offset)
        {
            _position += offset;
            foreach (var child in m_children) child.MoveBy(offset);
        }

        public IEnumerator GetEnumerator() => m_children.ToList().GetEnumerator();
    }
}
