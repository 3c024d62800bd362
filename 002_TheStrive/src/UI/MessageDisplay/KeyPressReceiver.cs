using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.UI.MessageDisplay {
    public class KeyPressReceiver : MonoBehaviour {
        [SerializeField] private bool anyKey;
        [SerializeField] private KeyCode keyCode;
        [SerializeField] private Prompt proceedPrompt;
        public UnityEvent triggered;
        
        private bool _receiving;
        
        
        /// <summary>
        /// Input is read only between Activate and Deactivate; the prompt is shown for that time.
        /// </summary>
        public void Activate() {
            _receiving = true;
            proceedPrompt.Show();
        }

        public void Deactivate() {
            proceedPrompt.Hide();
            _receiving = false;
        }
        
        private void Update() {
            if (!_receiving) {
                return;
            }
            
            if (anyKey) {
                // Input.anyKey is true while any key is held, so this fires on the first frame one
                // is down.
                if (Input.anyKey) {
                    triggered?.Invoke();
                    // Deactivates after one trigger so a held key does not fire again.
                    Deactivate();
                }
            } else if (Input.GetKeyDown(keyCode)) {
                triggered?.Invoke();
                Deactivate();
            }
        }
    }
}
