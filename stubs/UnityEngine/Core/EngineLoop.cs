// Stand-in for the engine's player loop: the object registry, lifecycle calls, frames and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The host drives the engine through this class: Step runs one whole frame.</summary>
    public static class EngineLoop
    {
        private struct PendingDestroy
        {
            public Object Target;
            public float Time;
        }

        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<PendingDestroy> _destroys = new List<PendingDestroy>();

        public static int FrameCount { get; private set; }

        internal static bool InEndOfFrame { get; private set; }

        /// <summary>Runs one frame: Start, FixedUpdate, Update, coroutines, LateUpdate, layout, end of frame, Destroy.</summary>
        public static void Step()
        {
            FrameCount++;
            Time.Advance();
            Input.BeginFrame();
            try
            {
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    if (!mb._started && mb._awoken && mb.isActiveAndEnabled && !mb._destroyed)
                    {
                        mb._started = true;
                        if (Lifecycle.Call(mb, "Start") is IEnumerator routine)
                        {
                            mb.StartCoroutine(routine);
                        }
                    }
                }
                // FixedUpdate runs exactly once per frame here, however much time has passed;
                // Unity calls it zero or more times a frame, once for each fixed timestep that has
                // elapsed.
                CallOnActive("FixedUpdate");
                CallOnActive("Update");
                RunCoroutines();
                CallOnActive("LateUpdate");
                // The canvases' layout pass: each active layout group places its children.
                foreach (MonoBehaviour mb in _behaviours.ToArray())
                {
                    // Every active group lays out its children every frame, whether or not
                    // anything changed; Unity rebuilds only layouts that are marked for rebuild,
                    // just before the canvases render.
                    if (mb is UI.LayoutGroup group && !mb._destroyed && mb.isActiveAndEnabled)
                    {
                        group.SetLayoutHorizontal();
                        group.SetLayoutVertical();
                    }
                }
                InEndOfFrame = true;
                RunCoroutines();
                InEndOfFrame = false;
                // Pending destroys run here, after the end-of-frame coroutines; Unity finishes
                // destruction before rendering, and so before WaitForEndOfFrame resumes.
                RunDestroys();
                _objects.RemoveAll(go => go._destroyed);
                _behaviours.RemoveAll(mb => mb._destroyed);
            }
            finally
            {
                InEndOfFrame = false;
                Input.EndFrame();
            }
        }

        /// <summary>Destroys every object and clears the engine's state.</summary>
        public static void Reset()
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (!go._destroyed && go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            _objects.Clear();
            _behaviours.Clear();
            _coroutines.Clear();
            _destroys.Clear();
            FrameCount = 0;
            InEndOfFrame = false;
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Unload();
            Application.QuitRequested = false;
        }

        private static void CallOnActive(string method)
        {
            foreach (MonoBehaviour mb in _behaviours.ToArray())
            {
                if (mb._started && !mb._destroyed && mb.isActiveAndEnabled)
                {
                    Lifecycle.Call(mb, method);
                }
            }
        }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void Register(MonoBehaviour mb)
        {
            _behaviours.Add(mb);
        }

        internal static IReadOnlyList<GameObject> SceneRoots()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in _objects)
            {
                if (!go._destroyed && !go._isAsset && go.transform.parent == null)
                {
                    roots.Add(go);
                }
            }
            return roots;
        }

        internal static int RootIndex(Transform t) => ((List<GameObject>)SceneRoots()).IndexOf(t.gameObject);

        internal static void SetRootIndex(Transform t, int index)
        {
            List<GameObject> roots = (List<GameObject>)SceneRoots();
            roots.Remove(t.gameObject);
            _objects.Remove(t.gameObject);
            index = Mathf.Clamp(index, 0, roots.Count);
            _objects.Insert(index < roots.Count ? _objects.IndexOf(roots[index]) : _objects.Count, t.gameObject);
        }

        internal static GameObject FindGameObject(string name)
        {
            // A leading slash is dropped, so "/Name" matches an active object of that name at any
            // depth; in Unity a leading slash limits the search to root objects.
            string path = name.TrimStart('/');
            int slash = path.IndexOf('/');
            foreach (GameObject go in _objects)
            {
                if (go._destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (slash < 0 && go.name == path)
                {
                    return go;
                }
                if (slash >= 0 && go.transform.parent == null && go.name == path.Substring(0, slash))
                {
                    Transform found = go.transform.Find(path.Substring(slash + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
            }
            return null;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in _objects.ToArray())
            {
                if (go._destroyed || !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                }
                foreach (Component c in go._components.ToArray())
                {
                    if (type.IsInstanceOfType(c) && !c._destroyed)
                    {
                        yield return c;
                    }
                }
            }
        }

        internal static void AddCoroutine(Coroutine coroutine)
        {
            _coroutines.Add(coroutine);
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine c in _coroutines.ToArray())
            {
                if (!c.Finished && c.Ready())
                {
                    c.Advance();
                }
            }
            _coroutines.RemoveAll(c => c.Finished);
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            _destroys.Add(new PendingDestroy { Target = target, Time = Time.time + delay });
        }

        private static void RunDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                foreach (PendingDestroy pending in _destroys.ToArray())
                {
                    if (pending.Time <= Time.time && _destroys.Remove(pending))
                    {
                        any = true;
                        if (!pending.Target._destroyed)
                        {
                            DestroyNow(pending.Target);
                        }
                    }
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            if (target is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    Lifecycle.Deactivate(go);
                }
                DestroyTree(go);
                go.transform._parent?._children.Remove(go.transform);
                go.transform._parent = null;
            }
            else if (target is Transform t)
            {
                // Destroying a Transform here destroys its whole game object; Unity refuses to
                // destroy a Transform component and reports an error instead.
                DestroyNow(t.gameObject);
            }
            else if (target is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Lifecycle.SetEnabledState(mb, false);
                    mb.StopAllCoroutines();
                    if (mb._awoken)
                    {
                        Lifecycle.Call(mb, "OnDestroy");
                    }
                }
                c.gameObject?._components.Remove(c);
                c._destroyed = true;
            }
            else
            {
                if (target is ScriptableObject)
                {
                    Lifecycle.Call(target, "OnDisable");
                    Lifecycle.Call(target, "OnDestroy");
                }
                target._destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go._components.ToArray())
            {
                if (c is MonoBehaviour mb && !mb._destroyed)
                {
                    mb.StopAllCoroutines();
                    if (mb._awoken)
                    {
                        Lifecycle.Call(mb, "OnDestroy");
                    }
                }
                c._destroyed = true;
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                DestroyTree(child.gameObject);
            }
            go._destroyed = true;
        }
    }

    /// <summary>Finds and calls the lifecycle methods (Awake, OnEnable, Start…) by name, as the engine does.</summary>
    internal static class Lifecycle
    {
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

        public static object Call(Object target, string method)
        {
            MethodInfo info = Find(target.GetType(), method);
            if (info == null)
            {
                return null;
            }
            try
            {
                return info.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static MethodInfo Find(Type type, string method)
        {
            if (_methods.TryGetValue((type, method), out MethodInfo info))
            {
                return info;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
                if (info != null)
                {
                    break;
                }
            }
            _methods[(type, method)] = info;
            return info;
        }

        /// <summary>Awake once, then OnEnable when enabled, for a component on an active object.</summary>
        public static void Awaken(Component component)
        {
            if (!(component is MonoBehaviour mb) || mb._destroyed)
            {
                return;
            }
            if (!mb._awoken)
            {
                mb._awoken = true;
                EngineLoop.Register(mb);
                Call(mb, "Awake");
            }
            SetEnabledState(mb, mb.enabled && mb.gameObject.activeInHierarchy);
        }

        /// <summary>Calls OnEnable or OnDisable when the behaviour's running state changes.</summary>
        public static void SetEnabledState(MonoBehaviour mb, bool running)
        {
            if (mb._awoken && !mb._destroyed && mb._onEnableCalled != running)
            {
                mb._onEnableCalled = running;
                Call(mb, running ? "OnEnable" : "OnDisable");
            }
        }

        public static void EnabledChanged(Behaviour behaviour, bool enabled)
        {
            if (behaviour is MonoBehaviour mb)
            {
                SetEnabledState(mb, enabled && mb.gameObject != null && mb.gameObject.activeInHierarchy);
            }
        }

        public static void ActivationChanged(GameObject go, bool wasActive)
        {
            bool nowActive = go.activeInHierarchy;
            if (nowActive == wasActive)
            {
                return;
            }
            if (nowActive)
            {
                List<Component> components = new List<Component>();
                Collect(go, components);
                foreach (Component c in components)
                {
                    if (!c._destroyed && c.gameObject.activeInHierarchy)
                    {
                        Awaken(c);
                    }
                }
            }
            else
            {
                Deactivate(go);
            }
        }

        /// <summary>OnDisable and coroutine stop for a subtree that was active and is going away.</summary>
        public static void Deactivate(GameObject go)
        {
            List<Component> components = new List<Component>();
            Collect(go, components);
            foreach (Component c in components)
            {
                if (c is MonoBehaviour mb && mb._awoken && !mb._destroyed)
                {
                    mb.StopAllCoroutines();
                    SetEnabledState(mb, false);
                }
            }
        }

        private static void Collect(GameObject go, List<Component> components)
        {
            components.AddRange(go._components);
            foreach (Transform child in go.transform._children.ToArray())
            {
                if (child.gameObject._activeSelf)
                {
                    Collect(child.gameObject, components);
                }
            }
        }
    }
}
