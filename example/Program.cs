// The start: loads the main menu on the stand-in engine, with the host's part done by Scenes.cs, and plays as the
// user from the main menu through customization, pre-game and the game to the ranking, back by customization and out.
//   dotnet run --project example -- NAME GENDER SKIN SEXUALITY IMMIGRATION [lose] [--data DIR]
// NAME may be ""; each trait is 0 or 1 in the order of its enum; the data folder may also come from STRIVE_DATA.
using System;
using System.IO;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityScenes = UnityEngine.SceneManagement.SceneManager;

internal static class Program
{
    private static int Main(string[] args)
    {
        var words = args.ToList();
        int data = words.IndexOf("--data");
        string dataPath = data >= 0 ? words[data + 1] : Environment.GetEnvironmentVariable("STRIVE_DATA") ?? Path.Combine(Path.GetTempPath(), "the-strive");
        if (data >= 0) words.RemoveRange(data, 2);
        bool lose = words.Remove("lose");
        if (words.Count != 5 || words.Skip(1).Any(w => w != "0" && w != "1"))
        {
            Console.Error.WriteLine("usage: NAME GENDER SKIN SEXUALITY IMMIGRATION [lose] [--data DIR]   (traits 0 or 1; NAME may be \"\")");
            return 2;
        }
        int[] traits = words.Skip(1).Select(int.Parse).ToArray();
        Directory.CreateDirectory(dataPath);
        Host.PersistentDataPath = dataPath;
        Say($"data folder {dataPath}");

        Scenes.Register();
        UnityScenes.LoadScene(0);
        Run(2);

        Say($"main menu: music {Scenes.Playing()}");
        Scenes.Volume.HandleVolumeSliderChange(0.4f);
        Say($"main menu: volume slider at 0.4, {Master()}");
        Scenes.Volume.HandleMuteStatusChange(true);
        Say($"main menu: mute on, {Master()}");
        Scenes.Volume.HandleMuteStatusChange(false);
        Say($"main menu: mute off, {Master()}; Play");
        Host.Click(Scenes.Play);
        Say($"main menu: the click {(Scenes.Heard(Scenes.Click) ? "plays" : "is silent")}");
        Until("the customization scene", () => Loaded(1));
        Run(60);
        Say($"customization: music {Scenes.Playing()}");
        Scenes.Customize(words[0], traits);
        Until("the pre-game scene", () => Loaded(2));
        // The customization loops fade out one after the other before the character's theme takes over.
        Run(150);
        Say($"pre-game: music {Scenes.Playing()}");
        Say($"pre-game: preview shows {Scenes.PreviewLook.GetLabel()}; Proceed");
        Host.Click(Scenes.Proceed);
        Until("the game scene", () => Loaded(3) && Loaded(5));

        Until("the pre-game timer to run out", () => Scenes.Started);
        Say($"game: started on screen {Scenes.GamePlay.CurrentScreenIndex}, timer {Scenes.TimerText.text}");
        Say($"game: {Scenes.Handicaps()}, wind {(Host.GetField<GameObject>(Scenes.GamePlay, "windEffect").activeSelf ? "on" : "off")}");
        Run(100);
        Say($"game: music {Scenes.Playing()}");
        if (lose)
        {
            Until("the in-game timer to run out", () => Scenes.LoseButton.activeSelf, 400);
            Say($"game: lost at {Scenes.TimerText.text}; clicks Proceed");
            Host.Click(Scenes.LoseButton.GetComponent<Button>());
        }
        else
        {
            Host.SetAxis("Horizontal", 1);
            Until("the goal", () =>
            {
                // After the first touch of the spikes, jump them.
                float x = Scenes.Player.transform.position.x;
                if (Scenes.Respawned && x > 13.2f && x < 14.4f) Host.PressButton("Jump");
                else Host.ReleaseButton("Jump");
                return Scenes.WinPrompt.activeSelf;
            }, 60);
            Host.SetAxis("Horizontal", 0);
            Say($"game: won at {Scenes.TimerText.text}; presses a key");
            Host.PressKey(KeyCode.Space);
            Run(1);
            Host.ReleaseKey(KeyCode.Space);
        }

        Say($"game: music {Scenes.Playing()}");
        Until("the ranking", () => Loaded(4));
        Run(60);
        Say($"ranking: music {Scenes.Playing()}");
        foreach (Transform row in Scenes.Rows)
        {
            var name = row.GetChild(4).GetComponent<TextMeshProUGUI>().text;
            var time = row.GetChild(5).GetComponent<TextMeshProUGUI>().text;
            var tint = row.GetComponent<Image>().color;
            var sprites = string.Join(" ", Enumerable.Range(0, 4).Select(i => row.GetChild(i).GetComponent<Image>().sprite.name));
            Say($"ranking: {name,-10} {time}  {(tint.r == Scenes.Failed.r ? "failed" : "made it")}  [{sprites}]");
        }
        Until("the ranking to scroll to the newest run", () => Scenes.Scrolled);
        Say("ranking: Next");
        Host.Click(Scenes.Next);
        Until("the customization scene", () => Loaded(1));
        Run(60);
        Say($"customization: music {Scenes.Playing()}; Cancel");
        Host.SetAxis("Cancel", 1);
        Until("the main menu", () => Loaded(0));
        Host.SetAxis("Cancel", 0);
        // The customization loops fade out one after the other before the main menu theme comes back.
        Run(150);
        Say($"main menu: music {Scenes.Playing()}; Quit");
        Host.Click(Scenes.Quit);
        Say(Host.QuitRequested ? "quit" : "did not quit");
        foreach (var e in Host.Uncaught) Console.WriteLine(e);
        return Host.QuitRequested && Host.Uncaught.Count == 0 ? 0 : 1;
    }

    private static void Say(string line) => Scenes.Say(line);

    private static string Master()
    {
        var bus = RuntimeManager.GetBus("bus:/Master");
        bus.getVolume(out float volume);
        bus.getMute(out bool muted);
        return $"master bus volume {volume:0.##}{(muted ? ", muted" : "")}";
    }

    private static bool Loaded(int buildIndex) => Scenes.Loaded(buildIndex);

    private static void Run(int frames) => Scenes.Run(frames);

    private static void Until(string what, Func<bool> done, float seconds = 20) => Scenes.Until(what, done, seconds);
}
