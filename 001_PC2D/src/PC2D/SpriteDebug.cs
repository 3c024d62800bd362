/*
 * Base for trigger areas whose sprite shows only when debug is set. While shown, it turns
 * triggerColor when something enters and returns to its starting colour on exit.
 */
namespace PC2D
{
	using UnityEngine;

	public class SpriteDebug : MonoBehaviour
	{
		protected SpriteRenderer _sprite;
		private Color _originalColor;

		public bool debug = false;
		public Color triggerColor;

		public virtual void Start()
		{
			_sprite = GetComponent<SpriteRenderer>();

			if (!debug)
			{
				_sprite.enabled = false;
				return;
			}

			// The colour is captured only in debug mode, the only mode in which exit restores it.
			_originalColor = _sprite.color;
		}

		public virtual void OnTriggerEnter2D(Collider2D o)
		{
			if (debug)
				_sprite.color = triggerColor;
		}

		public virtual void OnTriggerStay2D(Collider2D o)
		{

		}

		public virtual void OnTriggerExit2D(Collider2D o)
		{
			if (debug)
				_sprite.color = _originalColor;
		}
	}
}
