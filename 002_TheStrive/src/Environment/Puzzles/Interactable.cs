/*
 * Holds a puzzle object's current state, picked from a configurable list in which each state says
 * whether the object is usable and whether its GameObject is active. SwitchState applies a state
 * by toggling the GameObject and raising the active/inactive and usable/unusable events. Interact
 * raises onInteract with this component and the current state index, but only while the current
 * state is usable. Start always resets to state 0, so the serialized index matters only until
 * then.
 */
using System;
using TheStrive.DataClasses;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Environment.Puzzles {
    public class Interactable : MonoBehaviour {
        [SerializeField]
        private int stateEnum;
        [SerializeField]
        [Tooltip("the list of states this interactable can have; element 0 is the default state")]
        private State[] states;

        // debugging
        private int _interactCounter = 0;
        
        public UnityEvent<StateObject> onInteract;
        public UnityEvent becomeActive;
        public UnityEvent becomeInactive;
        public UnityEvent becomeUsable;
        public UnityEvent becomeUnusable;

        public int StateEnum => stateEnum;

        public bool Usable => states[stateEnum].usable;

        [Serializable]
        public class State {
            [Header("Usability")]
            [SerializeField]
            [Tooltip("indicates if the player can activate / interact / pick up / etc")]
            public bool usable = true;
            
            [Header("Activity")]
            [SerializeField]
            [Tooltip("indicates if the gameObject this script is attached to should be made active or not when switching to this state")]
            public bool active = true;
        }
        
        #region Initialization

        /// <summary>
        /// Runs OnValidate at runtime too, so states holds at least one entry before Start indexes
        /// element 0.
        /// </summary>
        void Awake() {
            OnValidate();
        }

        void Start() {
            SwitchState(0);
        }

        private void OnValidate() {
            _interactCounter = 0;
            
            if (states == null || states.Length == 0) { // default state
                states = new []{new State()};
            }
        }

        #endregion

        #region Triggering for Child Classes

        public void SwitchState(int state) {
            // Out-of-range indices, negatives included, are logged as errors and leave the current
            // state unchanged.
            if (state < states.Length && state >= 0) {
                stateEnum = state;
                var objectWasActive = gameObject.activeSelf;

                // The order depends on the starting activity: an inactive object is switched
                // before the events and an active one after them. So the events fire while the
                // GameObject is active whenever either the old or the new state is active.
                if (!objectWasActive) {
                    gameObject.SetActive(states[stateEnum].active);
                }

                if (states[stateEnum].active) {
                    becomeActive?.Invoke();
                }
                else {
                    becomeInactive?.Invoke();
                }

                if (states[stateEnum].usable) {
                    becomeUsable?.Invoke();
                }
                else {
                    becomeUnusable?.Invoke();
                }

                if (objectWasActive) {
                    gameObject.SetActive(states[stateEnum].active);
                }

                _interactCounter = 0;
            }
            else {
                Debug.LogError(gameObject.name + ": tried to set invalid state on interactable: " + state);
            }
        }

        /// <summary>
        /// is supposed to be called from output listeners of the event system.
        /// triggers interactions with other objects if it is active.
        /// should be triggered by any unlock trigger or pick up trigger
        /// </summary>
        public void Interact() {
            // Example: if states[1].usable is false, calling Interact after SwitchState(1) raises
            // nothing.
            if (Usable) {
                onInteract?.Invoke(new StateObject(this, stateEnum));
                _interactCounter++;
            }
        }

        #endregion
    }
}
