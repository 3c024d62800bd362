/*
 * Alternates a wind gust on and off on a countdown. While calm it waits a random time between
 * minTimeBetweenWinds and maxTimeBetweenWinds, and while blowing it waits windEffectDuration. Each
 * switch tells PlayerControllerManager to start or stop its wind effect, tweens the wind strength
 * stored on the CharacterEventRelay singleton (reached through the static Instance import) toward
 * 1 or 0, and raises windStarted or windStopped. The relay then passes the tweened value to its
 * own listeners.
 */
using PC2D;
using PlayerController.Manager;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using static TheStrive.Manager.ADeactivatableManagerScript<TheStrive.Character.CharacterEventRelay>;

namespace TheStrive.Character
{
    public class WindEffect : MonoBehaviour
    {
        #region Event Definitions

        public UnityEvent windStarted;
        public UnityEvent windStopped;

        #endregion

        #region Serialized Variables

        [Header("Settings")]
        [SerializeField] private float windEffectDuration;
        [SerializeField] private float minTimeBetweenWinds;
        [SerializeField] private float maxTimeBetweenWinds;

        [Header("Animation Settings")]
        [SerializeField] private float timeToFullStrength;
        [SerializeField] private float timeToFullStop;

        #endregion

        #region Private Variables

        private bool _windActive;

        /// <summary>
        /// Seconds left in the current phase, counted down with Time.deltaTime, so it runs on
        /// scaled time and freezes while Time.timeScale is 0.
        /// </summary>
        private float _timeToNextChange;

        private Tweener _windStrengthTween;

        #endregion

        #region Event Functions

        /// <summary>
        /// Clamps inspector values so the random wait range is never negative or inverted, e.g. min
        /// -2 and max 1 become 0 and 1.
        /// </summary>
        private void OnValidate()
        {
            if (minTimeBetweenWinds < 0)
            {
                minTimeBetweenWinds = 0;
            }

            if (maxTimeBetweenWinds < minTimeBetweenWinds)
            {
                maxTimeBetweenWinds = minTimeBetweenWinds;
            }
        }

        /// <summary>
        /// Every enable starts in the calm phase with a fresh random wait; the relay's stored
        /// strength is not touched here.
        /// </summary>
        private void OnEnable()
        {
            _windActive = false;
            ResetTimeToNextChange();
        }

        /// <summary>
        /// Disabling mid-gust starts the fade-out tween but leaves _windActive true; OnEnable
        /// resets it to false.
        /// </summary>
        private void OnDisable()
        {
            if (_windActive)
                DeactivateWind();
        }

        private void Update()
        {
            _timeToNextChange -= Time.deltaTime;

            if (_timeToNextChange <= 0)
            {
                // ChangeWindState flips _windActive before the reset, so the new timer belongs to
                // the new phase: going from calm to blowing sets it to windEffectDuration.
                ChangeWindState();
                ResetTimeToNextChange();
            }
        }

        #endregion

        #region Custom Methods

        private void ChangeWindState()
        {
            if (_windActive)
            {
                DeactivateWind();
            }
            else
            {
                ActivateWind();
            }

            _windActive = !_windActive;
        }

        private void ResetTimeToNextChange()
        {
            _timeToNextChange = _windActive ? windEffectDuration :
                Random.Range(minTimeBetweenWinds, maxTimeBetweenWinds);
        }

        private void DeactivateWind()
        {
            PlayerControllerManager.Instance.StopWindEffect();
            // Tweens the relay's wind strength down to 0 over timeToFullStop, starting from
            // whatever value it currently has; a gust still rising stops there.
            _windStrengthTween.Kill();
            _windStrengthTween = DOTween.To(Instance.GetWindStrength, Instance.SetWindStrength, 0f, timeToFullStop);
            
            windStopped?.Invoke();
        }

        private void ActivateWind()
        {
            PlayerControllerManager.Instance.StartWindEffect();
            // Tweens wind strength up to 1 from its current value, so a gust that starts mid
            // fade-out continues smoothly; the fade-out is killed so it no longer writes.
            _windStrengthTween.Kill();
            _windStrengthTween = DOTween.To(Instance.GetWindStrength, Instance.SetWindStrength, 1f, timeToFullStrength);
            
            windStarted?.Invoke();
        }

        #endregion
    }
}
