/*
 * Drives the soundtrack code against a scripted FMOD bank and a stepped engine loop. Track builds
 * a track state over a registered event of length 1000 with 0.2 s linear fades. Frames advances
 * the engine one frame at a time: it steps the host, updates the FMOD Studio system and lets the
 * track process its callbacks, in that order. Later tests boot real scenes and read the playing
 * tracks by name across scene changes, trait choices, a win and a loss, then check one-shot
 * throttling and master bus volume.
 */
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using TheStrive.DataClasses.Soundtrack;
using TheStrive.Sound;
using UnityEngine;
using Xunit;
using State = TheStrive.DataClasses.Soundtrack.TrackStateInfo.TrackState;

namespace Tests
{
    /// <summary>The soundtrack and its tracks, one-shots and volume.</summary>
    public class SoundTests : SceneTest
    {
        private enum Id { Track }

        private static readonly AnimationCurve Linear = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        /// <summary>
        /// Each call builds a fresh info with the same id, state and settings. The event length of
        /// 1000 and the 0.2 s fades set the frame counts used below.
        /// </summary>
        private static TrackStateInfo Track(bool oneshot = false, bool fades = true)
        {
            Bank.AddEvent("event:/t", 1000, oneshot);
            return new TrackStateInfo(Id.Track, MusicState.MainMenu, new TrackPlaybackSettings
            {
                eventPath = "event:/t", canFadeIn = fades, fadeInDuration = 0.2f, fadeInCurve = Linear,
                canFadeOut = fades, fadeOutDuration = 0.2f, fadeOutCurve = Linear, fadeOutWhenEndingNaturally = true,
            });
        }

        private static EventInstance Instance => Bank.InstancesOf("event:/t")[0];

        /// <summary>
        /// An FMOD error result turns into -1 here, or STOPPED in the next helper, so it shows up
        /// as a failed assert.
        /// </summary>
        private static float Volume => Instance.getVolume(out var volume) == FMOD.RESULT.OK ? volume : -1;

        private static PLAYBACK_STATE Playback => Instance.getPlaybackState(out var state) == FMOD.RESULT.OK ? state : PLAYBACK_STATE.STOPPED;

        private static void Frames(TrackStateInfo track, int frames)
        {
            // Each frame steps the host, then updates Studio, then calls ProcessCallbacks, so the
            // track handles whatever callbacks that update delivered within the same frame.
            for (int i = 0; i < frames; i++)
            {
                Host.Step();
                RuntimeManager.StudioSystem.update();
                track.ProcessCallbacks();
            }
        }

        [Fact]
        public void StartAndStopFadeThroughTheirStatesAndReportThem()
        {
            var track = Track();
            // Two infos built from the same id, state and settings compare equal.
            Assert.Equal(track, Track());
            var events = new List<string>();
            track.StartedPlayback += _ => events.Add("started");
            track.FadeInEnded += _ => events.Add("faded in");
            track.FadeOutStart += _ => events.Add("fading out");
            track.FadeOutEnded += _ => events.Add("faded out");
            track.StoppedPlayback += _ => events.Add("stopped");

            // Start(false) plays without a fade, and Stop then begins a fade-out. The fade-out
            // event is raised at once, while the started event waits for processed callbacks,
            // which gives the order checked below.
            track.Start(false);
            track.Stop();
            Assert.Equal(State.FadingOut, track.currentTrackState);
            // At 0.02 s per step, as the timer tests measure, the 0.2 s fade needs 10 frames, so
            // 11 leaves one spare.
            Frames(track, 11);
            Assert.Equal((State.Stopped, PLAYBACK_STATE.STOPPED), (track.currentTrackState, Playback));
            track.Start();
            Assert.Equal(State.FadingIn, track.currentTrackState);
            Frames(track, 5);
            // Five frames are 0.1 s of the 0.2 s linear fade-in, giving volume 0.5, and a track
            // volume of 0.5 scales that to 0.25.
            Assert.Equal(0.5f, Volume, 2);
            track.SetTrackVolume(0.5f);
            Assert.Equal(0.25f, Volume, 2);
            Frames(track, 6);

            Assert.Equal(State.Playing, track.currentTrackState);
            Assert.Equal(new[] { "fading out", "started", "faded out", "stopped", "started", "faded in" }, events);
            // Stop(false) skips the fade and stops the instance right away.
            track.Stop(false);
            Assert.Equal((State.Stopped, PLAYBACK_STATE.STOPPED), (track.currentTrackState, Playback));
        }

