/*
 * Builds one inactive character with a motor, the event relay and an animation feeder that drives
 * a child animator, then activates it and records every relay event as text. Each Step clears that
 * record, applies one change to the motor and runs a single frame, so a test reads exactly the
 * events that frame raised. The tests cover which motor changes become events, what the feeder
 * writes to the animator and its facing, and the wind's on-off cycle pushing the motor through
 * PlayerControllerManager.
 */
using System.Collections.Generic;
using PC2D;
using PlayerController.Input;
using TheStrive.Character;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The wind effect, the character's relays.</summary>
    public class CharacterTests : EngineTest
    {
        private readonly PlatformerMotor2D _motor;
        private readonly CharacterEventRelay _relay;
        private readonly Animator _animator;
        private readonly List<string> _events = new List<string>();

        public CharacterTests()
        {
            var character = Inactive("character");
            _motor = character.AddComponent<PlatformerMotor2D>();
            _relay = character.AddComponent<CharacterEventRelay>();
            _animator = new GameObject("sprite").AddComponent<Animator>();
            _animator.transform.SetParent(character.transform);
            // A scale x of 2 lets the facing checks tell a flip (-2) from a reset (2), while the
            // magnitude stays the same.
            _animator.transform.localScale = new Vector3(2, 2, 1);
            character.AddComponent<CharacterAnimationParameterFeeder>().characterAnimator = _animator;
            character.SetActive(true);
            _relay.BecameGrounded.AddListener(() => _events.Add("grounded"));
            _relay.BecameAirborne.AddListener(() => _events.Add("airborne"));
            _relay.Turned.AddListener(d => _events.Add("turned " + d));
            _relay.XMovementChanged.AddListener(x => _events.Add("x " + x));
            _relay.YVelocityChanged.AddListener(y => _events.Add("y " + y));
            _relay.ClingStart.AddListener(() => _events.Add("cling"));
            _relay.ClingEnd.AddListener(() => _events.Add("cling end"));
            _relay.LadderClimbStart.AddListener(() => _events.Add("climb"));
            _relay.LadderClimbEnd.AddListener(() => _events.Add("climb end"));
            _relay.Jumped.AddListener(() => _events.Add("jumped"));
            _relay.Landed.AddListener((fallen, fast) => _events.Add($"landed {fallen} {fast}"));
            _relay.SlippingStart.AddListener(() => _events.Add("slipping"));
            _relay.CornerJumped.AddListener(() => _events.Add("corner jump"));
        }

        /// <summary>
        /// Returns a copy, because the shared list is cleared at the start of the next Step.
        /// </summary>
        private List<string> Step(System.Action change)
        {
            _events.Clear();
            change();
            Host.Step();
            return new List<string>(_events);
        }

        [Fact]
        public void MotorChangesBecomeEventsOncePerChange()
        {
            Assert.Equal(new[] { "grounded" }, Step(() => _motor.grounded = true));
            Assert.Empty(Step(() => { }));
            // Moving left raises turned -1 as well as the new x value.
            Assert.Equal(new[] { "turned -1", "x -0.5" }, Step(() => _motor.normalizedXMovement = -0.5f));
            // -0.53 is only 0.03 from the last reported -0.5 and raises nothing. -0.56 is 0.06
            // from it and is reported, so small changes are measured against the last value sent,
            // not the last frame's.
            Assert.Empty(Step(() => _motor.normalizedXMovement = -0.53f));
            Assert.Equal(new[] { "x -0.56" }, Step(() => _motor.normalizedXMovement = -0.56f));
            Assert.Equal(new[] { "airborne", "y 3" }, Step(() => { _motor.grounded = false; _motor.velocity = new Vector2(0, 3); }));
            // The same holds for y: 3.04 is 0.04 from the reported 3 and stays silent, while 3.08
            // on the next step is reported.
            Assert.Equal(new[] { "cling" }, Step(() => { _motor.onCorner = true; _motor.velocity = new Vector2(0, 3.04f); }));
            Assert.Equal(new[] { "y 3.08", "cling end", "climb" }, Step(() => { _motor.onCorner = false; _motor.onLadder = true; _motor.velocity = new Vector2(0, 3.08f); }));
            // Leaving the ladder reports x as 0 in that frame, and the motor's unchanged -0.56
            // comes out only one frame later.
            Assert.Equal(new[] { "climb end", "x 0" }, Step(() => _motor.onLadder = false));
            Assert.Equal(new[] { "x -0.56" }, Step(() => { }));
            // Calls made on the motor within one frame come out in the same order. The landing
            // event carries amountFallen and amountFastFallen.
            Assert.Equal(new[] { "jumped", "landed 2 1", "slipping", "corner jump" }, Step(() =>
            {
                _motor.amountFallen = 2;
                _motor.amountFastFallen = 1;
                _motor.Jump();
                _motor.onLanded();
                _motor.onSlipping();
                _motor.onCornerJump();
            }));
        }

        [Fact]
        public void TheFeederSetsTheAnimatorAndKeepsTheFacingWhileClimbing()
        {
            // HorizontalSpeed gets the size of the x movement (0.5 for -0.5) and VerticalMovement
            // gets the raw y velocity. Moving left flips scale x from 2 to -2.
            Step(() => { _motor.grounded = true; _motor.normalizedXMovement = -0.5f; _motor.velocity = new Vector2(0, -1); });
            Assert.True(_animator.GetBool("Grounded"));
            Assert.Equal(0.5f, _animator.GetFloat("HorizontalSpeed"));
            Assert.Equal(-1f, _animator.GetFloat("VerticalMovement"));
            Assert.Equal(-2f, _animator.transform.localScale.x);

            // On the ladder the sprite faces right again (scale x 2) and ignores x movement in
            // either direction. Once it leaves the ladder, the -0.5 movement flips it back to -2.
            Step(() => _motor.onLadder = true);
            Assert.True(_animator.GetBool("Climb"));
            Assert.Equal(2f, _animator.transform.localScale.x);
            Step(() => _motor.normalizedXMovement = 0.5f);
            Step(() => _motor.normalizedXMovement = -0.5f);
            Assert.Equal(2f, _animator.transform.localScale.x);
            Step(() => _motor.onLadder = false);
            Assert.Equal(-2f, _animator.transform.localScale.x);

            // These calls reach the animator directly, with no frame step.
            _relay.TriggerWin();
            _relay.SetWindStrength(0.7f);
            Assert.Equal(new[] { "Winning" }, _animator.told);
            Assert.Equal(0.7f, _animator.GetFloat("WindStrength"));
        }

        [Fact]
        public void WindPhasesAlternateAndTheStrengthTweensUpAndDown()
        {
            new GameObject("input").AddComponent<InputManager>();
            var manager = _motor.gameObject.AddComponent<PlayerControllerManager>();
            // The path is dotted, so the value goes into a field of the nested windSettings.
            Set(manager, "windSettings.windAcceleration", 10f);
            Set(manager, "windSettings.maxWindSpeedApplied", 2f);
            var wind = Inactive("wind").AddComponent<WindEffect>();
            Set(wind, "windEffectDuration", 0.5f);
            // Equal minimum and maximum make the gap between winds a fixed 0.3 s, so the timeline
            // is predictable. There is no wind by 0.28 s; it has started by 0.5 s, after the 0.3 s
            // gap, and reaches full strength 0.2 s after starting.
            Set(wind, "minTimeBetweenWinds", 0.3f);
            Set(wind, "maxTimeBetweenWinds", 0.3f);
            Set(wind, "timeToFullStrength", 0.2f);
            Set(wind, "timeToFullStop", 0.2f);
            var phases = new List<string>();
            wind.windStarted.AddListener(() => phases.Add("started"));
            wind.windStopped.AddListener(() => phases.Add("stopped"));
            wind.gameObject.SetActive(true);

            Host.StepSeconds(0.28f);
            Assert.Empty(phases);
            Host.StepSeconds(0.22f);
            Assert.Equal(new[] { "started" }, phases);
            Assert.Equal(1f, _relay.GetWindStrength());
            // Negative x means the wind pushes the motor to the left.
            Assert.True(_motor.velocity.x < 0);
            // By 0.84 s the 0.5 s wind that began at 0.3 s has ended. Strength then takes
            // timeToFullStop, 0.2 s, to reach 0 by 1.04 s.
            Host.StepSeconds(0.34f);
            Assert.Equal(new[] { "started", "stopped" }, phases);
            Assert.Equal(8f, _motor.groundSpeed);
            Host.StepSeconds(0.2f);
            Assert.Equal(0f, _relay.GetWindStrength());
            // Another 0.3 s gap puts the second start within 1.34 s.
            Host.StepSeconds(0.3f);
            Assert.Equal(new[] { "started", "stopped", "started" }, phases);
        }
    }
}
