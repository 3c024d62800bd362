using UnityEngine;

namespace Tests
{
    /// <summary>Tests on the scenes as the start builds and joins them.</summary>
    public abstract class SceneTest : EngineTest
    {
        protected static void Boot()
        {
            Scenes.Register();
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            Scenes.Run(2);
        }

        /// <summary>From the main menu's Play into the customization scene.</summary>
        protected static void ToCustomization()
        {
            Boot();
            Host.Click(Scenes.Play);
            Scenes.Until("customization", () => Scenes.Loaded(1));
        }

        /// <summary>From the main menu into the game, until the level is loaded.</summary>
        protected static void Play(string name, params int[] traits)
        {
            ToCustomization();
            Scenes.Customize(name, traits);
            Scenes.Until("pre-game", () => Scenes.Loaded(2));
            Scenes.Run(60);
            Host.Click(Scenes.Proceed);
            Scenes.Until("the level", () => Scenes.Loaded(5));
        }

        protected static void Started() => Scenes.Until("the game start", () => Scenes.Started);

        protected static float X => Scenes.Player.transform.position.x;
    }
}
