using System;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TheStrive.SceneManagement {
    /// <summary>
    /// persistent access point for loading scenes by build index and for quitting; the menus and the
    /// game reach it through Instance, so it lives in the first scene and survives every load
    /// </summary>
    public class SceneManager : APersistantSingletonManagerScript<SceneManager> {
        public void LoadScene(int buildIndex) {
            LoadScene(buildIndex, LoadSceneMode.Single);
        }

        public void LoadScene(int buildIndex, LoadSceneMode loadSceneMode) {
            UnityEngine.SceneManagement.SceneManager.LoadScene(buildIndex, loadSceneMode);
        }

        /// <summary>
        /// onComplete gets the operation once the scene is loaded
        /// </summary>
        public void LoadSceneAsync(int buildIndex, Action<AsyncOperation> onComplete, LoadSceneMode loadSceneMode) {
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(buildIndex, loadSceneMode).completed += onComplete;
        }

        public bool TryGetLoadedScene(int buildIndex, out Scene scene) {
            scene = UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(buildIndex);
            return scene.IsValid() && scene.isLoaded;
        }

        public void QuitApplication() {
            Application.Quit();
        }
    }
}
