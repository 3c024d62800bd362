/*
 * Tests for the menu scene flow through SceneTest's Scenes helper: main menu (0), customization
 * (1), pre-game (2) and the game (3). Clicks and axes go through the host, and Scenes.Until runs
 * frames until a scene index is loaded. The picks made in customization are stored, read back with
 * ResourceManager.LoadCharacterDetails and shown again in pre-game.
 */
using System.IO;
using System.Linq;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TheStrive.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Main menu, customization, pre-game.</summary>
    public class MenuTests : SceneTest
    {
        [Fact]
        public void PlayLoadsCustomizationCancelComesBackAndQuitQuits()
        {
            ToCustomization();

            // Cancel is held until the main menu has loaded and released afterwards, so it does
            // not stay held into later frames.
            Host.SetAxis("Cancel", 1);
            Scenes.Until("the main menu", () => Scenes.Loaded(0));
            Host.SetAxis("Cancel", 0);
            Host.Click(Scenes.Quit);

            Assert.True(Host.QuitRequested);
        }

        [Fact]
        public void AFailedMainMenuLoadIsLoggedNotThrown()
        {
            // This loader is created with no scene setup around it, so its load fails and the
            // failure must end up in the log.
            var loader = new GameObject("loader").AddComponent<MainMenuLoader>();

            loader.TryLoadMainMenu();

            Assert.True(Logged("Could not load main menu"));
        }

        [Fact]
        public void TheFourPicksEnableStartAndStartStoresTheCharacter()
        {
            ToCustomization();
            var female = Scenes.Pickers[0].transform.GetChild(1).GetComponent<Button>();
            Host.Click(Scenes.Pickers[0].transform.GetChild(0).GetComponent<Button>());
            Host.Click(female);
            Host.Click(Scenes.Pickers[1].transform.GetChild(1).GetComponent<Button>());
            Host.Click(Scenes.Pickers[2].transform.GetChild(0).GetComponent<Button>());
            // Three of the four pickers have a choice, which is not enough: Start stays disabled,
            // and clicking it leaves scene 1 loaded.
            Assert.False(Scenes.Start.interactable);
            Host.Click(Scenes.Start);
            Scenes.Run(2);
            Assert.True(Scenes.Loaded(1));

            Host.Click(Scenes.Pickers[3].transform.GetChild(1).GetComponent<Button>());
            Assert.True(Scenes.Start.interactable);
            Assert.Equal("look13", Scenes.PreviewLook.GetLabel());
            // The male button's animator receives deselect, select and deselect, and the female
            // one receives deselect and select. Both therefore start deselected, and picking one
            // deselects the other.
            Assert.Equal(new[] { "maledeselect", "maleselect", "maledeselect", "femaledeselect", "femaleselect" },
                Scenes.Pickers[0].transform.GetChild(0).GetComponent<Animator>().told.Concat(female.animator.told).ToArray());
            Scenes.NameField.text = "Ada";
            Host.Click(Scenes.Start);
            Scenes.Until("pre-game", () => Scenes.Loaded(2));

            var details = ResourceManager.LoadCharacterDetails();
            Assert.Equal("Ada", details.Name);
            Assert.Equal(EGender.Female, details.Gender);
            // The stored details come from the name field and from the picks made above.
            Assert.Equal(EImmigrationBackground.Immigrant, details.ImmigrationBackground);
        }

        [Fact]
        public void ABlankNameTakesOneFromNames()
        {
            ToCustomization();

            // A name of only whitespace counts as blank and is replaced by one of the lines in
            // Resources/Names.txt.
            Scenes.Customize("  ", new[] { 0, 0, 0, 0 });
            Scenes.Run(1);

            var names = File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Resources", "Names.txt"));
            Assert.Contains(ResourceManager.LoadCharacterDetails().Name, names);
        }

        [Fact]
        public void PreGameShowsTheStoredCharacterAndProceedLoadsTheGame()
        {
            ToCustomization();
            Scenes.Customize("Bo", new[] { 1, 0, 1, 0 });
            Scenes.Until("pre-game", () => Scenes.Loaded(2));
            Scenes.Run(1);

            // Pre-game shows the look derived from the stored picks.
            Assert.Equal("look10", Scenes.PreviewLook.GetLabel());
            Host.Click(Scenes.Proceed);
            Scenes.Until("the game", () => Scenes.Loaded(3));
        }
    }
}
