namespace PC2D
{
	using PlayerController.Input;
	using UnityEngine;

	/// <summary>
	/// Hands InputManager's readings to the motor every frame, so InputManager's allow and disallow
	/// decide what reaches the character.
	/// </summary>
	[RequireComponent(typeof(PlatformerMotor2D))]
	public class PlayerController2D : MonoBehaviour
	{
		private PlatformerMotor2D _motor;

		private void Awake()
		{
			_motor = GetComponent<PlatformerMotor2D>();
		}

		private void Update()
		{
			InputManager input = InputManager.Instance;
			_motor.normalizedXMovement = input.HorizontalInputAxis;
			_motor.normalizedYMovement = input.VerticalInputAxis;
			_motor.jumpingHeld = input.JumpButtonHeld;

			// Pressed holds only in the frame the button went down, which is why this reads it in
			// Update.
			if (input.JumpButtonPressed)
			{
				_motor.Jump();
			}
		}
	}
}
