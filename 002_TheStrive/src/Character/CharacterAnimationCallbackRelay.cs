using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Character
{
    /// <summary>
    /// This is meant to be a one to one relay for animation clips to complete and call their corresponding function.
    /// This way other scripts, such as the input, can listen and respond to the call.
    /// </summary>
    public class CharacterAnimationCallbackRelay : MonoBehaviour
    {
        [SerializeField]
        public UnityEvent winAnimationComplete;
        [SerializeField]
        public UnityEvent loseAnimationComplete;
        [SerializeField]
        public UnityEvent respawnAnimationComplete;
        

        public void InvokeWinAnimationComplete()
        {
            winAnimationComplete?.Invoke();
        }

        public void InvokeLoseAnimationComplete()
        {
            loseAnimationComplete?.Invoke();
        }

        public void InvokeRespawnAnimationComplete()
        {
            respawnAnimationComplete?.Invoke();
        }
    }
}
