// The start: does the host's part for the game's scripts on the stand-in engine and plays as the user.
// It lists the scenes by build index, builds each one's objects in code with the game's components and their
// inspector fields (the scene files' part), loads the main menu, steps the frames, delivers animation events and
// trigger contacts (the clips' and physics' part) and walks from the main menu to the ranking and out.
//   dotnet run --project example -- NAME GENDER SKIN SEXUALITY IMMIGRATION [lose] [--data DIR]
// NAME may be ""; each trait is 0 or 1 in the order of its enum; the data folder may also come from STRIVE_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using PC2D;
using PlayerController.Input;
using TheStrive;
using TheStrive.Camera;
using TheStrive.Character;
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using TheStrive.Environment;
using TheStrive.Level;
using TheStrive.Timer;
using TheStrive.UI;
using TheStrive.UI.Customization;
using TheStrive.UI.MainMenu;
using TheStrive.UI.MessageDisplay;
using TheStrive.UI.PreGame;
using TheStrive.UI.Ranking;
using TMPro;
using UnityEngine;
using UnityEngine.Experimental.U2D.Animation;
using UnityEngine.UI;
using Object = UnityEngine.Object;
using GameScenes = TheStrive.SceneManagement.SceneManager;
using UnityScenes = UnityEngine.SceneManagement.SceneManager;

internal static class Program
{
    private static readonly Color Failed = new Color(0.8f, 0.2f, 0.2f), Succeeded = new Color(0.2f, 0.8f, 0.2f);
    private static readonly string[][] TraitNames =
    {
        new[] { "Male", "Female" }, new[] { "White", "Black" }, new[] { "NonLGBTQ", "LGBTQ" }, new[] { "None", "Immigrant" },
    };

    // What the scenes built, for the user to click and read.
    private static Button _play, _quit, _start, _proceed, _next;
    private static TMP_InputField _nameField;
    private static ItemPicker[] _pickers;
    private static SpriteResolver _preview;
    private static GamePlayManager _game;
    private static GameObject _player, _winPrompt, _loseButton;
    private static TextMeshProUGUI _timerText;
    private static RankingMenuController _ranking;
    private static Transform _rows;
    private static bool _started, _scrolled, _respawned;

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

        Host.AddScene(0, "MainMenu", MainMenu);
        Host.AddScene(1, "Customization", Customization);
        Host.AddScene(2, "PreGame", PreGame);
        Host.AddScene(3, "Game", Game);
        Host.AddScene(4, "PostGame", PostGame);
        Host.AddScene(5, "Level", Level);
        UnityScenes.LoadScene(0);
        Run(2);

        Say("main menu: Play");
        Host.Click(_play);
        Until("the customization scene", () => Loaded(1));
        // The picker buttons stand in the order of the trait enums; the pickers in gender, skin, sexuality, immigration.
        for (int i = 0; i < 4; i++)
        {
            Say($"customization: picks {TraitNames[i][traits[i]]}");
            Host.Click(_pickers[i].transform.GetChild(traits[i]).GetComponent<Button>());
            Run(1);
        }
        Say($"customization: preview shows {_preview.GetLabel()}; start button {(_start.interactable ? "on" : "off")}");
        _nameField.text = words[0];
        Say($"customization: name \"{words[0]}\", Start");
        Host.Click(_start);
        Until("the pre-game scene", () => Loaded(2));
        Run(1);
        Say($"pre-game: preview shows {_preview.GetLabel()}; Proceed");
        Host.Click(_proceed);
        Until("the game scene", () => Loaded(3) && Loaded(5));

        Until("the pre-game timer to run out", () => _started);
        Say($"game: started on screen {_game.CurrentScreenIndex}, timer {_timerText.text}");
        if (lose)
        {
            Until("the in-game timer to run out", () => _loseButton.activeSelf, 400);
            Say($"game: lost at {_timerText.text}; clicks Proceed");
            Host.Click(_loseButton.GetComponent<Button>());
        }
        else
        {
            Host.SetAxis("Horizontal", 1);
            Until("the goal", () =>
            {
                // After the first touch of the spikes, jump them.
                float x = _player.transform.position.x;
                if (_respawned && x > 13.2f && x < 14.4f) Host.PressButton("Jump");
                else Host.ReleaseButton("Jump");
                return _winPrompt.activeSelf;
            }, 60);
            Host.SetAxis("Horizontal", 0);
            Say($"game: won at {_timerText.text}; presses a key");
            Host.PressKey(KeyCode.Space);
            Run(1);
            Host.ReleaseKey(KeyCode.Space);
        }

