/*
 * Tests for puzzles, interactables and the arrow and boulder spawners, each built through the
 * EngineTest helpers and driven by stepping the host clock. Each component is added to an inactive
 * object, its private fields are filled by name with Set, and only then is the object activated,
 * so the component's enable-time code already sees the configured values. A puzzle links key
 * interactables to a door through a ChangeList, and the tests step just past its 0.1 s delay.
 * Spawner tests count children under the spawner and compare positions across single steps.
 */
using System.Collections.Generic;
using TheStrive.DataClasses;
using TheStrive.Environment;
using TheStrive.Environment.Obstacles;
using TheStrive.Environment.Puzzles;
using TheStrive.Helper.Collision;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Puzzles, obstacles.</summary>
    public class LevelObjectTests : EngineTest
    {
        /// <summary>
        /// The states array is overwritten only when states are passed; with none the component
        /// keeps whatever states it starts with. The object is activated last, after the fields are
        /// set.
        /// </summary>
        private static Interactable Interactable(string name, params Interactable.State[] states)
        {
            var interactable = Inactive(name).AddComponent<Interactable>();
            if (states.Length > 0) Set(interactable, "states", states);
            interactable.gameObject.SetActive(true);
            return interactable;
        }

        /// <summary>
        /// Builds one entry of an interactable's state list from its two flags.
        /// </summary>
        private static Interactable.State State(bool active, bool usable) => new Interactable.State { active = active, usable = usable };

        /// <summary>A puzzle whose change list switches the door to state 1 once all keys match.</summary>
        private static (PuzzleManager, Interactable door) Puzzle(bool repeatable, params StateObject[] keys)
        {
            // State 0 is active and usable, and state 1 is inactive but usable. Switching the door
            // to state 1 therefore also deactivates its game object, which the first test checks.
            var door = Interactable("door", State(true, true), State(false, true));
            var puzzle = Inactive("puzzle").AddComponent<PuzzleManager>();
            var changes = new ChangeList();
            Set(changes, "keys", keys);
            Set(changes, "objectsToChange", new[] { new StateObject(door, 1) });
            Set(changes, "repeatable", repeatable);
            // Every test waits 0.12 s or more after the last key, just past this 0.1 s delay.
            Set(changes, "delayBeforeUnlock", 0.1f);
            Set(puzzle, "_lockLists", new[] { changes });
            puzzle.gameObject.SetActive(true);
            // One frame is stepped before returning, so every test starts from a puzzle that has
            // already run a frame.
            Host.Step();
            return (puzzle, door);
        }

        [Fact]
        public void AllKeysInTheirStatesUnlockAfterTheDelay()
        {
            // Both lever states are active and usable, so after switching to state 1 the lever can
            // still be interacted with.
            var lever = Interactable("lever", State(true, true), State(true, true));
            var button = Interactable("button");
            // The lever's key needs state 1, while the button's key uses -1, and interacting with
            // the button is enough for it here.
            var (_, door) = Puzzle(false, new StateObject(lever, 1), new StateObject(button, -1));

            lever.Interact();
            button.Interact();
            Host.StepSeconds(0.2f);
            // The lever is still in state 0, so not every key matches and the door stays shut
            // however long the test waits.
            Assert.Equal(0, door.StateEnum);
            // Once the lever is switched and interacted with again, every key matches and the 0.1
            // s delay starts. At 0.08 s the delay has not passed, and at 0.08 + 0.04 = 0.12 s it
            // has.
            lever.SwitchState(1);
            lever.Interact();
            Host.StepSeconds(0.08f);
            Assert.Equal(0, door.StateEnum);
            Host.StepSeconds(0.04f);

            Assert.Equal(1, door.StateEnum);
            Assert.False(door.gameObject.activeSelf);
        }

        [Fact]
        public void ARepeatableListUnlocksAgainAfterAllKeysAgainAOnceOnlyListNever()
        {
            // Each pass builds fresh objects, so the repeatable and the once-only list are checked
            // apart from each other.
            foreach (var repeatable in new[] { true, false })
            {
                var first = Interactable("first");
                var second = Interactable("second");
                var (_, door) = Puzzle(repeatable, new StateObject(first, -1), new StateObject(second, -1));
                first.Interact();
                second.Interact();
                Host.StepSeconds(0.12f);
                // The door is reset to state 0 by hand so that a second unlock can be seen.
                door.SwitchState(0);

                first.Interact();
                Host.StepSeconds(0.12f);
                // A single key interaction is not enough to unlock again.
                Assert.Equal(0, door.StateEnum);
                second.Interact();
                Host.StepSeconds(0.12f);

                // After both keys, only the repeatable list sets state 1 again; the once-only list
                // leaves the door at 0.
                Assert.Equal(repeatable ? 1 : 0, door.StateEnum);
            }
        }

        [Fact]
        public void ANoKeyListUnlocksOnceAtStartAndADisabledPuzzleStopsListening()
        {
            // A puzzle with no keys unlocks on its own once the delay passes.
            var (_, door) = Puzzle(true);
            Host.StepSeconds(0.12f);
            Assert.Equal(1, door.StateEnum);

            var key = Interactable("key");
            var (puzzle, other) = Puzzle(true, new StateObject(key, -1));
            // The puzzle object is disabled before the key is used, and the door then stays at 0.
            puzzle.gameObject.SetActive(false);
            key.Interact();
            Host.StepSeconds(0.12f);
            Assert.Equal(0, other.StateEnum);
        }

        [Fact]
        public void AnInteractableSwitchesStatesRaisesTheirEventsAndOnlyInteractsWhileUsable()
        {
            // State 0 is active and usable, and state 1 is inactive and unusable.
            var switched = Interactable("switch", State(true, true), State(false, false));
            var events = new List<string>();
            // Each listener records activeSelf at the moment its event fires. "inactive True"
            // therefore shows that becomeInactive is raised while the object is still active, and
            // "active True" shows that becomeActive is raised once it is active again.
            switched.becomeInactive.AddListener(() => events.Add("inactive " + switched.gameObject.activeSelf));
            switched.becomeUnusable.AddListener(() => events.Add("unusable"));
            switched.becomeActive.AddListener(() => events.Add("active " + switched.gameObject.activeSelf));
            switched.onInteract.AddListener(state => events.Add("interact " + state.State));

            switched.Interact();
            switched.SwitchState(1);
            // This interaction adds no event, because state 1 is not usable.
            switched.Interact();
            // Index 5 is out of range for two states. It raises no event and logs a message
            // prefixed with the object's name.
            switched.SwitchState(5);
            switched.SwitchState(0);

            Assert.Equal(new[] { "interact 0", "inactive True", "unusable", "active True" }, events);
            Assert.True(Logged("switch: tried to set invalid state on interactable: 5"));
        }

        [Fact]
        public void ArrowsSpawnBetweenTheirTimesFlyAndCarryTheRespawnInformation()
        {
            var prefab = Host.Prefab("arrow");
            prefab.AddComponent<ArrowMover>();
            prefab.AddComponent<RespawnTrigger>();
            var point = new GameObject("point").transform;
            var spawner = Inactive("spawner").AddComponent<ArrowSpawner>();
            Set(spawner, "arrowPrefab", prefab);
            Set(spawner, "arrowSpawnLocation", spawner.transform);
            // The direction has length 3, yet one step moves the arrow only 0.2 at speed 10. This
            // fits a normalized direction and a 0.02 s step.
            Set(spawner, "arrowFlightDirection", new Vector2(0, -3));
            Set(spawner, "arrowFlightSpeed", 10f);
            Set(spawner, "minimumTimeBetweenSpawns", 0.1f);
            Set(spawner, "maximumTimeBetweenSpawns", 0.2f);
            Set(spawner, "respawnInformation", new RespawnInformation { respawnPoint = point });
            int spawned = 0;
            Get<UnityEngine.Events.UnityEvent>(spawner, "arrowSpawned").AddListener(() => spawned++);
            spawner.gameObject.SetActive(true);

            Host.StepSeconds(0.09f);
            // Spawned arrows become children of the spawner, so a child count of zero means
            // nothing has spawned in the first 0.09 s, before the 0.1 s minimum.
            Assert.Equal(0, spawner.transform.childCount);
            Host.StepSeconds(0.12f);
            Assert.Equal(1, spawned);
            var arrow = spawner.transform.GetChild(0);
            float y = arrow.position.y;
            Host.Step();
            Assert.Equal(-0.2f, arrow.position.y - y, 3);
            // The arrow is rotated so that its right axis points along +y, which is the opposite
            // of its downward flight.
            Assert.Equal(1f, arrow.right.y, 3);
            // The spawner hands its respawn information to each arrow's RespawnTrigger, and the
            // respawn point is the same Transform instance.
            Assert.Same(point, arrow.GetComponent<RespawnTrigger>().RespawnInformation.respawnPoint);

            // Leaving any trigger removes the arrow by the next frame. A destroyed Unity object
            // then compares as false.
            arrow.gameObject.SendMessage("OnTriggerExit2D", new GameObject("wall").AddComponent<Collider2D>());
            Host.Step();
            Assert.False(arrow.gameObject);
            Host.StepSeconds(1);
            // With gaps of 0.1 to 0.2 s, one more second adds about 5 to 10 spawns. The range
            // leaves room for the random timing.
            Assert.InRange(spawned, 5, 10);
        }

        [Fact]
        public void BouldersGetTheirScaleAndVelocityAndVanishOnExit()
        {
            var prefab = Host.Prefab("boulder");
            prefab.AddComponent<Rigidbody2D>();
            prefab.AddComponent<TriggerEventRelay>();
            var spawner = Inactive("spawner").AddComponent<BoulderSpawner>();
            Set(spawner, "boulderPrefab", prefab);
            Set(spawner, "boulderSpawnLocation", spawner.transform);
            Set(spawner, "boulderSpawnVelocity", new Vector2(3, 1));
            Set(spawner, "boulderScale", new Vector2(2, 2));
            Set(spawner, "minimumTimeBetweenSpawns", 0.1f);
            // The minimum and maximum are equal, so the first boulder appears deterministically
            // after 0.1 s.
            Set(spawner, "maximumTimeBetweenSpawns", 0.1f);
            spawner.gameObject.SetActive(true);

            Host.StepSeconds(0.1f);
            var boulder = spawner.transform.GetChild(0);
            // The spawner copies its configured velocity onto the boulder's Rigidbody2D and its
            // scale onto the boulder's local scale.
            Assert.Equal(new Vector2(3, 1), boulder.GetComponent<Rigidbody2D>().velocity);
            Assert.Equal(new Vector2(2, 2), (Vector2)boulder.localScale);
            boulder.gameObject.SendMessage("OnTriggerExit2D", new GameObject("bounds").AddComponent<Collider2D>());
            Host.Step();
            Assert.False(boulder.gameObject);
        }

        [Fact]
        public void TheEditorKeepsSpawnTimesPositiveAndOrderedAndAimsAtTheTarget()
        {
            // The spawner object stays at the origin, so the aim direction equals the target's
            // position.
            var spawner = Inactive("spawner").AddComponent<ArrowSpawner>();
            var target = new GameObject("target").transform;
            target.position = new Vector3(4, 3, 0);
            Set(spawner, "arrowSpawnLocation", spawner.transform);
            Set(spawner, "arrowAimTarget", target);
            Set(spawner, "minimumTimeBetweenSpawns", -1f);
            Set(spawner, "maximumTimeBetweenSpawns", 0f);

            // Running the editor validation clamps the minimum of -1 up to 0.01 and raises the
            // maximum of 0 to at least that minimum. It also sets the flight direction from the
            // spawn location to the target without normalizing it, which gives (4, 3).
            Host.Validate(spawner);

            Assert.Equal(0.01f, Get<float>(spawner, "minimumTimeBetweenSpawns"));
            Assert.Equal(0.01f, Get<float>(spawner, "maximumTimeBetweenSpawns"));
            Assert.Equal(new Vector2(4, 3), Get<Vector2>(spawner, "arrowFlightDirection"));
        }
    }
}
