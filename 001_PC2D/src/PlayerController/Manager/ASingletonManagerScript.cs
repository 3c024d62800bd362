namespace PlayerController.Manager
{
	using UnityEngine;

	/// <summary>
	/// 	Base class for all <see cref="MonoBehaviour"/>-derived manager scripts that should operate as singleton, and are explicitely required to be the only instance of its kind in the Unity scene.
	/// 	<para/>When used properly, (other) scripts and game code can access all public fields and methods of these scripts by using the static <see cref="AManagerScript{T}.Instance"/> implementation.
	/// 	<para/>Use <see cref="APersistantSingletonManagerScript{T}"/> instead if manager scripts should persist across scene (re)loads.
	/// </summary>
	[DefaultExecutionOrder(-10)]
	public abstract class ASingletonManagerScript<T> : AManagerScript<T> where T : AManagerScript<T>
	{
		#region File-accessible Methods

		/// <summary>
		/// The execution order of -10 runs this Awake before default-order scripts, so Instance is
		/// set before they read it.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			// A second instance removes its whole game object, not just this component.
			if ((Instance != null) && (Instance != this))
			{
				Destroy(gameObject);
			}
		}

		#endregion
	}
}
