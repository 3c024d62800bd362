/*
 * Defines the bit-flag music states and the per-track FMOD playback and fade settings edited in
 * the inspector.
 */
using System;
using FMODUnity;
using UnityEngine;

namespace TheStrive.DataClasses.Soundtrack
{
    /// <summary>
    /// Each state is its own bit, so values combine: PreGame | InGame is 4 + 8 = 12, and None (0)
    /// has no bits set.
    /// </summary>
    [Flags] public enum MusicState
    {
        None = 0,
        MainMenu = 1 << 0,
        Customization = 1 << 1,
        PreGame = 1 << 2,
        InGame = 1 << 3,
        PostGame = 1 << 4,
    }
    
    
    [Serializable]
    public struct TrackPlaybackSettings
    {
        /// <summary>
        /// Path of the FMOD event this track plays, picked in the inspector through the EventRef
        /// attribute.
        /// </summary>
        [SerializeField, EventRef] public string eventPath;

        [SerializeField, Tooltip("if true, the track will stop after being faded out. otherwise" +
                                 " it will keep playing, just silently")]
        public bool stopAfterFadeOut;

        [SerializeField, Tooltip("")] public bool fadeOutWhenPaused;
        
        [SerializeField, Tooltip("if true, the sound event will fade out before its natural end (if it has one).")] 
        public bool fadeOutWhenEndingNaturally;

        [SerializeField, Tooltip("")] public bool canFadeIn;
        [SerializeField, Tooltip("duration of the fadeout. should be ")] public float fadeInDuration;

        [SerializeField, Tooltip("curve defined in the interval 0 to 1, should in most cases start at y = 0" +
                                 " and end at y = 1")]
        public AnimationCurve fadeInCurve;
        
        /// <summary>
        /// The fade-out flag, duration and curve mirror the fade-in group above.
        /// </summary>
        [SerializeField, Tooltip("")] public bool canFadeOut;
        [SerializeField, Tooltip("")] public float fadeOutDuration;

        [SerializeField, Tooltip("curve defined in the interval 0 to 1, should in most cases start at y = 1" +
                                 " and end at y = 0")]
        public AnimationCurve fadeOutCurve;
    }
}
