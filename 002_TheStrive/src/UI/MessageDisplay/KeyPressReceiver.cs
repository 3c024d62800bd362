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
                // Input.anyKeyDown is true only in the frame a key goes down, so a key still held
                // from before the activation does not count.
                if (Input.anyKeyDown) {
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
