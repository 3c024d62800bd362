/*
 * Wraps one FMOD Studio event instance as a music track with its own playback state machine.
 * Start, Stop, Pause, Unpause and FadeOut check the current state, then call ChangeState.
 * ChangeState closes the previous fade, drives the FMOD instance, and starts DOTween volume fades
 * whose completion moves the track on to its next state. Non-looping tracks can also arm a timer
 * that begins the fade-out before the event ends. FMOD's start and stop notifications arrive in a
 * static callback that only sets flags. ProcessCallbacks must be polled to turn those flags into
 * C# events. Dispose must be called to detach the callback, free the handle and release the
 * instance.
 */
using System;
using System.Runtime.InteropServices;
using AOT;
using DG.Tweening;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace TheStrive.DataClasses.Soundtrack
{
    public class TrackStateInfo : IDisposable
    {
        /// <summary>
        /// Fading states are temporary: each one moves to Playing, Stopped or Paused when its tween
        /// completes.
        /// </summary>
        public enum TrackState
        {
            None,
            FadingIn,
            FadingOut,
            FadingOutToPause,
            Playing,
            Paused,
            Stopped
        }
        /// <summary>
        /// The object reaches FMOD only as a GCHandle pointer in the instance's user data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class CallbackInfo
        {
            private bool wasStopped;

            /// <summary>
            /// Reading returns the flag and clears it, so each signal is reported to the first
            /// reader only.
            /// </summary>
            public bool WasStopped
            {
                get
                {
                    if (wasStopped)
                    {
                        wasStopped = false;
                        return true;
                    }

                    return false;
                }
                set
                {
                    wasStopped = value;
                }
            }

            private bool wasStarted;

            /// <summary>
            /// Same read-and-clear behaviour as WasStopped, set for FMOD's STARTED callback.
            /// </summary>
            public bool WasStarted
            {
                get
                {
                    if (wasStarted)
                    {
                        wasStarted = false;
                        return true;
                    }

                    return false;
                }
                set
                {
                    wasStarted = value;
                }
            }

            private bool wasPaused;
            /// <summary>
            /// Same read-and-clear behaviour. The static callback here sets only the started and
            /// stopped flags.
            /// </summary>
            public bool WasPaused
            {
                get
                {
                    if (wasPaused)
                    {
                        wasPaused = false;
                        return true;
                    }

                    return false;
                }
                set
                {
                    wasPaused = value;
                }
            }
        }
        
        /// <summary>
        /// Track identity: Equals and GetHashCode compare only this value.
        /// </summary>
        private readonly Enum _id;
        public Enum ID => _id;
        
        public readonly MusicState owningStates;
        public TrackState currentTrackState;
        private readonly Guid _eventGuid;
        private EventInstance _eventInstance;

        /// <summary>
        /// Converted from FMOD's milliseconds in the constructor.
        /// </summary>
        private readonly float _eventLength; //In Seconds
        private readonly bool _doesEventLoop;
        /// <summary>
        /// Supplies the fade permissions, durations, curves and event path read throughout the
        /// class.
        /// </summary>
        private TrackPlaybackSettings trackPlaybackSettings;
        private Tweener currentFadeTween;
        private Tweener timeUntilFadeoutTween;
        //How long its been since the fadeout timer was started(if its even been started)
        private float tempTimeUntilFadeOut;
        
        /// <summary>
        /// Kept in a field so the delegate handed to native FMOD stays referenced for as long as
        /// this object lives.
        /// </summary>
        private EVENT_CALLBACK _callback;
        private readonly CallbackInfo _callbackInfo;
        private GCHandle _callbackInfoHandle;
        

        public event Action<TrackStateInfo> StartedPlayback;
        public event Action<TrackStateInfo> StoppedPlayback;
        public event Action<TrackStateInfo> PausedPlayback;
        public event Action<TrackStateInfo> FadeInEnded;
        public event Action<TrackStateInfo> FadeOutStart;
        public event Action<TrackStateInfo> FadeOutEnded;

        /// <summary>
        /// The volume FMOD receives is the product of the two modifiers. For example, external 0.5
        /// with a fade at 0.4 sends 0.2.
        /// </summary>
        private float CombinedVolume => currentExternalVolumeModifier * currentInternalVolumeModifier;
        //This modified volume is what main classes such as sound playing callers can edit without worry of overriding any fading functionality
        private float currentExternalVolumeModifier = 1;
        //This modified volume is for fading purposes
        private float currentInternalVolumeModifier = 1;
        
        public TrackStateInfo(Enum id, MusicState owningStates, TrackPlaybackSettings trackPlaybackSettings)
        {
            // Creates the FMOD instance immediately, so every TrackStateInfo owns a native
            // instance until Dispose releases it.
            _eventGuid = RuntimeManager.PathToGUID(trackPlaybackSettings.eventPath);
            _eventInstance = RuntimeManager.CreateInstance(_eventGuid);
            _id = id;
            this.owningStates = owningStates;
            this.trackPlaybackSettings = trackPlaybackSettings;
            EventDescription eventDescription = RuntimeManager.GetEventDescription(_eventGuid);
            eventDescription.getLength(out int eventLength);
            // For example, an event length of 90000 ms becomes 90 s.
            _eventLength = eventLength / 1000f;
            eventDescription.isOneshot(out bool oneShot);
            _doesEventLoop = !oneShot;

            // Looping events are exempt because their fades are not bounded by a fixed end.
            if (!_doesEventLoop && (trackPlaybackSettings.fadeInDuration + trackPlaybackSettings.fadeOutDuration) > _eventLength)
            {
                Debug.LogWarning(
                    $"Trying to set up an event (Path: {trackPlaybackSettings.eventPath}) for playing with a combined fade-in / fade-out duration of {trackPlaybackSettings.fadeInDuration + trackPlaybackSettings.fadeOutDuration} but a total oneshot event duration of only {_eventLength}. This will cause errors");
            }
            
            _callbackInfo = new CallbackInfo();
            // The handle's pointer becomes the instance's user data, so the static callback can
            // find this object's flags from the raw event pointer.
            _callbackInfoHandle = GCHandle.Alloc(_callbackInfo, GCHandleType.Pinned);
            _eventInstance.setUserData(GCHandle.ToIntPtr(_callbackInfoHandle));
            
            _callback = StoppedCallback;
            
            // Only STARTED and STOPPED are requested, matching the two cases handled in
            // StoppedCallback.
            _eventInstance.setCallback(_callback,
                //Stop
                EVENT_CALLBACK_TYPE.STOPPED
                //Start For Loops
                | EVENT_CALLBACK_TYPE.STARTED);
        }

        //If fading is not allowed external influences(such as other classes calling this) can turn it off wherever theyd like
        public TrackStateInfo Start(bool allowFadein = true)
        {
            // Starting is only allowed from FadingOut, Stopped or None. From FadingOut,
            // ChangeState first fires FadeOutEnded and kills the running fade-out tween.
            if (currentTrackState == TrackState.FadingOut || currentTrackState == TrackState.Stopped || currentTrackState == TrackState.None)
            {
                if (allowFadein && trackPlaybackSettings.canFadeIn)
                {
                    ChangeState(TrackState.FadingIn);
                }
                else
                {
                    ChangeState(TrackState.Playing);
                }
            }
            else
            {
                Debug.LogWarning($"Starting track not valid in state {currentTrackState}");
            }

            return this;
        }

        public TrackStateInfo Stop(bool allowFadeout = true)
        {
            // Stop is only valid while the track is audible or fading in; a fade-out takes the
            // track to Stopped when its tween completes.
            if (currentTrackState == TrackState.FadingIn || currentTrackState == TrackState.Playing)
            {
                if (allowFadeout && trackPlaybackSettings.canFadeOut)
                {
                    ChangeState(TrackState.FadingOut);
                }
                else
                {
                    ChangeState(TrackState.Stopped);
                }
            }
            else
            {
                Debug.LogWarning($"Stopping track not valid in state {currentTrackState}");
            }

            return this;
        }
        
        public TrackStateInfo Pause(bool allowFadeout = true)
        {
            // Same accepted states as Stop, but the target after any fade is Paused, so the FMOD
            // timeline keeps its position.
            if (currentTrackState == TrackState.FadingIn || currentTrackState == TrackState.Playing)
            {
                if (allowFadeout && trackPlaybackSettings.canFadeOut)
                {
                    ChangeState(TrackState.FadingOutToPause);
                }
                else
                {
                    ChangeState(TrackState.Paused);
                }
            }
            else
            {
                Debug.LogWarning($"Pausing track not valid in state {currentTrackState}");
            }

            return this;
        }

        public TrackStateInfo Unpause(bool allowFadein = true)
        {
            // Only a track that is paused or fading out toward a pause can resume; it resumes from
            // the paused position because the instance is unpaused rather than restarted.
            if (currentTrackState == TrackState.FadingOutToPause || currentTrackState == TrackState.Paused)
            {
                if (allowFadein && trackPlaybackSettings.canFadeIn)
                {
                    ChangeState(TrackState.FadingIn);
                }
                else
                {
                    ChangeState(TrackState.Playing);
                }
            }
            else
            {
                Debug.LogWarning($"Unpausing track not valid in state {currentTrackState}");
            }

            return this;
        }

        public void FadeIn()
        {
            
        }

        public TrackStateInfo FadeOut()
        {
            // Unlike Stop, this path never falls back to an immediate stop: if fading out is not
            // allowed, it only logs.
            if (trackPlaybackSettings.canFadeOut && (currentTrackState == TrackState.FadingIn || currentTrackState == TrackState.Playing))
            {
                ChangeState(TrackState.FadingOut);
            }
            else
            {
                Debug.LogWarning("Fading out track not valid if " + (trackPlaybackSettings.canFadeOut ? $"in state {currentTrackState}" : "track cannot fade out"));
            }
            
            return this;
        }

        /// <summary>
        /// Clears the callback and user data before freeing the handle so FMOD cannot read a freed
        /// pointer, and kills the tweens so none acts on the released instance.
        /// </summary>
        public void Dispose()
        {
            // Killing both tweens first keeps either one from completing and calling ChangeState
            // on an instance that is about to be released.
            currentFadeTween.Kill();
            StopPlayTimeUntilFadeoutTween();
            // Dropping every subscriber means a disposed track neither calls its listeners nor
            // keeps them referenced.
            FadeOutStart = null;
            StartedPlayback = null;
            StoppedPlayback = null;
            PausedPlayback = null;
            FadeInEnded = null;
            FadeOutEnded = null;
            
            _eventInstance.setUserData(IntPtr.Zero);
            _eventInstance.setCallback(null);
            if (_callbackInfoHandle.IsAllocated)
            {
                _callbackInfoHandle.Free();
            }
            // Released last, after the callback and user data are detached.
            _eventInstance.release();
        }

        public TrackStateInfo SetTrackVolume(float volume)
        {
            // Only the external part changes, so a running fade keeps scaling the new level.
            currentExternalVolumeModifier = volume;
            _eventInstance.setVolume(CombinedVolume);
            return this;
        }

        public float GetTrackVolume()
        {
            // Returns the caller-set level, not the faded level that FMOD is actually using.
            return currentExternalVolumeModifier;
        }
        
        private void ChangeState(TrackState stateToChangeTo)
        {
            //Finish Previous Event State
            switch (currentTrackState)
            {
                // Leaving a fading state fires its end event, even when the fade was cut short by
                // a new request.
                case TrackState.FadingOutToPause:
                    FadeOutEnded?.Invoke(this);
                    break;
                case TrackState.FadingIn:
                    FadeInEnded?.Invoke(this);
                    break;
                case TrackState.FadingOut:
                    FadeOutEnded?.Invoke(this);
                    break;
                
                case TrackState.None:
                case TrackState.Playing:
                case TrackState.Paused:
                case TrackState.Stopped:
                    break;
                
                default:
                    throw new ArgumentOutOfRangeException(nameof(currentTrackState), currentTrackState, null);
            }
            
            // An interrupted fade's tween must not complete later and override the new state.
            currentFadeTween.Kill();
            //Change To New State
            currentTrackState = stateToChangeTo;
            // Read once before applying the new state, so the start and stop checks below use
            // FMOD's state from before this change.
            _eventInstance.getPlaybackState(out PLAYBACK_STATE playbackState);
            
            //Use New States
            switch (currentTrackState)
            {
                case TrackState.None:
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                case TrackState.FadingIn:
                    // Starting an event that is already playing or starting would restart it, so
                    // the instance only starts when it is idle.
                    if (playbackState != PLAYBACK_STATE.PLAYING && playbackState != PLAYBACK_STATE.STARTING)
                    {
                        _eventInstance.start();
                    }
                    _eventInstance.setPaused(false);
                    
                    if (!trackPlaybackSettings.canFadeIn)
                    {
                        throw new InvalidOperationException($"{this} Cant fade if playbackSettings dont allow it");
                    }
                    // The tween runs from the current internal volume to 1. An interrupted
                    // fade-out therefore fades back in from wherever it stopped.
                    currentFadeTween = DOTween.To(GetTrackVolumeInternal, SetTrackVolumeInternal,1, trackPlaybackSettings.fadeInDuration).SetEase(trackPlaybackSettings.fadeInCurve);
                    currentFadeTween.onComplete += FadeInCompleteHandler;
                    // A fade-in cancels any natural-end timer. Reaching Playing through
                    // FadeInCompleteHandler arms it again from the timeline position at that time.
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                case TrackState.FadingOut:
                    if (!trackPlaybackSettings.canFadeOut)
                    {
                        throw new InvalidOperationException($"{this} Cant fade if playbackSettings dont allow it");
                    }
                    // Ramps the internal modifier to 0 over fadeOutDuration. Completion leads to
                    // Stopped through FadeOutCompleteHandler.
                    currentFadeTween = DOTween.To(GetTrackVolumeInternal, SetTrackVolumeInternal,0, trackPlaybackSettings.fadeOutDuration).SetEase(trackPlaybackSettings.fadeOutCurve);
                    currentFadeTween.onComplete += FadeOutCompleteHandler;

                    FadeOutStart?.Invoke(this);
                        
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                case TrackState.FadingOutToPause:
                    if (!trackPlaybackSettings.canFadeOut)
                    {
                        throw new InvalidOperationException($"{this} Cant fade if playbackSettings dont allow it");
                    }
                    // Same ramp as FadingOut, but completion leads to Paused, and FadeOutStart is
                    // not raised.
                    currentFadeTween = DOTween.To(GetTrackVolumeInternal, SetTrackVolumeInternal,0, trackPlaybackSettings.fadeOutDuration).SetEase(trackPlaybackSettings.fadeOutCurve);
                    currentFadeTween.onComplete += FadeOutToPauseCompleteHandler;
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                case TrackState.Playing:
                    if (playbackState != PLAYBACK_STATE.PLAYING && playbackState != PLAYBACK_STATE.STARTING)
                    {
                        _eventInstance.start();
                    }
                    _eventInstance.setPaused(false);
                    // Playing is the only state that arms the natural-end fade-out timer.
                    StartPlayTimeUntilFadeoutTween();
                    break;
                case TrackState.Stopped:
                    if (playbackState == PLAYBACK_STATE.PLAYING || playbackState == PLAYBACK_STATE.STARTING)
                    {
                        // An immediate stop is used because any fade has already happened through
                        // the volume tween.
                        _eventInstance.stop(STOP_MODE.IMMEDIATE);
                    }
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                case TrackState.Paused:
                    _eventInstance.setPaused(true);
                    StopPlayTimeUntilFadeoutTween();
                    break;
                
                default:
                    // Resets to None before throwing, so an unknown state value is not left
                    // stored.
                    currentTrackState = TrackState.None;
                    throw new ArgumentOutOfRangeException(nameof(stateToChangeTo), stateToChangeTo, null);
            }
        }

        private void StartPlayTimeUntilFadeoutTween()
        {
            // Arms a DOTween used only as a timer: it counts a throwaway float from 0 to 1 over
            // timeLeft seconds, and completion calls FadeOut.
            if (TryGetTimeUntilFadeout(out float timeLeft))
            {
                tempTimeUntilFadeOut = 0;
                timeUntilFadeoutTween = DOTween.To(() => tempTimeUntilFadeOut
                    , val => tempTimeUntilFadeOut = val, 1, timeLeft).Play();
                timeUntilFadeoutTween.onComplete += FadeOutCallback;
            }
        }

        private void FadeOutCallback()
        {
            FadeOut();
        }

        private void StopPlayTimeUntilFadeoutTween()
        {
            timeUntilFadeoutTween.Kill();
            timeUntilFadeoutTween = null;
        }


        /// <summary>
        /// Returns true only for a valid, non-looping instance that may fade out and is set to fade
        /// out when ending naturally.
        /// </summary>
        private bool TryGetTimeUntilFadeout(out float timeLeft)
        {
            if (_eventInstance.isValid() && trackPlaybackSettings.canFadeOut && !_doesEventLoop && trackPlaybackSettings.fadeOutWhenEndingNaturally)
            {
                FMOD.RESULT result = _eventInstance.getTimelinePosition(out int sampleCount);
                if (result == FMOD.RESULT.OK)
                {
                    // Leaves exactly the fade-out duration before the end. For example, a 60 s
                    // event at timeline position 20000 ms with a 5 s fade gives 60 - 20 - 5 = 35
                    // s.
                    timeLeft = _eventLength - (sampleCount / 1000f) - trackPlaybackSettings.fadeOutDuration;
                    return true;
                }
                else
                {
                    timeLeft = 0;
                    return false;
                }
                
            }

            timeLeft = 0;
            return false;
        }

        /// <summary>
        /// Each completion handler drops the finished tween before ChangeState, which then fires
        /// the matching end event and applies the next state.
        /// </summary>
        private void FadeOutCompleteHandler()
        {
            currentFadeTween.Kill();
            currentFadeTween = null;
            ChangeState(TrackState.Stopped);
        }

        private void FadeOutToPauseCompleteHandler()
        {
            currentFadeTween.Kill();
            currentFadeTween = null;
            ChangeState(TrackState.Paused);
        }
        private void FadeInCompleteHandler()
        {
            currentFadeTween.Kill();
            currentFadeTween = null;
            ChangeState(TrackState.Playing);
        }

        /// <summary>
        /// DOTween's setter for fades: it writes the internal modifier and pushes the combined
        /// product to FMOD.
        /// </summary>
        private void SetTrackVolumeInternal(float volume)
        {
            currentInternalVolumeModifier = volume;
            _eventInstance.setVolume(CombinedVolume);
        }        
        private float GetTrackVolumeInternal()
        {
            return currentInternalVolumeModifier;
        }

        /// <summary>
        /// This is the other half of the Events thrown by FMOD in it's callback. 
        /// </summary>
        public void ProcessCallbacks()
        {
            // Raises one event per flag set since the last call, in the order started, paused,
            // stopped. A start and a stop within the same poll therefore both fire.
            if (_callbackInfo.WasStarted)
            {
                StartedPlayback?.Invoke(this);
            }

            if (_callbackInfo.WasPaused)
            {
                PausedPlayback?.Invoke(this);
            }

            if (_callbackInfo.WasStopped)
            {
                StoppedPlayback?.Invoke(this);
            }
        }
        
        /// <summary>
        /// The other half of this is in ProcessCallbacks. This is called when FMOD has an event for StopEvent or StartEvent
        /// </summary>
        [MonoPInvokeCallback(typeof(EVENT_CALLBACK))]
        private static FMOD.RESULT StoppedCallback(EVENT_CALLBACK_TYPE type, IntPtr @event, IntPtr parameters)
        {
            //Get a handle to a GCHandle object for use in IntPtr (FMOD) land
            FMOD.RESULT result = new EventInstance(@event).getUserData(out IntPtr userData);

            // The callback only sets flags and always returns OK to FMOD; a user-data lookup
            // failure is logged.
            if (result != FMOD.RESULT.OK)
            {
                Debug.LogError("FMOD Callback error: " + result);
            }
            else if (userData != IntPtr.Zero)
            {
                // The pointer stored in the constructor is turned back into this instance's
                // CallbackInfo; a zero pointer, set by Dispose, skips this.
                CallbackInfo info = (CallbackInfo)GCHandle.FromIntPtr(userData).Target;

                switch (type)
                {
                    case EVENT_CALLBACK_TYPE.STARTED:
                        info.WasStarted = true;
                        break;
                    case EVENT_CALLBACK_TYPE.STOPPED:
                        info.WasStopped = true;
                        break;
                }
            }

            return FMOD.RESULT.OK;
        }


        public override bool Equals(object obj)
        {
            // Two tracks are equal when their IDs are equal, whatever their playback state or FMOD
            // instance.
            return obj is TrackStateInfo info && Equals(info);
        }

        protected bool Equals(TrackStateInfo other)
        {
            return Equals(_id, other._id);
        }

        public override int GetHashCode()
        {
            // A null ID hashes to 0, which matches the static Equals treating two null IDs as
            // equal.
            return _id?.GetHashCode() ?? 0;
        }
        
        public void SetParameter(string name, float value)
        {
            // The false argument keeps the parameter's seek speed, so FMOD moves toward the value
            // instead of jumping to it.
            _eventInstance.setParameterByName(name, value, false);
        }
        
        public void SetParameter(PARAMETER_ID id, float value)
        {
            _eventInstance.setParameterByID(id, value, false);
        }

        /// <summary>
        /// Looking the ID up once lets callers use the ID overload of SetParameter instead of
        /// passing the name each time. On any FMOD failure, it returns false and leaves id at its
        /// default value.
        /// </summary>
        public bool GetParameterID(string name, out PARAMETER_ID id)
        {
            id = default;
            if (_eventInstance.getDescription(out EventDescription eventDescription) != FMOD.RESULT.OK)
            {
                return false;
            }

            if (eventDescription.getParameterDescriptionByName(name, out PARAMETER_DESCRIPTION parameterDescription) != FMOD.RESULT.OK)
            {
                return false;
            }

            id = parameterDescription.id;
            return true;
        }
    }
}
