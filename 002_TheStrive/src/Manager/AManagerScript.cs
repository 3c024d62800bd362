/*
 * Keeps a static Instance for each manager type: the first one to wake or enable claims it, and
 * disabling that instance clears it so another can claim it on its next OnEnable.
 */
namespace TheStrive.Manager {
    /// <summary>
    /// abstract generic manager base that provides a simple static instance
    /// </summary>
    public abstract class AManagerScript<T> : UnityEngine.MonoBehaviour where T : AManagerScript<T> {
        public static T Instance { get; private set; }

        protected virtual void Awake() {
            if (Instance == null) {
                Instance = (T) this;
            }
        }

        protected virtual void OnEnable() {
            if (Instance == null) {
                Instance = (T) this;
            }
        }

        protected virtual void OnDisable() {
            if (Instance == this) {
                Instance = null;
            }
        }
    }
}
