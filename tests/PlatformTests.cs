/*
 * Tests for three platform controllers. Alternating groups swap on each player jump, blink groups
 * toggle on their own on and off timers, and a moving platform travels back and forth while
 * passing its position and velocity to its motor. Private fields, including those of a non-public
 * nested group type, are set through reflection before each controller object is activated.
 */
using System.Collections.Generic;
using PC2D;
using PlayerController.Input;
using TheStrive.Character;
using TheStrive.Environment.Platforms;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Alternating, blinking and moving platforms.</summary>
    public class PlatformTests : EngineTest
    {
        [Fact]
        public void EachJumpSwapsTheAlternatingGroups()
        {
            // Pressing Jump only reaches the platform controller when an input manager and a
            // player with PlayerController2D and CharacterEventRelay exist.
            new GameObject("input").AddComponent<InputManager>();
            var player = new GameObject("player");
            player.AddComponent<PlayerController2D>();
            player.AddComponent<CharacterEventRelay>();
            var a = new GameObject("a");
            var b = new GameObject("b");
            var controller = Inactive("platforms").AddComponent<AlternatingPlatformController>();
            Set(controller, "platformGroup1", new[] { a });
            Set(controller, "platformGroup2", new[] { b });
            controller.gameObject.SetActive(true);
            // On enable, group 1 is active and group 2 is inactive.
            Assert.Equal((true, false), (a.activeSelf, b.activeSelf));

            Host.PressButton("Jump");
            Host.Step();
            Assert.Equal((false, true), (a.activeSelf, b.activeSelf));
            // A frame passes between the two presses so that the second one counts as a new jump.
            Host.Step();
            Host.PressButton("Jump");
            Host.Step();
            Assert.Equal((true, false), (a.activeSelf, b.activeSelf));
        }

        [Fact]
        public void BlinkGroupsSwitchOnTheirOwnTimers()
        {
            var fast = new GameObject("fast");
            var slow = new GameObject("slow");
            var controller = Inactive("blink").AddComponent<BlinkPlatformController>();
            // The group type is private and nested, so the test creates it and fills its fields
            // through reflection.
            var groupType = typeof(BlinkPlatformController).GetNestedType("BlinkPlatformGroup", System.Reflection.BindingFlags.NonPublic);
            var groups = System.Array.CreateInstance(groupType, 2);
            var activated = new List<string>();
            // The fast group stays 0.1 s off and 0.1 s on and starts active. The slow group stays
            // 0.3 s off and 0.5 s on and starts deactivated.
            foreach (var (i, platform, off, on, startOff) in new[] { (0, fast, 0.1f, 0.1f, false), (1, slow, 0.3f, 0.5f, true) })
            {
                var group = System.Activator.CreateInstance(groupType);
                Set(group, "platforms", new[] { platform });
                Set(group, "timeToStayDeactivated", off);
                Set(group, "timeToStayActivated", on);
                Set(group, "startDeactivated", startOff);
                var becameActive = new UnityEngine.Events.UnityEvent();
                becameActive.AddListener(() => activated.Add(platform.name));
                Set(group, "becomeActive", becameActive);
                groups.SetValue(group, i);
            }
            Set(controller, "blinkPlatformGroups", groups);
            controller.gameObject.SetActive(true);
            var states = new List<(bool, bool)> { (fast.activeSelf, slow.activeSelf) };

            for (int step = 0; step < 4; step++)
            {
                Host.StepSeconds(0.11f);
                states.Add((fast.activeSelf, slow.activeSelf));
            }

            // Sampled every 0.11 s, the fast group goes off at 0.11 and back on at 0.22. The slow
            // group comes on at 0.33, after its 0.3 s off time, and fast returns at 0.44.
            Assert.Equal(new[] { (true, false), (false, false), (true, false), (false, true), (true, true) }, states);
            // The starting state raises no event; only later activations do, in the order fast,
            // slow, fast.
            Assert.Equal(new[] { "fast", "slow", "fast" }, activated);
        }

        [Fact]
        public void AMovingPlatformGoesBackAndForthAndGivesItsMotorTheVelocity()
        {
            var platform = Inactive("platform");
            var motor = platform.AddComponent<MovingPlatformMotor2D>();
            var mover = platform.AddComponent<MovingPlatform>();
            platform.AddComponent<MovingPlatformPositionUpdater>();
            // The platform moves 2 units along x, with timePerRotation set to 0.2.
            Set(mover, "movement", new Vector2(2, 0));
            Set(mover, "timePerRotation", 0.2f);
            platform.SetActive(true);
            var xs = new List<float>();

            for (int step = 0; step < 24; step++)
            {
                Host.Step();
                xs.Add(platform.transform.position.x);
                // Each step, the position updater keeps the motor's position equal to the
                // transform's.
                Assert.Equal(platform.transform.position.x, motor.position.x, 3);
            }

            Assert.Equal(0.2f, xs[2], 3);
            Assert.Equal(2f, xs[11], 3);
            Assert.Equal(1.8f, xs[13], 3);
            Assert.Equal(0f, xs[22], 3);
            // These samples check the start, the far end at 2, the way back, the return to 0 and
            // the next outbound move.
            Assert.Equal(0.2f, xs[23], 3);
            // On that outbound step the motor reports a positive x velocity.
            Assert.Equal(0.2f, motor.velocity.x, 3);
        }
    }
}
