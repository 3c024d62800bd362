/*
 * Copies the object's transform position into its MovingPlatformMotor2D's position field on Awake
 * and on each physics step.
 */
using UnityEngine;

namespace TheStrive.Environment.Platforms
{
    [RequireComponent(typeof(MovingPlatformMotor2D))]
    public class MovingPlatformPositionUpdater : MonoBehaviour
    {
        private MovingPlatformMotor2D _movingPlatformMotor2D;
        
        private void Awake()
        {
            // RequireComponent ensures the motor is present, so this lookup finds it.
            TryGetComponent(out _movingPlatformMotor2D);

            UpdatePosition();
        }

        private void FixedUpdate()
        {
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            _movingPlatformMotor2D.position = transform.position;
        }
    }
}
