/*
 * Singleton manager whose surviving instance is kept across scene loads; the base Awake destroys
 * duplicates.
 */
using UnityEngine;

namespace TheStrive.Manager {
    public class APersistantSingletonManagerScript<T> : ASingletonManagerScript<T> where T : ASingletonManagerScript<T> {
        protected override void Awake() {
            base.Awake();
            if (Instance == this) {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
