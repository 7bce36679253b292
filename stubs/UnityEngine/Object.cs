// Stand-in for the Unity engine's object model: game objects with components in a child hierarchy,
// waking, copying and destroying them. Not the engine; only what the mod and its host call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
    }

    public class Object
    {
        private string _name;
        internal bool _destroyed;

        public virtual string name
        {
            get => _name;
            set => _name = value;
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed;
            bool bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o && this == o;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction happens at once in this stub and no OnDestroy is sent, while Unity delays it
        /// until after the current Update loop and sends OnDestroy to the object's behaviours. A
        /// Transform is passed over silently here, where Unity logs an error instead.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                foreach (GameObject part in gameObject.Tree())
                {
                    part._destroyed = true;
                    part._components.ForEach(component => component._destroyed = true);
                    GameObject.s_live.Remove(part);
                }

                gameObject.transform.SetParent(null, false);
            }
            else if (obj is Component component && !(obj is Transform))
            {
                component._destroyed = true;
                component.gameObject._components.Remove(component);
            }
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Copy(original, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.Wake();
            return copy;
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = Copy(original, parent);
            copy.name = original.name + "(Clone)";
            copy.Wake();
            return copy;
        }

        // Copies every component's fields; the copy is not woken until its whole tree exists.
        private static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { _active = original._active };
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            foreach (Component component in original._components.Where(c => !(c is Transform)))
            {
                // A shallow field copy: references that point into the original's tree still point
                // at the original, while Unity's Instantiate remaps references within the copied
                // hierarchy to the copy.
                Component clone = (Component)component.MemberwiseClone();
                clone._gameObject = copy;
                if (clone is MonoBehaviour behaviour)
                {
                    behaviour._awake = behaviour._started = false;
                }

                copy._components.Add(clone);
            }

            foreach (Transform child in original.transform._children)
            {
                Copy(child.gameObject, copy.transform);
            }

            return copy;
        }

        // Prefabs sit under inactive parents, so they are never found.
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.s_live.Where(o => o.activeInHierarchy).SelectMany(o => o._components).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> s_live = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { _gameObject = this };
            _components.Add(transform);
            s_live.Add(this);
        }

        public Transform transform { get; }

        public bool activeInHierarchy => _active && (transform._parent == null || transform._parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Only Awake can follow here, while Unity also sends OnEnable on activation and
            // OnDisable on deactivation.
            _active = value;
            Wake();
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component._gameObject = this;
            _components.Add(component);
            Wake();
            return component;
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return Tree().Where(o => includeInactive || o.activeInHierarchy).SelectMany(o => o._components).OfType<T>().ToArray();
        }

        internal IEnumerable<GameObject> Tree()
        {
            return new[] { this }.Concat(transform._children.ToList().SelectMany(child => child.gameObject.Tree()));
        }

        // Awake runs once, on behaviours of objects that are active in the world.
        internal void Wake()
        {
            foreach (MonoBehaviour behaviour in Tree().Where(o => o.activeInHierarchy).SelectMany(o => o._components.OfType<MonoBehaviour>()).ToList())
            {
                if (!behaviour._awake)
                {
                    behaviour._awake = true;
                    behaviour.Send("Awake");
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name
        {
            get => _gameObject.name;
            set => _gameObject.name = value;
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so toggling it sends no OnEnable or OnDisable as Unity's
        /// enabled property does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awake;
        internal bool _started;

        // Calls the engine message (Awake, Start, Update, ...) the most derived class declares.
        internal void Send(string message)
        {
            for (Type type = GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(this, null);
                    }
                    catch (TargetInvocationException e)
                    {
                        // The engine logs a behaviour's exception and goes on with the frame.
                        Debug.LogException(e.InnerException);
                    }

                    return;
                }
            }
        }
    }

    public sealed class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.position + _parent.rotation * localPosition;
            set => localPosition = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            _parent?._children.Remove(this);
            _parent = parent;
            _parent?._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }
}