        [Fact]
        public void PauseFadesToPausedUnpauseFadesBackAndInvalidChangesAreLogged()
        {
            var track = Track();
            track.Start(false);

            track.Pause();
            Frames(track, 11);
            Assert.Equal(State.Paused, track.currentTrackState);
            Assert.True(Instance.getPaused(out var paused) == FMOD.RESULT.OK && paused);
            // Stopping while paused is refused: the state stays Paused and a message is logged.
            track.Stop();
            Assert.Equal(State.Paused, track.currentTrackState);
            Assert.True(Logged("Stopping track not valid in state Paused"));
            track.Unpause();
            Frames(track, 11);
            Assert.Equal(State.Playing, track.currentTrackState);
            Assert.True(Instance.getPaused(out paused) == FMOD.RESULT.OK && !paused);
            // A second Unpause while already playing is refused and logged in the same way.
            track.Unpause();
            Assert.True(Logged("Unpausing track not valid in state Playing"));
        }

        [Fact]
        public void AOneshotFadesOutBeforeItsNaturalEnd()
        {
            // On a one-shot of length 1000 whose 0.2 s fade-out also applies at its natural end,
            // the fade starts at 0.8 s, frame 40. It is still Playing after 39 frames and
            // FadingOut after 41.
            var track = Track(oneshot: true);
            var stopped = 0;
            track.StoppedPlayback += _ => stopped++;

            track.Start(false);
            Frames(track, 39);
            Assert.Equal(State.Playing, track.currentTrackState);
            Frames(track, 2);
            Assert.Equal(State.FadingOut, track.currentTrackState);
            Frames(track, 11);

            Assert.Equal(State.Stopped, track.currentTrackState);
            Assert.Equal(1, stopped);
            var instance = Instance;
            // Dispose releases the instance, and the next Studio update applies the release, after
            // which the handle is invalid.
            track.Dispose();
            RuntimeManager.StudioSystem.update();
            Assert.False(instance.isValid());
        }

        [Fact]
        public void TheMusicFollowsTheScenesTraitsAndTheGame()
        {
            Boot();
            // Scenes.Playing lists the names of the playing tracks joined by commas, and is empty
            // when none play.
            Assert.Equal("MainMenu", Scenes.Playing());
            Host.Click(Scenes.Play);
            Scenes.Until("customization", () => Scenes.Loaded(1));
            Scenes.Run(60);
            Assert.Equal("Customization/Base, Customization/Top", Scenes.Playing());
            Scenes.Customize("Ada", new[] { 1, 0, 1, 0 });
            Scenes.Until("pre-game", () => Scenes.Loaded(2));
            Scenes.Run(60);
            // A 1 in the first and third trait slots adds the Sex and Sexuality layers next to the
            // base character track.
            Assert.Equal("Customization/Base, Character/Base, Character/Sex, Character/Sexuality", Scenes.Playing());
            Host.Click(Scenes.Proceed);
            Scenes.Until("the level", () => Scenes.Loaded(5));
            Scenes.Run(60);
            // No music plays in the level until the game starts.
            Assert.Equal("", Scenes.Playing());

            Scenes.Until("the game", () => Scenes.Started);
            Scenes.Run(60);
            Assert.Equal("InGame/Clocks, InGame/AreaLoop", Scenes.Playing());
            var area = Bank.InstancesOf("event:/Music/InGame/AreaLoop")[0];
            // The area loop's CurrentAreaLoop parameter follows the screen index: 0 here, and 1
            // after walking right onto screen 1.
            Assert.True(area.getParameterByName("CurrentAreaLoop", out var areaIndex) == FMOD.RESULT.OK && areaIndex == 0);
            Host.SetAxis("Horizontal", 1);
            Scenes.Until("screen 1", () => Scenes.GamePlay.CurrentScreenIndex == 1);
            Assert.True(area.getParameterByName("CurrentAreaLoop", out areaIndex) == FMOD.RESULT.OK && areaIndex == 1);
            Assert.True(Bank.InstancesOf("event:/Music/InGame/Clocks")[0].getVolume(out var clocks) == FMOD.RESULT.OK && clocks > 0.2f && clocks < 0.3f);

            Scenes.GamePlay.TriggerWin();
            Scenes.Run(30);
            // Thirty frames after the win, the area loop's final volume lies mid-fade between 0.3
            // and 0.7, and after sixty frames only the winning track remains.
            Assert.True(area.getVolume(out _, out var fading) == FMOD.RESULT.OK && fading > 0.3f && fading < 0.7f);
            Scenes.Run(30);
            Assert.Equal("InGame/Winning", Scenes.Playing());
            Scenes.GamePlay.LoadPostGameScene();
            Scenes.Until("the ranking", () => Scenes.Loaded(4));
            // In the ranking the character layers return while the winning track keeps playing.
            Assert.Equal("Character/Base, Character/Sex, Character/Sexuality, InGame/Winning", Scenes.Playing());

            Host.Click(Scenes.Next);
            Scenes.Until("customization again", () => Scenes.Loaded(1));
            Scenes.Run(60);
            Scenes.Customize("Bo", new[] { 0, 1, 0, 1 });
            Scenes.Until("a second pre-game", () => Scenes.Loaded(2));
            Scenes.Run(150);
            // The opposite trait choice gives the SkinColor and ImmigrationBackground layers
            // instead.
            Assert.Equal("Character/Base, Character/SkinColor, Character/ImmigrationBackground", Scenes.Playing());
        }

