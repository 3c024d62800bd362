/*
 * Drives a screen fade on the virtual-camera object and swaps the area the camera is confined to.
 * FadeIn and FadeOut only start an Animator state. The end of each fade is reported separately:
 * the companion relay component on the same GameObject gets its completion method called and
 * raises a C# event. CameraManager subscribes to those events in Awake and re-raises them as
 * inspector-wired UnityEvents, so listeners must wait for fadeInComplete or fadeOutComplete rather
 * than treat a fade as done when the call returns.
 */
using System;
using Cinemachine;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Camera
{
    public class CameraAnimationEventRelay : MonoBehaviour
    {
        #region Event Definitions

        public event Action FadeInComplete;
        public event Action FadeOutComplete;

        #endregion

        #region Event Functions

        /// <summary>
        /// Public so an animation event on a clip played by this GameObject's Animator can call it
        /// by name; with no subscriber the null-conditional invoke does nothing.
        /// </summary>
        public void OnFadeInComplete()
        {
            FadeInComplete?.Invoke();
        }

        public void OnFadeOutComplete()
        {
            FadeOutComplete?.Invoke();
        }

        #endregion
    }
    
    [RequireComponent(typeof(CinemachineVirtualCamera))]
    [RequireComponent(typeof(CameraAnimationEventRelay))]
    [RequireComponent(typeof(Animator))]
    public class CameraManager : ASingletonManagerScript<CameraManager>
    {
        #region Seralized Variables

        [SerializeField] private string fadeInAnimationName = "FadeIn";
        [SerializeField] private string fadeOutAnimationName = "FadeOut";
        
        #endregion

        #region Private Variables

        private CinemachineVirtualCamera _cinemachineVirtualCamera;
        private CameraAnimationEventRelay _animationEventRelay;
        private Animator _animator;
        
        #endregion

        #region Public Variables

        public UnityEvent fadeOutComplete; 
        public UnityEvent fadeInComplete; 
        
        #endregion

        #region Event Functions

        /// <summary>
        /// The TryGetComponent results are not checked, since RequireComponent keeps these three
        /// components on the same GameObject; the relay subscriptions are made once, after the base
        /// class Awake.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            TryGetComponent(out _cinemachineVirtualCamera);
            TryGetComponent(out _animator);
            TryGetComponent(out _animationEventRelay);

            _animationEventRelay.FadeInComplete += OnFadeInCompleteHandler;
            _animationEventRelay.FadeOutComplete += OnFadeOutCompleteHandler;
        }

        #endregion

        #region Custom Methods

        /// <summary>
        /// plays fade in animation
        /// </summary>
        public void FadeIn()
        {
            _animator.Play(fadeInAnimationName);
        }

        /// <summary>
        /// handles fade in event
        /// </summary>
        private void OnFadeInCompleteHandler()
        {
            fadeInComplete?.Invoke();
        }

        /// <summary>
        /// plays fade out animation
        /// </summary>
        public void FadeOut()
        {
            _animator.Play(fadeOutAnimationName);
        }

        /// <summary>
        /// handles fade out event
        /// </summary>
        private void OnFadeOutCompleteHandler()
        {
            fadeOutComplete?.Invoke();
        }
        
        /// <summary>
        /// changes confining shape of the cinemachine confiner camera component
        /// </summary>
        /// <param name="cameraRestraint">new confining shape</param>
        public void ChangeCameraRestraints(Collider2D cameraRestraint)
        {
            if (TryGetComponent(out CinemachineConfiner cinemachineConfiner))
            {
                //clear cached bounding spline
                cinemachineConfiner.InvalidatePathCache();

                //set new collider as bounding shape
                cinemachineConfiner.m_BoundingShape2D = cameraRestraint;
            }
            else
            {
                Debug.LogWarning("cinemachine confiner could not be found");
            }
        }
        
        #endregion
    }
}
