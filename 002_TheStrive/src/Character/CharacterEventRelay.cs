/*
 * Turns the state of a PlatformerMotor2D on the same GameObject into UnityEvents that other
 * components can wire up in the inspector. Discrete motor callbacks (jump, corner jump, landing,
 * slipping) are forwarded as they arrive. Grounded, facing, corner and ladder state, x movement
 * and y velocity are instead polled every Update against values kept from earlier frames. Death,
 * respawn, win and loss have no motor source and fire only through the Trigger methods, while wind
 * strength is a stored value written through SetWindStrength and read back with GetWindStrength.
 */
using System;
using TheStrive.DataClasses;
using TheStrive.DataClasses.Events;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.Events;

namespace TheStrive.Character
{
    [RequireComponent(typeof(PlatformerMotor2D))]
    public class CharacterEventRelay : ADeactivatableSingletonManagerScript<CharacterEventRelay>
    {
        #region Event Definitions

        [Header("Triggers")]
        public UnityEvent Respawned;
        public UnityEvent Died;
        public UnityEvent Lost;
        public UnityEvent Won;

        [Header("Movement Events")]
        public FloatEvent Turned;
        public UnityEvent BecameGrounded;
        public UnityEvent BecameAirborne;
        public UnityEvent CornerJumped;
        public UnityEvent Jumped;
        public Float2Event Landed;

        public UnityEvent ClingStart;
        public UnityEvent ClingEnd;

        public UnityEvent LadderClimbStart;
        public UnityEvent LadderClimbEnd;

        public UnityEvent SlippingStart;
        public UnityEvent SlippingEnd;

        public FloatEvent XMovementChanged;
        public FloatEvent YVelocityChanged;

        public FloatEvent WindStrengthChanged;

        #endregion

        #region Private Variables

        private PlatformerMotor2D _platformerMotor2D;

        /// <summary>
        /// These start false and are not reset on enable, so the first Update fires BecameGrounded
        /// if the motor is already grounded and Turned(-1) if it already faces left.
        /// </summary>
        private bool _wasMotorGroundedLastFrame;
        private bool _wasMotorFacingLeftLastFrame;
        private bool _wasMotorOnCornerLastFrame;
        private bool _wasMotorOnLadderLastFrame;

        private float _normalizedXMovementLastFrame;
        private float _yVelocityLastFrame;

        private float _windStrengthLastFrame;

        #endregion

        #region Event Functions

        /// <summary>
        /// Subscriptions are made on every enable and removed in OnDisable, so a disable/enable
        /// cycle leaves each handler attached once.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            TryGetComponent(out _platformerMotor2D);

            _platformerMotor2D.onLanded += OnLandedHandler;
            _platformerMotor2D.onJump += OnJumpedHandler;
            _platformerMotor2D.onSlipping += OnSlippingHandler;
            _platformerMotor2D.onSlippingEnd += OnSlippingEndHandler;
            _platformerMotor2D.onCornerJump += OnCornerJumpHandler;
        }

        protected void OnDisable()
        {
            if (!_platformerMotor2D)
                return;

            _platformerMotor2D.onLanded -= OnLandedHandler;
            _platformerMotor2D.onJump -= OnJumpedHandler;
            _platformerMotor2D.onSlipping -= OnSlippingHandler;
            _platformerMotor2D.onSlippingEnd -= OnSlippingEndHandler;
            _platformerMotor2D.onCornerJump -= OnCornerJumpHandler;
        }

        #endregion

        #region More Event Triggers

        private void OnJumpedHandler()
        {
            Jumped?.Invoke();
        }

        private void OnCornerJumpHandler()
        {
            CornerJumped?.Invoke();
        }

        /// <summary>
        /// Reads both fall amounts from the motor at the moment its landing callback fires and
        /// passes them as the Float2Event's two arguments.
        /// </summary>
        private void OnLandedHandler()
        {
            Landed?.Invoke(_platformerMotor2D.amountFallen, _platformerMotor2D.amountFastFallen);
        }

        private void OnSlippingHandler()
        {
            SlippingStart?.Invoke();
        }

        private void OnSlippingEndHandler()
        {
            SlippingEnd?.Invoke();
        }

        #endregion

        #region Data Watchers

