/*
 * Singleton variant of ADeactivatableManagerScript: its Awake runs early and destroys the
 * GameObject of any second instance, and Instance is not cleared on disable.
 */
using UnityEngine;

namespace TheStrive.Manager {
    [DefaultExecutionOrder(-10)]
    public abstract class ADeactivatableSingletonManagerScript<T> : ADeactivatableManagerScript<T> where T : ADeactivatableManagerScript<T> {
        protected override void Awake() {
            base.Awake();
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
            }
        }
    }
}
