// Stand-in for Unity (UnityEngine.Object and ScriptableObject): named objects with Unity's
// destroyed-equals-null rule, instantiation by copying, and look-ups over the live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> s_all = new();
        internal bool m_destroyed;
        internal bool m_keep;
        private string _name = string.Empty;

        public Object() => s_all.Add(this);

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        public override string ToString() => $"{name} ({GetType().Name})";

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) target = c.gameObject.transform.root.gameObject;
            target.m_keep = true;
        }

        /// <summary>
        /// Objects are destroyed at once in this stub, while Unity delays the destruction of an
        /// object until after the current frame's Update loop, so here a destroyed object already
        /// compares equal to null on the next line.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    go.DestroyHierarchy();
                    break;
                case Component c:
                    c.gameObject.RemoveComponent(c);
                    c.DestroyComponent();
                    break;
                default:
                    obj.m_destroyed = true;
                    s_all.Remove(obj);
                    break;
            }
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, position, rotation, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Clone(original, null, null, parent);

        /// <summary>
        /// The sortMode argument is ignored here, and results come in the order the objects were
        /// made. Unity orders them by instance ID when FindObjectsSortMode.InstanceID is given.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.s_live.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.m_components.OfType<T>()).ToArray();

        private static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return (T)(Object)CloneGameObject(go, position, rotation, parent);
                case Component c:
                    var root = CloneGameObject(c.gameObject, position, rotation, parent);
                    return (T)(Object)root.m_components[c.gameObject.m_components.IndexOf(c)];
                default:
                    // The copy keeps the original's name in this stub, while Unity's Instantiate
                    // names the clone after the original with "(Clone)" appended.
                    var copy = (T)original.MemberwiseClone();
                    copy.m_destroyed = false;
                    copy.m_keep = false;
                    s_all.Add(copy);
                    var copier = new Copier(new Dictionary<object, object>());
                    copier.CopyFields(copy);
                    return copy;
            }
        }

        private static GameObject CloneGameObject(GameObject original, Vector3? position, Quaternion? rotation, Transform parent)
        {
            var map = new Dictionary<object, object>();
            var clone = CopyHierarchy(original, map);
            clone.name = original.name + "(Clone)";
            // The clone is always active in this stub, even when the original is an inactive
            // prefab. In Unity, a clone of an inactive GameObject stays inactive.
            clone.m_activeSelf = true;
            if (parent) clone.transform.SetParent(parent);
            var offset = (position ?? original.transform.position) - original.transform.position;
            clone.transform.rotation = rotation ?? original.transform.rotation;
            clone.transform.MoveBy(offset);
            var copier = new Copier(map);
            foreach (var pair in map.ToArray())
                if (pair.Value is Component c && c is not Transform) copier.CopyFields(c);
            clone.AwakeIfActive();
            return clone;
        }

        private static GameObject CopyHierarchy(GameObject original, Dictionary<object, object> map)
        {
            var go = new GameObject(original.name)
            {
                layer = original.layer,
                m_activeSelf = original.m_activeSelf,
            };
            go.transform.position = original.transform.position;
            go.transform.rotation = original.transform.rotation;
            map[original] = go;
            map[original.transform] = go.transform;
            foreach (var component in original.m_components)
            {
                if (component is Transform) continue;
                var copy = (Component)component.MemberwiseClone();
                copy.m_destroyed = false;
                copy.m_keep = false;
                copy.m_awoken = false;
                copy.m_started = false;
                copy.gameObject = go;
                s_all.Add(copy);
                go.m_components.Add(copy);
                map[component] = copy;
            }
            foreach (var child in original.transform.m_children)
                CopyHierarchy(child.gameObject, map).transform.SetParent(go.transform);
            return go;
        }

        /// <summary>
        /// Points references into the copied hierarchy at the copies, and gives the copy its own
        /// instance of every plain game or Unity class it holds, as a serialised copy would.
        /// </summary>
        private sealed class Copier
        {
            private readonly Dictionary<object, object> _map;

            public Copier(Dictionary<object, object> map) => _map = map;

            public void CopyFields(object target)
            {
                for (var type = target.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                         BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly && field.FieldType.IsValueType) continue;
                        var value = field.GetValue(target);
                        var copy = Copy(value);
                        if (!ReferenceEquals(copy, value)) field.SetValue(target, copy);
                    }
                }
            }

            private object Copy(object value)
            {
                if (value == null || value is string || value.GetType().IsValueType) return value;
                if (_map.TryGetValue(value, out var mapped)) return mapped;
                if (value is Object) return value;
                var type = value.GetType();
                if (type.IsArray)
                {
                    var array = (Array)((Array)value).Clone();
                    _map[value] = array;
                    for (int i = 0; i < array.Length; i++) array.SetValue(Copy(array.GetValue(i)), i);
                    return array;
                }
                // The new collection holds the same items and keys, and they are not passed
                // through the map. A List of references to objects inside the copied hierarchy
                // therefore still points at the originals, whereas Unity's Instantiate points
                // serialised references of that kind at the clones.
                if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
                {
                    var items = ((IEnumerable)value).Cast<object>();
                    if (type.GetGenericTypeDefinition() == typeof(Stack<>)) items = items.Reverse();
                    var collection = type.GetGenericTypeDefinition() == typeof(Dictionary<,>)
                        ? Activator.CreateInstance(type, value)
                        : Activator.CreateInstance(type, CastTo(items, type.GetGenericArguments()[0]));
                    _map[value] = collection;
                    return collection;
                }
                if (!IsCopiedClass(type)) return value;
                var clone = MemberwiseCloneOf(value);
                _map[value] = clone;
                CopyFields(clone);
                return clone;
            }

            private static object CastTo(IEnumerable<object> items, Type elementType)
            {
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                foreach (var item in items) list.Add(item);
                return list;
            }

            private static bool IsCopiedClass(Type type) =>
                !typeof(Delegate).IsAssignableFrom(type) &&
                (string.IsNullOrEmpty(type.Namespace) || type.Namespace.StartsWith("UnityEngine"));

            private static readonly MethodInfo CloneMethod =
                typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

            private static object MemberwiseCloneOf(object value) => CloneMethod.Invoke(value, null);
        }
    }

    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.s_all.OfType<T>().Where(o => o).ToArray();
    }
}
