/*
 * Moves an object back and forth between its position at enable time and that position plus
 * movement, and hands each planned step to a MovingPlatformMotor2D as its velocity.
 */
namespace PC2D
{
	using UnityEngine;

	public class MovingPlatform : MonoBehaviour
	{
		[SerializeField] private Vector2 movement;
		[SerializeField] private float timePerRotation;

		private Vector2 _startPosition;
		private Vector2 _endPosition;
		private float _movementProgress;
		private bool _movingForwards;
		private MovingPlatformMotor2D _mpMotor;
		private Vector2 _nextMoveStep;

		private void OnEnable()
		{
			_mpMotor = GetComponent<MovingPlatformMotor2D>();
			_startPosition = transform.position;
			_endPosition = _startPosition + movement;
		}

		public void FixedUpdate()
		{
			// Applies the step planned last tick, then plans the next one, so the velocity set
			// below is the move made on the following tick.
			transform.position = transform.position + (Vector3)_nextMoveStep;
			_nextMoveStep = CalculateNextMoveStep();
			_mpMotor.velocity = _nextMoveStep;
		}

		private Vector2 CalculateNextMoveStep()
		{
			// Progress runs between 0 and 1; with 0.02 s ticks and timePerRotation 2, it changes
			// by 0.01 per tick. It starts at 0 moving backwards, so the first tick is clamped to 0
			// and the direction turns forwards.
			_movementProgress += (Time.fixedDeltaTime / timePerRotation) * (_movingForwards ? 1 : -1);

			if (_movingForwards)
			{
				if (_movementProgress > 1.0f)
				{
					_movementProgress = 1;
					_movingForwards = false;
				}
			}
			else
			{
				if (_movementProgress < 0.0f)
				{
					_movementProgress = 0;
					_movingForwards = true;
				}
			}

			return Vector2.Lerp(_startPosition, _endPosition, _movementProgress) - (Vector2)transform.position;
		}
	}
}
