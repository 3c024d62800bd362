/*
 * Shows the saved character's traits in the preview when the scene starts, and loads the game
 * scene by build index when the player proceeds.
 */
using TheStrive.Helper;
using TheStrive.SceneManagement;
using TheStrive.UI.Customization;
using UnityEngine;

namespace TheStrive.UI.PreGame {
    public class PreGameMenuController : MonoBehaviour {
        [SerializeField] private CharacterPreviewUpdater previewUpdater;
        [SerializeField] private int                     gameSceneBuildIndex;

        private void Start() {
            previewUpdater.UpdateCharacterPreview(ResourceManager.LoadCharacterDetails().Traits);
        }
        
        public void ProceedToGameScene() {
            Debug.Log("Proceed Triggered");
            SceneManager.Instance.LoadScene(gameSceneBuildIndex);
        }
    }
}
