/*
 * Builds a Traits value from four item pickers. Once all four have a selection, it raises
 * traitsUpdated and makes the start button interactable. Picker and button listeners are added in
 * OnEnable and removed in OnDisable. Clicking start checks the selection again, writes the traits
 * and a name into the CharacterDetails from ResourceManager, and then asks SceneManager.Instance
 * to load the scene at nextSceneBuildIndex.
 */
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TheStrive.SceneManagement;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using TheStrive.Manager;

namespace TheStrive.UI.Customization
{
    public class CharacterCustomizationManager : MonoBehaviour
    {
        #region Fields ***

        [Header("Gameplay Scene")] 
        [SerializeField] private int nextSceneBuildIndex;
        
        [Header("Item Pickers")]
        [SerializeField] private TMP_InputField nameInputField;
        [SerializeField] private ItemPicker immigrationBackgroundPicker;
        [SerializeField] private ItemPicker genderPicker;
        [SerializeField] private ItemPicker sexualityPicker;
        [SerializeField] private ItemPicker skinColorPicker;

        [Header("Start Button")]
        [SerializeField] private Button startButton;
        #endregion

        #region // INTERACT EVENTS ***

        [Header("Events")]
        public UnityEvent<Traits> traitsUpdated;

        #endregion

        #region Unity Callbacks ***

        private void OnEnable()
        {
            SubscribeToPickerEvents();
            startButton.onClick.AddListener(TriggerTransitionToNextScene);
            // The button is disabled first so that, after the check below, it is interactable only
            // if all four pickers have a selection.
            DeactivateStartButton();
            // On a re-enable Start does not run again, so selections kept in the pickers enable
            // the button here.
            TraitsUpdatedHandler();
        }

        private void OnDisable()
        {
            // Mirrors OnEnable, so disable/enable cycles do not register the handlers again on top
            // of the old ones.
            UnsubscribeFromPickerEvents();
            startButton.onClick.RemoveListener(TriggerTransitionToNextScene);
        }

        /// <summary>
        /// Start runs after every Awake and OnEnable in the loaded scene, so this repeat of the
        /// OnEnable check sees pickers that set their selection during their own setup.
        /// </summary>
        private void Start()
        {
            TraitsUpdatedHandler();
        }

        #endregion

        #region Event Subscribing ***

        private void SubscribeToPickerEvents()
        {
            immigrationBackgroundPicker.selectionChanged.AddListener(TraitsUpdatedHandler);
            genderPicker.selectionChanged.AddListener(TraitsUpdatedHandler);
            sexualityPicker.selectionChanged.AddListener(TraitsUpdatedHandler);
            skinColorPicker.selectionChanged.AddListener(TraitsUpdatedHandler);
        }

        private void UnsubscribeFromPickerEvents()
        {
            immigrationBackgroundPicker.selectionChanged.RemoveListener(TraitsUpdatedHandler);
            genderPicker.selectionChanged.RemoveListener(TraitsUpdatedHandler);
            sexualityPicker.selectionChanged.RemoveListener(TraitsUpdatedHandler);
            skinColorPicker.selectionChanged.RemoveListener(TraitsUpdatedHandler);
        }

        #endregion

        #region Methods ***

        private void TriggerTransitionToNextScene()
        {
            // Checked again at click time, since the handler only enables the button and never
            // disables it.
            if (!StoreSelectedTraits())
            {
                Debug.LogWarning("Select Character First");
                return;
            }
            
            SceneManager.Instance.LoadScene(nextSceneBuildIndex);
        }
        
        private void TraitsUpdatedHandler()
        {
            // With any picker unselected the handler returns early: no event is raised and the
            // button keeps its current state.
            if (!TryGetTraitsFromSelection(out Traits traits)) return;

            traitsUpdated?.Invoke(traits); 
            ActivateStartButton();
        }

        private void ActivateStartButton()
        {
            startButton.interactable = true;
        }

        private void DeactivateStartButton()
        {
            startButton.interactable = false;
        }

        private bool StoreSelectedTraits()
        {
            bool wasSuccessful = TryGetTraitsFromSelection(out Traits traits);
            if (wasSuccessful)
            {
                // Traits and name are written into the object that
                // ResourceManager.LoadCharacterDetails returns, and only after that is the scene
                // load requested.
                CharacterDetails details = ResourceManager.LoadCharacterDetails();
                details.SetTraits(traits);
                string inputName = nameInputField.text;
                details.Name = string.IsNullOrWhiteSpace(inputName) ? ResourceManager.LoadRandomName() : inputName;
            }

            return wasSuccessful;
        }

        private bool TryGetTraitsFromSelection(out Traits traits)
        {
            // Each picker index is cast straight to its enum, so index n becomes enum value n. The
            // traits value is filled even when the method returns false.
            traits = new Traits
            {
                sexuality = (ESexuality) sexualityPicker.CurrentlySelectedIndex,
                skinColor = (ESkinColor) skinColorPicker.CurrentlySelectedIndex,
                gender = (EGender) genderPicker.CurrentlySelectedIndex,
                immigrationBackground = (EImmigrationBackground) immigrationBackgroundPicker.CurrentlySelectedIndex
            };

            // -1 marks a picker with nothing selected. For example, gender 2 with sexuality -1
            // returns false.
            return 
                (int) traits.gender != -1 &&
                (int) traits.immigrationBackground != -1 &&
                (int) traits.skinColor != -1 &&
                (int) traits.sexuality != -1;
        }

        #endregion
    }
}
