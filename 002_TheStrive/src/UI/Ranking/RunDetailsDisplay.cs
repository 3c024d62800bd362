/*
 * Shows one ranking row. Initialize stores the run, fills the four trait images, the player name
 * and the formatted run time, and tints the background, while OnValidate keeps the trait image
 * array at four slots in the Inspector.
 */
using TheStrive.DataClasses;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TheStrive.UI.Ranking {
    public class RunDetailsDisplay : MonoBehaviour {
        public          RunDetails   RunDetails => _runDetails;
        //should be in pre-defined order of Gender, SkinColor, Sexuality, Immigration
        [SerializeField] private Image[]      traitImages;
        [SerializeField]                private Image         backgroundImage;
        [SerializeField] private TextMeshProUGUI nameText;
        [SerializeField] private TextMeshProUGUI timeText;

        private RunDetails _runDetails;

        private void OnValidate() {
            // A shorter array is copied into a new four-slot one, so existing assignments survive.
            if (traitImages == null || traitImages.Length != 4) {
                Image[] temp = new Image[4];
                traitImages?.CopyTo(temp, 0);
                traitImages = temp;
            }
        }

        public void Initialize(RunDetails runDetails, Color backgroundTintColor, Sprite[] traitSprites) {
            _runDetails = runDetails;
            // The run is stored before this check, so it stays set even when the call throws.
            if (traitSprites == null || traitSprites.Length != 4) {
                throw new System.ArgumentException("there should be 4 trait sprites passed");
            }
            
            for (int i = 0; i < 4; i++) {
                traitImages[i].sprite = traitSprites[i];
            }

            nameText.text = runDetails._playerName;
            // Splits the duration: 83.456 s gives 83 s and 456 ms. TimeSpan carries the extra
            // seconds into minutes, so the text reads 01:23:45, with ff as hundredths and no hours
            // shown.
            int seconds = (int) runDetails._runDuration;
            int milliseconds = (int)((runDetails._runDuration - seconds) * 1000);
            System.TimeSpan runDurationAsTimespan = new System.TimeSpan(0, 0, 0, seconds, milliseconds);
            timeText.text = runDurationAsTimespan.ToString(@"mm\:ss\:ff");
            backgroundImage.color = backgroundTintColor;
        }
    }
}
