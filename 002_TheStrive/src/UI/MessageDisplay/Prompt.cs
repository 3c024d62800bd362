/*
 * Shows a GameObject by activating it and firing the Show trigger. Hide only fires the Hide
 * trigger, and the object stays active until HideComplete is called.
 */
using UnityEngine;

namespace TheStrive.UI.MessageDisplay
{
    [RequireComponent(typeof(Animator))]
    public class Prompt : MonoBehaviour
    {
        private Animator promptAnimator;

        #region Unity Callbacks ***

        private void Awake()
        {
            promptAnimator = GetComponent<Animator>();
        }

        #endregion

        #region Methods ***

        public void Show()
        {
            // On a first show from an inactive start, activating first also runs Awake, so
            // promptAnimator is set before the trigger.
            gameObject.SetActive(true);
            promptAnimator.SetTrigger("Show");
        }

        public void Hide()
        {
            promptAnimator.SetTrigger("Hide");
        }

        public void HideComplete()
        {
            gameObject.SetActive(false);
        }

        #endregion
    }
}
