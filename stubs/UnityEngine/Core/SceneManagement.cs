// Stand-in for the engine's UnityEngine.SceneManagement: named scenes that hold what the host gives them (else nothing).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    internal struct Scene : IEquatable<Scene>
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; }

        internal GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in GameObject.SceneRoots())
            {
                if (go.scene == this)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.name == b.name;
        public static bool operator !=(Scene a, Scene b) => a.name != b.name;
        public bool Equals(Scene other) => name == other.name;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => name?.GetHashCode() ?? 0;
    }

    /// <summary>Scenes are names: loading one adds the name and makes the objects the host set for it, unloading destroys the objects that belong to it at the end of the frame, as Destroy does.</summary>
    public static class SceneManager
    {
        private const string MainSceneName = "main";

        private static readonly List<string> _loaded = new List<string> { MainSceneName };
        private static Scene _active = new Scene(MainSceneName);
        private static readonly Dictionary<string, GameObject> _contents = new Dictionary<string, GameObject>();

        internal static Scene DontDestroyOnLoadScene => new Scene("DontDestroyOnLoad");

        internal static Scene GetActiveScene() => _active;

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (GameObject root in GameObject.SceneRoots())
                {
                    if (root.scene != DontDestroyOnLoadScene)
                    {
                        Object.Destroy(root);
                    }
                }
                _loaded.Clear();
                _active = new Scene(sceneName);
            }
            if (!_loaded.Contains(sceneName))
            {
                _loaded.Add(sceneName);
                if (_contents.TryGetValue(sceneName, out GameObject content))
                {
                    Object.Instantiate(content)._scene = new Scene(sceneName);
                }
            }
        }

        // For the host: what a named scene holds, built as a prefab; each load of the scene makes a copy in it.
        public static void SetContent(string sceneName, GameObject prefab)
        {
            _contents[sceneName] = prefab;
        }

        public static bool UnloadScene(string sceneName)
        {
            if (!_loaded.Remove(sceneName))
            {
                return false;
            }
            Scene scene = new Scene(sceneName);
            // Its objects go at the end of the frame, as destroyed objects do.
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                Object.Destroy(root);
            }
            return true;
        }

        internal static void Reset()
        {
            _contents.Clear();
            _loaded.Clear();
            _loaded.Add(MainSceneName);
            _active = new Scene(MainSceneName);
        }
    }
}
