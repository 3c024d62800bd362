/*
 * Loads the main menu scene by build index with a configurable load mode, on request or, when
 * enabled, whenever the Cancel axis reads positive; load failures are logged instead of thrown.
 */
using TheStrive.Manager;
using TheStrive.SceneManagement;
using UnityEngine;
using Exception = System.Exception;

namespace TheStrive.UI {
    public class MainMenuLoader : MonoBehaviour {
        [SerializeField] private int                      mainMenuIndex;
        [SerializeField] private UnityEngine.SceneManagement.LoadSceneMode loadSceneMode;
        [SerializeField] private bool                     listenToButtonPress;
        private                  void Update() {
            // GetAxisRaw stays positive while the button is held, so the load is requested on
            // every such frame.
            if (listenToButtonPress && Input.GetAxisRaw("Cancel") > 0f) {
                TryLoadMainMenu();
            }
        }

        public void TryLoadMainMenu() {
            try {
                SceneManager.Instance.LoadScene(mainMenuIndex, loadSceneMode);
            } catch (Exception exception) {
                Debug.LogException(exception);
                Debug.LogError("Could not load main menu");
            }
        }
    }
}
