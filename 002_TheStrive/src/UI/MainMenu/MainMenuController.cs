/*
 * Two button-callable methods that forward to SceneManager.Instance: one loads the scene at
 * playSceneBuildIndex, and the other quits the application.
 */
using TheStrive.Manager;
using TheStrive.SceneManagement;
using UnityEngine;

namespace TheStrive.UI.MainMenu
{
    public class MainMenuController : MonoBehaviour
    {
        #region Serialized Fields ***

        /// <summary>
        /// Passed unchanged to LoadScene; nothing here checks its range.
        /// </summary>
        [SerializeField] private int playSceneBuildIndex;

        #endregion

        #region Methods ***

        //called from button
        public void ContinueToPlayScene()
        {
            SceneManager.Instance.LoadScene(playSceneBuildIndex);
        }

        //called from button
        public void QuitGame()
        {
            SceneManager.Instance.QuitApplication();
        }

        #endregion
    }
}
