/*
 * Applies a Traits value to a preview character by switching its sprite set to the traits' ID and
 * firing the animator's Respawn trigger. Its Traits parameter fits a UnityEvent<Traits> listener
 * such as traitsUpdated.
 */
using TheStrive.Character;
using TheStrive.DataClasses.TraitSystem;
using UnityEngine;

namespace TheStrive.UI.Customization
{
    public class CharacterPreviewUpdater : MonoBehaviour
    {
        #region Serialized Fields ***

        [SerializeField] private Transform playerCharacter;

        #endregion

        #region Private Fields ***

        private CharacterSpriteSwitcher _spriteSwitcher;
        private Animator _playerCharacterAnimator;

        #endregion
        
        #region Unity Callbacks ***

        private void Awake()
        {
            // Both lookups run once and include playerCharacter itself. A missing component stays
            // null and is handled on each call below.
            _playerCharacterAnimator = playerCharacter.GetComponentInChildren<Animator>();
            _spriteSwitcher = playerCharacter.GetComponentInChildren<CharacterSpriteSwitcher>();
        }

        #endregion

        #region Methods ***

        public void UpdateCharacterPreview(Traits traits)
        {
            if (_spriteSwitcher)
            {
                _spriteSwitcher.SwitchToSpriteSet(traits.GetTraitID());
            }
            else
            {
                Debug.LogWarning("Couldnt switch the characters sprites, as no CharacterSpriteSwitcher was found.");
            }

            // Without an Animator the trigger is skipped silently, whereas a missing sprite
            // switcher logs a warning.
            if (_playerCharacterAnimator)
            {
                _playerCharacterAnimator.SetTrigger("Respawn");
            }
        }

        #endregion
    }
}
