/*
 * Ties every configured ChangeList to this component's lifecycle: enabling calls Initialize on
 * each list and disabling calls DeInitialize, both in array order.
 */
using System;
using TheStrive.DataClasses;
using UnityEngine;

namespace TheStrive.Environment.Puzzles {
    public class PuzzleManager : MonoBehaviour {
        [SerializeField] [Tooltip("changelists: specifies any amount of rules as to what interaction should change what other object")]
        private ChangeList[] _lockLists;
        
        /// <summary>
        /// Because this runs on every enable, disabling and enabling again initializes each list
        /// again.
        /// </summary>
        private void OnEnable() {
            Initialize();
        }

        private void OnDisable() {
            DeInitialize();
        }

        private void Initialize() {
            foreach (var changeList in _lockLists) {
                changeList.Initialize();
            }
        }

        private void DeInitialize() {
            foreach (var changeList in _lockLists) {
                changeList.DeInitialize();
            }
        }
    }
}
