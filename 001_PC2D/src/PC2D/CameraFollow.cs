/*
 * Each frame copies the target's x and y onto this object's position, keeping its own z.
 */
namespace PC2D
{
	using UnityEngine;

	public class CameraFollow : MonoBehaviour
	{
		public Transform target;

		private void Update()
		{
			Vector3 pos = transform.position;
			pos.x = target.position.x;
			pos.y = target.position.y;
			transform.position = pos;
		}
	}
}
