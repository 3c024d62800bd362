namespace PlayerController.Manager
{
	using UnityEngine;

	/// <summary>
	/// 	Base class for all <see cref="MonoBehaviour"/>-derived manager scripts that should operate as singleton, and are explicitely required to be the only instance of its kind in the Unity scene.
	/// 	<para/>When used properly, (other) scripts and game code can access all public fields and methods of these scripts by using the static <see cref="AManagerScript{T}.Instance"/> implementation.
	/// 	<para/>Be aware that using this as opposed to <see cref="ASingletonManagerScript{T}"/> will make manager scripts persist across <i><b>scene loads (by not destroying assigned GameObjects marked as "Don't Destroy on Load")</b></i>.
	/// 	<para/>On the one hand, directly using the <see cref="AManagerScript{T}.Instance"/> of this or any derived classes allows the direct retrieval of values and or configuration across different scenes.
	/// 	<para/>On the other hand, care must be taken to not introduce multiple instances of these manager scripts during and <i><b>after</b></i> intermittend scene changes. If another instance of the same manager is detected, the game object of the newer one is destroyed.
	/// </summary>
	public class APersistantSingletonManagerScript<T> : ASingletonManagerScript<T> where T : ASingletonManagerScript<T>
	{
		#region File-overriden Methods

		/// <summary>
		/// Destroy is deferred to the end of the frame, so a duplicate still reaches this point.
		/// The Instance check keeps it from being marked persistent.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			if (Instance == this)
			{
				// Unity applies this to root game objects only. A scene reloaded later brings a
				// new copy, which base.Awake destroys because the persisted one already holds
				// Instance.
				DontDestroyOnLoad(gameObject);
			}
		}

		#endregion
	}
}
