/*
 * Swaps between two sets of platforms each time the character jumps, so one group's GameObjects
 * are active and the other's inactive. Awake applies the serialized starting group. After that,
 * each Jumped event from the CharacterEventRelay manager flips the current group, reapplies
 * activity to both arrays and raises the UnityEvent for the group that became active.
 */
using System;
using TheStrive.Character;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Environment.Platforms {
    public class AlternatingPlatformController : MonoBehaviour {
        enum PlatformGroup {
            Group1,
            Group2,
        }
        
        [SerializeField]
        private PlatformGroup groupStartingActive;

        [SerializeField]
        private GameObject[] platformGroup1;
        [SerializeField]
        private GameObject[] platformGroup2;

        private PlatformGroup _currentGroupActive;
        
        // public
        public UnityEvent becomeActiveGroup1;
        public UnityEvent becomeActiveGroup2;
        
        #region Unity Lifecycle

        private void Awake() {
            _currentGroupActive = groupStartingActive;
            UpdateGroupActivity();
        }

        private void OnEnable() {
            ADeactivatableManagerScript<CharacterEventRelay>.Instance.Jumped.AddListener(AlternatePlatformState);
        }

        private void OnDisable() {
            // Guarded because the manager's Instance can be null or already destroyed when this
            // component is disabled, for example during teardown.
            if (ADeactivatableManagerScript<CharacterEventRelay>.Instance) {
                ADeactivatableManagerScript<CharacterEventRelay>.Instance.Jumped.RemoveListener(AlternatePlatformState);
            }
        }

        #endregion

        private void AlternatePlatformState() {
            // Flips the group: Group1 becomes Group2 and Group2 becomes Group1.
            _currentGroupActive = _currentGroupActive == PlatformGroup.Group1 ? PlatformGroup.Group2 : PlatformGroup.Group1;
            UpdateGroupActivity();
        }

        private void UpdateGroupActivity() {
            SetGroupActive(platformGroup1, _currentGroupActive == PlatformGroup.Group1);
            SetGroupActive(platformGroup2, _currentGroupActive == PlatformGroup.Group2);

            // The event fires after the GameObjects are switched, so listeners already see the new
            // group active and the other one inactive.
            if (_currentGroupActive == PlatformGroup.Group1) {
                becomeActiveGroup1?.Invoke();
            }
            else {
                becomeActiveGroup2?.Invoke();
            }
        }

        private void SetGroupActive(GameObject[] objects, bool active) {
            foreach (var o in objects) {
                o.SetActive(active);
            }
        }
    }
}
