/*
 * Builds timers on inactive objects so their fields are set before the components wake, then steps
 * the engine to check counting down, stopping, resuming, the single time-up event and a restart,
 * as well as the logger's messages and the display format.
 */
using TheStrive.Timer;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The timer, its display and its logger.</summary>
    public class TimerTests : EngineTest
    {
        private static Timer NewTimer(float duration)
        {
            var go = Inactive("timer");
            var timer = go.AddComponent<Timer>();
            Set(timer, "timerDuration", duration);
            go.AddComponent<TimerLogger>();
            go.SetActive(true);
            return timer;
        }

        [Fact]
        public void ItCountsDownStopsResumesAndIsUpOnceAtZero()
        {
            var timer = NewTimer(1);
            int up = 0;
            timer.timeIsUp.AddListener(() => up++);

            timer.StartTimer();
            // 25 steps take the 1 s timer to 0.5, so each step is 0.02 s, and while the timer is
            // stopped 10 more steps change nothing.
            Host.Step(25);
            Assert.Equal(0.5f, timer.RemainingTime, 3);
            timer.StopTimer();
            Host.Step(10);
            Assert.Equal(0.5f, timer.RemainingTime, 3);
            timer.StartTimer();
            // Resuming continues from 0.5 rather than restarting. The 30 steps exceed the 25
            // needed, so the time clamps at 0 and timeIsUp fires once.
            Host.Step(30);

            Assert.Equal(0f, timer.RemainingTime);
            Assert.Equal(1, up);
            // Starting again after the end resets the timer to the full 1 s.
            timer.StartTimer();
            Assert.Equal(1f, timer.RemainingTime);
        }

        [Fact]
        public void TheLoggerLogsEachEvent()
        {
            // A 0.02 s timer runs out within one step, so the started, updated, stopped and
            // time-up messages are all logged.
            var timer = NewTimer(0.02f);

            timer.StartTimer();
            Host.Step(1);

            Assert.True(Logged("timer: timer started, 0.02 seconds remaining"));
            Assert.True(Logged("timer: timer updated, 0 seconds remaining"));
            Assert.True(Logged("timer: timer stopped, 0 seconds remaining"));
            Assert.True(Logged("timer: timer is up"));
        }

        [Fact]
        public void TheDisplayShowsMinutesSecondsHundredthsThenTheCompleteText()
        {
            var go = Inactive("display");
            var text = go.AddComponent<TextMeshProUGUI>();
            var display = go.AddComponent<TimerDisplay>();
            Set(display, "textElement", text);
            Set(display, "textOnComplete", "done");
            go.SetActive(true);

            display.UpdateTimeDisplay(75.25f);
            // 75.25 s is 1 min, 15 s and 25 hundredths.
            Assert.Equal("01:15:25", text.text);
            display.ShowCompleteText();
            Assert.Equal("done", text.text);
        }
    }
}
