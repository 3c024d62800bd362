namespace TheStrive.Manager {
    /// <summary>
    /// abstract generic manager base that provides a simple static instance
    /// </summary>
    public abstract class ADeactivatableManagerScript<T> : UnityEngine.MonoBehaviour where T : ADeactivatableManagerScript<T> {
        /// <summary>
        /// never cleared here, so Instance keeps pointing at a disabled manager and later copies
        /// cannot claim it while it lives
        /// </summary>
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
    }
}
