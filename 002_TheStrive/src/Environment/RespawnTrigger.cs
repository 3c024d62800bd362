/*
 * Respawns the character through GamePlayManager whenever any collider enters this object's
 * trigger, using the RespawnInformation set in the inspector or assigned through the public
 * property.
 */
using PlayerController.Manager;
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using TheStrive.Manager;
using UnityEngine;

namespace TheStrive.Environment {
    [RequireComponent(typeof(TriggerEventRelay))]
    public class RespawnTrigger : MonoBehaviour {
        [SerializeField]
        private RespawnInformation respawnInformation;
        public RespawnInformation RespawnInformation { get => respawnInformation; set => respawnInformation = value; }

        /// <summary>
        /// The listener exists only while this component is enabled, and RequireComponent ensures
        /// the relay sits on the same GameObject.
        /// </summary>
        private void OnEnable() {
            TryGetComponent<TriggerEventRelay>(out var relay);
            relay.triggerEnter.AddListener(TryTriggerRespawn);
        }

        private void OnDisable() {
            TryGetComponent<TriggerEventRelay>(out var relay);
            relay.triggerEnter.RemoveListener(TryTriggerRespawn);
        }

        #region Callbacks

        /// <summary>
        /// is used to easily respawn the player from any respawn reference point
        /// </summary>
        private void TryTriggerRespawn(TriggerEventRelay relay, Collider2D triggeringCollider) {
            // No check is made on triggeringCollider before respawning.
            GamePlayManager.Instance.RespawnCharacter(respawnInformation);
        }

        #endregion
    }
}
