/*
 * Tests for the TextPrinter and for message objects built by Scenes.Message. The printer test
 * samples the text box once per frame and keeps only its distinct values. This shows each line's
 * delay, the letter-by-letter typing and the clearing between lines. The message test checks three
 * ways to end a message and confirms that each showing completes only once.
 */
using System.Collections.Generic;
using TheStrive.UI.MessageDisplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Messages and the text printer.</summary>
    public class MessageTests : SceneTest
    {
        [Fact]
        public void ThePrinterWaitsEachLinesDelayThenTypesLetterByLetter()
        {
            var box = Inactive("box").AddComponent<TextMeshProUGUI>();
            var printer = box.gameObject.AddComponent<TextPrinter>();
            // The first line waits 0.1 s before typing and the second waits 0, with 0.05 s per
            // letter.
            Set(printer, "lines", Scenes.Lines(("Hi", 0.1f), ("Yo", 0)));
            Set(printer, "timePerLetter", 0.05f);
            Set(printer, "textBox", box);
            box.gameObject.SetActive(true);
            var seen = new List<string>();
            int completed = 0;
            printer.complete.AddListener(() => completed++);

            printer.StartPrinting();
            for (int frame = 0; frame < 30; frame++)
            {
                Scenes.Run(1);
                // A value is recorded only when the text changes, so the list holds one entry per
                // visible change.
                if (seen.Count == 0 || seen[^1] != box.text) seen.Add(box.text);
                // By frame 4 the first line's 0.1 s delay has not passed, so nothing is typed yet.
                if (frame == 4) Assert.Equal("", box.text);
            }

            // The box is cleared before each new line is typed, and complete fires once, after the
            // last line.
            Assert.Equal(new[] { "", "H", "Hi", "", "Y", "Yo" }, seen);
            Assert.Equal(1, completed);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void AMessageEndsByItsButtonAnyKeyOrAtOnceAndCompletesOnce(int end)
        {
            // end selects how the message ends: 0 by the lose button, 1 by any key press, 2 on its
            // own right after showing.
            var message = Scenes.Message("message", "Hi", end, false);
            int completed = 0;
            message.completed.AddListener(() => completed++);

            // A key still held from before the message does not end it; a new press does.
            Host.PressKey(KeyCode.Space);
            Host.Step();
            message.ShowMessage();
            Scenes.Run(20);
            if (end != 2)
            {
                Assert.Equal(0, completed);
                Assert.True(message.IsDisplaying);
                Host.ReleaseKey(KeyCode.Space);
                if (end == 0) Host.Click(Scenes.LoseButton.GetComponent<Button>());
                else Host.PressKey(KeyCode.Space);
                Host.Step(3);
            }

            Assert.Equal(1, completed);
            // When the message ends by the button or by a key, its object is hidden. When it ends
            // on its own, the object stays active.
            Assert.Equal(end != 2, !message.gameObject.activeSelf);
            // The prompt is told to hide; its clip's end never reaches it, since the message hid it first.
            if (end == 1) Assert.Equal(new[] { "Hide" }, Scenes.WinPrompt.GetComponent<Animator>().told);
            if (end != 0) return;
            // Shown again, the button still raises pressed once a click.
            int pressed = 0;
            Scenes.LoseButton.GetComponent<ProceedButton>().pressed.AddListener(() => pressed++);
            message.ShowMessage();
            Scenes.Run(20);
            Host.Click(Scenes.LoseButton.GetComponent<Button>());
            // The second click raises pressed once and takes completed from 1 to 2, one completion
            // per showing.
            Assert.Equal((1, 2), (pressed, completed));
        }
    }
}
