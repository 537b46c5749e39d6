// Stand-in for the Unity engine's SceneManager: a scene is built by the builder the host registered;
// a load happens at the start of the next frame and destroys what isn't DontDestroyOnLoad.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal string sceneName;
        public string name { get { return sceneName; } }
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static Scene active;

        /// <summary>
        /// Gives a scene with a null name before any Single load; Unity always has an active scene.
        /// </summary>
        public static Scene GetActiveScene() { return active; }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

        public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation();
            PlayerLoop.pending.Add(() => Load(sceneName, mode, op));
            return op;
        }

        static void Load(string sceneName, LoadSceneMode mode, AsyncOperation op)
        {
            if (!op.allowSceneActivation)
            {
                PlayerLoop.pending.Add(() => Load(sceneName, mode, op));
                return;
            }
            // An unregistered name is reported only once the load runs, and op never completes;
            // Unity's LoadSceneAsync reports it at once and returns null.
            if (!builders.TryGetValue(sceneName, out Action build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (GameObject go in PlayerLoop.SceneObjects())
                    if (go.transform.parent == null && !go.dontDestroy) PlayerLoop.DestroyNow(go);
            Scene scene = new Scene { sceneName = sceneName };
            if (mode == LoadSceneMode.Single) active = scene;
            PlayerLoop.building++;
            try
            {
                build();
            }
            finally
            {
                PlayerLoop.building--;
            }
            PlayerLoop.RefreshAll();
            op.Complete();
        }

        internal static void ResetForStandIn() { active = default(Scene); }
    }
}
