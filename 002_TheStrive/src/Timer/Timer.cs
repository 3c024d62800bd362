/*
 * Counts a float down from timerDuration toward zero each frame while running, using scaled or
 * unscaled delta time, and reports through four UnityEvents. Every write to RemainingTime goes
 * through its setter, which raises timerUpdated, so resets and frame steps all notify listeners.
 * StopTimer keeps the remaining time, so a later StartTimer resumes, and only a run that reached
 * zero restarts from the full duration. OnEnable may reset and then start according to its flags,
 * and OnDisable always stops.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Timer
{
   public class Timer : MonoBehaviour
   {
      #region Serialized Fields ***

      [Header("Settings")]
      [SerializeField, Tooltip("in seconds")]
      private float timerDuration;

      [SerializeField, Tooltip("if true the timer will run even when in-game time is pause, eg in a pause menu etc")]
      private bool unscaled;

      [SerializeField, Tooltip("if true the timer will reset whenever the gameobject is disabled and re-enabled")]
      private bool resetOnDisable;
      
      [SerializeField, Tooltip("if true the timer will start instantly whenever the gameobject is enabled")]
      private bool startOnEnable;

      [Header("Events")]
      [SerializeField, Tooltip("is raised when the timer starts counting down")]
      public UnityEvent<float> timerStarted;
      [SerializeField, Tooltip("is raised when the timer starts counting down")]
      public UnityEvent<float> timerUpdated;
      [SerializeField, Tooltip("is raised when the timer starts counting down")]
      public UnityEvent<float> timerStopped;
      [SerializeField, Tooltip("is raised when the timer starts counting down")] 
      public UnityEvent timeIsUp;
      #endregion

      #region Private Fields ***

      /// <summary>
      /// Seconds left. StopTimer leaves it unchanged, so stopping at 3.2 and starting again
      /// continues from 3.2.
      /// </summary>
      private float _remainingTime;
      private bool _isRunning;

      #endregion

      #region Properties ***

      public float TimerDuration => timerDuration;
      public float RemainingTime
      {
         get => _remainingTime;
         private set
         {
            _remainingTime = value;
            timerUpdated?.Invoke(_remainingTime);
         }
      }

      /// <summary>
      /// Also true when timerDuration is zero or negative. StartTimer then resets to that value,
      /// and the next Update clamps it to 0, stops and raises timeIsUp.
      /// </summary>
      private bool IsTimeUp => RemainingTime <= 0;

      #endregion
      
      #region Unity Callbacks ***

      private void Awake()
      {
         ResetTimer();
      }

      private void OnEnable()
      {
         // Reset runs before start so that both flags together give a fresh full-length run. With
         // resetOnDisable off, a re-enabled timer keeps the time it had when disabled.
         if (resetOnDisable)
            ResetTimer();
         
         if(startOnEnable)
            StartTimer();
      }

      private void OnDisable()
      {
         // Raises timerStopped on every disable, even if the timer was not running.
         StopTimer();
      }

      #endregion

      #region Methods ***
      
      [ContextMenu("Reset Timer")]
      public void ResetTimer()
      {
         RemainingTime = timerDuration;
         // Together with the setter, a reset raises timerUpdated twice with the same value.
         timerUpdated?.Invoke(RemainingTime);
      }

      [ContextMenu("Start Timer")]
      public void StartTimer()
      {
         if(IsTimeUp)
            ResetTimer();
         
         _isRunning = true;
         timerStarted?.Invoke(RemainingTime);
      }

      [ContextMenu("Stop Timer")]
      public void StopTimer()
      {
         _isRunning = false;
         timerStopped?.Invoke(RemainingTime);
      }

      //uses deltaTime instead of functions like WaitForSeconds(x) that take time scale into account
      private void Update()
      {
         if (!_isRunning) return;
         
         // Every frame raises timerUpdated twice, once from the setter and once below. The time
         // is clamped to zero before the setter raises it, so listeners never get a negative time.
         RemainingTime = Mathf.Max(RemainingTime - (unscaled ? Time.unscaledDeltaTime : Time.deltaTime), 0);

         // Taken after the clamp. With 0.01 s left and a 0.02 s frame the value becomes 0, so the
         // timer stops and timeIsUp fires in that same frame.
         bool isTimeUp = IsTimeUp;
         // Already zero here; the frame the time runs out raises timerUpdated once more.
         if (isTimeUp) RemainingTime = 0;

         timerUpdated?.Invoke(RemainingTime);

         if (!isTimeUp) return;

         // Stopping first means timerStopped comes before timeIsUp, and a timeIsUp listener that
         // calls StartTimer gets a reset to the full duration.
         StopTimer();
         timeIsUp?.Invoke();
      }
      
      #endregion
   }
}
