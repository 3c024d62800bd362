/*
 * Tests for the two manager base families: singletons where the first instance wins, persistent
 * singletons that outlive scene loads, and a deactivatable base that keeps its Instance while
 * disabled. A duplicate component does not vanish at once; its whole game object is gone only
 * after the next frame. Scene tests register build-indexed scenes on the host and load them both
 * through Unity's SceneManager and through the game's own SceneManager.
 */
using PlayerController.Input;
using TheStrive.Camera;
using TheStrive.Character;
using TheStrive.SceneManagement;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The manager bases of both parts.</summary>
    public class ManagerTests : EngineTest
    {
        /// <summary>
        /// An empty subclass gives the tests a persistent singleton of their own, apart from the
        /// game's managers.
        /// </summary>
        private class PersistentProbe : PlayerController.Manager.APersistantSingletonManagerScript<PersistentProbe> { }

        [Fact]
        public void FirstInstanceWinsAndADuplicatesObjectIsDestroyedAtTheEndOfTheFrame()
        {
            var input = new GameObject("input").AddComponent<InputManager>();
            var camera = new GameObject("camera").AddComponent<CameraManager>();
            var relay = new GameObject("relay").AddComponent<CharacterEventRelay>();
            var relayCopy = new GameObject("relay copy");
            relayCopy.AddComponent<CharacterEventRelay>();
            var inputCopy = new GameObject("input copy");
            inputCopy.AddComponent<InputManager>();
            var cameraCopy = new GameObject("camera copy");
            cameraCopy.AddComponent<CameraManager>();

            // The duplicates still exist right after AddComponent, so the destruction waits until
            // the frame ends.
            Assert.True(inputCopy && cameraCopy && relayCopy);
            Host.Step();

            Assert.False(inputCopy);
            Assert.False(cameraCopy);
            Assert.False(relayCopy);
            // The relay's Instance is read through its deactivatable base class.
            Assert.Same(relay, TheStrive.Manager.ADeactivatableManagerScript<CharacterEventRelay>.Instance);
            Assert.Same(input, InputManager.Instance);
            Assert.Same(camera, CameraManager.Instance);
        }

        [Fact]
        public void PersistentManagersSurviveASingleLoadAndTheSceneCopyIsDestroyed()
        {
            Host.AddScene(0, "menu", () =>
            {
                new GameObject("scenes").AddComponent<SceneManager>();
                new GameObject("probe").AddComponent<PersistentProbe>();
                new GameObject("local").AddComponent<InputManager>();
            });
            Host.AddScene(1, "other", () => { });
            // Scene 0 creates a scene manager, the persistent probe and a scene-local
            // InputManager.
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Host.Step();
            var scenes = SceneManager.Instance;
            var probe = PersistentProbe.Instance;

            scenes.LoadScene(1);
            Host.Step();
            Assert.True(scenes && probe);
            // The persistent objects survive the switch to scene 1. The InputManager belonged to
            // scene 0 and is gone, so its Instance is null.
            Assert.Null(InputManager.Instance);

            scenes.LoadScene(0);
            Host.Step();
            // Reloading scene 0 creates fresh copies, but the first instances stay registered and
            // the copies are destroyed. Only "local" is left among scene 0's root objects, so the
            // persistent objects no longer sit in that scene.
            Assert.Same(scenes, SceneManager.Instance);
            Assert.Same(probe, PersistentProbe.Instance);
            var roots = UnityEngine.SceneManagement.SceneManager.GetSceneByBuildIndex(0).GetRootGameObjects();
            Assert.Equal(new[] { "local" }, System.Array.ConvertAll(roots, r => r.name));
        }

        [Fact]
        public void ADeactivatableManagerKeepsInstanceWhileDisabledWhereAPlainOneLetsGo()
        {
            var character = new GameObject("character");
            var relay = character.AddComponent<CharacterEventRelay>();
            var input = new GameObject("input").AddComponent<InputManager>();

            // Disabling the relay's object keeps its Instance, while disabling the plain
            // InputManager clears it until the object is enabled again.
            character.SetActive(false);
            input.gameObject.SetActive(false);

            Assert.Same(relay, TheStrive.Manager.ADeactivatableManagerScript<CharacterEventRelay>.Instance);
            Assert.Null(InputManager.Instance);
            input.gameObject.SetActive(true);
            Assert.Same(input, InputManager.Instance);
        }
    }
}