        [Fact]
        public void ALossPlaysTheDefeatTrack()
        {
            Play("Bo", 0, 0, 0, 0);
            Started();
            Scenes.Run(60);

            Scenes.GamePlay.TriggerLose();
            Scenes.Run(60);

            // The clocks keep running next to the defeat track after a loss.
            Assert.Equal("InGame/Clocks, InGame/Losing", Scenes.Playing());
            // Once it ends, the defeat track leaves the soundtrack's table and is freed, so a next loss can add it again.
            Scenes.Run(200);
            Assert.Empty(Bank.InstancesOf("event:/Music/InGame/Losing"));
        }

        [Fact]
        public void ASingleInstanceOneShotIsBlockedForTheEventsLength()
        {
            Bank.AddEvent("event:/Sfx/Jump", 500, true);
            var player = Inactive("sfx").AddComponent<OneShotPlayer>();
            Set(player, "soundPath", "event:/Sfx/Jump");
            Set(player, "mayPlayMultipleInstances", false);
            player.gameObject.SetActive(true);

            // The jump event is 500 long, and with only single instances allowed a second play
            // inside that time is dropped. After 0.52 s a play gets through again.
            player.TryPlayOneShot();
            player.TryPlayOneShot();
            Assert.Single(Bank.InstancesOf("event:/Sfx/Jump"));
            Host.StepSeconds(0.52f);
            player.TryPlayOneShot();
            Assert.Equal(2, Bank.InstancesOf("event:/Sfx/Jump").Length);

            Set(player, "mayPlayMultipleInstances", true);
            Set(player, "useGuidLookup", false);
            // With several instances allowed and the GUID lookup off, the play goes straight
            // through and adds a third instance.
            player.TryPlayOneShot();
            Assert.Equal(3, Bank.InstancesOf("event:/Sfx/Jump").Length);
        }

        [Fact]
        public void TheMasterBusGetsMultiplierTimesSliderAndTheMute()
        {
            var bus = RuntimeManager.GetBus("bus:/Master");
            bus.setVolume(0.1f);
            bus.setMute(true);
            var volume = new GameObject("volume").AddComponent<VolumeControl>();
            // The bus started at 0.1 and muted, so these asserts show that adding VolumeControl
            // resets it to full volume and unmuted.
            Assert.True(bus.getVolume(out var level) == FMOD.RESULT.OK && level == 1f);
            Assert.True(bus.getMute(out var muted) == FMOD.RESULT.OK && !muted);

            volume.HandleVolumeSliderChange(0.3f);
            volume.HandleMuteStatusChange(true);

            // A slider value of 0.3 yielding 0.6 means a multiplier of 2, while the mute flag
            // passes through unchanged.
            Assert.True(bus.getVolume(out level) == FMOD.RESULT.OK && System.Math.Abs(level - 0.6f) < 1e-5);
            Assert.True(bus.getMute(out muted) == FMOD.RESULT.OK && muted);
        }
    }
}
