/*
 * Singleton source of player input. Each public property returns the live Unity Jump, Horizontal
 * or Vertical reading when its allow flags are all on, and a stored substitute value otherwise.
 * The flags and substitutes sit in one serialized InputData, so they can be edited in the
 * Inspector. Code can block movement and script the values the readers see.
 */
namespace PlayerController.Input
{
	using PlayerController.Manager;

	using UnityEngine;

	public class InputManager : ASingletonManagerScript<InputManager>
	{
		#region File-accessible Properties

		/// <summary>
		/// Pressed uses GetButtonDown, which is true only on the frame the button goes down. Held
		/// stays true for as long as the button is held.
		/// </summary>
		public bool JumpButtonPressed =>
			(_inputData.IsPlayerInputAllowed && _inputData.IsMovementInputAllowed && _inputData.IsJumpInputAllowed) ?
				JumpButtonPressedPlayerInput : _inputData.JumpPressedSetValue;

		public bool JumpButtonHeld =>
			(_inputData.IsPlayerInputAllowed && _inputData.IsMovementInputAllowed && _inputData.IsJumpInputAllowed) ?
				JumpButtonHeldPlayerInput : _inputData.JumpHeldSetValue;

		public float HorizontalInputAxis =>
			(_inputData.IsPlayerInputAllowed && _inputData.IsMovementInputAllowed && _inputData.IsHorizontalInputAllowed) ?
				HorizontalAxisPlayerInput : _inputData.HorizontalInputSetValue;

		public float VerticalInputAxis =>
			(_inputData.IsPlayerInputAllowed && _inputData.IsMovementInputAllowed && _inputData.IsVerticalInputAllowed) ?
				VerticalAxisPlayerInput : _inputData.VerticalInputSetValue;

		#endregion

		#region File-declared Properties

		private bool JumpButtonPressedPlayerInput => UnityEngine.Input.GetButtonDown("Jump");

		private bool JumpButtonHeldPlayerInput => UnityEngine.Input.GetButton("Jump");

		private float HorizontalAxisPlayerInput => UnityEngine.Input.GetAxis("Horizontal");

		private float VerticalAxisPlayerInput => UnityEngine.Input.GetAxis("Vertical");

		#endregion

		#region File-accessible Methods

		[ContextMenu("DisallowPlayerMovement")]
		public void DisallowPlayerMovement()
		{
			_inputData.IsMovementInputAllowed = false;
			// Zeroing the substitutes makes the blocked properties read as idle rather than as
			// some earlier set value.
			_inputData.HorizontalInputSetValue = 0;
			_inputData.VerticalInputSetValue = 0;
			_inputData.JumpHeldSetValue = false;
			_inputData.JumpPressedSetValue = false;
		}

		[ContextMenu("AllowPlayerMovement")]
		public void AllowPlayerMovement()
		{
			_inputData.IsMovementInputAllowed = true;
		}

		/// <summary>
		/// A null argument copies the current raw Horizontal axis into the substitute. The
		/// substitute is returned only while horizontal input is blocked.
		/// </summary>
		public void SetHorizontalMovementInput(float? value = null)
		{
			if (value != null)
			{
				_inputData.HorizontalInputSetValue = (float)value;
				return;
			}

			_inputData.HorizontalInputSetValue = HorizontalAxisPlayerInput;
		}

		#endregion

		#region File-declared Data Holder Classes

		[System.Serializable]
		private class InputData
		{
			public bool JumpPressedSetValue = false;

			public bool JumpHeldSetValue = false;

			public float HorizontalInputSetValue = 0;

			public float VerticalInputSetValue = 0;

			public bool IsPlayerInputAllowed = true;

			public bool IsMovementInputAllowed = true;

			public bool IsJumpInputAllowed = true;

			public bool IsHorizontalInputAllowed = true;

			public bool IsVerticalInputAllowed = true;
		}

		#endregion

		#region File-declared Fields

		[SerializeField]
		private InputData _inputData = new();

		#endregion
	}
}
