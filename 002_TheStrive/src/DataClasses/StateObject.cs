/*
 * Pairs an Interactable with an int state, used by ChangeList both as a key pattern and as a
 * target state; its equality lets a state of -1 on the receiver match any state.
 */
using System;
using TheStrive.Environment.Puzzles;
using UnityEngine;

namespace TheStrive.DataClasses
{
    [Serializable]
    public class StateObject
    {
        [SerializeField]
        [Tooltip("The GameObject that either works as a key or will be changed")]
        private Interactable interactable;

        [SerializeField]
        [Tooltip("This interactables state, either current (Keys) or its future (objectsToChange)")]
        private int state;

        public Interactable Interactable => interactable;

        public int State => state;

        public StateObject(Interactable interactable, int state)
        {
            this.interactable = interactable;
            this.state = state;
        }
    
          public override bool Equals(object obj)
        {
            // Asymmetric: only this object's -1 acts as a wildcard, so a.Equals(b) can be true
            // while b.Equals(a) is false; a subclass instance never matches because of the exact
            // type test.
            if (obj != null 
                && obj.GetType() == typeof(StateObject)
                && ((StateObject)obj).interactable == interactable 
                && (state == -1 || ((StateObject)obj).state == state))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Strict overload without the wildcard; being protected, outside callers such as
        /// ChangeList reach the override above instead.
        /// </summary>
        protected bool Equals(StateObject other)
        {
            return Equals(interactable, other.interactable) && state == other.state;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by 397 before the XOR spreads the interactable's hash; unchecked
                // keeps the product wrapping even in a checked build.
                return ((interactable != null ? interactable.GetHashCode() : 0) * 397) ^ state;
            }
        }
    }
}
