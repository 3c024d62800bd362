/*
 * Plays whole levels through the scene fixture. Each test gives a player name and four trait
 * values, calls Started, and then advances frames with Scenes.Run or with Scenes.Until, which runs
 * until a condition holds. The helpers at the top read private state by field name through
 * reflection, such as the input movement flag or the shape held by the camera's confiner. The
 * tests follow a run through screen changes, spike respawns, win, time-out and Escape, and check
 * the saved ranking entries and which scene build index is loaded.
 */
using Cinemachine;
using PlayerController.Input;
using TheStrive.Camera;
using TheStrive.Helper;
using TheStrive.UI.MessageDisplay;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Game start, screen transitions, respawn, win, lose and save.</summary>
    public class GameTests : SceneTest
    {
        /// <summary>
        /// Reads the private input data object first and then its movement flag. The next helper
        /// reads the respawn options in the same two steps.
        /// </summary>
        private static bool MovementAllowed => Get<bool>(Get<object>(InputManager.Instance, "_inputData"), "IsMovementInputAllowed");
        private static bool RespawnLimited => Get<bool>(Get<object>(Scenes.GamePlay, "playerRespawnOptions"), "isRespawnLimited");
        private static TheStrive.Timer.Timer InGameTimer => Get<TheStrive.Timer.Timer>(Scenes.GamePlay, "inGameTimer");
        private static MessageDisplay Message(string name) => Get<MessageDisplay>(Scenes.GamePlay, name);
        private static string Confiner => CameraManager.Instance.GetComponent<CinemachineConfiner>().m_BoundingShape2D.name;
        private static Collider2D Body => Scenes.Player.GetComponent<Collider2D>();

        [Fact]
        public void TheTraitsSetTheHandicapsAndThePreGameTimerStartsTheGame()
        {
            // With all four traits at 1, the puzzle and obstacle handicaps, the wind and limited
            // respawn are all on. The player stays inactive until Started.
            Play("Ada", 1, 1, 1, 1);

            Assert.Equal("puzzle on, obstacles on", Scenes.Handicaps());
            Assert.True(Get<GameObject>(Scenes.GamePlay, "windEffect").activeSelf);
            Assert.True(RespawnLimited);
            Assert.False(Scenes.Player.activeSelf);
            bool fadedIn = false;
            CameraManager.Instance.fadeInComplete.AddListener(() => fadedIn = true);
            Started();
            Assert.False(Message("preGameMessage").gameObject.activeSelf);
            Assert.True(Scenes.Player.activeSelf);
            Scenes.Until("the fade-in", () => fadedIn, 1);
            Host.SetAxis("Horizontal", 1);
            Scenes.Run(25);
            // After 25 steps of holding right the player is past x 3, and the in-game timer, which
            // starts at 360, has dropped below 359.5.
            Assert.True(X > 3);
            Assert.True(InGameTimer.RemainingTime < 359.5f);
        }

        [Fact]
        public void WithoutTheTraitsTheHandicapsAreOff()
        {
            Play("Bo", 0, 0, 0, 0);

            Assert.Equal("puzzle off, obstacles off", Scenes.Handicaps());
            Assert.False(Get<GameObject>(Scenes.GamePlay, "windEffect").activeSelf);
            Assert.False(RespawnLimited);
        }

        [Fact]
        public void ATransitionTriggerSwapsTheScreenBothWays()
        {
            Play("Bo", 0, 0, 0, 0);
            Started();
            Host.SetAxis("Horizontal", 1);

            bool fadedOut = false;
            CameraManager.Instance.fadeOutComplete.AddListener(() => fadedOut = true);
            // Movement is cut as soon as the transition begins, while the confiner still holds
            // Screen0. It switches to Screen1 only once the next screen is current.
            Scenes.Until("the transition", () => !MovementAllowed);
            Assert.Equal("Screen0", Confiner);
            Scenes.Until("the fade-out", () => fadedOut, 1);
            Scenes.Until("the next screen", () => Scenes.GamePlay.CurrentScreenIndex == 1);
            Assert.Equal("Screen1", Confiner);
            Scenes.Until("movement", () => MovementAllowed);
            Assert.True(X > 10.5f);

            Host.SetAxis("Horizontal", -1);
            Scenes.Until("the screen back", () => Scenes.GamePlay.CurrentScreenIndex == 0);
            Scenes.Until("movement", () => MovementAllowed);
            Assert.Equal("Screen0", Confiner);
            Assert.True(X < 9.5f);
        }

        [Fact]
        public void TheSpikesRespawnAtTheirPointAndMovementWaitsForTheAnimation()
        {
            Play("Bo", 0, 0, 0, 0);
            Started();
            Host.SetAxis("Horizontal", 1);
            Scenes.Player.GetComponent<PlatformerMotor2D>().velocity = new Vector2(1, 0);

            Scenes.Until("the spikes", () => Scenes.Respawned);
            // The third argument is the precision in decimal places, so X must be 12 to three
            // places. The motor's velocity is zeroed as well.
            Assert.Equal(12f, X, 3);
            Assert.Equal(Vector2.zero, Scenes.Player.GetComponent<PlatformerMotor2D>().velocity);
            Assert.False(MovementAllowed);
            // Forty frames later movement is still blocked; it returns only after the respawn
            // animation.
            Scenes.Run(40);
            Assert.False(MovementAllowed);
            Scenes.Until("the respawn animation", () => MovementAllowed, 1);
        }

        [Fact]
        public void ALimitedRespawnUsesTheLevelsMainPoint()
        {
            // Only the third trait is set, and that gives limited respawn, so the spikes send the
            // player to the level's main point at x 0 and back to screen 0.
            Play("Cy", 0, 0, 1, 0);
            Started();
            Host.SetAxis("Horizontal", 1);

            Scenes.Until("the spikes", () => Scenes.Respawned);

            Assert.Equal(0f, X, 3);
            Scenes.Until("the main point's screen", () => Scenes.GamePlay.CurrentScreenIndex == 0, 1);
        }

        [Fact]
        public void TheWinTriggerStopsTheTimerSavesOnceAndShowsTheMessageAfterTheAnimation()
        {
            Play("Ada", 0, 0, 0, 0);
            Started();
            Scenes.Run(50);

            // Sends the trigger message straight to the goal with the player's collider, instead
            // of walking there.
            Scenes.Goal.SendMessage("OnTriggerEnter2D", Body);
            float left = InGameTimer.RemainingTime;
            Scenes.Run(10);
            // Ten frames after the win the timer has not moved, so winning stops it.
            Assert.Equal(left, InGameTimer.RemainingTime);
            Assert.False(Message("winMessage").IsDisplaying);
            Scenes.Until("the win message", () => Message("winMessage").IsDisplaying, 2);
            // Triggering win and lose again and pressing Escape afterwards must still leave
            // exactly one saved run, with scene 3 still loaded.
            Scenes.GamePlay.TriggerWin();
            Scenes.GamePlay.TriggerLose();
            Host.PressKey(KeyCode.Escape);
            Scenes.Run(2);
            Host.ReleaseKey(KeyCode.Escape);

            var runs = RankingDataManager.ReadAllEntries();
            Assert.Single(runs);
            Assert.Equal("Ada", runs[0]._playerName);
            // A precision of 1 compares to one decimal place, so the saved duration reads 1.0.
            Assert.Equal(1f, runs[0]._runDuration, 1);
            Assert.True(Scenes.Loaded(3));
            Scenes.Until("the prompt", () => Scenes.WinPrompt.activeSelf);
            Scenes.Run(5);
            Assert.True(Message("winMessage").IsDisplaying);
            // Space on the win prompt moves on to scene 4, the ranking.
            Host.PressKey(KeyCode.Space);
            Scenes.Until("the ranking", () => Scenes.Loaded(4));
        }

        [Fact]
        public void RunningOutOfTimeLosesAndSavesTheFullTime()
        {
            Play("Bo", 0, 0, 0, 0);
            Started();

            // The limit of 362 leaves room past the timer's 360. The saved run then records the
            // full 360.
            Scenes.Until("the lose message", () => Message("loseMessage").IsDisplaying, 362);

            Assert.Equal(360f, RankingDataManager.ReadAllEntries()[0]._runDuration);
            Scenes.Until("the proceed button", () => Scenes.LoseButton.activeSelf);
            // Host.Click plays a pointer click on the proceed button, which leads to scene 4.
            Host.Click(Scenes.LoseButton.GetComponent<UnityEngine.UI.Button>());
            Scenes.Until("the ranking", () => Scenes.Loaded(4));
        }

        [Fact]
        public void EscapeReturnsToTheMainMenu()
        {
            Play("Bo", 0, 0, 0, 0);
            Started();
            Scenes.Run(60);

            // During play, unlike after the win, Escape leads to scene 0, the main menu.
            Host.PressKey(KeyCode.Escape);

            Scenes.Until("the main menu", () => Scenes.Loaded(0));
        }
    }
}
