using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TheStrive.UI.MessageDisplay
{
    [RequireComponent(typeof(Button))]
    public class ProceedButton : MonoBehaviour
    {
        public UnityEvent pressed;

        public void Activate()
        {
            gameObject.SetActive(true);
            // Each Activate adds another onClick listener, so activating twice makes one click
            // raise pressed twice.
            GetComponent<Button>().onClick.AddListener(OnClickHandler);
        }

        private void OnClickHandler()
        {
            pressed?.Invoke();
        }
    }
}
