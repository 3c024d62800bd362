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
            // The listener is removed before it is added, so activating twice still makes one
            // click raise pressed once.
            GetComponent<Button>().onClick.RemoveListener(OnClickHandler);
            GetComponent<Button>().onClick.AddListener(OnClickHandler);
        }

        private void OnClickHandler()
        {
            pressed?.Invoke();
        }
    }
}
