/*
 * Tests for how the player's PlatformerMotor2D is fed: by live input, by the InputManager's
 * overrides and by movement locks, and by the PlayerControllerManager's wind, moving-platform and
 * ladder handling. xUnit builds a new instance of the class for each test, so each test gets its
 * own input manager and player. The player is built inactive, the manager's nested settings are
 * set by dotted field paths, and the player is then activated. The motor is read from the player
 * after the manager is added.
 */
using PC2D;
using PlayerController.Input;
using TheStrive.Environment;
using TheStrive.Helper.Collision;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Input gating through PlayerController2D, the controller manager, ladder zones and debug tint.</summary>
    public class PlayerTests : EngineTest
    {
        private readonly InputManager _input;
        private readonly PlatformerMotor2D _motor;
        private readonly PlayerControllerManager _manager;

        public PlayerTests()
        {
            _input = new GameObject("input").AddComponent<InputManager>();
            var player = Inactive("player");
            _manager = player.AddComponent<PlayerControllerManager>();
            _motor = player.GetComponent<PlatformerMotor2D>();
            // These values are copied into the motor when moving platforms are enabled, and the
            // ladder test compares against them.
            Set(_manager, "movingPlatformOptions.movingPlatformLayerMask", (LayerMask)6);
            Set(_manager, "movingPlatformOptions.additionalRaycastsPerSide", 3);
            Set(_manager, "windSettings.groundMovementSpeedAgainstWind", 3f);
            Set(_manager, "windSettings.groundMovementSpeedWithWind", 12f);
            Set(_manager, "windSettings.windAcceleration", 50f);
            Set(_manager, "windSettings.maxWindSpeedApplied", 5f);
            player.SetActive(true);
        }

        [Fact]
        public void LiveInputReachesTheMotorOnlyWhileAllowed()
        {
            int jumps = 0;
            _motor.onJump += () => jumps++;
            Host.SetAxis("Horizontal", 0.5f);
            Host.SetAxis("Vertical", -1);
            Host.PressButton("Jump");
            Host.Step();
            // In the first frame the axes pass straight through and the jump press produces
            // exactly one jump.
            Assert.Equal((0.5f, -1f, true, 1), (_motor.normalizedXMovement, _motor.normalizedYMovement, _motor.jumpingHeld, jumps));
            Host.Step();
            // Holding Jump into the next frame does not jump again.
            Assert.Equal(1, jumps);

            _input.SetHorizontalMovementInput(0.75f);
            _input.DisallowPlayerMovement();
            Host.PressButton("Jump");
            Host.Step();
            // While movement is disallowed, the 0.75 override set before the lock is not passed
            // on, and a new jump press is dropped.
            Assert.Equal((0f, 0f, false, 1), (_motor.normalizedXMovement, _motor.normalizedYMovement, _motor.jumpingHeld, jumps));

            // An override set after the lock does reach the motor.
            _input.SetHorizontalMovementInput(-0.25f);
            Host.Step();
            Assert.Equal(-0.25f, _motor.normalizedXMovement);
            _input.SetHorizontalMovementInput(null);
            Host.SetAxis("Horizontal", 1);
            Host.Step();
            Assert.Equal(0.5f, _motor.normalizedXMovement);

            // Allowing movement again lets the live horizontal axis of 1 reach the motor.
            _input.AllowPlayerMovement();
            Host.Step();
            Assert.Equal(1f, _motor.normalizedXMovement);
        }

        [Fact]
        public void WindPushesLeftUpToItsMaximumAndPicksTheGroundSpeedByDirection()
        {
            _manager.StartWindEffect();
            Host.Step(8);
            // With an acceleration of 50 and no input, the x velocity builds to the 5 cap and is
            // held at -5 after 8 steps.
            Assert.Equal(-5f, _motor.velocity.x, 3);
            // Moving against the wind uses the 3 ground speed.
            Assert.Equal(3f, _motor.groundSpeed);

            Host.SetAxis("Horizontal", -1);
            _motor.velocity = new Vector2(10, 2);
            Host.Step();
            // The drop from 10 to 9 in one step matches an acceleration of 50 over a 0.02 s step.
            // Moving left runs with the wind, so the 12 ground speed applies.
            Assert.Equal(new Vector2(9, 2), _motor.velocity);
            Assert.Equal(12f, _motor.groundSpeed);

            _manager.StopWindEffect();
            Host.Step();
            // Stopping the wind restores the ground speed to 8 and leaves the current velocity as
            // it is.
            Assert.Equal(8f, _motor.groundSpeed);
            Assert.Equal(new Vector2(9, 2), _motor.velocity);
        }

        [Fact]
        public void TheLadderTriggerSwitchesMovingPlatformsOffAndOnAgain()
        {
            _manager.EnableMovingPlatforms();
            // Enabling moving platforms copies the mask of 6 and the 3 extra raycasts from the
            // manager's settings into the motor.
            Assert.Equal((6, 3), ((int)_motor.movingPlatformLayerMask, _motor.additionalRaycastsPerSide));
            var trigger = new GameObject("ladder prep").AddComponent<LadderPreparationTrigger>();
            var body = _motor.gameObject.AddComponent<Collider2D>();

            trigger.SendMessage("OnTriggerEnter2D", body);
            // While the player's collider is inside the ladder trigger, the mask and the raycasts
            // are zero, and leaving the trigger restores them.
            Assert.Equal((0, 0), ((int)_motor.movingPlatformLayerMask, _motor.additionalRaycastsPerSide));
            trigger.SendMessage("OnTriggerExit2D", body);
            Assert.Equal((6, 3), ((int)_motor.movingPlatformLayerMask, _motor.additionalRaycastsPerSide));
        }

        [Fact]
        public void ALadderZoneReachesTheMotorAndTintsWhileDebugging()
        {
            var zoneObject = Inactive("ladder");
            var sprite = zoneObject.AddComponent<SpriteRenderer>();
            var zone = zoneObject.AddComponent<LadderZone>();
            zone.zone = PlatformerMotor2D.LadderZone.Top;
            zone.debug = true;
            zone.triggerColor = Color.red;
            zoneObject.SetActive(true);
            Host.Step();
            var stranger = new GameObject("stranger").AddComponent<Collider2D>();

            zoneObject.SendMessage("OnTriggerEnter2D", stranger);
            // A collider that is not on the player leaves the motor's zone at Bottom.
            Assert.Equal(PlatformerMotor2D.LadderZone.Bottom, _motor.ladderZone);
            zoneObject.SendMessage("OnTriggerEnter2D", _motor.gameObject.AddComponent<Collider2D>());
            Assert.Equal(PlatformerMotor2D.LadderZone.Top, _motor.ladderZone);
            Assert.Equal(Color.red.g, sprite.color.g);
            zoneObject.SendMessage("OnTriggerExit2D", stranger);
            // Exiting with a collider that is not on the player still restores the white tint.
            Assert.Equal(Color.white.g, sprite.color.g);
        }

        [Fact]
        public void WithoutDebugTheZoneSpriteIsHidden()
        {
            var zoneObject = new GameObject("ladder");
            var sprite = zoneObject.AddComponent<SpriteRenderer>();
            zoneObject.AddComponent<LadderZone>();

            Host.Step();

            // With debug off, one frame is enough for the zone to disable its sprite.
            Assert.False(sprite.enabled);
        }
    }
}