        Until("the ranking", () => Loaded(4));
        Run(1);
        foreach (Transform row in _rows)
        {
            var name = row.GetChild(4).GetComponent<TextMeshProUGUI>().text;
            var time = row.GetChild(5).GetComponent<TextMeshProUGUI>().text;
            var tint = row.GetComponent<Image>().color;
            var sprites = string.Join(" ", Enumerable.Range(0, 4).Select(i => row.GetChild(i).GetComponent<Image>().sprite.name));
            Say($"ranking: {name,-10} {time}  {(tint.r == Failed.r ? "failed" : "made it")}  [{sprites}]");
        }
        Until("the ranking to scroll to the newest run", () => _scrolled);
        Say("ranking: Next");
        Host.Click(_next);
        Until("the main menu", () => Loaded(0));
        Say("main menu: Quit");
        Host.Click(_quit);
        Say(Host.QuitRequested ? "quit" : "did not quit");
        foreach (var e in Host.Uncaught) Console.WriteLine(e);
        return Host.QuitRequested && Host.Uncaught.Count == 0 ? 0 : 1;
    }

    #region Walking

    private static void Say(string line) => Console.WriteLine("> " + line);

    private static bool Loaded(int buildIndex) => UnityScenes.GetSceneByBuildIndex(buildIndex).isLoaded;

    private static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Host.Step();
            Clips.Tick();
            Physics.Tick();
        }
    }

    private static void Until(string what, Func<bool> done, float seconds = 20)
    {
        for (int frame = 0; !done(); frame++)
        {
            if (frame * Time.deltaTime > seconds) throw new TimeoutException("gave up waiting for " + what);
            Run(1);
        }
    }

    #endregion

    #region Scenes

    private static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    private static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component =>
        Make(name, parent, x, y).AddComponent<T>();

    private static Button ButtonFor(string name, UnityEngine.Events.UnityAction onClick)
    {
        var button = Make<Button>(name);
        button.onClick.AddListener(onClick);
        return button;
    }

    private static void MainMenu()
    {
        Make<GameScenes>("SceneManager");
        var menu = Make<MainMenuController>("MainMenu");
        Host.SetField(menu, "playSceneBuildIndex", 1);
        _play = ButtonFor("Play", menu.ContinueToPlayScene);
        _quit = ButtonFor("Quit", menu.QuitGame);
    }

    /// <summary>A character: its look (sprite switcher, animator) and, for the game, its controller and motor.</summary>
    private static GameObject Character(string name, bool playable)
    {
        var root = Make(name);
        var sprite = Make("Sprite", root.transform);
        var animator = sprite.AddComponent<Animator>();
        _preview = sprite.AddComponent<SpriteResolver>();
        _preview.SetCategoryAndLabel("body", "look00");
        var switcher = root.AddComponent<CharacterSpriteSwitcher>();
        Host.SetField(switcher, "spriteResolvers", new[] { _preview });
        Host.SetField(switcher, "labels", Enumerable.Range(0, 16).Select(i => $"look{i:00}").ToArray());
        if (!playable) return root;

        root.AddComponent<Collider2D>();
        var manager = root.AddComponent<PlayerControllerManager>();
        Host.SetField(manager, "windSettings.groundMovementSpeedAgainstWind", 6f);
        Host.SetField(manager, "windSettings.groundMovementSpeedWithWind", 10f);
        Host.SetField(manager, "windSettings.windAcceleration", 10f);
        Host.SetField(manager, "windSettings.maxWindSpeedApplied", 2f);
        root.AddComponent<CharacterEventRelay>().Respawned.AddListener(() => _respawned = true);
        root.AddComponent<CharacterAnimationParameterFeeder>().characterAnimator = animator;
        sprite.AddComponent<CharacterAnimationCallbackRelay>();
        Clips.Watch(animator, ("Respawn", 1f, "InvokeRespawnAnimationComplete"), ("Winning", 1f, "InvokeWinAnimationComplete"),
            ("Losing", 1f, "InvokeLoseAnimationComplete"));
        Physics.Player(root);
        return root;
    }

    private static CharacterPreviewUpdater Preview()
    {
        var updater = Make<CharacterPreviewUpdater>("PreviewUpdater");
        Host.SetField(updater, "playerCharacter", Character("Preview", false).transform);
        return updater;
    }

    private static void Customization()
    {
        var updater = Preview();
        _pickers = TraitNames.Select(options =>
        {
            var picker = Make<ItemPicker>(options[0] + "Picker");
            Host.SetField(picker, "initialIndex", -1);
            Host.SetField(picker, "itemAnimationPrefixes", options.Select(o => o.ToLowerInvariant()).ToArray());
            foreach (var option in options) Make<Button>(option, picker.transform).gameObject.AddComponent<Animator>();
            return picker;
        }).ToArray();
        _nameField = Make<TMP_InputField>("Name");
        _start = Make<Button>("Start");
        var manager = Make<CharacterCustomizationManager>("Customization");
        Host.SetField(manager, "nextSceneBuildIndex", 2);
        Host.SetField(manager, "nameInputField", _nameField);
        Host.SetField(manager, "genderPicker", _pickers[0]);
        Host.SetField(manager, "skinColorPicker", _pickers[1]);
        Host.SetField(manager, "sexualityPicker", _pickers[2]);
        Host.SetField(manager, "immigrationBackgroundPicker", _pickers[3]);
        Host.SetField(manager, "startButton", _start);
        manager.traitsUpdated.AddListener(updater.UpdateCharacterPreview);
        Host.SetField(Make<MainMenuLoader>("Back"), "listenToButtonPress", true);
    }

    private static void PreGame()
    {
        var menu = Make<PreGameMenuController>("PreGame");
        Host.SetField(menu, "previewUpdater", Preview());
        Host.SetField(menu, "gameSceneBuildIndex", 3);
        _proceed = ButtonFor("Proceed", menu.ProceedToGameScene);
    }

    /// <summary>A message printed letter by letter; it ends automatically (2), by any key (1) or by its button (0).</summary>
    private static MessageDisplay Message(string name, string text, int end, bool showOnEnable)
    {
        var display = Make<MessageDisplay>(name);
        var box = Make<TextMeshProUGUI>("Text", display.transform);
        var printer = box.gameObject.AddComponent<TextPrinter>();
        var lineType = typeof(TextPrinter).GetNestedType("Line", System.Reflection.BindingFlags.NonPublic);
        var line = Activator.CreateInstance(lineType);
        Host.SetField(line, "text", text);
        var lines = Array.CreateInstance(lineType, 1);
        lines.SetValue(line, 0);
        Host.SetField(printer, "lines", lines);
        Host.SetField(printer, "timePerLetter", 0.05f);
        Host.SetField(printer, "textBox", box);
        printer.complete.AddListener(() => Say($"{name}: \"{box.text}\""));
        Host.SetField(display, "showOnEnable", showOnEnable);
        Host.SetField(display, "messageAnimationType", 1);
        Host.SetField(display, "textPrinter", printer);
        Host.SetField(display, "messageEnd", end);
        Host.SetField(display, "hideOnComplete", end != 2);
        if (end == 1)
        {
            var receiver = display.gameObject.AddComponent<KeyPressReceiver>();
            var prompt = Make<Prompt>("Prompt", display.transform);
            prompt.gameObject.SetActive(false);
            Clips.Watch(prompt.GetComponent<Animator>(), ("Hide", 0.2f, "HideComplete"));
            Host.SetField(receiver, "anyKey", true);
            Host.SetField(receiver, "proceedPrompt", prompt);
            Host.SetField(display, "keyPressReceiver", receiver);
            _winPrompt = prompt.gameObject;
        }
        else if (end == 0)
        {
            var button = Make<ProceedButton>("Proceed", display.transform);
            button.gameObject.SetActive(false);
            Host.SetField(display, "proceedButton", button);
            _loseButton = button.gameObject;
        }
        return display;
    }

    private static void Game()
    {
        Make<InputManager>("Input");
        _player = Character("Player", true);
        var camera = Make("Camera");
        camera.AddComponent<UnityEngine.Camera>();
        camera.AddComponent<CinemachineConfiner>();
        camera.AddComponent<CameraManager>();
        camera.AddComponent<CameraFollow>().target = _player.transform;
        Clips.Watch(camera.GetComponent<Animator>(), ("FadeIn", 0.5f, "OnFadeInComplete"), ("FadeOut", 0.5f, "OnFadeOutComplete"));

        var wind = Make<WindEffect>("Wind");
        Host.SetField(wind, "windEffectDuration", 2f);
        Host.SetField(wind, "minTimeBetweenWinds", 4f);
        Host.SetField(wind, "maxTimeBetweenWinds", 6f);
        Host.SetField(wind, "timeToFullStrength", 0.5f);
        Host.SetField(wind, "timeToFullStop", 0.5f);
        wind.windStarted.AddListener(() => Say("game: the wind blows"));
        wind.windStopped.AddListener(() => Say("game: the wind stops"));

        var preGameTimer = Make<TheStrive.Timer.Timer>("PreGameTimer");
        Host.SetField(preGameTimer, "timerDuration", 3f);
        var inGameTimer = Make<TheStrive.Timer.Timer>("InGameTimer");
        Host.SetField(inGameTimer, "timerDuration", 360f);
        var display = inGameTimer.gameObject.AddComponent<TimerDisplay>();
        _timerText = inGameTimer.gameObject.AddComponent<TextMeshProUGUI>();
        Host.SetField(display, "textElement", _timerText);
        Host.SetField(display, "textOnComplete", "time is up");
        inGameTimer.timerUpdated.AddListener(display.UpdateTimeDisplay);
        inGameTimer.timeIsUp.AddListener(display.ShowCompleteText);

        var preGame = Message("PreGameMessage", "Get ready.", 2, true);
        var win = Message("WinMessage", "You made it!", 1, false);
        var lose = Message("LoseMessage", "Time is up.", 0, false);
        _game = Make<GamePlayManager>("GamePlay");
        Host.SetField(_game, "startingLevelBuildIndex", 5);
        Host.SetField(_game, "playerCharacter", _player);
        Host.SetField(_game, "windEffect", wind.gameObject);
        Host.SetField(_game, "inGameTimer", inGameTimer);
        Host.SetField(_game, "preGamePauseTimer", preGameTimer);
        Host.SetField(_game, "preGameMessage", preGame);
        Host.SetField(_game, "winMessage", win);
        Host.SetField(_game, "loseMessage", lose);
        _game.gameStarted.AddListener(() => _started = true);
        _game.currentScreenIndexUpdated.AddListener(index => Say($"game: screen {index}"));
        win.completed.AddListener(_game.LoadPostGameScene);
        lose.completed.AddListener(_game.LoadPostGameScene);
    }

    private static void Level()
    {
        var screen0 = Make<PolygonCollider2D>("Screen0");
        var screen1 = Make<PolygonCollider2D>("Screen1");
        var start = Make("MainRespawn", null, 0);
        var checkpoint = Make("Checkpoint", null, 12);
        var transition = Make<TriggerEventRelay>("Transition", null, 10);
        var spikes = Make<RespawnTrigger>("Spikes", null, 15);
        Host.SetField(spikes, "respawnInformation", new RespawnInformation { respawnPoint = checkpoint.transform, targetCameraRestraint = screen1 });
        spikes.GetComponent<TriggerEventRelay>().triggerEnter.AddListener((_, _) => Say("game: touched the spikes"));
        var goal = Make<TriggerEventRelay>("Goal", null, 20);
        Physics.Zone(transition.gameObject, 0.5f);
        Physics.Zone(spikes.gameObject, 0.3f);
        Physics.Zone(goal.gameObject, 0.5f);

        var level = Make<LevelManager>("Level");
        Host.GetField<TriggerEventRelayScreenTransitionDictionary>(level, "screenTransitions")[transition] =
            new ScreenTransition { leftScreenCameraRestraint = screen0, rightScreenCameraRestraint = screen1 };
        Host.SetField(level, "mainRespawnInformation", new RespawnInformation { respawnPoint = start.transform, targetCameraRestraint = screen0 });
        Host.SetField(level, "initialCameraBoundingShape", screen0);
        Host.SetField(level, "winEventRelay", goal);
    }

    private static void PostGame()
    {
        var row = Host.Prefab("Row");
        row.AddComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
        var images = Enumerable.Range(0, 4).Select(i => Make<Image>("Trait" + i, row.transform)).ToArray();
        var texts = new[] { "Name", "Time" }.Select(n => Make<TextMeshProUGUI>(n, row.transform)).ToArray();
        var item = row.AddComponent<RunDetailsDisplay>();
        Host.SetField(item, "traitImages", images);
        Host.SetField(item, "backgroundImage", row.AddComponent<Image>());
        Host.SetField(item, "nameText", texts[0]);
        Host.SetField(item, "timeText", texts[1]);

        var container = Make<HeightAdjuster>("Rows");
        Host.GetField<RectOffset>(container.GetComponent<VerticalLayoutGroup>(), "padding").top = 5;
        _rows = container.transform;
        _ranking = Make<RankingMenuController>("Ranking");
        Host.SetField(_ranking, "scrollAnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        Host.SetField(_ranking, "runDetailsDisplayPrefab", item);
        Host.SetField(_ranking, "runDetailsDisplayContainer", _rows);
        Host.SetField(_ranking, "runDetailsScrollRect", _ranking.gameObject.AddComponent<ScrollRect>());
        Host.SetField(_ranking, "failedRunTintColor", Failed);
        Host.SetField(_ranking, "successfulRunTintColor", Succeeded);
        for (int i = 0; i < 4; i++)
            Host.SetField(_ranking, new[] { "traitSpritesGender", "traitSpritesSkinColor", "traitSpritesSexuality", "traitSpritesImmigration" }[i],
                TraitNames[i].Select(n => new Sprite { name = n }).ToArray());
        _ranking.scrollComplete.AddListener(() => _scrolled = true);
        _next = ButtonFor("Next", _ranking.TransitionToNextScene);
    }

    #endregion

    /// <summary>The host's animation clips: what an Animator was told plays for its length, then the clip's event reaches its object.</summary>
    private static class Clips
    {
        private static readonly List<(Animator animator, (string state, float seconds, string message)[] clips)> Watched = new();
        private static readonly List<(float due, GameObject target, string message)> Playing = new();

        public static void Watch(Animator animator, params (string, float, string)[] clips) => Watched.Add((animator, clips));

        public static void Tick()
        {
            foreach (var (animator, clips) in Watched.ToArray())
            {
                if (!animator) continue;
                while (animator.told.Count > 0)
                {
                    var told = animator.told.Dequeue();
                    foreach (var clip in clips.Where(c => c.state == told))
                        Playing.Add((Time.time + clip.seconds, animator.gameObject, clip.message));
                }
            }
            foreach (var clip in Playing.ToArray())
            {
                if (Time.time < clip.due) continue;
                Playing.Remove(clip);
                if (clip.target) clip.target.SendMessage(clip.message);
            }
        }
    }

    /// <summary>The host's physics: trigger zones one unit high around points, and a jump's flight and landing.</summary>
    private static class Physics
    {
        private static readonly List<(GameObject zone, float halfWidth)> Zones = new();
        private static readonly HashSet<GameObject> Inside = new();
        private static GameObject _body;
        private static PlatformerMotor2D _motor;
        private static float _landing;

        public static void Zone(GameObject zone, float halfWidth) => Zones.Add((zone, halfWidth));

        public static void Player(GameObject body)
        {
            _body = body;
            _motor = body.GetComponent<PlatformerMotor2D>();
            _motor.grounded = true;
            _motor.onJump += () =>
            {
                if (!_motor.grounded) return;
                _motor.grounded = false;
                _body.transform.position = _body.transform.position + new Vector3(0, 2);
                _landing = Time.time + 0.8f;
            };
        }

        public static void Tick()
        {
            if (!_body || !_body.activeInHierarchy) return;
            if (!_motor.grounded && Time.time >= _landing)
            {
                var position = _body.transform.position;
                _body.transform.position = new Vector3(position.x, 0);
                _motor.grounded = true;
                _motor.onLanded?.Invoke();
            }
            var at = _body.transform.position;
            foreach (var (zone, halfWidth) in Zones)
            {
                if (!zone) continue;
                var offset = at - zone.transform.position;
                bool inside = zone.activeInHierarchy && Math.Abs(offset.x) <= halfWidth && offset.y >= 0 && offset.y < 1;
                if (inside == Inside.Contains(zone)) continue;
                if (inside) Inside.Add(zone);
                else Inside.Remove(zone);
                zone.SendMessage(inside ? "OnTriggerEnter2D" : "OnTriggerExit2D", _body.GetComponent<Collider2D>());
            }
        }
    }
}
