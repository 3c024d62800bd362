/*
 * Drives one play session. On Awake it loads the saved character details, skins the character,
 * defers switching it off and starts an additive load of the starting level scene. When that load
 * finishes, it applies the character's traits to the level and the wind effect and sets the
 * initial camera bounds. It then waits for the pre-game timer before activating the player and
 * starting the in-game timer, whose expiry counts as a loss. Screen changes fade out, swap the
 * camera bounds in the fade-out handler and fade back in, and movement returns only through
 * EndTransition. Win and loss both save a ranking entry and show their message after the
 * character's animation.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using PC2D;
using PlayerController.Input;
using TheStrive.Camera;
using TheStrive.Character;
using TheStrive.DataClasses;
using TheStrive.DataClasses.Events;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TheStrive.Level;
using TheStrive.Manager;
using TheStrive.SceneManagement;
using TheStrive.Timer;
using TheStrive.UI.MessageDisplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using SceneManager = TheStrive.SceneManagement.SceneManager;


namespace TheStrive {
    /// <summary>
    /// Execution order 5 runs this component's Awake and Update after scripts at the default order
    /// of 0.
    /// </summary>
    [DefaultExecutionOrder(5)]
    public class GamePlayManager : APersistantSingletonManagerScript<GamePlayManager> {
        /// <summary>
        /// Build index of the level scene that Awake loads additively and that is then searched for
        /// its LevelManager.
        /// </summary>
        [SerializeField] private int startingLevelBuildIndex;
        [SerializeField] private int mainMenuSceneBuildIndex   = 0;
        [SerializeField] private int postGameSceneBuildIndex   = 4;
        [Header("ObjectReferences"), SerializeField] private GameObject playerCharacter;
        private CharacterEventRelay              _playerCharacterEventRelay;
        private CharacterAnimationCallbackRelay  _characterAnimationCallbackRelay;
        [SerializeField] private GameObject      windEffect;
        [SerializeField] private Timer.Timer     inGameTimer;
        [SerializeField] private Timer.Timer     preGamePauseTimer;
        [SerializeField] private MessageDisplay  preGameMessage;
        [SerializeField] private MessageDisplay  winMessage;
        [SerializeField] private MessageDisplay  loseMessage;

        /// <summary>
        /// Elapsed play time is the timer duration minus the time left, e.g. 360 s with 100 s left
        /// gives 260 s; SaveRunDetails records this value.
        /// </summary>
        public  float CurrentTimeInGame   => inGameTimer.TimerDuration - inGameTimer.RemainingTime;
        /// <summary>
        /// Reads only the final character of the current restraint's name as a digit, so a name
        /// ending in 3 gives 3; a name not ending in a digit makes int.Parse throw. Valid only once
        /// _currentCameraRestraint is set.
        /// </summary>
        public  int   CurrentScreenIndex => int.Parse(_currentCameraRestraint.name[^1].ToString());

        private LevelManager          _currentLevelManager;
        private PolygonCollider2D     _currentCameraRestraint;
        /// <summary>
        /// Holds the screen a transition is heading to, between StartTransition and the fade-out
        /// handler that applies it.
        /// </summary>
        private PolygonCollider2D     _targetCameraRestraint;

        /// <summary>
        /// When isRespawnLimited is set, RespawnCharacter ignores the respawn point it is given and
        /// uses limitedRespawnInformation instead.
        /// </summary>
        [SerializeField] private PlayerRespawnOptions playerRespawnOptions;
        
        public        UnityEvent      screenTransitionStarted;
        public        UnityEvent      screenTransitionComplete;
        public        UnityEvent      gameStarted;
        public        UnityEvent      gameWon;
        public        UnityEvent      gameLost;
        private       CharacterDetails _characterDetails;

        /// <summary>
        /// Raised with the new CurrentScreenIndex each time a transition swaps the camera bounds.
        /// </summary>
        public IntEvent currentScreenIndexUpdated;

        
        protected override void Awake() {
            // Details are loaded first because SetUpCharacter and, later, the trait switches read
            // them.
            _characterDetails = ResourceManager.LoadCharacterDetails();
            SetUpCharacter();
            // A coroutine defers deactivation to the end of the frame; ActivatePlayer stops all
            // coroutines, so a still-pending deactivation cannot switch the player off after
            // activation.
            DeactivatePlayer(true);
            // Loads the level without unloading the current scene; the callback runs once the
            // async load finishes.
            TryLoadLevel(startingLevelBuildIndex, StartTransitionToInitialLevelWhenLoaded);
        }

        private void SetUpCharacter() {
            _playerCharacterEventRelay             = playerCharacter.GetComponentInChildren<CharacterEventRelay>();
            _characterAnimationCallbackRelay       = playerCharacter.GetComponentInChildren<CharacterAnimationCallbackRelay>();
            // After a respawn, movement comes back only through this listener, because
            // RespawnCharacter disallows movement as its last step.
            _characterAnimationCallbackRelay.respawnAnimationComplete.AddListener(AllowPlayerMovement);
            var characterSpriteSwitcher = playerCharacter.GetComponentInChildren<CharacterSpriteSwitcher>();
            if(characterSpriteSwitcher) {
                characterSpriteSwitcher.SwitchToSpriteSet(_characterDetails.GetCharacterID());
            } else {
                Debug.LogWarning("Couldn't switch the characters sprites, as no CharacterSpriteSwitcher was found.");
            }
        }

        private void StartTransitionToInitialLevelWhenLoaded(AsyncOperation asyncOperation) {
            DisallowPlayerMovement();
            // FindLevelManager returns null when none is found, and the following lines use the
            // result directly, so the starting scene must contain a LevelManager.
            _currentLevelManager   = FindLevelManager(startingLevelBuildIndex);
            // Runs before the pre-game pause starts, so puzzles, obstacles, wind and respawn
            // limits are already set when play begins.
            PerformTraitModification();
            CameraManager.Instance.ChangeCameraRestraints(_currentLevelManager.InitialCameraBoundingShape);
            _currentCameraRestraint = _currentLevelManager.InitialCameraBoundingShape;
            // The game proper starts only when the pre-game pause timer runs out.
            preGamePauseTimer.timeIsUp.AddListener(StartGame);
            preGamePauseTimer.StartTimer();
        }
        private void StartGame()
        {
            preGameMessage.HideMessage();
            CameraManager.Instance.FadeIn();
            ActivatePlayer();
            StartInGameTimer();
            gameStarted?.Invoke();
        }

        private void StartInGameTimer() {
            // Running out of in-game time counts as a loss.
            inGameTimer.timeIsUp.AddListener(TriggerLose);
            inGameTimer.StartTimer();
        }

        private LevelManager FindLevelManager(int levelBuildIndex) {
            // Searches only the root objects of the already loaded scene and their children,
            // returning the first LevelManager found.
            if (SceneManager.Instance.TryGetLoadedScene(levelBuildIndex, out Scene scene)) {
                var sceneRootObjects = scene.GetRootGameObjects();
                
                foreach (var rootObject in sceneRootObjects) {
                    var result = rootObject.GetComponentInChildren<LevelManager>();
                    if (result) {
                        return result;
                    }
                }
            }
            Debug.LogWarning("level manager could not be found in initially loaded scene");
            return null;
        }

        private void TryLoadLevel(int levelBuildIndex, Action<AsyncOperation> onCompleteFunc) {
            SceneManager.Instance.LoadSceneAsync(levelBuildIndex, onCompleteFunc, LoadSceneMode.Additive);
        }

        public bool TryTransitionToScreen(PolygonCollider2D targetCameraRestraint) {
            // Compares references, so asking for the current screen does nothing and returns
            // false.
            var transitionNecessary = targetCameraRestraint != _currentCameraRestraint;
            if (transitionNecessary) {
                _targetCameraRestraint = targetCameraRestraint;
                StartTransition();
            }

            return transitionNecessary;
        }

        private void StartTransition() {
            // Input is locked and horizontal input cleared so the character does not keep walking
            // during the fade.
            DisallowPlayerMovement();
            InputManager.Instance.SetHorizontalMovementInput(null);
            // The handler removes itself after running, so a later fade-out does not swap the
            // bounds again.
            CameraManager.Instance.fadeOutComplete.AddListener(OnFadeOutCompleteHandler);
            CameraManager.Instance.FadeOut();
            screenTransitionStarted?.Invoke();
        }

        private void OnFadeOutCompleteHandler() {
            // Bounds are swapped while the screen is faded out, and the index event fires before
            // fading back in.
            CameraManager.Instance.ChangeCameraRestraints(_targetCameraRestraint);
            _currentCameraRestraint = _targetCameraRestraint;
            currentScreenIndexUpdated?.Invoke(CurrentScreenIndex);
            CameraManager.Instance.FadeIn();
            CameraManager.Instance.fadeOutComplete.RemoveListener(OnFadeOutCompleteHandler);
        }

        /// <summary>
        /// Restores movement and reports completion; nothing in the fade chain calls this, so it is
        /// invoked from outside or by RespawnCharacter.
        /// </summary>
        public void EndTransition() {
            AllowPlayerMovement();
            screenTransitionComplete?.Invoke();
        }
        
        /// <summary>
        /// Maps each of the four character traits to a level or effect setting; each switch throws
        /// ArgumentOutOfRangeException for an enum value it does not list. Needs
        /// _currentLevelManager to be set.
        /// </summary>
        private void PerformTraitModification() {
            switch (_characterDetails.Gender) {
                case EGender.Male:   DeactivateWind();    break;
                case EGender.Female: ActivateWind();      break;
                default: throw new ArgumentOutOfRangeException();
            }

            switch (_characterDetails.ImmigrationBackground) {
                case EImmigrationBackground.None:      _currentLevelManager.DeactivatePuzzles();  break;
                case EImmigrationBackground.Immigrant: _currentLevelManager.ActivatePuzzles();    break;
                default: throw new ArgumentOutOfRangeException();
            }

            switch (_characterDetails.Sexuality) {
                case ESexuality.NonLGBTQ: UnLimitRespawnLocations();                                   break;
                // Respawns are pinned to the level's main respawn point.
                case ESexuality.LGBTQ:    LimitRespawnLocations(_currentLevelManager.MainRespawnInformation); break;
                default: throw new ArgumentOutOfRangeException();
            }

            switch (_characterDetails.SkinColor) {
                case ESkinColor.White: _currentLevelManager.DeactivateObstacles(); break;
                case ESkinColor.Black: _currentLevelManager.ActivateObstacles();   break;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        private void LimitRespawnLocations(RespawnInformation respawnInformation) {
            playerRespawnOptions.isRespawnLimited = true;
            playerRespawnOptions.limitedRespawnInformation = respawnInformation;
        }

        private void UnLimitRespawnLocations() {
            playerRespawnOptions.isRespawnLimited = false;
        }

        private void DeactivatePlayer(bool delayOneFrame = false) {
            if (delayOneFrame) {
                StartCoroutine(DeactivatePlayerInOneFrame());
                return;
            }
            
            DisallowPlayerMovement();
            playerCharacter.SetActive(false);
        }

        private IEnumerator DeactivatePlayerInOneFrame() {
            // Waits until the end of the current frame before doing the real deactivation.
            yield return new WaitForEndOfFrame();
            DeactivatePlayer(false);
        }

        private void ActivatePlayer() {
            // Cancels any deferred deactivation from Awake that is still pending.
            StopAllCoroutines();
            playerCharacter.SetActive(true);
            AllowPlayerMovement();
        }

        private void DisallowPlayerMovement() {
            InputManager.Instance.DisallowPlayerMovement();
        }

        private void AllowPlayerMovement() {
            InputManager.Instance.AllowPlayerMovement();
        }

        private void DeactivateWind() {
            windEffect.SetActive(false);
        }
        private void ActivateWind() {
            windEffect.SetActive(true);
        }


        public void RespawnCharacter(RespawnInformation respawnInformation) {
            // With limited respawns, the level's main respawn point replaces the one passed in,
            // both for the position and for the screen to show.
            PlayerControllerManager.Instance.RespawnCharacter(playerRespawnOptions.isRespawnLimited
                ? playerRespawnOptions.limitedRespawnInformation.respawnPoint.position
                : respawnInformation.respawnPoint.position);
            _playerCharacterEventRelay.TriggerRespawn();
            // A respawn on another screen starts a fade transition and ends it at once; the
            // AllowPlayerMovement done by EndTransition is then undone by the next step.
            if(TryTransitionToScreen(playerRespawnOptions.isRespawnLimited ? playerRespawnOptions.limitedRespawnInformation.targetCameraRestraint : respawnInformation.targetCameraRestraint)) {
                EndTransition();
            }
            // Movement stays locked until respawnAnimationComplete calls AllowPlayerMovement.
            DisallowPlayerMovement();
        }

        public void TriggerWin() {
            // Ignored once a win or lose message is showing.
            if (!NoMessageDisplaying) {
                return;
            }
            
            Debug.Log("Won");
            gameWon?.Invoke();
            DisallowPlayerMovement();
            // The timer is stopped before saving, so the recorded time is the finishing time.
            inGameTimer.StopTimer();
            SaveRunDetails();
            // The message appears after the win animation; removing all listeners afterwards keeps
            // later animation events from showing it again.
            _characterAnimationCallbackRelay.winAnimationComplete.AddListener(()=>{ winMessage.ShowMessage(); _characterAnimationCallbackRelay.winAnimationComplete.RemoveAllListeners(); });
            _playerCharacterEventRelay.TriggerWin();
        }

        private bool NoMessageDisplaying => !winMessage.IsDisplaying && ! loseMessage.IsDisplaying;

        public void TriggerLose() {
            if (!NoMessageDisplaying) {
                return;
            }
            
            Debug.Log("Lost");
            gameLost?.Invoke();
            DisallowPlayerMovement();
            // Saved like a win, using the time elapsed so far.
            SaveRunDetails();
            // Shown after the lose animation; the listeners are then cleared, as for a win.
            _characterAnimationCallbackRelay.loseAnimationComplete.AddListener(()=>{ loseMessage.ShowMessage(); _characterAnimationCallbackRelay.loseAnimationComplete.RemoveAllListeners(); });
            
            _playerCharacterEventRelay.TriggerLoss();
        }

        private void SaveRunDetails() {
            // The entry holds the character's name and traits, the elapsed time and the current
            // local time.
            RankingDataManager.AddNewEntry(new RunDetails(_characterDetails.Name, CurrentTimeInGame, _characterDetails.Traits, DateTime.Now));
        }

        public void LoadPostGameScene() {
            SceneManager.Instance.LoadScene(postGameSceneBuildIndex);
        }

        public void ReturnToMainMenu() {
            // Leaving is blocked while a win or lose message is up.
            if (NoMessageDisplaying) {
                SceneManager.Instance.LoadScene(mainMenuSceneBuildIndex);
            }
        }

        private void Update() {
            // Escape returns to the main menu, subject to the same message check.
            if(Input.GetKeyDown(KeyCode.Escape)) {
                ReturnToMainMenu();
            }
        }

        /// <summary>
        /// Serialized, so it can also be set in the Inspector, but PerformTraitModification
        /// overwrites isRespawnLimited whenever the level loads.
        /// </summary>
        [Serializable] private struct PlayerRespawnOptions {
            public bool                isRespawnLimited;
            public RespawnInformation  limitedRespawnInformation;
        }
    }
}
