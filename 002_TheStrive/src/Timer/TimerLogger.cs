/*
 * Writes every event of the Timer on the same GameObject to the console, each message prefixed
 * with the GameObject name.
 */
using UnityEngine;

namespace TheStrive.Timer
{
    [RequireComponent(typeof(Timer))]
    public class TimerLogger : MonoBehaviour
    {
        #region Unity Callbacks ***

        //auto-logs all timer callbacks for debugging
        private void Awake()
        {
            // These listeners are added at runtime and are not removed here. If the Timer's Awake
            // runs first, its initial reset is raised before they exist and is not logged.
            Timer timer = GetComponent<Timer>();

            timer.timeIsUp.AddListener(() =>
            {
                Debug.Log(name + ": timer is up");
            });
            
            // Logs on every running frame, twice per frame, since Timer raises timerUpdated twice
            // each frame.
            timer.timerUpdated.AddListener((float remainingTime) =>
            {
                Debug.Log($"{name}: timer updated, {remainingTime} seconds remaining");
            });

            timer.timerStarted.AddListener((float remainingTime) =>
            {
                Debug.Log($"{name}: timer started, {remainingTime} seconds remaining");
            });
            
            timer.timerStopped.AddListener((float remainingTime) =>
            {
                Debug.Log($"{name}: timer stopped, {remainingTime} seconds remaining");
            });
        }

        #endregion
    }
}
