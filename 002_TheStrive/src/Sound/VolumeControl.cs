/*
 * Controls the FMOD master bus. On enable it fetches the bus, applies defaultVolume and unmutes;
 * the public handlers scale slider values or set mute, and disabling clears the bus handle.
 */
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

namespace TheStrive.Sound
{
    public class VolumeControl : MonoBehaviour
    {
        private const string MASTER_BUS_PATH = "bus:/Master";
        [SerializeField] private float volumeMultiplier = 2;
        [SerializeField] private float defaultVolume = 0.5f;
        
        private Bus _bus;

        private void OnEnable()
        {
            _bus = RuntimeManager.GetBus(MASTER_BUS_PATH);
            HandleVolumeSliderChange(defaultVolume);
            HandleMuteStatusChange(false);
        }
        
        private void OnDisable()
        {
            _bus.clearHandle();
        }

        public void HandleVolumeSliderChange(float sliderValue)
        {
            // The slider value is scaled, so with multiplier 2 a slider at 0.5 gives a bus volume
            // of 1.0.
            _bus.setVolume(volumeMultiplier * sliderValue);
        }

        public void HandleMuteStatusChange(bool muted)
        {
            _bus.setMute(muted);
        }
        
    }
}
