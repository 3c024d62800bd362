/*
 * A puzzle lock: it listens to the interact event of each key's Interactable, flags a key once the
 * interacting object matches that key's entry, and when every key is flagged it plays a delay
 * tween whose completion switches each target Interactable to its configured state. Initialize
 * must run before any interaction, since it builds the flag array and the tween and subscribes the
 * listeners; DeInitialize removes those listeners again. A list with no keys unlocks by itself
 * after the delay. Repeatable lists clear all flags after each unlock, so every key has to be
 * matched again.
 */
using System;
using DG.Tweening;
using TheStrive.Environment.Puzzles;
using UnityEngine;

namespace TheStrive.DataClasses
{
    [Serializable]
    public class ChangeList
    {
        [Header("Keys")]
        [SerializeField]
        [Tooltip("the objects that unlock this lock list upon being interacted with; " +
                 "state variables set here identify what state the key objects have to have to unlock the change")]
        private StateObject[] keys;

        [Header("Change")]
        [SerializeField]
        [Tooltip("the objects that are unlocked after the key has been interacted with; " +
                 "state variables set here will be assigned after all keys are given")]
        private StateObject[] objectsToChange;

        [Header("Repeatable")]
        [SerializeField]
        [Tooltip("specifies if this change can be executed multiple times")]
        private bool repeatable = true;

        [Header("Delay")]
        [SerializeField]
        [Tooltip("delay before the state of the objects are changed")]
        private float delayBeforeUnlock;

        /// <summary>
        /// One flag per entry of keys, by index; a set flag stays set until a repeatable unlock
        /// replaces the whole array.
        /// </summary>
        private bool[] _keysCheck;
        /// <summary>
        /// True from the moment all flags are set; for a non-repeatable list it stays true and
        /// blocks further input.
        /// </summary>
        private bool _unlocked;
        private Tween _unlockTween;

        private float _temp;
        
        /// <summary>
        /// invoked by the interactables
        /// </summary>
        /// <param name="key"></param>
        public void ProcessInteractionWithObservedInteractable(StateObject key)
        {
            // A non-repeatable list ignores interactions once unlocked; a repeatable one keeps
            // counting, and each match while all keys are set restarts the delay.
            if (repeatable || !_unlocked)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    // keys[i] is the receiver of Equals, so an entry whose state is -1 matches its
                    // interactable in any state. Only the first matching entry is flagged, which
                    // is why Initialize reports duplicates.
                    if (keys[i].Equals(key))
                    {
                        _keysCheck[i] = true;
                        CheckAllKeys();
                        break;
                    }
                }
            }
        }

        private void CheckAllKeys()
        {
            _unlocked = true;
            
            foreach (bool keyCheck in _keysCheck)
            {
                if (!keyCheck)
                {
                    _unlocked = false;
                    break;
                }
            }

            if (_unlocked)
            {
                StartUnlock();
            }
        }

        private void StartUnlock()
        {
            // Restart plays the delay from its beginning, so a call during a running delay starts
            // the countdown anew.
            _unlockTween.Restart();
        }

        private void StopUnlock()
        {
            _unlockTween.Pause();
            _unlockTween.Rewind();
        }

        private void Unlock()
        {
            foreach (var objectToChange in objectsToChange)
            {
                // Uses Unity's object test, so a destroyed or unassigned Interactable is logged
                // and skipped while the other targets still switch.
                if (!objectToChange.Interactable)
                {
                    Debug.LogError("the object does not exist (anymore?)");
                }
                else
                {
                    objectToChange.Interactable.SwitchState(objectToChange.State);
                }
            }

            if (repeatable)
            {
                _keysCheck = new bool[keys.Length];
                // Returns the finished delay to its start for the next round.
                _unlockTween.Rewind();
                _unlocked = false;
            }
        }

        public void Initialize()
        {
            if (keys == null)
            {
                keys = Array.Empty<StateObject>();
            }
            if (objectsToChange == null)
            {
                objectsToChange = Array.Empty<StateObject>();
            }
            // Null arrays were replaced by empty ones above, so Length and the loops below never
            // see null.
            _keysCheck = new bool[keys.Length];

            foreach (var stateObject in keys)
            {
                // Entries are compared by Interactable only and each entry counts itself, so a
                // count above 1 means the same object is listed again, even with another state; a
                // pair logs twice.
                int encounter = 0;
                foreach (var obj in keys)
                {
                    if (obj.Interactable == stateObject.Interactable)
                    {
                        encounter++;
                    }
                }
                if (encounter > 1 && stateObject != null)
                {
                    Debug.LogError("key " + stateObject.Interactable.name + " found twice in changeList");
                }
            }

            // The tween only counts the delay; _temp is a dummy target and Unlock runs on
            // completion. It is kept alive after completing so a repeatable list can restart it.
            _unlockTween = DOTween.To(() => _temp, val => _temp = val, 1f, delayBeforeUnlock).SetAutoKill(false);

            // DOTween plays new tweens by default, so it is paused here until all keys are
            // matched.
            _unlockTween.Pause();

            _unlockTween.onComplete += Unlock;
                
            // With no keys there is nothing to wait for, so the delay starts at once and Unlock
            // follows after delayBeforeUnlock seconds.
            if (keys.Length == 0)
            {
                StartUnlock();
            }
            else
            {
                foreach (var key in keys)
                {
                    key.Interactable.onInteract.AddListener(ProcessInteractionWithObservedInteractable);
                }
            }
        }

        public void DeInitialize()
        {
            foreach (var key in keys)
            {
                key.Interactable.onInteract.RemoveListener(ProcessInteractionWithObservedInteractable);
            }
        }
    }
}
