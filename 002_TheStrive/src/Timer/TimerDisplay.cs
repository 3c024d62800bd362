/*
 * Turns a remaining time in seconds into text on a TextMeshPro element, wrapped in fixed text
 * before and after, and can replace it with a completion message. Its float parameter fits a
 * UnityEvent<float> listener.
 */
using TMPro;
using UnityEngine;

namespace TheStrive.Timer
{
    public class TimerDisplay : MonoBehaviour
    {
        #region Serialized Fields ***

        [SerializeField] private TextMeshProUGUI textElement;
        [SerializeField, TextArea] private string textBeforeTime;
        [SerializeField] private string timeFormat = "mm':'ss':'ff";
        [SerializeField, TextArea] private string textAfterTime;
        [SerializeField, TextArea] private string textOnComplete;

        #endregion

        #region Methods ***

        public void UpdateTimeDisplay(float remainingTime)
        {
            float milliseconds = remainingTime - Mathf.Floor(remainingTime); //only take value after comma
            milliseconds *= 1000f; //to get milliseconds
            int iMilliseconds = (int) milliseconds;

            // For 75.456 s the fraction gives about 456 ms, truncated, and the TimeSpan is 1 min
            // 15 s. The default format writes that as 01:15:45: ff keeps hundredths, and mm shows
            // only the minutes part, so whole hours are not shown.
            System.TimeSpan remainingTimeSpan = new System.TimeSpan(0, 0, 0,(int)remainingTime, iMilliseconds);

            textElement.text = textBeforeTime + GetFormattedTimeSpan(remainingTimeSpan) + textAfterTime;
        }

        private string GetFormattedTimeSpan(System.TimeSpan remainingTimeSpan)
        {
            return remainingTimeSpan.ToString(timeFormat);
        }

        //for event callbacks
        public void ShowCompleteText()
        {
            textElement.text = textOnComplete;
        }

        #endregion
    }
}
