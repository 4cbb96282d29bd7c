// Stand-in for Unity's engine runtime (UnityEngine): scenes, scene loading and Resources.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        internal readonly string name;
        internal readonly List<GameObject> roots = new List<GameObject>();
        internal bool loaded = true;

        internal SceneData(string name)
        {
            this.name = name;
        }
    }

    internal sealed class SceneOp
    {
        internal string name;
        internal SceneManagement.LoadSceneMode mode;
        internal SceneData unload;
        internal AsyncOperation operation = new AsyncOperation();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    public static class Resources
    {
        public static Object Load(string path)
        {
            GameObject prefab;
            return Engine.Prefabs.TryGetValue(path, out prefab) ? prefab : null;
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object found = Load(path);
            return found != null && systemTypeInstance.IsInstanceOfType(found) ? found : null;
        }

    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;
        public bool isLoaded => data != null && data.loaded;

        public GameObject[] GetRootGameObjects() =>
            data == null ? new GameObject[0] : data.roots.FindAll(g => !g.destroyed).ToArray();
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        // The DontDestroyOnLoad scene is not counted.
        public static int sceneCount => Engine.Scenes.Count;
        public static Scene GetActiveScene() => new Scene(Engine.Active);
        public static Scene GetSceneAt(int index) => new Scene(Engine.Scenes[index]);
        public static Scene GetSceneByName(string name) => new Scene(Engine.Scenes.Find(s => s.name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.data == Engine.Ddol)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not valid.");
            }
            SceneData old = Engine.Active;
            if (old != scene.data)
            {
                Engine.Active = scene.data;
                RaiseActiveSceneChanged(old, scene.data);
            }
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        /// <summary>
        /// This stub builds the scene during the call itself, so its objects exist and have been
        /// woken when LoadScene returns. Unity's LoadScene completes the load in the following
        /// frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadNow(SceneName(sceneName), mode);

        // The scene is built during a later RunFrame; progress rises over two frames.
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string name = SceneName(sceneName);
            if (!Engine.SceneBuilders.ContainsKey(name))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            SceneOp op = new SceneOp { name = name, mode = mode };
            Engine.SceneOps.Add(op);
            return op.operation;
        }

        // The scene's objects are destroyed during the next RunFrame.
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded || scene.data == Engine.Ddol)
            {
                throw new ArgumentException("Scene to unload is invalid");
            }
            SceneOp op = new SceneOp { unload = scene.data };
            Engine.SceneOps.Add(op);
            return op.operation;
        }

        private static string SceneName(string pathOrName) => Path.GetFileNameWithoutExtension(pathOrName);

        internal static void RaiseActiveSceneChanged(SceneData old, SceneData now)
        {
            UnityAction<Scene, Scene> handlers = activeSceneChanged;
            if (handlers == null)
            {
                return;
            }
            foreach (UnityAction<Scene, Scene> handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(new Scene(old), new Scene(now));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void Reset() => activeSceneChanged = null;
    }
}
