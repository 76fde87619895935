// Stand-in for the engine: scenes, loaded from the content a host or test registered by name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    internal class SceneData
    {
        static int s_nextHandle = 1;

        internal readonly string m_name;
        internal readonly int m_handle;
        internal bool m_loaded;

        internal SceneData(string name)
        {
            m_name = name;
            m_handle = s_nextHandle++;
        }
    }

    public struct Scene
    {
        readonly SceneData m_data;

        internal Scene(SceneData data)
        {
            m_data = data;
        }

        public string name
        {
            get { return m_data == null ? null : m_data.m_name; }
        }

        public bool isLoaded
        {
            get { return m_data != null && m_data.m_loaded; }
        }

        public int handle
        {
            get { return m_data == null ? 0 : m_data.m_handle; }
        }

        public int buildIndex
        {
            // Always -1 in this stub, whereas Unity gives the scene's index in the build settings
            // and uses -1 only for scenes not listed there.
            get { return -1; }
        }

        public bool IsValid()
        {
            return m_data != null;
        }

        public GameObject[] GetRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in PlayerLoop.AllGameObjects())
            {
                if (go.m_transform.m_parent == null && go.m_scene == m_data)
                {
                    roots.Add(go);
                }
            }
            return roots.ToArray();
        }

        public static bool operator ==(Scene a, Scene b)
        {
            return a.m_data == b.m_data;
        }

        public static bool operator !=(Scene a, Scene b)
        {
            return a.m_data != b.m_data;
        }

        public override bool Equals(object other)
        {
            return other is Scene && (Scene)other == this;
        }

        public override int GetHashCode()
        {
            return handle;
        }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> s_content = new Dictionary<string, Action>();
        static readonly List<SceneData> s_loaded = new List<SceneData>();
        static readonly List<KeyValuePair<AsyncOperation, Action>> s_pending = new List<KeyValuePair<AsyncOperation, Action>>();
        static SceneData s_active;
        static SceneData s_building;
        static SceneData s_dontDestroy;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static event Action<Scene> sceneUnloaded;

        internal static void Reset(bool keepContent)
        {
            if (!keepContent)
            {
                s_content.Clear();
            }
            s_loaded.Clear();
            s_pending.Clear();
            s_active = new SceneData("Untitled");
            s_active.m_loaded = true;
            s_loaded.Add(s_active);
            s_building = null;
            s_dontDestroy = new SceneData("DontDestroyOnLoad");
            s_dontDestroy.m_loaded = true;
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        internal static void Register(string name, Action build)
        {
            s_content[name] = build;
        }

        internal static SceneData CurrentTargetScene
        {
            get
            {
                if (s_active == null)
                {
                    Reset(true);
                }
                return s_building ?? s_active;
            }
        }

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (s_dontDestroy == null)
                {
                    Reset(true);
                }
                return s_dontDestroy;
            }
        }

        public static int sceneCount
        {
            get { return s_loaded.Count; }
        }

        public static Scene GetActiveScene()
        {
            return new Scene(CurrentTargetScene == s_building ? s_active : CurrentTargetScene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            foreach (SceneData d in s_loaded)
            {
                if (new Scene(d) == scene)
                {
                    s_active = d;
                    return true;
                }
            }
            return false;
        }

        public static Scene GetSceneAt(int index)
        {
            return new Scene(s_loaded[index]);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData d in s_loaded)
            {
                if (d.m_name == name)
                {
                    return new Scene(d);
                }
            }
            // This stub matches the exact name only, while Unity also accepts a scene's path or
            // the last part of its build-settings name.
            return new Scene(null);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            LoadSceneAsync(sceneName, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        /// <summary>The scene's content is built at the start of the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            s_pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Load(sceneName, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return UnloadSceneAsync(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            AsyncOperation op = new AsyncOperation();
            s_pending.Add(new KeyValuePair<AsyncOperation, Action>(op, () => Unload(scene)));
            return op;
        }

        [Obsolete]
        public static bool UnloadScene(string sceneName)
        {
            Unload(GetSceneByName(sceneName));
            // This stub always returns true, even when no scene has that name, whereas Unity
            // returns whether a scene was unloaded.
            return true;
        }

        internal static void ProcessPending()
        {
            while (s_pending.Count > 0)
            {
                KeyValuePair<AsyncOperation, Action> p = s_pending[0];
                s_pending.RemoveAt(0);
                p.Value();
                p.Key.Complete();
            }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData d in s_loaded.ToArray())
                {
                    Unload(new Scene(d));
                }
            }
            // Here a name with no registered content still gets a loaded, empty scene, after the
            // other scenes are unloaded in Single mode, whereas Unity logs an error and loads
            // nothing.
            SceneData data = new SceneData(sceneName);
            s_loaded.Add(data);
            if (mode == LoadSceneMode.Single)
            {
                s_active = data;
            }
            Action build;
            SceneData previous = s_building;
            s_building = data;
            PlayerLoop.BeginDeferred();
            try
            {
                if (s_content.TryGetValue(sceneName, out build))
                {
                    build();
                }
                else if (EngineHost.SceneMissing != null)
                {
                    EngineHost.SceneMissing(sceneName);
                }
            }
            catch (Exception e)
            {
                PlayerLoop.LogException(e);
            }
            finally
            {
                s_building = previous;
                data.m_loaded = true;
                PlayerLoop.EndDeferred();
            }
            if (sceneLoaded != null)
            {
                sceneLoaded(new Scene(data), mode);
            }
        }

        static void Unload(Scene scene)
        {
            if (!scene.IsValid())
            {
                return;
            }
            foreach (GameObject go in scene.GetRootGameObjects())
            {
                go.DestroyNow();
            }
            foreach (SceneData d in s_loaded.ToArray())
            {
                if (new Scene(d) == scene)
                {
                    d.m_loaded = false;
                    s_loaded.Remove(d);
                }
            }
            if (sceneUnloaded != null)
            {
                sceneUnloaded(scene);
            }
        }
    }
}
