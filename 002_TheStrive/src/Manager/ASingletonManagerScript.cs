/*
 * Its Awake runs before default-order scripts and destroys the whole GameObject of any instance
 * that did not become Instance.
 */
using UnityEngine;

namespace TheStrive.Manager {
    [DefaultExecutionOrder(-10)]
    public abstract class ASingletonManagerScript<T> : AManagerScript<T> where T : AManagerScript<T> {
        protected override void Awake() {
            base.Awake();
            if (Instance != null && Instance != this) {
                Destroy(gameObject);
            }
        }
    }
}
