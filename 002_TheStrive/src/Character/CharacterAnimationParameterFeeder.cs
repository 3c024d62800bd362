/*
 * Drives the character's Animator from gameplay events. While enabled, it subscribes handlers to
 * the shared character event relay. Each handler turns an event into an Animator trigger, bool or
 * float parameter, or into a flip of the animator transform's x scale for facing. Facing and
 * ladder climbing share two fields: during a climb, turns are recorded instead of applied, and the
 * recorded direction is applied when the climb ends. Subscriptions are added in OnEnable and
 * removed in OnDisable, so a disabled component gets no relay events.
 */
using TheStrive.Manager;
using UnityEngine;

namespace TheStrive.Character
{
    /// <summary>
    /// Unity adds the motor and the relay component to the GameObject if they are missing when this
    /// component is added.
    /// </summary>
    [RequireComponent(typeof(PlatformerMotor2D))]
    [RequireComponent(typeof(CharacterEventRelay))]
    public class CharacterAnimationParameterFeeder : MonoBehaviour
    {
        /// <summary>
        /// Resolved through the manager's Instance on every access, not cached, so OnEnable and
        /// OnDisable each look it up again.
        /// </summary>
        private CharacterEventRelay EventRelay =>
            ADeactivatableManagerScript<CharacterEventRelay>.Instance;

        /// <summary>
        /// Assigned in the Inspector; every handler dereferences it, so it must be set before any
        /// relay event fires.
        /// </summary>
        public Animator characterAnimator;

        /// <summary>
        /// Parameter names are hashed once per class, so each SetBool, SetFloat or SetTrigger call
        /// skips the string-to-id conversion.
        /// </summary>
        private static readonly int GroundedHash = Animator.StringToHash("Grounded");
        private static readonly int SlideHash = Animator.StringToHash("Slide");
        private static readonly int ClingHash = Animator.StringToHash("Cling");
        private static readonly int ClimbHash = Animator.StringToHash("Climb");
        private static readonly int GetOverHash = Animator.StringToHash("GetOver");

        /// <summary>
        /// Trigger parameters for the one-shot end-of-round and respawn animations.
        /// </summary>
        private static readonly int WinningHash = Animator.StringToHash("Winning");
        private static readonly int LosingHash = Animator.StringToHash("Losing");
        private static readonly int RespawnHash = Animator.StringToHash("Respawn");
        private static readonly int DyingHash = Animator.StringToHash("Dying");

        /// <summary>
        /// Float parameters fed every time the motor reports a change.
        /// </summary>
        private static readonly int HorizontalSpeedHash = Animator.StringToHash("HorizontalSpeed");
        private static readonly int VerticalMovementHash = Animator.StringToHash("VerticalMovement");

        private static readonly int WindStrengthHash = Animator.StringToHash("WindStrength");

        private void Awake()
        {
            PlatformerMotor2D motor = GetComponent<PlatformerMotor2D>();
        }

        private void OnEnable()
        {
            // With no relay instance the component subscribes to nothing and only logs, so the
            // animator stays at its defaults until it is re-enabled.
            if (EventRelay == null)
            {
                Debug.Log("Cant Subscribe");
                return;
            }

            // The subscriptions added here must match the removals in OnDisable one for one; a
            // handler left subscribed would keep running on a disabled component.
            EventRelay.Died.AddListener(DiedHandler);
            EventRelay.Lost.AddListener(LostHandler);
            EventRelay.Won.AddListener(WonHandler);
            EventRelay.Respawned.AddListener(RespawnedHandler);
            EventRelay.Turned.AddListener(TurnedHandler);
            EventRelay.BecameGrounded.AddListener(BecameGroundedHandler);
            EventRelay.BecameAirborne.AddListener(BecameAirborneHandler);
            EventRelay.XMovementChanged.AddListener(XMovementChangedHandler);
            EventRelay.YVelocityChanged.AddListener(YVelocityChangedHandler);
            EventRelay.WindStrengthChanged.AddListener(WindStrengthChangedHandler);
            EventRelay.CornerJumped.AddListener(CornerJumpedHandler);
            EventRelay.SlippingStart.AddListener(SlippingStartHandler);
            EventRelay.SlippingEnd.AddListener(SlippingEndHandler);
            EventRelay.ClingStart.AddListener(ClingStartHandler);
            EventRelay.ClingEnd.AddListener(ClingEndHandler);
            EventRelay.LadderClimbStart.AddListener(LadderClimbStartHandler);
            EventRelay.LadderClimbEnd.AddListener(LadderClimbEndHandler);
        }

