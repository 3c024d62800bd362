// Stand-in for UnityEngine.SceneManagement: scenes by build index, single and additive loads, sceneLoaded.
// Not Unity's code. The host lists the scenes and builds their contents (Host.AddScene); a load happens at the
// start of the next frame, as Unity's does, and sceneLoaded follows the new scene's Awake and OnEnable.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    public struct Scene
    {
        private readonly Host.SceneData _data;

        internal Scene(Host.SceneData data) { _data = data; }

        public int buildIndex => _data?.buildIndex ?? -1;
        public bool isLoaded => _data != null && _data.loaded;
        public bool IsValid() => _data != null;
        public GameObject[] GetRootGameObjects() => _data == null ? Array.Empty<GameObject>() : Host.Roots(_data);
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Host.QueueLoad(sceneBuildIndex, mode);

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Host.QueueLoad(sceneBuildIndex, mode);

        /// <summary>A loaded scene with that build index, or an invalid one.</summary>
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var scene in Host.LoadedScenes)
                if (scene.buildIndex == buildIndex) return new Scene(scene);
            return default;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode) => sceneLoaded?.Invoke(scene, mode);

        internal static void Clear() => sceneLoaded = null;
    }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
        private Action<AsyncOperation> _completed;

        public bool isDone { get; private set; }

        /// <summary>Raised when the load is done; a handler added after that runs at once.</summary>
        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value(this);
                else _completed += value;
            }
            remove => _completed -= value;
        }

        internal void Complete()
        {
            isDone = true;
            _completed?.Invoke(this);
        }
    }
}
