/*
 * Moves its object in a straight line at constant speed in physics steps once StartMoving is
 * called.
 */
using UnityEngine;

namespace TheStrive.Environment.Obstacles
{
    public class ArrowMover : MonoBehaviour
    {
        private bool _moving;
        private Vector2 _direction;
        private float _speed;

        public void StartMoving(Vector2 direction, float speed)
        {
            _moving = true;
            _direction = direction.normalized;
            _speed = speed;
            
            // Points the local right axis against the flight; a zero direction normalizes to zero,
            // so the arrow stays put.
            transform.right = -direction;
        }

        private void FixedUpdate()
        {
            if (_moving)
            {
                // Speed 5 with a 0.02 s step moves 0.1 units per step.
                transform.position = transform.position + (Vector3) (_direction * (_speed * Time.fixedDeltaTime));
            }
        }
    }
}
