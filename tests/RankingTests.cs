/*
 * Seeds the ranking file with three runs, boots into the ranking scene and checks that it lists
 * one row per run ordered by duration, each with name, time, colour and trait icons. It then waits
 * for the automatic scroll to the newest run and follows the Next button back to customization.
 */
using System;
using System.Linq;
using TheStrive.DataClasses;
using TheStrive.DataClasses.TraitSystem;
using TheStrive.Helper;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>The ranking screen.</summary>
    public class RankingTests : SceneTest
    {
        [Fact]
        public void OneRowPerRunFastestFirstThenItScrollsToTheNewestAndMovesOn()
        {
            var black = new Traits { skinColor = ESkinColor.Black };
            var queer = new Traits { gender = EGender.Female, sexuality = ESexuality.LGBTQ };
            // New is the newest run but also the slowest, so it lands in the last row while still
            // being the row the scroll has to reach.
            RankingDataManager.SaveAllEntries(new[]
            {
                new RunDetails("Old", 75.456f, black, new DateTime(2026, 1, 1)),
                new RunDetails("New", 400f, queer, new DateTime(2026, 3, 1)),
                new RunDetails("Mid", 30.5f, new Traits(), new DateTime(2026, 2, 1)),
            }.ToList());
            Boot();
            TheStrive.SceneManagement.SceneManager.Instance.LoadScene(4);
            Scenes.Until("the ranking", () => Scenes.Loaded(4));
            Scenes.Run(1);

            var rows = Enumerable.Range(0, Scenes.Rows.childCount).Select(i => Scenes.Rows.GetChild(i)).ToArray();
            string Text(Transform row, int child) => row.GetChild(child).GetComponent<TextMeshProUGUI>().text;
            Assert.Equal(new[] { "Mid", "Old", "New" }, rows.Select(r => Text(r, 4)));
            // Times read minutes:seconds:hundredths, so 75.456 s is 1 min, 15 s and 45 hundredths,
            // giving 01:15:45, and 400 s gives 06:40:00.
            Assert.Equal(new[] { "00:30:50", "01:15:45", "06:40:00" }, rows.Select(r => Text(r, 5)));
            Assert.Equal(new[] { Scenes.Succeeded.r, Scenes.Succeeded.r, Scenes.Failed.r }, rows.Select(r => r.GetComponent<Image>().color.r));
            Assert.Equal(new[] { "Female", "White", "LGBTQ", "None" }, Enumerable.Range(0, 4).Select(i => rows[2].GetChild(i).GetComponent<Image>().sprite.name));
            Assert.Equal(175f, Scenes.Rows.GetComponent<RectTransform>().rect.height);

            var scroll = Scenes.Ranking.GetComponent<ScrollRect>();
            Assert.Equal(0f, scroll.scrollSensitivity);
            Scenes.Until("the scroll", () => Scenes.Scrolled, 3);
            Assert.Equal(20f, scroll.scrollSensitivity);
            // The newest run sits in row index 2 of 3, and aiming at its centre gives 1 - 2.5/3 ≈
            // 0.167, checked to three decimals.
            Assert.Equal(1 - (2 + 0.5f) / 3, scroll.verticalNormalizedPosition, 3);
            Host.Click(Scenes.Next);
            Scenes.Until("customization", () => Scenes.Loaded(1));
        }
    }
}