        private void OnDisable()
        {
            // If the relay is gone by teardown there is nothing to remove, so the method only logs
            // and returns.
            if (EventRelay == null)
            {
                Debug.Log("Cant unSubscribe");
                return;
            }

            EventRelay.Died.RemoveListener(DiedHandler);
            EventRelay.Lost.RemoveListener(LostHandler);
            EventRelay.Won.RemoveListener(WonHandler);
            EventRelay.Respawned.RemoveListener(RespawnedHandler);
            EventRelay.Turned.RemoveListener(TurnedHandler);
            EventRelay.BecameGrounded.RemoveListener(BecameGroundedHandler);
            EventRelay.BecameAirborne.RemoveListener(BecameAirborneHandler);
            EventRelay.XMovementChanged.RemoveListener(XMovementChangedHandler);
            EventRelay.YVelocityChanged.RemoveListener(YVelocityChangedHandler);
            EventRelay.WindStrengthChanged.RemoveListener(WindStrengthChangedHandler);

            EventRelay.CornerJumped.RemoveListener(CornerJumpedHandler);
            EventRelay.SlippingStart.RemoveListener(SlippingStartHandler);
            EventRelay.SlippingEnd.RemoveListener(SlippingEndHandler);
            EventRelay.ClingStart.RemoveListener(ClingStartHandler);
            EventRelay.ClingEnd.RemoveListener(ClingEndHandler);
            EventRelay.LadderClimbStart.RemoveListener(LadderClimbStartHandler);
            EventRelay.LadderClimbEnd.RemoveListener(LadderClimbEndHandler);
        }

        private void RespawnedHandler()
        {
            characterAnimator.SetTrigger(RespawnHash);
        }

        private void WonHandler()
        {
            characterAnimator.SetTrigger(WinningHash);
        }

        private void LostHandler()
        {
            characterAnimator.SetTrigger(LosingHash);
        }
        
        private void DiedHandler()
        {
            characterAnimator.SetTrigger(DyingHash);
        }

        private void CornerJumpedHandler()
        {
        }

        /// <summary>
        /// The signed vertical velocity is passed unchanged, so the Animator can tell rising from
        /// falling.
        /// </summary>
        private void YVelocityChangedHandler(float velocity)
        {
            characterAnimator.SetFloat(VerticalMovementHash, velocity);
        }

        private void WindStrengthChangedHandler(float windStrength)
        {
            characterAnimator.SetFloat(WindStrengthHash, windStrength);
        }

        /// <summary>
        /// Grounded is a bool that only these two handlers change, each on its own relay event.
        /// </summary>
        private void BecameGroundedHandler()
        {
            characterAnimator.SetBool(GroundedHash, true);
        }

        private void BecameAirborneHandler()
        {
            characterAnimator.SetBool(GroundedHash, false);
        }

        /// <summary>
        /// The magnitude is used because facing is shown by the x scale, not by the sign of
        /// HorizontalSpeed; for example, a movement of -3.2 sets 3.2.
        /// </summary>
        private void XMovementChangedHandler(float movement)
        {
            characterAnimator.SetFloat(HorizontalSpeedHash, Mathf.Abs(movement));
        }
        
        /// <summary>
        /// Holds the facing sign to apply when a ladder climb ends; it starts at 1.
        /// </summary>
        private float _postClimbFacingDirection = 1;
        
        private bool _climbing = false;
        /// <summary>
        /// The direction is used as a sign multiplier on the x scale; for example, x scale -1.5
        /// with direction 1 becomes 1.5. During a climb, only the pending direction is updated, so
        /// the climb pose keeps its forced positive scale.
        /// </summary>
        private void TurnedHandler(float direction)
        {
            if (_climbing)
            {
                _postClimbFacingDirection = direction;
            }
            else
            {
                Vector3 localScale = characterAnimator.transform.localScale;
                localScale.x = Mathf.Abs(localScale.x) * direction;
                characterAnimator.transform.localScale = localScale;
            }
        }

        private void SlippingStartHandler()
        {
            characterAnimator.SetBool(SlideHash, true);
        }
        
        private void SlippingEndHandler()
        {
            characterAnimator.SetBool(SlideHash, false);
        }
        
        private void ClingStartHandler()
        {
            characterAnimator.SetBool(ClingHash, true);
        }

        private void ClingEndHandler()
        {
            characterAnimator.SetBool(ClingHash, false);
        }
        
        /// <summary>
        /// Records the current facing sign, then forces a positive x scale for the climb. For
        /// example, x scale -2 stores -1 and becomes 2. Mathf.Sign returns 1 for 0.
        /// </summary>
        private void LadderClimbStartHandler()
        {
            characterAnimator.SetBool(ClimbHash, true);
            _climbing = true;
            Vector3 localScale = characterAnimator.transform.localScale;
            _postClimbFacingDirection = Mathf.Sign(localScale.x);
            localScale.x = Mathf.Abs(localScale.x);
            characterAnimator.transform.localScale = localScale;
        }

        /// <summary>
        /// Multiplies the still-positive climb scale by the pending direction. Continuing the
        /// example, a turn to 1 during the climb gives 2 * 1 = 2. With no turn during the climb, it
        /// gives 2 * -1 = -2, which restores the original facing.
        /// </summary>
        private void LadderClimbEndHandler()
        {
            characterAnimator.SetBool(ClimbHash, false);
            
            _climbing = false;
            Vector3 localScale = characterAnimator.transform.localScale;
            localScale.x *= _postClimbFacingDirection;
            characterAnimator.transform.localScale = localScale;
        }
    }
}
