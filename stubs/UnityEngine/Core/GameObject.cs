// Stand-in for the engine's GameObject: a named, tagged node holding components, active or not.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _isAsset;
        internal bool _isPlaceholder;
        internal Scene _scene;
        private Transform _transform;

        public GameObject()
            : this("New Game Object")
        {
        }

        public GameObject(string name)
            : this(name, false, typeof(Transform))
        {
        }

        public GameObject(string name, params Type[] components)
            : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool isAsset, Type transformType)
        {
            this.name = name;
            _isAsset = isAsset;
            _scene = SceneManager.GetActiveScene();
            _transform = (Transform)ObjectCloner.New(transformType);
            Attach(_transform);
            EngineLoop.Register(this);
        }

        public Transform transform => _transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for
        /// values outside that range.
        /// </summary>
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        internal Scene scene => transform.root.gameObject._scene;

        public bool activeInHierarchy
        {
            get
            {
                if (_destroyed || _isAsset)
                {
                    return false;
                }
                for (Transform t = _transform; t != null; t = t.parent)
                {
                    if (!t.gameObject._activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
            {
                return;
            }
            bool wasActive = activeInHierarchy;
            _activeSelf = value;
            Lifecycle.ActivationChanged(this, wasActive);
        }

        public bool CompareTag(string tag) => this.tag == tag;

        public static GameObject Find(string name) => EngineLoop.FindGameObject(name);

        // For the host: a prefab built in code, outside the scene (no lifecycle until it is instantiated).
        public static GameObject CreatePrefab(string name) => new GameObject(name, true, typeof(Transform));

        public static IReadOnlyList<GameObject> SceneRoots() => EngineLoop.SceneRoots();

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
        }

        internal void ReplaceTransform(Transform replacement)
        {
            Transform old = _transform;
            replacement._gameObject = this;
            replacement.TakeOver(old);
            _components[_components.IndexOf(old)] = replacement;
            _transform = replacement;
            old._destroyed = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = AddComponentRaw(componentType);
            if (activeInHierarchy)
            {
                Lifecycle.Awaken(component);
            }
            return component;
        }

        internal Component AddComponentRaw(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in require._types)
                {
                    if (needed != null && GetComponent(needed) == null && !needed.IsAbstract)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(_transform))
                {
                    ReplaceTransform((Transform)ObjectCloner.New(componentType));
                }
                return _transform;
            }
            Component component = (Component)ObjectCloner.New(componentType);
            Attach(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    return found;
                }
            }
            return Supply(typeof(T)) is T supplied ? supplied : default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    return c;
                }
            }
            return Supply(type);
        }

        // A blank placeholder stands for an object the scene would have built: asked for an engine
        // component it does not have, it adds a blank one.
        private Component Supply(Type type)
        {
            if (!_isPlaceholder || _destroyed || type.Assembly != typeof(GameObject).Assembly || type.IsAbstract || !typeof(Component).IsAssignableFrom(type))
            {
                return null;
            }
            return AddComponent(type);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in _components)
            {
                if (type.IsInstanceOfType(c) && !c._destroyed)
                {
                    found.Add(c);
                }
            }
            return found.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in _components)
            {
                if (c is T found && !c._destroyed)
                {
                    results.Add(found);
                }
            }
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go._activeSelf)
            {
                return;
            }
            foreach (Component c in go._components)
            {
                if (c is T match && !c._destroyed)
                {
                    found.Add(match);
                }
            }
            foreach (Transform child in go.transform._children)
            {
                CollectInChildren(child.gameObject, includeInactive, found);
            }
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }
    }
}
