using UnityEngine.Events;

namespace TheStrive.Helper.Collision {
    /// <summary>
    /// script that provides listeners for trigger events.
    /// it is useful for situations in which you need a listener on only one of possibly multiple triggers (e.g. multiple detection zones on player).
    /// it puts the trigger that has been triggered as the first object in the invocation
    /// </summary>
    public class TriggerEventRelay : UnityEngine.MonoBehaviour {
        /// <summary>
        /// every event passes the relay that fired, then the other collider
        /// </summary>
        public UnityEvent<TriggerEventRelay, UnityEngine.Collider2D> triggerEnter;
        public UnityEvent<TriggerEventRelay, UnityEngine.Collider2D> triggerStay;
        public UnityEvent<TriggerEventRelay, UnityEngine.Collider2D> triggerExit;

        #region Callbacks

        /// <summary>
        /// fires for any 2D collider, not only the player; filtering is left to the listeners
        /// </summary>
        private void OnTriggerEnter2D(UnityEngine.Collider2D other) {
            triggerEnter?.Invoke(this, other);
        }

        private void OnTriggerStay2D(UnityEngine.Collider2D other) {
            triggerStay?.Invoke(this, other);
        }

        private void OnTriggerExit2D(UnityEngine.Collider2D other) {
            triggerExit?.Invoke(this, other);
        }

        #endregion
    }
}
