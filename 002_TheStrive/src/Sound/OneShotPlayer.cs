/*
 * Plays a configured FMOD event as a one-shot whenever TryPlayOneShot allows it, addressed either
 * by a GUID resolved from soundPath in OnEnable or by the path itself. When
 * mayPlayMultipleInstances is false, playing sets _currentlyPlaying and starts a DOTween timer as
 * long as the event; calls made before that timer completes are ignored.
 */
using System;
using DG.Tweening;
using FMODUnity;
using JetBrains.Annotations;
using UnityEngine;

namespace TheStrive.Sound
{
    public class OneShotPlayer : MonoBehaviour
    {
        [Header("Settings")]
        [SerializeField] private bool useGuidLookup = true;
        [SerializeField] private bool mayPlayMultipleInstances=true;
        [EventRef,SerializeField]
        private string soundPath;
        
        private Guid _soundGuid;
        private bool _currentlyPlaying;
        private float _temp;

        private bool MayPlayOneShot => mayPlayMultipleInstances || !_currentlyPlaying;

        private void OnValidate()
        {
            // Resolves the GUID again when soundPath is edited in the inspector during play mode,
            // since OnEnable does not run for that edit.
            if (Application.isPlaying)
            {
                if (useGuidLookup)
                {
                    _soundGuid = RuntimeManager.PathToGUID(soundPath);
                }
            }
        }

        private void OnEnable()
        {
            if (useGuidLookup)
            {
                _soundGuid = RuntimeManager.PathToGUID(soundPath);
            }
        }

        [UsedImplicitly]
        public void TryPlayOneShot()
        {
            if (MayPlayOneShot)
            {
                PlayOneShot();
            }
        }
        
        private void PlayOneShot()
        {
            if (useGuidLookup)
            {
                RuntimeManager.PlayOneShot(_soundGuid);
            }
            else
            {
                RuntimeManager.PlayOneShot(soundPath);
            }
            
            if (!mayPlayMultipleInstances)
            {
                _currentlyPlaying = true;

                var eventDesc = useGuidLookup
                    ? RuntimeManager.GetEventDescription(_soundGuid)
                    : RuntimeManager.GetEventDescription(soundPath);
                eventDesc.getLength(out var length);
                // getLength reports milliseconds, hence the division for DOTween's seconds: a 2500
                // ms event tweens _temp to 1 over 2.5 s purely as a timer, and completion clears
                // the flag.
                DOTween.To(() => _temp, val => _temp = val, 1, length/1000f).onComplete += SoundPlayedCallback;
            }
        }

        private void SoundPlayedCallback()
        {
            _currentlyPlaying = false;
            _temp = 0;
        }
    }
}
