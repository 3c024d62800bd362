/*
 * Shows a message by activating its GameObject, runs an optional intro (printing text, firing an
 * animator trigger, or none), then waits for the chosen end: a proceed button, a key press, or
 * nothing. ShowMessage leads to AnimationCompleteCallback, which is called directly, through
 * TextPrinter.complete, or from outside after an animation. That callback subscribes EndMessage to
 * the end source, and EndMessage unsubscribes, optionally hides the message, and raises completed.
 * _isDisplaying keeps the OnEnable caused by ShowMessage from acting and makes a completion
 * reported after HideMessage do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
namespace TheStrive.UI.MessageDisplay
{
    public class MessageDisplay : MonoBehaviour
    {
        private enum MessageAnimationType
        {
            None,
            TextPrint,
            UnityAnimation,
        }

        private enum MessageEnd
        {
            Button,
            AnyKeyPress,
            Automatic,
        }
        
        #region Fields ***

        [Header("Message Showing")] 
        [SerializeField] private bool showOnEnable;

        [SerializeField] private MessageAnimationType messageAnimationType;
        [SerializeField] private TextPrinter textPrinter;
        [SerializeField] private Animator messageAnimator;

        [Header("How To Proceed")] 
        [SerializeField] private MessageEnd messageEnd;
        [SerializeField] private ProceedButton proceedButton;
        [SerializeField] private KeyPressReceiver keyPressReceiver;

        [SerializeField] private bool hideOnComplete;

        public UnityEvent completed;

        #endregion
        
        #region Properties ***

        /// <summary>
        /// True from ShowMessage until HideMessage. Without hideOnComplete it stays true after
        /// completed is raised.
        /// </summary>
        private bool _isDisplaying;
        
        public bool IsDisplaying => _isDisplaying;

        #endregion
        
        #region Unity Callbacks ***
        
        private void OnEnable()
        {
            if (_isDisplaying) return;
            
            if(showOnEnable)
                ShowMessage();
            else 
                HideMessage();
        }

        #endregion

        #region Methods ***

        [ContextMenu("Show")]
        public void ShowMessage()
        {
            // Set before activation, because SetActive(true) runs OnEnable synchronously and the
            // guard there must already see it.
            _isDisplaying = true;
            gameObject.SetActive(true);
            
            switch (messageAnimationType)
            {
                case MessageAnimationType.None:
                    // With Automatic as the end, this chain reaches EndMessage and completed
                    // inside this ShowMessage call.
                    AnimationCompleteCallback();
                    break;
                case MessageAnimationType.TextPrint:
                    // The listener is removed again in AnimationCompleteCallback, so repeated
                    // shows do not stack callbacks. It is added first, since a printer with no
                    // lines completes at once.
                    textPrinter.complete.AddListener(AnimationCompleteCallback);
                    textPrinter.StartPrinting();
                    break;
                case MessageAnimationType.UnityAnimation:
                    // Nothing here waits for the animation. AnimationCompleteCallback is public so
                    // that it can be called when the animation ends.
                    messageAnimator.SetTrigger("ShowMessage");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void HideMessage()
        {
            gameObject.SetActive(false);
            _isDisplaying = false;
        }

        //called when the message animation (text print or unity animation) completes
        public void AnimationCompleteCallback()
        {
            // Ignores completion reported after HideMessage, so a hidden message never subscribes
            // to the button or key.
            if (!_isDisplaying) return;
            
            switch (messageAnimationType)
            {
                case MessageAnimationType.TextPrint:
                    textPrinter.complete.RemoveListener(AnimationCompleteCallback);
                    break;
                case MessageAnimationType.None:
                case MessageAnimationType.UnityAnimation:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            switch (messageEnd)
            {
                case MessageEnd.Button:
                    // The end source is activated before EndMessage subscribes. EndMessage removes
                    // the listener again, so each show adds it once.
                    proceedButton.Activate();
                    proceedButton.pressed.AddListener(EndMessage);
                    break;
                case MessageEnd.AnyKeyPress:
                    keyPressReceiver.Activate();
                    keyPressReceiver.triggered.AddListener(EndMessage);
                    break;
                case MessageEnd.Automatic:
                    EndMessage();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void EndMessage()
        {
            switch (messageEnd)
            {
                case MessageEnd.Button:
                    proceedButton.pressed.RemoveListener(EndMessage);
                    break;
                case MessageEnd.AnyKeyPress:
                    keyPressReceiver.triggered.RemoveListener(EndMessage);
                    break;
                case MessageEnd.Automatic:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // With hideOnComplete, hiding comes first, so completed listeners see IsDisplaying as
            // false and may call ShowMessage again.
            if (hideOnComplete)
                HideMessage();

            completed?.Invoke();
        }

        #endregion
    }
}
