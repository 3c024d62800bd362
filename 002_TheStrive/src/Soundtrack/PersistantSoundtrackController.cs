/*
 * A persistent singleton that chooses which FMOD music tracks play from the build index of each
 * loaded scene. SceneLoadedHandler maps the index to a MusicState and, for the allowed
 * transitions, fades out the old state's tracks and starts the new ones. Every running track is
 * kept in _currentlyPlayingTracks under an enum key, and the fade or stop handlers remove and
 * dispose it. Update processes each track's callbacks, drives the clock and area-loop volumes from
 * curves over game time while in game, then updates the FMOD Studio system. In-game music is
 * chained off GamePlayManager events: game start, the clock track's fade-in, screen changes, and
 * win or loss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using TheStrive.DataClasses.Soundtrack;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TheStrive.Manager;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TheStrive.Soundtrack
{
    /// <summary>
    /// The order of -5 makes Awake and Update run before components that keep the default order of
    /// 0.
    /// </summary>
    [DefaultExecutionOrder(-5)]
    public class PersistantSoundtrackController : APersistantSingletonManagerScript<PersistantSoundtrackController>
    {
        /// <summary>
        /// Each array is indexed by the ordinal of the matching private enum below, so element
        /// order must follow enum order; for example CharacterThemeTracks.SkinColor is 2 and reads
        /// characterTracks[2].
        /// </summary>
        [Header("Music Events")]
        [SerializeField,Tooltip("track")]
        private TrackPlaybackSettings[] mainMenuTracks = new TrackPlaybackSettings[1];
        [SerializeField,Tooltip("loop_base, loop_top")]
        private TrackPlaybackSettings[] customizationTracks = new TrackPlaybackSettings[2];
        [SerializeField,Tooltip("all 5 tracks in order: base, sex, skinColor, sexuality, immigrationBackground")]
        private TrackPlaybackSettings[] characterTracks = new TrackPlaybackSettings[5];
        [SerializeField,Tooltip("clocks, area loop, winning, losing")]
        private TrackPlaybackSettings[] inGameTracks = new TrackPlaybackSettings[6];

        /// <summary>
        /// Holds every track that is playing or still fading, keyed by boxed values of several enum
        /// types. Boxed enums compare by type as well as value, so MainMenuTracks.Track and
        /// CustomizationTracks.LoopBase, both 0, stay separate keys.
        /// </summary>
        private readonly Dictionary<Enum,TrackStateInfo> _currentlyPlayingTracks = new Dictionary<Enum, TrackStateInfo>();

        private MusicState _currentMusicState;
        
        [Header("MainMenu Settings")]
        [SerializeField] private int[] mainMenuBuildIndices;
        [Header("Customization Settings")] [SerializeField] 
        private int[] customizationBuildIndices;
        [Header("PreGame Settings")]
        [SerializeField] private int[] preGameBuildIndices;
        [Header("InGame Settings")]
        [SerializeField] private int[] inGameBuildIndices;
        /// <summary>
        /// Both curves are sampled in Update each frame, with GamePlayManager's CurrentTimeInGame
        /// as x, to give the area-loop and clock volumes.
        /// </summary>
        [SerializeField] private AnimationCurve levelTracksVolumeCurve;
        [SerializeField] private AnimationCurve clockTrackVolumeCurve;
        /// <summary>
        /// Seconds over which the area loop is tweened to silence when a game is won or lost, or
        /// when the main menu loads from in game.
        /// </summary>
        [SerializeField] private float areaLoopFadeOutDurationUponGameEnd;
        
        /// <summary>
        /// Resolved in StartPlayingAreaLoop and reused by UpdateCurrentAreaLoop to switch the area
        /// loop's CurrentAreaLoop parameter.
        /// </summary>
        private FMOD.Studio.PARAMETER_ID _currentLevelParameterID;
        
        [Header("PostGame Settings")]
        [SerializeField] private int[] postGameBuildIndices;

        /// <summary>
        /// Replaces null build-index arrays with empty ones, because GetMusicStateFromBuildIndex
        /// calls Contains on each array and Enumerable.Contains throws on a null source.
        /// </summary>
        private void OnValidate()
        {
            if (mainMenuBuildIndices==null)
            {
                mainMenuBuildIndices = Array.Empty<int>();
            }
            if (customizationBuildIndices==null)
            {
                customizationBuildIndices = Array.Empty<int>();
            }
            if (preGameBuildIndices==null)
            {
                preGameBuildIndices = Array.Empty<int>();
            }
            if (inGameBuildIndices==null)
            {
                inGameBuildIndices = Array.Empty<int>();
            }
            if (postGameBuildIndices==null)
            {
                postGameBuildIndices = Array.Empty<int>();
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Only the object that holds Instance after base.Awake subscribes to sceneLoaded, so
            // duplicate copies never react to scene changes.
            if (Instance!=this)
            {
                return;
            }
            
            SceneManager.sceneLoaded += SceneLoadedHandler;
        }

        private void Update()
        {
            // Works on a copy of the values, because the handlers in this class remove dictionary
            // entries and changing a Dictionary while enumerating it throws.
            foreach (var trackStateInfo in _currentlyPlayingTracks.Values.ToArray())
            {
                trackStateInfo.ProcessCallbacks();
            }

            // Tracks that are missing are skipped, so this does nothing before the clock fade-in
            // has started the area loop or after either track has left the dictionary.
            if (_currentMusicState == MusicState.InGame)
            {
                var currentTime = GamePlayManager.Instance.CurrentTimeInGame;
                var areaLoopVolume = levelTracksVolumeCurve.Evaluate(currentTime);
                var clocksVolume = clockTrackVolumeCurve.Evaluate(currentTime);
                
                if (_currentlyPlayingTracks.TryGetValue(InGameTracks.AreaLoop,out var areaLoopTrack))
                {
                    areaLoopTrack.SetTrackVolume(areaLoopVolume);
                }
                
                if (_currentlyPlayingTracks.TryGetValue(InGameTracks.Clocks,out var clockTrack))
                {
                    clockTrack.SetTrackVolume(clocksVolume);
                }
            }
            
            // Called last so that FMOD Studio processes this frame's volume and parameter changes
            // in the same frame.
            FMODUnity.RuntimeManager.StudioSystem.update();
        }

        /// <summary>
        /// Acts only when the scene's state differs from the current one, so loading another scene
        /// of the same state does nothing. Allowed pairs fade or start tracks. Any other pair logs
        /// a warning but still records the new state, and later transitions start from it. A scene
        /// that is in no index list maps to None. Example: MainMenu to Customization fades the menu
        /// theme and starts both customization loops at once.
        /// </summary>
        private void SceneLoadedHandler(Scene scene, LoadSceneMode loadSceneMode)
        {
            var newMusicState = GetMusicStateFromBuildIndex(scene.buildIndex);
            Debug.Log($"considering switching music state. new music state is {newMusicState}");
            var success = false;
            if (newMusicState != _currentMusicState)
            {
                if (newMusicState == MusicState.MainMenu)
                {
                    if (_currentMusicState==MusicState.None)
                    {
                        PlayMainMenuTheme();
                        success = true;
                    }
                    else if (_currentMusicState == MusicState.Customization)
                    {
                        // The menu theme starts once the top customization loop has finished
                        // fading, while the base loop is still fading out.
                        FadeOutCustomizationTheme(PlayMainMenuTheme);
                        success = true;
                    }
                    else if (_currentMusicState == MusicState.InGame)
                    {
                        // Leaving a game for the menu ends both in-game layers: the area loop
                        // through its own tween and the clock through its fade.
                        FadeOutLevelLoopAtGameEnd();
                        FadeOutClockTrack();
                        PlayMainMenuTheme();
                        success = true;
                    }
                }
                else if (newMusicState == MusicState.Customization)
                {
                    if (_currentMusicState==MusicState.MainMenu)
                    {
                        FadeOutMainMenuTheme();
                        PlayCustomizationTheme();
                        success = true;
                    }
                    else if (_currentMusicState == MusicState.PostGame)
                    {
                        FadeOutCharacterThemes();
                        PlayCustomizationTheme();
                        success = true;
                    }
                }
                else if (newMusicState == MusicState.PreGame)
                {
                    if (_currentMusicState==MusicState.Customization)
                    {
                        // The character theme waits for the top loop's fade to end, so it overlaps
                        // only the base loop's fade.
                        FadeOutCustomizationTheme(PlayCharacterTheme);
                        success = true;
                    }
                }
                else if (newMusicState == MusicState.InGame)
                {
                    if (_currentMusicState == MusicState.PreGame)
                    {
                        FadeOutCharacterThemes();
                        // In-game tracks wait for GamePlayManager's gameStarted event instead of
                        // starting when the scene loads; PlayInGameTracks removes this listener,
                        // so it runs once per game.
                        GamePlayManager.Instance.gameStarted.AddListener(PlayInGameTracks);
                        success = true;
                    }
                }
                else if (newMusicState == MusicState.PostGame)
                {
                    if (_currentMusicState == MusicState.InGame)
                    {
                        // Entering the post-game scene rebuilds the character theme from freshly
                        // loaded character details.
                        PlayCharacterTheme();
                        success = true;
                    }
                }

                if (!success)
                {
                    Debug.LogWarning($"not a valid combination for a music state transition: {_currentMusicState} to {newMusicState}");
                }
                
                _currentMusicState = newMusicState;
                
            }
        }
        
        private void PlayMainMenuTheme()
        {
            // The track is registered before it starts, so later fade-outs can find it under
            // MainMenuTracks.Track.
            AddTrackToCurrentlyActive(MainMenuTracks.Track, MusicState.MainMenu, mainMenuTracks[(int)MainMenuTracks.Track]).Start(true);
        }

        private void FadeOutMainMenuTheme()
        {
            if (_currentlyPlayingTracks.TryGetValue(MainMenuTracks.Track,out var track))
            {
                track.FadeOut();
                // The entry stays in the dictionary during the fade and is removed and disposed
                // only when the fade ends.
                track.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(MainMenuTracks.Track);
                    info.Dispose();
                };
            }
        }
        
        private void PlayCustomizationTheme()
        {
            AddTrackToCurrentlyActive(CustomizationTracks.LoopBase, MusicState.Customization, customizationTracks[(int)CustomizationTracks.LoopBase]).Start(true);
            AddTrackToCurrentlyActive(CustomizationTracks.LoopTop,MusicState.Customization,customizationTracks[(int)CustomizationTracks.LoopTop]).Start(true);
        }
        
        /// <summary>
        /// Fades the top loop first and starts the base loop's fade only after the top loop has
        /// finished. onTopFadedAction runs at the end of the top fade and onBaseFadedAction at the
        /// end of the base fade. Nothing happens unless both loops are registered.
        /// </summary>
        private void FadeOutCustomizationTheme(Action onTopFadedAction=null,Action onBaseFadedAction=null)
        {
            if (_currentlyPlayingTracks.TryGetValue(CustomizationTracks.LoopTop,out var top_track) &&
                _currentlyPlayingTracks.TryGetValue(CustomizationTracks.LoopBase, out var base_track))
            {
                top_track.FadeOut();
                top_track.FadeOutEnded += info =>
                {
                    base_track.FadeOut();
                    base_track.FadeOutEnded += info2 =>
                    {
                        Debug.Log("Base fade complete");
                        onBaseFadedAction?.Invoke();
                        _currentlyPlayingTracks.Remove(CustomizationTracks.LoopBase);
                        info2.Dispose();
                    };
                    onTopFadedAction?.Invoke();
                    _currentlyPlayingTracks.Remove(CustomizationTracks.LoopTop);
                    info.Dispose();
                };
            }
        }
        
        /// <summary>
        /// The base layer always starts, and one extra layer is added for each matching character
        /// trait, so between one and five character tracks run together. Each is tagged with both
        /// PreGame and PostGame because the same theme plays before and after a game.
        /// </summary>
        private void PlayCharacterTheme()
        {
            var character_details = ResourceManager.LoadCharacterDetails();
            AddTrackToCurrentlyActive(CharacterThemeTracks.Base,MusicState.PreGame | MusicState.PostGame,characterTracks[(int)CharacterThemeTracks.Base]).Start(true);
            if (character_details.Gender == EGender.Female)
            {
                AddTrackToCurrentlyActive(CharacterThemeTracks.Sex, MusicState.PreGame | MusicState.PostGame,characterTracks[(int)CharacterThemeTracks.Sex]).Start(true);
            }
            if (character_details.SkinColor == ESkinColor.Black)
            {
                AddTrackToCurrentlyActive(CharacterThemeTracks.SkinColor, MusicState.PreGame | MusicState.PostGame, characterTracks[(int)CharacterThemeTracks.SkinColor]).Start(true);
            }
            if (character_details.Sexuality == ESexuality.LGBTQ)
            {
                AddTrackToCurrentlyActive(CharacterThemeTracks.Sexuality,MusicState.PreGame | MusicState.PostGame,characterTracks[(int)CharacterThemeTracks.Sexuality]).Start(true);
            }
            if (character_details.ImmigrationBackground == EImmigrationBackground.Immigrant)
            {
                AddTrackToCurrentlyActive(CharacterThemeTracks.ImmigrationBackground,MusicState.PreGame | MusicState.PostGame,characterTracks[(int)CharacterThemeTracks.ImmigrationBackground]).Start(true);
            }
        }
        
        private void FadeOutCharacterThemes()
        {
            // Each layer that is present is faded and removed on its own; layers that were never
            // started, for traits the character lacks, are skipped.
            if (_currentlyPlayingTracks.TryGetValue(CharacterThemeTracks.Base,out var baseTrack))
            {
                baseTrack.FadeOut();
                baseTrack.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(CharacterThemeTracks.Base);
                    info.Dispose();
                };
            }
            if (_currentlyPlayingTracks.TryGetValue(CharacterThemeTracks.Sex,out var sexTrack))
            {
                sexTrack.FadeOut();
                sexTrack.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(CharacterThemeTracks.Sex);
                    info.Dispose();
                };
            }
            if (_currentlyPlayingTracks.TryGetValue(CharacterThemeTracks.SkinColor,out var skinColorTrack))
            {
                skinColorTrack.FadeOut();
                skinColorTrack.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(CharacterThemeTracks.SkinColor);
                    info.Dispose();
                };
            }
            if (_currentlyPlayingTracks.TryGetValue(CharacterThemeTracks.Sexuality,out var sexualityTrack))
            {
                sexualityTrack.FadeOut();
                sexualityTrack.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(CharacterThemeTracks.Sexuality);
                    info.Dispose();
                };
            }
            if (_currentlyPlayingTracks.TryGetValue(CharacterThemeTracks.ImmigrationBackground,out var immigrationBackgroundTrack))
            {
                immigrationBackgroundTrack.FadeOut();
                immigrationBackgroundTrack.FadeOutEnded += info =>
                {
                    _currentlyPlayingTracks.Remove(CharacterThemeTracks.ImmigrationBackground);
                    info.Dispose();
                };
            }
        }
        
        /// <summary>
        /// Subscribes to win and loss before starting the clock track. The area loop starts only
        /// after the clock's fade-in ends, and screen changes update it only from then on. When the
        /// clock track stops playback, its entry and the screen listener are removed.
        /// </summary>
        private void PlayInGameTracks()
        {
            GamePlayManager.Instance.gameStarted.RemoveListener(PlayInGameTracks);
            
            GamePlayManager.Instance.gameWon.AddListener(PlayVictoryTrack);
            GamePlayManager.Instance.gameLost.AddListener(PlayDefeatTrack);
            
            var clocksTrack = AddTrackToCurrentlyActive(InGameTracks.Clocks, MusicState.InGame, inGameTracks[(int)InGameTracks.Clocks]).Start(true);
            clocksTrack.StoppedPlayback += info =>
            {
                _currentlyPlayingTracks.Remove(InGameTracks.Clocks);
                info.Dispose();
                GamePlayManager.Instance.currentScreenIndexUpdated.RemoveListener(UpdateCurrentAreaLoop);
            };
            clocksTrack.FadeInEnded += info =>
            {
                StartPlayingAreaLoop();
                GamePlayManager.Instance.currentScreenIndexUpdated.AddListener(UpdateCurrentAreaLoop);
            };
        }
       
        private void StartPlayingAreaLoop()
        {
            var levelID = GamePlayManager.Instance.CurrentScreenIndex;
            var trackStateInfo = AddTrackToCurrentlyActive(InGameTracks.AreaLoop, MusicState.InGame, inGameTracks[(int)InGameTracks.AreaLoop]);
            // The parameter ID is looked up by name on the new track; if it is not found, only a
            // warning is logged and playback still starts.
            if (!trackStateInfo.GetParameterID("CurrentAreaLoop", out _currentLevelParameterID))
            {
                Debug.LogWarning("Parameter ID for CurrentAreaLoop param could not be found");
            }
            // Set before Start so the loop begins on the current screen's area; for example,
            // screen index 3 sets CurrentAreaLoop to 3.
            trackStateInfo.SetParameter(_currentLevelParameterID,levelID);
            trackStateInfo.Start(true);
        }
        
        private void UpdateCurrentAreaLoop(int areaIndex)
        {
            // Screen changes are ignored once the area loop has left the dictionary, as after the
            // game ends.
            if (_currentlyPlayingTracks.TryGetValue(InGameTracks.AreaLoop,out var trackInfo))
            {
                trackInfo.SetParameter(_currentLevelParameterID, areaIndex);
            }
        }
        
        private void PlayVictoryTrack()
        {
            // Both result listeners are removed, so only the first of win or loss is handled in a
            // game.
            GamePlayManager.Instance.gameWon.RemoveListener(PlayVictoryTrack);
            GamePlayManager.Instance.gameLost.RemoveListener(PlayDefeatTrack);
            FadeOutClockTrack();
            FadeOutLevelLoopAtGameEnd();
            // The winning track is removed and disposed when it raises StoppedPlayback.
            AddTrackToCurrentlyActive(InGameTracks.Winning, MusicState.InGame, inGameTracks[(int)InGameTracks.Winning]).Start(true).StoppedPlayback+=info =>
                    {
                        _currentlyPlayingTracks.Remove(InGameTracks.Winning);
                        info.Dispose();
                    };
        }
        
        private void FadeOutClockTrack()
        {
            if (_currentlyPlayingTracks.TryGetValue(InGameTracks.Clocks, out var clockTrack))
            {
                    clockTrack.FadeOut().FadeOutEnded += info =>
                    {
                        _currentlyPlayingTracks.Remove(InGameTracks.Clocks);
                        info.Dispose();
                    };
            }
        }
        
        private void PlayDefeatTrack()
        {
            GamePlayManager.Instance.gameWon.RemoveListener(PlayVictoryTrack);
            GamePlayManager.Instance.gameLost.RemoveListener(PlayDefeatTrack);
            FadeOutLevelLoopAtGameEnd();
            AddTrackToCurrentlyActive(InGameTracks.Losing, MusicState.InGame, inGameTracks[(int)InGameTracks.Losing]).Start(true).StoppedPlayback+=info =>
                    {
                        _currentlyPlayingTracks.Remove(InGameTracks.Losing);
                        info.Dispose();
                    };
        }
        
        private void FadeOutLevelLoopAtGameEnd()
        {
            if (_currentlyPlayingTracks.TryGetValue(InGameTracks.AreaLoop, out var area_loop))
            {
                // Tweens the volume straight to 0 instead of using FadeOut, so the loop ends over
                // areaLoopFadeOutDurationUponGameEnd rather than its own fade settings. It leaves
                // the playing tracks first, so Update's volume curve does not overwrite the fade.
                _currentlyPlayingTracks.Remove(InGameTracks.AreaLoop);
                DOTween.To(area_loop.GetTrackVolume, value => area_loop.SetTrackVolume(value), 0.0f,
                    areaLoopFadeOutDurationUponGameEnd).onComplete += () =>
                {
                    area_loop.Dispose();
                };
            }
        }
        
        /// <summary>
        /// Creates and registers a track without starting it; callers call Start on the returned
        /// value. Dictionary.Add throws ArgumentException if the id is already present, so a track
        /// must be removed before the same id is added again.
        /// </summary>
        private TrackStateInfo AddTrackToCurrentlyActive(Enum id,MusicState owningStates,TrackPlaybackSettings settings)
        {
            var state = new TrackStateInfo(id,owningStates, settings);
            _currentlyPlayingTracks.Add(id,state);
            return state;
        }
        
        /// <summary>
        /// Keys the dictionary by dictID while the track itself is built with id, so a track can be
        /// stored under a key other than its own id.
        /// </summary>
        private TrackStateInfo AddTrackToCurrentlyActive(Enum dictID,Enum id, MusicState owningStates, TrackPlaybackSettings settings)
        {
            var state = new TrackStateInfo(id,owningStates, settings);
            _currentlyPlayingTracks.Add(dictID,state);
            return state;
        }

        private enum MainMenuTracks
        {
            Track //track
        }

        private enum CustomizationTracks
        {
            LoopBase,//loop_base
            LoopTop //loop_top
        }

        private enum CharacterThemeTracks
        {
            Base, //base
            Sex, //sex
            SkinColor, //skinColor
            Sexuality, //sexuality
            ImmigrationBackground //immigrationBackground
        }

        private enum InGameTracks
        {
            Clocks, //clocks
            AreaLoop, //area loop
            Winning, //winning
            Losing //losing
        }
        

        /// <summary>
        /// Checks the lists in the order MainMenu, Customization, PreGame, InGame, PostGame and
        /// returns the first match, so an index listed under two states maps to the earlier one; an
        /// index in no list returns None.
        /// </summary>
        private MusicState GetMusicStateFromBuildIndex(int sceneBuildIndex)
        {
            if (mainMenuBuildIndices.Contains(sceneBuildIndex))
            {
                return MusicState.MainMenu;
            }
            if (customizationBuildIndices.Contains(sceneBuildIndex))
            {
                return MusicState.Customization;
            }
            if (preGameBuildIndices.Contains(sceneBuildIndex))
            {
                return MusicState.PreGame;
            }
            if (inGameBuildIndices.Contains(sceneBuildIndex))
            {
                return MusicState.InGame;
            }
            if (postGameBuildIndices.Contains(sceneBuildIndex))
            {
                return MusicState.PostGame;
            }

            return MusicState.None;
        }
    }
}
