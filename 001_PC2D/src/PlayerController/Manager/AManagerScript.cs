namespace PlayerController.Manager
{
	using UnityEngine;

	/// <summary>
	/// 	Base class for all <see cref="MonoBehaviour"/>-derived manager scripts that should operate as singleton, but are not explicitely required to be the only instance of its kind in the Unity scene.
	/// 	<para/>When used properly, (other) scripts and game code can access all public fields and methods of these scripts by using the static <see cref="Instance"/> implementation.
	/// </summary>
	public abstract class AManagerScript<T> : MonoBehaviour where T : AManagerScript<T>
	{
		#region File-accessible Properties

		/// <summary>
		/// First manager to register wins; later instances never overwrite the slot.
		/// </summary>
		public static T Instance { get; private set; }

		#endregion

		#region File-accessible Methods

		protected virtual void Awake()
		{
			if (Instance == null)
			{
				Instance = (T)this;
			}
		}

		protected virtual void OnEnable()
		{
			// Repeats the Awake check so a manager re-enabled after the slot was cleared registers
			// again.
			if (Instance == null)
			{
				Instance = (T)this;
			}
		}

		protected virtual void OnDisable()
		{
			// Only the registered instance clears the slot, so disabling a duplicate leaves
			// Instance intact.
			if (Instance == this)
			{
				Instance = null;
			}
		}

		#endregion
	}
}
