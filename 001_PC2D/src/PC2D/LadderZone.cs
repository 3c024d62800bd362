/*
 * A trigger area that passes its configured ladder zone value to any object with a
 * PlatformerMotor2D that enters or stays inside it, while the base class handles debug colouring.
 */
namespace PC2D
{
	using UnityEngine;

	public class LadderZone : SpriteDebug
	{
		public PlatformerMotor2D.LadderZone zone;

		public override void OnTriggerEnter2D(Collider2D o)
		{
			base.OnTriggerEnter2D(o);
			PlatformerMotor2D motor = o.gameObject.GetComponent<PlatformerMotor2D>();
			if (motor)
			{
				motor.SetLadderZone(zone);
			}
		}

		/// <summary>
		/// Repeating the call while the object stays re-asserts the zone on each physics step of
		/// the overlap.
		/// </summary>
		public override void OnTriggerStay2D(Collider2D o)
		{
			base.OnTriggerStay2D(o);
			PlatformerMotor2D motor = o.gameObject.GetComponent<PlatformerMotor2D>();
			if (motor)
			{
				motor.SetLadderZone(zone);
			}
		}
	}
}
