/*
 * Adjusts the player's platformer motor at runtime: it moves the character on respawn, switches
 * moving-platform detection on or off from serialized options, and pushes the character left with
 * wind. StartWindEffect and StopWindEffect only flip a flag. FixedUpdate applies the wind on each
 * physics step while the flag is set, and stopping restores groundSpeed to originalSpeed.
 */
using PlayerController.Manager;
using UnityEngine;

namespace PC2D
{
    [RequireComponent(typeof(PlayerController2D))]
    [RequireComponent(typeof(PlatformerMotor2D))]
    public class PlayerControllerManager : ASingletonManagerScript<PlayerControllerManager>
    {
        [SerializeField] private MovingPlatformOptions movingPlatformOptions;

        [SerializeField] private WindSettings windSettings;

        [SerializeField] private float originalSpeed = 8f;
        
        private bool _applyingWind;
        
        private PlatformerMotor2D _platformerMotor2D;
        
        private PlayerController2D _playerController2D;


        protected override void Awake()
        {
            base.Awake();
            // RequireComponent on the class makes the editor add both components, so these lookups
            // normally find them.
            TryGetComponent(out _platformerMotor2D);
            TryGetComponent(out _playerController2D);
        }

        public void RespawnCharacter(Vector2 position)
        {
            // Velocity is cleared first so the character does not keep its old momentum after the
            // teleport.
            _platformerMotor2D.velocity = Vector2.zero;
            transform.position = position;
        }

        public void EnableMovingPlatforms()
        {
            _platformerMotor2D.movingPlatformLayerMask = movingPlatformOptions.movingPlatformLayerMask;
            _platformerMotor2D.additionalRaycastsPerSide = movingPlatformOptions.additionalRaycastsPerSide;
        }
        
        public void DisableMovingPlatforms()
        {
            // A zero mask and zero extra raycasts turn detection off; EnableMovingPlatforms copies
            // both values back from movingPlatformOptions.
            _platformerMotor2D.movingPlatformLayerMask = 0;
            _platformerMotor2D.additionalRaycastsPerSide = 0;
        }
        
        public void StartWindEffect()
        {
            if (_applyingWind) return;
            _applyingWind = true;
        }
        
        public void StopWindEffect()
        {
            if (!_applyingWind) return;
            _applyingWind = false;
            
            // This reset is needed because FixedUpdate overwrote groundSpeed on every step while
            // the wind was on.
            _platformerMotor2D.groundSpeed = originalSpeed;
        }

        private void FixedUpdate()
        {
            if (_applyingWind)
            {
                var vel = _platformerMotor2D.velocity;
                // Example: windAcceleration 20 with fixedDeltaTime 0.02 takes 0.4 off x each step,
                // and the clamp below limits only leftward speed, never y.
                vel += Vector2.left * (windSettings.windAcceleration * Time.fixedDeltaTime);
                
                if (vel.x < -windSettings.maxWindSpeedApplied)
                {
                    vel.x = -windSettings.maxWindSpeedApplied;
                }
                
                _platformerMotor2D.velocity = vel;

                // The wind blows left, so negative (leftward) input uses the with-wind speed and
                // any other input, including zero, uses the against-wind speed.
                _platformerMotor2D.groundSpeed = PlayerController.Input.InputManager.Instance.HorizontalInputAxis < 0 ? 
                    windSettings.groundMovementSpeedWithWind : windSettings.groundMovementSpeedAgainstWind; 
            }
        }
        
        #region Public Struct Fields

        [System.Serializable]
        private struct MovingPlatformOptions
        {
            public LayerMask movingPlatformLayerMask;
            
            [Range(0, 10)]
            public int additionalRaycastsPerSide;
        }
        
        [System.Serializable]
        private struct WindSettings
        {
            public float groundMovementSpeedAgainstWind;
            public float groundMovementSpeedWithWind;
            
            [Range(0, 100)]
            public float windAcceleration;
            
            [Range(0, 100)]
            public float maxWindSpeedApplied;
        }
        #endregion
    }
}
