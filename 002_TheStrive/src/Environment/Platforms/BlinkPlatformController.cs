/*
 * Toggles groups of platforms on and off on independent timers, each group alternating between its
 * activated and deactivated durations. Awake sets every group's starting visibility, and Update
 * advances per-group timers kept in a state array indexed like blinkPlatformGroups.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Environment.Platforms
{
    public class BlinkPlatformController : MonoBehaviour
    {
        [SerializeField]
        private BlinkPlatformGroup[] blinkPlatformGroups;
        
        private BlinkPlatformState[] _blinkPlatformStates;
        
        private void Awake()
        {
            _blinkPlatformStates = new BlinkPlatformState[blinkPlatformGroups.Length];

            for (int i = 0; i < blinkPlatformGroups.Length; i++)
            {
                // Array elements are changed in place through the index; copying the struct to a
                // local would lose the change.
                _blinkPlatformStates[i].currentlyActive = !blinkPlatformGroups[i].startDeactivated;
                SetGroupActive(blinkPlatformGroups[i].platforms, _blinkPlatformStates[i].currentlyActive);
            }
        }

        private void Update()
        {
            for (int i = 0; i < blinkPlatformGroups.Length; i++)
            {
                _blinkPlatformStates[i].timeSinceLastSwitch += Time.deltaTime;

                // Strict comparison against the current phase's duration, and the timer is reset
                // to zero rather than reduced, so overshoot is dropped: with 1 s and 0.3 s frames
                // the switch comes at 1.2 s. A zero duration switches every frame.
                if (_blinkPlatformStates[i].timeSinceLastSwitch >
                    (_blinkPlatformStates[i].currentlyActive
                        ? blinkPlatformGroups[i].timeToStayActivated
                        : blinkPlatformGroups[i].timeToStayDeactivated))
                {
                    _blinkPlatformStates[i].timeSinceLastSwitch = 0f;
                    _blinkPlatformStates[i].currentlyActive = !_blinkPlatformStates[i].currentlyActive;
                    SetGroupActive(blinkPlatformGroups[i].platforms, _blinkPlatformStates[i].currentlyActive);
                    // Raised only when the group turns on, after its platforms are shown.
                    if (_blinkPlatformStates[i].currentlyActive)
                        blinkPlatformGroups[i].becomeActive?.Invoke();
                }
            }
        }

        /// <summary>
        /// A platform listed in several groups ends up with the state of the group set last.
        /// </summary>
        private void SetGroupActive(GameObject[] objects, bool active)
        {
            foreach (GameObject o in objects)
            {
                o.SetActive(active);
            }
        }
        
        [System.Serializable]
        internal class BlinkPlatformGroup
        {
            [SerializeField] 
            public GameObject[] platforms;
            
            [SerializeField]
            public bool startDeactivated;
            
            public UnityEvent becomeActive;
		
            [SerializeField]
            public float timeToStayDeactivated = 1f;
            
            [SerializeField]
            public float timeToStayActivated = 1f;
        }
        
        internal struct BlinkPlatformState
        {
            public float timeSinceLastSwitch;
            public bool currentlyActive;
        }
    }
}
