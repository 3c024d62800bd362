/*
 * Connects a level's trigger relays to GamePlayManager. Entering a screen-transition relay moves
 * the camera to the neighbouring screen, leaving it ends the transition, and entering the optional
 * win relay triggers the win. The component also exposes the level's main respawn point and
 * initial camera bounds. Other code can use it to switch the puzzle and obstacle GameObjects on or
 * off as groups.
 */
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using TheStrive.Manager;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TheStrive.Level {
    public class LevelManager : MonoBehaviour {
        [Header("Triggers")]
        [SerializeField] private TriggerEventRelayScreenTransitionDictionary screenTransitions;
        [Header("Respawn")]
        [SerializeField] private RespawnInformation mainRespawnInformation;
        [Header("Camera")]
        [SerializeField] private PolygonCollider2D initialCameraBoundingShape;
        [SerializeField] private TriggerEventRelay winEventRelay;
        [Header("Level Objects")]
        [SerializeField] private GameObject[] puzzles = new GameObject[0];
        [SerializeField] private GameObject[] obstacles = new GameObject[0];
        
        public RespawnInformation MainRespawnInformation => mainRespawnInformation;

        public PolygonCollider2D InitialCameraBoundingShape => initialCameraBoundingShape;
        
        void OnEnable() {
            // Each dictionary key is a relay to listen to, and its value holds the camera
            // restraints for the screens on either side of it.
            foreach (var screenTransition in screenTransitions) {
                screenTransition.Key.triggerEnter.AddListener(TryTriggerScreenTransition);
            }
            
            foreach (var screenTransition in screenTransitions) {
                screenTransition.Key.triggerExit.AddListener(TryEndScreenTransition);
            }
            
            // The win relay is optional; with none assigned, no win listener is registered.
            if (winEventRelay) {
                Debug.Log("Subscribed to win trigger");
                winEventRelay.triggerEnter.AddListener(TryTriggerWin);
            }
        }

        private void OnDisable() {
            foreach (var screenTransition in screenTransitions) {
                screenTransition.Key.triggerEnter.RemoveListener(TryTriggerScreenTransition);
            }

            foreach (var screenTransition in screenTransitions) {
                screenTransition.Key.triggerExit.RemoveListener(TryEndScreenTransition);
            }
            
            if (winEventRelay) {
                winEventRelay.triggerEnter.RemoveListener(TryTriggerWin);
            }
        }

        #region Callbacks

        private void TryTriggerScreenTransition(TriggerEventRelay triggerEventRelay, Collider2D triggeringCollider) {
            if (screenTransitions.TryGetValue(triggerEventRelay, out var transition) ) {
                // The sign of the horizontal offset picks the side. Example: a relay at x 10 and a
                // collider at x 9.5 give 0.5, so the collider is left of the relay and the right
                // screen's restraint is used; a negative offset picks the left one.
                var distance = triggerEventRelay.transform.position.x - triggeringCollider.transform.position.x;
                if (distance != 0) {
                    GamePlayManager.Instance.TryTransitionToScreen(distance > 0 ? transition.rightScreenCameraRestraint : transition.leftScreenCameraRestraint);
                }
                else {
                    // An offset of exactly zero gives no direction, so no transition starts and an
                    // error is logged.
                    Debug.LogError("Entering a level transition (" + triggerEventRelay.name + ") without any horizontal movement should not be possible");
                }
            }
        }
        
        private void TryEndScreenTransition(TriggerEventRelay triggerEventRelay, Collider2D triggeringCollider) {
            if (screenTransitions.TryGetValue(triggerEventRelay, out var transition)) {
                // Leaving any mapped relay ends the current transition, whichever side the
                // collider exits on.
                GamePlayManager.Instance.EndTransition();
            }
        }

        private void TryTriggerWin(TriggerEventRelay triggerEventRelay, Collider2D triggeringCollider) {
            GamePlayManager.Instance.TriggerWin();
        }

        #endregion

        #region Obstacles and Puzzle

        /// <summary>
        /// These four methods toggle every listed GameObject in array order; with the default empty
        /// arrays they do nothing.
        /// </summary>
        public void DeactivatePuzzles() {
            foreach (var puzzle in puzzles) {
                puzzle.SetActive(false);
            }
        }

        public void ActivatePuzzles() {
            foreach (var puzzle in puzzles) {
                puzzle.SetActive(true);
            }
        }

        public void DeactivateObstacles() {
            foreach (var obstacle in obstacles) {
                obstacle.SetActive(false);
            }
        }

        public void ActivateObstacles() {
            foreach (var obstacle in obstacles) {
                obstacle.SetActive(true);
            }
        }

        #endregion
    }
}