        /// <summary>
        /// Each check compares the motor's current value with the stored one and raises at most one
        /// event per check per frame; the ladder block runs last and can override an x movement
        /// reported earlier in the same frame.
        /// </summary>
        private void Update()
        {
            //check grounded state
            bool isMotorGroundedNow = _platformerMotor2D.IsGrounded();

            if (_wasMotorGroundedLastFrame != isMotorGroundedNow)
            {
                if (isMotorGroundedNow)
                {
                    BecameGrounded?.Invoke();
                }
                else
                {
                    BecameAirborne?.Invoke();
                }
            }

            _wasMotorGroundedLastFrame = isMotorGroundedNow;

            //check facing direction
            bool isMotorFacingLeftNow = _platformerMotor2D.facingLeft;

            if (_wasMotorFacingLeftLastFrame != isMotorFacingLeftNow)
            {
                // Turned carries a direction sign: -1 when the motor now faces left, 1 when it
                // faces right.
                Turned?.Invoke(isMotorFacingLeftNow ? -1f : 1f);
            }

            _wasMotorFacingLeftLastFrame = isMotorFacingLeftNow;

            //check normalized x movement
            float normalizedXMovementNow = _platformerMotor2D.normalizedXMovement;

            // Changes of 0.05 or less since the last reported value are ignored, so small jitter
            // does not flood listeners, e.g. 0.50 to 0.53 is skipped, but a slow ramp is reported.
            if (Math.Abs(normalizedXMovementNow - _normalizedXMovementLastFrame) > .05)
            {
                XMovementChanged?.Invoke(normalizedXMovementNow);
                _normalizedXMovementLastFrame = normalizedXMovementNow;
            }

            //check y movement
            float yMovementNow = _platformerMotor2D.velocity.y;

            // Same 0.05 threshold as x, with the stored velocity updated only when reported:
            // starting from -2.00, frames of -2.03 and then -2.06 report only -2.06.
            if (Math.Abs(yMovementNow - _yVelocityLastFrame) > .05)
            {
                YVelocityChanged?.Invoke(yMovementNow);
                _yVelocityLastFrame = yMovementNow;
            }

            //check if on corner
            bool isOnCornerNow = _platformerMotor2D.IsOnCorner();

            if (_wasMotorOnCornerLastFrame != isOnCornerNow)
            {
                if (isOnCornerNow)
                {
                    ClingStart?.Invoke();
                }
                else
                {
                    ClingEnd?.Invoke();
                }
            }

            _wasMotorOnCornerLastFrame = isOnCornerNow;

            //check if on ladder
            bool isOnLadderNow = _platformerMotor2D.IsOnLadder();

            if (_wasMotorOnLadderLastFrame != isOnLadderNow)
            {
                if (isOnLadderNow)
                {
                    LadderClimbStart?.Invoke();
                }
                else
                {
                    // Leaving a ladder forces an x movement of 0 to listeners and resets the
                    // stored value to 0, so a later 0.04 stays unreported while 0.06 is reported.
                    LadderClimbEnd?.Invoke();

                    XMovementChanged?.Invoke(0f);
                    _normalizedXMovementLastFrame = 0f;
                }
            }

            _wasMotorOnLadderLastFrame = isOnLadderNow;
        }

        #endregion

        #region Trigger Events

        /// <summary>
        /// Death, respawn, win and loss have no motor source; each of these four methods only
        /// raises its UnityEvent when called.
        /// </summary>
        public void TriggerDeath()
        {
            Died?.Invoke();
        }

        public void TriggerRespawn()
        {
            Respawned?.Invoke();
        }

        public void TriggerWin()
        {
            Won?.Invoke();
        }

        public void TriggerLoss()
        {
            Lost?.Invoke();
        }

        #endregion

        #region Set and Get Methods

        /// <summary>
        /// Only a change larger than Mathf.Epsilon is stored and raised, so repeated equal values,
        /// such as a tween resting at its end value, produce no event; the stored value is what
        /// GetWindStrength returns and what WindEffect's tweens start from.
        /// </summary>
        public void SetWindStrength(float windStrengthThisFrame)
        {
            if (Math.Abs(windStrengthThisFrame - _windStrengthLastFrame) > Mathf.Epsilon)
            {
                _windStrengthLastFrame = windStrengthThisFrame;
                WindStrengthChanged?.Invoke(windStrengthThisFrame);
            }
        }

        public float GetWindStrength()
        {
            return _windStrengthLastFrame;
        }

        #endregion
    }
}
