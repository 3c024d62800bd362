/*
 * Turns off the player controller's moving platforms while any collider is inside this object's
 * trigger, and turns them back on when it leaves, by listening to the TriggerEventRelay on the
 * same GameObject.
 */
using PC2D;
using PlayerController.Manager;
using TheStrive.Helper.Collision;
using UnityEngine;

namespace TheStrive.Environment {
    [RequireComponent(typeof(TriggerEventRelay))]
    public class LadderPreparationTrigger : MonoBehaviour {
        /// <summary>
        /// Listeners exist only while enabled, so a disabled trigger does nothing; no collider
        /// filtering happens, so any collider entering counts.
        /// </summary>
        private void OnEnable() {
            TryGetComponent(out TriggerEventRelay relay);
            relay.triggerEnter.AddListener(PrepareForLadder);
            relay.triggerExit.AddListener(UndoPreparationsLadder);
        }

        private void OnDisable() {
            TryGetComponent(out TriggerEventRelay relay);
            relay.triggerEnter.RemoveListener(PrepareForLadder);
            relay.triggerExit.RemoveListener(UndoPreparationsLadder);
        }

        #region Callbacks

        private void PrepareForLadder(TriggerEventRelay relay, Collider2D triggeringCollider) {
            PlayerControllerManager.Instance.DisableMovingPlatforms();
        }

        private void UndoPreparationsLadder(TriggerEventRelay relay, Collider2D triggeringCollider) {
            PlayerControllerManager.Instance.EnableMovingPlatforms();
        }

        #endregion
    }
}
