// The host's part of the start: lists the scenes by build index and builds each one's objects in code with the
// game's components and their inspector fields (the scene files' part), steps the frames, and delivers animation
// events and trigger contacts (the clips' and physics' part). Program plays as the user on top of it; the tests
// load the same scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cinemachine;
using FMODUnity;
using TheStrive.DataClasses.Soundtrack;
using TheStrive.Sound;
using TheStrive.Soundtrack;
using PC2D;
using PlayerController.Input;
using TheStrive;
using TheStrive.Camera;
using TheStrive.Character;
using TheStrive.DataClasses;
using TheStrive.Helper.Collision;
using TheStrive.Environment;
using TheStrive.Environment.Obstacles;
using TheStrive.Environment.Puzzles;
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

public static class Scenes
{
    /// <summary>
    /// Program tells a ranking row's outcome by comparing only its red channel with Failed.r. That
    /// works because the two tints differ in red: 0.8 against 0.2.
    /// </summary>
    public static readonly Color Failed = new Color(0.8f, 0.2f, 0.2f), Succeeded = new Color(0.2f, 0.8f, 0.2f);
    /// <summary>
    /// Index 0 or 1 of each pair is the trait value Program takes from its arguments. The pairs
    /// come in the order gender, skin, sexuality, immigration. The same strings name the picker
    /// buttons, give the lowercased animation prefixes and name the ranking sprites, so this order
    /// and the child order under each picker must agree.
    /// </summary>
    public static readonly string[][] TraitNames =
    {
        new[] { "Male", "Female" }, new[] { "White", "Black" }, new[] { "NonLGBTQ", "LGBTQ" }, new[] { "None", "Immigrant" },
    };

    // What the scenes built, for the user to click and read.
    public static Button Play, Quit, Start, Proceed, Next;
    /// <summary>
    /// Each scene builder refills these fields when its scene loads. They always point at the
    /// objects of the latest load, not of the first one.
    /// </summary>
    public static TMP_InputField NameField;
    public static VolumeControl Volume;
    /// <summary>
    /// Two places use this path: the bank registers it as a 200-long event, and the main menu's
    /// OneShotPlayer is given it. Program checks Heard(Click) right after clicking Play.
    /// </summary>
    public const string Click = "event:/Sfx/Click";
    public static ItemPicker[] Pickers;
    /// <summary>
    /// Every Character call overwrites this. In customization and pre-game it is the preview's
    /// resolver. Once the game scene loads, it is the player's resolver.
    /// </summary>
    public static SpriteResolver PreviewLook;
    public static GamePlayManager GamePlay;
    public static GameObject Player, WinPrompt, LoseButton;
    public static TextMeshProUGUI TimerText;
    public static RankingMenuController Ranking;
    public static Transform Rows;
    public static TriggerEventRelay Goal, Spikes;
    /// <summary>
    /// Only the first obstacle, the arrows, is reported, next to the puzzle's active state.
    /// </summary>
    public static Func<string> Handicaps;
    /// <summary>
    /// Event listeners set these flags, and only Register clears them. A second pass through a
    /// scene finds them still true from the first pass.
    /// </summary>
    public static bool Started, Scrolled, Respawned;

    /// <summary>Lists the six scenes in the build settings; the host then loads scene 0.</summary>
    public static void Register()
    {
        // A repeated Register starts without the previous run's flags, watched animators, zones,
        // walls and spawners.
        Started = Scrolled = Respawned = false;
        Clips.Clear();
        Physics.Clear();
        // The filter drops Winning and Losing (both end in "ing") and Clocks. The other nine paths
        // are registered as long loops with false. Only AreaLoop also gets the name
        // CurrentAreaLoop.
        foreach (var path in Music.Where(p => !p.EndsWith("ing") && !p.EndsWith("Clocks")))
            Bank.AddEvent(path, 60000, false, path.EndsWith("AreaLoop") ? new[] { "CurrentAreaLoop" } : new string[0]);
        // The clocks run as long as the game and end by themselves; the soundtrack waits for that after a loss.
        Bank.AddEvent(Music[8], 360000, true);
        // Music[^2] and Music[^1] are Winning and Losing, each 4000 long. The clocks above get
        // 360000, which is the in-game timer's 360 seconds times 1000.
        Bank.AddEvent(Music[^2], 4000, true);
        Bank.AddEvent(Music[^1], 4000, true);
        Bank.AddEvent(Click, 200, true);
        // These indices must match the build indices written into the components below. Play goes
        // to 1 and Start to 2. Proceed goes to 3, which adds 5 as the level. The ranking's Next
        // goes back to 1, and the soundtrack's index lists use the same numbers.
        Host.AddScene(0, "MainMenu", MainMenu);
        Host.AddScene(1, "Customization", Customization);
        Host.AddScene(2, "PreGame", PreGame);
        Host.AddScene(3, "Game", Game);
        Host.AddScene(4, "PostGame", PostGame);
        Host.AddScene(5, "Level", Level);
    }

    #region Walking

    /// <summary>The customization scene as the user plays it: the four picks, the name, Start.</summary>
    public static void Customize(string name, int[] traits)
    {
        // The picker buttons stand in the order of the trait enums; the pickers in gender, skin, sexuality, immigration.
        for (int i = 0; i < 4; i++)
        {
            // traits[i] picks both the printed name and the child button. For traits {1,0,0,1} it
            // prints Female, White, NonLGBTQ and Immigrant, and clicks child 1, 0, 0, 1 of the
            // four pickers.
            Say($"customization: picks {TraitNames[i][traits[i]]}");
            Host.Click(Pickers[i].transform.GetChild(traits[i]).GetComponent<Button>());
            // One frame passes after each click, so the picks land in separate frames.
            Run(1);
        }
        // This only reads what the four picks left in the preview label and on the Start button.
        // The step goes on either way.
        Say($"customization: preview shows {PreviewLook.GetLabel()}; start button {(Start.interactable ? "on" : "off")}");
        // The name is written straight into the field instead of being typed. Program allows it to
        // be empty.
        NameField.text = name;
        Say($"customization: name \"{name}\", Start");
        // Nothing here waits for the load. Program does that by waiting on Loaded(2).
        Host.Click(Start);
    }

    /// <summary>
    /// Both Program's narration and the messages' completion lines (see Message) print with this
    /// prefix.
    /// </summary>
    public static void Say(string line) => Console.WriteLine("> " + line);

    /// <summary>
    /// This is false until the scene at that build index has finished loading. A scene that is
    /// still loading counts as not loaded.
    /// </summary>
    public static bool Loaded(int buildIndex) => UnityScenes.GetSceneByBuildIndex(buildIndex).isLoaded;

    /// <summary>
    /// Clips and physics run after each Host.Step, so they react to that frame's updates. For
    /// example, an Animator told to play Respawn during the step has its clip queued in the same
    /// frame.
    /// </summary>
    public static void Run(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            // Host.Step advances Time.time, which Clips and Physics compare against their due
            // times.
            Host.Step();
            Clips.Tick();
            Physics.Tick();
        }
    }

    /// <summary>
    /// done is checked before every frame, so a condition that already holds costs no frame.
    /// Program's goal lambda relies on being called exactly once per frame to press and release
    /// Jump.
    /// </summary>
    public static void Until(string what, Func<bool> done, float seconds = 20)
    {
        for (int frame = 0; !done(); frame++)
        {
            // Elapsed time is counted as frames times the current deltaTime. With a deltaTime of
            // 0.5 and the default 20 seconds, frames 0 to 40 run (40 × 0.5 = 20 is not over the
            // limit), and frame 41 throws.
            if (frame * Time.deltaTime > seconds) throw new TimeoutException("gave up waiting for " + what);
            Run(1);
        }
    }

    #endregion

    #region Scenes

    /// <summary>
    /// Position is set after parenting, so x and y are world coordinates even for children. z is
    /// always 0.
    /// </summary>
    private static GameObject Make(string name, Transform parent = null, float x = 0, float y = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    /// <summary>
    /// Returns the added component, not the GameObject. Callers reach the object through
    /// .gameObject or .transform.
    /// </summary>
    private static T Make<T>(string name, Transform parent = null, float x = 0, float y = 0) where T : Component =>
        Make(name, parent, x, y).AddComponent<T>();

    /// <summary>
    /// The button has no parent. Host.Click on it reaches the given action through onClick.
    /// </summary>
    private static Button ButtonFor(string name, UnityEngine.Events.UnityAction onClick)
    {
        var button = Make<Button>(name);
        button.onClick.AddListener(onClick);
        return button;
    }

    /// <summary>The soundtrack's events, as the bank holds them: all loops but the clocks and the winning and losing oneshots.</summary>
    public static readonly string[] Music =
    {
        "event:/Music/MainMenu", "event:/Music/Customization/Base", "event:/Music/Customization/Top",
        "event:/Music/Character/Base", "event:/Music/Character/Sex", "event:/Music/Character/SkinColor",
        "event:/Music/Character/Sexuality", "event:/Music/Character/ImmigrationBackground",
        "event:/Music/InGame/Clocks", "event:/Music/InGame/AreaLoop", "event:/Music/InGame/Winning", "event:/Music/InGame/Losing",
    };

    /// <summary>The music heard now, by the last two path parts of its events.</summary>
    public static string Playing() => string.Join(", ", Music.Where(Heard).Select(p => p.Substring(13)));

    /// <summary>Whether an event is heard: an instance of it plays with a volume above 0.</summary>
    public static bool Heard(string path) => Bank.InstancesOf(path).Any(i =>
        i.getPlaybackState(out var state) == FMOD.RESULT.OK && state == FMOD.Studio.PLAYBACK_STATE.PLAYING
        && i.getVolume(out var volume) == FMOD.RESULT.OK && volume > 0);

    /// <summary>
    /// Takes count paths from index from. For example, Tracks(3, 5) yields the five Character
    /// tracks and Tracks(8, 4) yields Clocks, AreaLoop, Winning and Losing. Each track fades in and
    /// out over 1 along the shared linear curve and stops after fading out.
    /// </summary>
    private static TrackPlaybackSettings[] Tracks(int from, int count) => Music.Skip(from).Take(count).Select(path => new TrackPlaybackSettings
    {
        eventPath = path, stopAfterFadeOut = true, canFadeIn = true, fadeInDuration = 1, fadeInCurve = Linear,
        canFadeOut = true, fadeOutDuration = 1, fadeOutCurve = Linear,
    }).ToArray();

    /// <summary>
    /// The curve runs from (0, 0) to (1, 1). One instance is shared by every track's fade-in and
    /// fade-out.
    /// </summary>
    private static readonly AnimationCurve Linear = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    private static void MainMenu()
    {
        // The scene manager and the soundtrack are built only here, in scene 0. They are
        // persistent singletons, so later scenes keep reaching them.
        Make<GameScenes>("SceneManager");
        var music = Make<PersistantSoundtrackController>("Soundtrack");
        Host.SetField(music, "mainMenuTracks", Tracks(0, 1));
        Host.SetField(music, "customizationTracks", Tracks(1, 2));
        Host.SetField(music, "characterTracks", Tracks(3, 5));
        // The in-game group spans Music[8] to Music[11], which are the clocks, the area loop and
        // the two oneshots.
        Host.SetField(music, "inGameTracks", Tracks(8, 4));
        Host.SetField(music, "mainMenuBuildIndices", new[] { 0 });
        Host.SetField(music, "customizationBuildIndices", new[] { 1 });
        Host.SetField(music, "preGameBuildIndices", new[] { 2 });
        // Both 3 and 5 count as in-game, because the game scene and its level are loaded together.
        // Program waits for both.
        Host.SetField(music, "inGameBuildIndices", new[] { 3, 5 });
        Host.SetField(music, "postGameBuildIndices", new[] { 4 });
        // Having a single key at (0, 1), the level tracks' curve gives 1 for every input.
        Host.SetField(music, "levelTracksVolumeCurve", new AnimationCurve(new Keyframe(0, 1)));
        // The clock curve rises from 0.2 at 0 to 1 at 360. That end point equals the in-game
        // timer's 360-second duration.
        Host.SetField(music, "clockTrackVolumeCurve", new AnimationCurve(new Keyframe(0, 0.2f), new Keyframe(360, 1)));
        Host.SetField(music, "areaLoopFadeOutDurationUponGameEnd", 1f);
        Volume = Make<VolumeControl>("Volume");
        var menu = Make<MainMenuController>("MainMenu");
        // The Play button's ContinueToPlayScene (the listener added with Play below) uses this
        // index, which is the customization scene.
        Host.SetField(menu, "playSceneBuildIndex", 1);
        Play = ButtonFor("Play", menu.ContinueToPlayScene);
        var click = Make("ClickSound");
        // The object is inactive while OneShotPlayer is added. Unity defers Awake and OnEnable on
        // an inactive object, so they run only once soundPath is set and the object is switched
        // back on.
        click.SetActive(false);
        var sound = click.AddComponent<OneShotPlayer>();
        Host.SetField(sound, "soundPath", Click);
        click.SetActive(true);
        // This listener is added after ContinueToPlayScene, so on a click the load is requested
        // first and the click sound is started second.
        Play.onClick.AddListener(sound.TryPlayOneShot);
        Quit = ButtonFor("Quit", menu.QuitGame);
    }

    /// <summary>A character: its look (sprite switcher, animator) and, for the game, its controller and motor.</summary>
    private static GameObject Character(string name, bool playable)
    {
        // The root holds the switcher and, for a playable character, the controller, collider and
        // event relays. The Animator and SpriteResolver sit on the child Sprite.
        var root = Make(name);
        var sprite = Make("Sprite", root.transform);
        var animator = sprite.AddComponent<Animator>();
        PreviewLook = sprite.AddComponent<SpriteResolver>();
        PreviewLook.SetCategoryAndLabel("body", "look00");
        var switcher = root.AddComponent<CharacterSpriteSwitcher>();
        Host.SetField(switcher, "spriteResolvers", new[] { PreviewLook });
        // Sixteen labels, look00 to look15, as many as the combinations of four two-way traits.
        Host.SetField(switcher, "labels", Enumerable.Range(0, 16).Select(i => $"look{i:00}").ToArray());
        if (!playable) return root;

        // Input reaches the motor through PlayerController2D; InputManager stays on its own object, since
        // GamePlayManager deactivates the player during the pre-game pause and still reads InputManager.Instance.
        root.AddComponent<Collider2D>();
        // PlayerController2D's RequireComponent makes Unity add a PlatformerMotor2D here as well.
        // Physics.Player below fetches that motor, so it must run after this line.
        root.AddComponent<PlayerController2D>();
        var manager = root.AddComponent<PlayerControllerManager>();
        // The dotted names reach fields inside the manager's windSettings.
        Host.SetField(manager, "windSettings.groundMovementSpeedAgainstWind", 6f);
        Host.SetField(manager, "windSettings.groundMovementSpeedWithWind", 10f);
        Host.SetField(manager, "windSettings.windAcceleration", 10f);
        Host.SetField(manager, "windSettings.maxWindSpeedApplied", 2f);
        // Respawned is the flag Program's goal loop waits for before it starts jumping over the
        // spikes.
        root.AddComponent<CharacterEventRelay>().Respawned.AddListener(() => Respawned = true);
        root.AddComponent<CharacterAnimationParameterFeeder>().characterAnimator = animator;
        // The callback relay goes on the same object as the Animator. Clips sends each clip's
        // completion message to that object.
        sprite.AddComponent<CharacterAnimationCallbackRelay>();
        // Each of the three clips lasts 1 second. When it ends, its Invoke message reaches the
        // relay.
        Clips.Watch(animator, ("Respawn", 1f, "InvokeRespawnAnimationComplete"), ("Winning", 1f, "InvokeWinAnimationComplete"),
            ("Losing", 1f, "InvokeLoseAnimationComplete"));
        // Hands the root to the host physics: the jump and landing, the walls and the trigger
        // zones all act on this body.
        Physics.Player(root);
        return root;
    }

    private static CharacterPreviewUpdater Preview()
    {
        var updater = Make<CharacterPreviewUpdater>("PreviewUpdater");
        // The preview is not playable, so it gets no motor. PreviewLook now points at its
        // resolver.
        Host.SetField(updater, "playerCharacter", Character("Preview", false).transform);
        return updater;
    }

    private static void Customization()
    {
        // The preview is built first, so its updater exists when traitsUpdated is wired below.
        var updater = Preview();
        Pickers = TraitNames.Select(options =>
        {
            var picker = Make<ItemPicker>(options[0] + "Picker");
            // Each picker starts with initialIndex -1.
            Host.SetField(picker, "initialIndex", -1);
            Host.SetField(picker, "itemAnimationPrefixes", options.Select(o => o.ToLowerInvariant()).ToArray());
            // Buttons are created in option order, so child 0 and child 1 match trait values 0 and
            // 1. Customize relies on this when it calls GetChild(traits[i]).
            foreach (var option in options) Make<Button>(option, picker.transform).gameObject.AddComponent<Animator>();
            return picker;
        }).ToArray();
        NameField = Make<TMP_InputField>("Name");
        Start = Make<Button>("Start");
        var manager = Make<CharacterCustomizationManager>("Customization");
        Host.SetField(manager, "nextSceneBuildIndex", 2);
        Host.SetField(manager, "nameInputField", NameField);
        Host.SetField(manager, "genderPicker", Pickers[0]);
        Host.SetField(manager, "skinColorPicker", Pickers[1]);
        Host.SetField(manager, "sexualityPicker", Pickers[2]);
        Host.SetField(manager, "immigrationBackgroundPicker", Pickers[3]);
        Host.SetField(manager, "startButton", Start);
        // Each trait change refreshes the preview character through its sprite switcher.
        manager.traitsUpdated.AddListener(updater.UpdateCharacterPreview);
        // Program holds the Cancel axis while it waits for scene 0 to load from this scene.
        Host.SetField(Make<MainMenuLoader>("Back"), "listenToButtonPress", true);
    }

    private static void PreGame()
    {
        var menu = Make<PreGameMenuController>("PreGame");
        // The pre-game scene builds its own preview character. PreviewLook now points here, and
        // this is what Program reads before Proceed.
        Host.SetField(menu, "previewUpdater", Preview());
        Host.SetField(menu, "gameSceneBuildIndex", 3);
        Proceed = ButtonFor("Proceed", menu.ProceedToGameScene);
    }

    /// <summary>TextPrinter's lines, each with its delay before.</summary>
    public static Array Lines(params (string text, float delayBefore)[] lines)
    {
        // Line is a non-public nested type, so it can only be reached by reflection. The array is
        // created with that element type so it can be assigned to the printer's field.
        var lineType = typeof(TextPrinter).GetNestedType("Line", System.Reflection.BindingFlags.NonPublic);
        var array = Array.CreateInstance(lineType, lines.Length);
        for (int i = 0; i < lines.Length; i++)
        {
            // Each element is a new instance whose two fields are set by name.
            var line = Activator.CreateInstance(lineType);
            Host.SetField(line, "text", lines[i].text);
            Host.SetField(line, "delayBefore", lines[i].delayBefore);
            array.SetValue(line, i);
        }
        return array;
    }

    /// <summary>A message printed letter by letter; it ends automatically (2), by any key (1) or by its button (0).</summary>
    public static MessageDisplay Message(string name, string text, int end, bool showOnEnable)
    {
        var display = Make<MessageDisplay>(name);
        var box = Make<TextMeshProUGUI>("Text", display.transform);
        var printer = box.gameObject.AddComponent<TextPrinter>();
        // Each message has a single line, with no delay before it.
        Host.SetField(printer, "lines", Lines((text, 0)));
        Host.SetField(printer, "timePerLetter", 0.05f);
        Host.SetField(printer, "textBox", box);
        // When printing completes, the final text box content is echoed, prefixed with the
        // message's name.
        printer.complete.AddListener(() => Say($"{name}: \"{box.text}\""));
        Host.SetField(display, "showOnEnable", showOnEnable);
        Host.SetField(display, "messageAnimationType", 1);
        Host.SetField(display, "textPrinter", printer);
        Host.SetField(display, "messageEnd", end);
        // Only the automatic end (2) keeps the message on screen after it completes.
        Host.SetField(display, "hideOnComplete", end != 2);
        if (end == 1)
        {
            // The key end (1) needs a receiver that accepts any key, plus a prompt. The prompt
            // starts inactive.
            var receiver = display.gameObject.AddComponent<KeyPressReceiver>();
            var prompt = Make<Prompt>("Prompt", display.transform);
            prompt.gameObject.SetActive(false);
            // The prompt's Hide clip lasts 0.2 seconds. After that, HideComplete reaches the
            // prompt's object.
            Clips.Watch(prompt.GetComponent<Animator>(), ("Hide", 0.2f, "HideComplete"));
            Host.SetField(receiver, "anyKey", true);
            Host.SetField(receiver, "proceedPrompt", prompt);
            Host.SetField(display, "keyPressReceiver", receiver);
            // Only the win message uses end 1. Program waits for this prompt to become active
            // before pressing Space.
            WinPrompt = prompt.gameObject;
        }
        else if (end == 0)
        {
            // The button end (0) gets a ProceedButton that starts inactive. Only the lose message
            // uses it, and Program clicks it once it shows.
            var button = Make<ProceedButton>("Proceed", display.transform);
            button.gameObject.SetActive(false);
            Host.SetField(display, "proceedButton", button);
            LoseButton = button.gameObject;
        }
        return display;
    }

    private static void Game()
    {
        // InputManager gets its own object so it stays active while the player is deactivated
        // during the pre-game pause.
        Make<InputManager>("Input");
        Player = Character("Player", true);
        var camera = Make("Camera");
        camera.AddComponent<UnityEngine.Camera>();
        camera.AddComponent<CinemachineConfiner>();
        camera.AddComponent<CameraManager>();
        // The camera follows the player created above.
        camera.AddComponent<CameraFollow>().target = Player.transform;
        // Each fade lasts 0.5 seconds, and its completion message is sent to the camera object.
        Clips.Watch(camera.GetComponent<Animator>(), ("FadeIn", 0.5f, "OnFadeInComplete"), ("FadeOut", 0.5f, "OnFadeOutComplete"));

        var wind = Make<WindEffect>("Wind");
        // Each gust lasts 2 seconds, with 4 to 6 seconds between gusts. Reaching full strength
        // takes 0.5 seconds, and so does coming to a full stop.
        Host.SetField(wind, "windEffectDuration", 2f);
        Host.SetField(wind, "minTimeBetweenWinds", 4f);
        Host.SetField(wind, "maxTimeBetweenWinds", 6f);
        Host.SetField(wind, "timeToFullStrength", 0.5f);
        Host.SetField(wind, "timeToFullStop", 0.5f);
        wind.windStarted.AddListener(() => Say("game: the wind blows"));
        wind.windStopped.AddListener(() => Say("game: the wind stops"));

        var preGameTimer = Make<TheStrive.Timer.Timer>("PreGameTimer");
        // This 3-second timer is the pre-game pause. Program waits for gameStarted to set Started.
        Host.SetField(preGameTimer, "timerDuration", 3f);
        var inGameTimer = Make<TheStrive.Timer.Timer>("InGameTimer");
        // The in-game timer runs 360 seconds. Program's losing path waits up to 400, which leaves
        // room for the timer and the lose message.
        Host.SetField(inGameTimer, "timerDuration", 360f);
        var display = inGameTimer.gameObject.AddComponent<TimerDisplay>();
        // The display and its text share the timer's object. Program reads TimerText for the time
        // at start, win and loss.
        TimerText = inGameTimer.gameObject.AddComponent<TextMeshProUGUI>();
        Host.SetField(display, "textElement", TimerText);
        Host.SetField(display, "textOnComplete", "time is up");
        inGameTimer.timerUpdated.AddListener(display.UpdateTimeDisplay);
        inGameTimer.timeIsUp.AddListener(display.ShowCompleteText);

        // End codes: the pre-game message ends automatically and shows itself on enable. The win
        // message ends on any key, and the lose message ends on its button.
        var preGame = Message("PreGameMessage", "Get ready.", 2, true);
        var win = Message("WinMessage", "You made it!", 1, false);
        var lose = Message("LoseMessage", "Time is up.", 0, false);
        GamePlay = Make<GamePlayManager>("GamePlay");
        // Build index 5 is the level that GamePlayManager brings in next to the game scene.
        Host.SetField(GamePlay, "startingLevelBuildIndex", 5);
        Host.SetField(GamePlay, "playerCharacter", Player);
        Host.SetField(GamePlay, "windEffect", wind.gameObject);
        Host.SetField(GamePlay, "inGameTimer", inGameTimer);
        Host.SetField(GamePlay, "preGamePauseTimer", preGameTimer);
        Host.SetField(GamePlay, "preGameMessage", preGame);
        Host.SetField(GamePlay, "winMessage", win);
        Host.SetField(GamePlay, "loseMessage", lose);
        GamePlay.gameStarted.AddListener(() => Started = true);
        GamePlay.currentScreenIndexUpdated.AddListener(index => Say($"game: screen {index}"));
        // Both endings lead to the ranking scene once their message completes.
        win.completed.AddListener(GamePlay.LoadPostGameScene);
        lose.completed.AddListener(GamePlay.LoadPostGameScene);
    }

    private static void Level()
    {
        // The two polygons are the camera bounds of the two screens. The transition at x = 10
        // switches between them.
        var screen0 = Make<PolygonCollider2D>("Screen0");
        var screen1 = Make<PolygonCollider2D>("Screen1");
        var start = Make("MainRespawn", null, 0);
        var checkpoint = Make("Checkpoint", null, 12);
        var transition = Make<TriggerEventRelay>("Transition", null, 10);
        var spikes = Make<RespawnTrigger>("Spikes", null, 15);
        // Touching the spikes sends the player back to the checkpoint at x = 12, with the camera
        // bound to screen1.
        Host.SetField(spikes, "respawnInformation", new RespawnInformation { respawnPoint = checkpoint.transform, targetCameraRestraint = screen1 });
        spikes.GetComponent<TriggerEventRelay>().triggerEnter.AddListener((_, _) => Say("game: touched the spikes"));
        var goal = Goal = Make<TriggerEventRelay>("Goal", null, 20);
        Spikes = spikes.GetComponent<TriggerEventRelay>();
        // Zone widths give trigger ranges along x: 9.5 to 10.5 for the transition, 14.7 to 15.3
        // for the spikes and 19.5 to 20.5 for the goal. A 2-unit jump clears the spikes, because a
        // zone only counts contact below one unit of height.
        Physics.Zone(transition.gameObject, 0.5f);
        Physics.Zone(spikes.gameObject, 0.3f);
        Physics.Zone(goal.gameObject, 0.5f);
        var puzzle = Puzzle(screen1);
        // Both obstacles reset the player to the start on screen0, not to the checkpoint.
        var obstacles = new[] { Arrows(start.transform, screen0), Boulders(start.transform, screen0) };

        var level = Make<LevelManager>("Level");
        // The existing dictionary is fetched and an entry is added to it. That ties the transition
        // relay to the two screens on either side.
        Host.GetField<TriggerEventRelayScreenTransitionDictionary>(level, "screenTransitions")[transition] =
            new ScreenTransition { leftScreenCameraRestraint = screen0, rightScreenCameraRestraint = screen1 };
        Host.SetField(level, "mainRespawnInformation", new RespawnInformation { respawnPoint = start.transform, targetCameraRestraint = screen0 });
        Host.SetField(level, "initialCameraBoundingShape", screen0);
        // Entering the goal zone at x = 20 is what ends the run as a win.
        Host.SetField(level, "winEventRelay", goal);
        Host.SetField(level, "puzzles", new[] { puzzle });
        Host.SetField(level, "obstacles", obstacles);
        // This reads the objects' live state every time it is called. After GamePlayManager starts
        // the game, it shows which handicaps stayed active.
        Handicaps = () => $"puzzle {(puzzle.activeSelf ? "on" : "off")}, obstacles {(obstacles[0].activeSelf ? "on" : "off")}";
    }

    /// <summary>A lever that opens a gate: the gate stands in the way of the goal until the lever is pulled.</summary>
    private static GameObject Puzzle(PolygonCollider2D screen)
    {
        var puzzle = Make<PuzzleManager>("Puzzle");
        // The lever sits at x = 17 with a zone half-width of 1, so it triggers from 16 to 18. That
        // range includes x = 17.5, where the gate wall at 18 stops the player. The lever is
        // therefore pulled before the gate can block.
        var lever = Make<Interactable>("Lever", puzzle.transform, 17);
        // Entering the lever's zone interacts with it at once; no button press is needed.
        lever.gameObject.AddComponent<TriggerEventRelay>().triggerEnter.AddListener((_, _) => lever.Interact());
        lever.onInteract.AddListener(_ => Say("game: pulls the lever"));
        Physics.Zone(lever.gameObject, 1);
        var gate = Make<Interactable>("Gate", puzzle.transform, 18);
        // The gate has two states. The second is neither active nor usable.
        Host.SetField(gate, "states", new[] { new Interactable.State(), new Interactable.State { active = false, usable = false } });
        gate.becomeInactive.AddListener(() => Say("game: the gate opens"));
        // While the gate is active, the host pushes a player closer than 0.5 units to it back to x
        // = 17.5.
        Physics.Wall(gate.gameObject);
        var opens = new ChangeList();
        Host.SetField(opens, "keys", new[] { new StateObject(lever, -1) });
        Host.SetField(opens, "objectsToChange", new[] { new StateObject(gate, 1) });
        // The change happens once, 0.5 seconds after the lever unlocks it.
        Host.SetField(opens, "repeatable", false);
        Host.SetField(opens, "delayBeforeUnlock", 0.5f);
        Host.SetField(puzzle, "_lockLists", new[] { opens });
        return puzzle.gameObject;
    }

    /// <summary>Arrows shot to the left from behind the start; they vanish when they leave the level.</summary>
    private static GameObject Arrows(Transform respawnPoint, PolygonCollider2D screen)
    {
        // The arrow has no Rigidbody2D, so Physics.Tick does not move it. The host only tells it
        // when it leaves the bounds.
        var arrow = Host.Prefab("Arrow");
        arrow.AddComponent<ArrowMover>();
        arrow.AddComponent<RespawnTrigger>();
        // Arrows start from x = -2 and fly left. The host bounds end at x = -10, so an arrow
        // leaves after 8 units.
        var spawner = Make<ArrowSpawner>("ArrowSpawner", null, -2);
        Host.SetField(spawner, "arrowPrefab", arrow);
        Host.SetField(spawner, "arrowSpawnLocation", spawner.transform);
        Host.SetField(spawner, "arrowFlightDirection", new Vector2(-1, 0));
        Host.SetField(spawner, "respawnInformation", new RespawnInformation { respawnPoint = respawnPoint, targetCameraRestraint = screen });
        Host.GetField<UnityEngine.Events.UnityEvent>(spawner, "arrowSpawned").AddListener(() => Say("game: an arrow flies"));
        // The host sees only spawned objects that are children of this spawner's transform.
        Physics.Spawner(spawner.transform);
        return spawner.gameObject;
    }

    /// <summary>Boulders thrown to the right from beyond the goal.</summary>
    private static GameObject Boulders(Transform respawnPoint, PolygonCollider2D screen)
    {
        var boulder = Host.Prefab("Boulder");
        boulder.AddComponent<Rigidbody2D>();
        // A boulder resets the player to the start. Unlike the arrow, its respawn information is
        // set on the prefab itself.
        Host.SetField(boulder.AddComponent<RespawnTrigger>(), "respawnInformation", new RespawnInformation { respawnPoint = respawnPoint, targetCameraRestraint = screen });
        // Boulders start at x = 24 moving at 4 units per second. The right bound is x = 30, so a
        // boulder leaves after 6 units, which is 1.5 seconds.
        var spawner = Make<BoulderSpawner>("BoulderSpawner", null, 24, 3);
        Host.SetField(spawner, "boulderPrefab", boulder);
        Host.SetField(spawner, "boulderSpawnLocation", spawner.transform);
        Host.SetField(spawner, "boulderSpawnVelocity", new Vector2(4, 0));
        Host.SetField(spawner, "boulderScale", new Vector2(2, 2));
        Physics.Spawner(spawner.transform);
        return spawner.gameObject;
    }

    private static void PostGame()
    {
        var row = Host.Prefab("Row");
        // Each row is 50 high.
        row.AddComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 50);
        // Children 0 to 3 are the trait images and 4 and 5 are the name and time. Program reads
        // rows by exactly these child indices.
        var images = Enumerable.Range(0, 4).Select(i => Make<Image>("Trait" + i, row.transform)).ToArray();
        var texts = new[] { "Name", "Time" }.Select(n => Make<TextMeshProUGUI>(n, row.transform)).ToArray();
        var item = row.AddComponent<RunDetailsDisplay>();
        Host.SetField(item, "traitImages", images);
        // The background image sits on the row itself. Program reads its color to tell failed runs
        // from successful ones.
        Host.SetField(item, "backgroundImage", row.AddComponent<Image>());
        Host.SetField(item, "nameText", texts[0]);
        Host.SetField(item, "timeText", texts[1]);

        var container = Make<HeightAdjuster>("Rows");
        // The padding object is changed in place to add 5 at the top. The rows are spaced 10
        // apart.
        Host.GetField<RectOffset>(container.GetComponent<VerticalLayoutGroup>(), "padding").top = 5;
        container.GetComponent<VerticalLayoutGroup>().spacing = 10;
        Rows = container.transform;
        Ranking = Make<RankingMenuController>("Ranking");
        Host.SetField(Ranking, "scrollAnimationCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        Host.SetField(Ranking, "runDetailsDisplayPrefab", item);
        Host.SetField(Ranking, "runDetailsDisplayContainer", Rows);
        Host.SetField(Ranking, "runDetailsScrollRect", Ranking.gameObject.AddComponent<ScrollRect>());
        Host.SetField(Ranking, "failedRunTintColor", Failed);
        Host.SetField(Ranking, "successfulRunTintColor", Succeeded);
        for (int i = 0; i < 4; i++)
            Host.SetField(Ranking, new[] { "traitSpritesGender", "traitSpritesSkinColor", "traitSpritesSexuality", "traitSpritesImmigration" }[i],
                TraitNames[i].Select(n => new Sprite { name = n }).ToArray());
        // Program waits for this flag before it clicks Next.
        Ranking.scrollComplete.AddListener(() => Scrolled = true);
        Host.SetField(Ranking, "nextSceneBuildIndex", 1);
        Next = ButtonFor("Next", Ranking.TransitionToNextScene);
    }

    #endregion

    /// <summary>The host's animation clips: what an Animator was told plays for its length, then the clip's event reaches its object.</summary>
    private static class Clips
    {
        /// <summary>
        /// Each watched Animator is kept with its clips: state name, length in seconds and the
        /// message to send at the end.
        /// </summary>
        private static readonly List<(Animator animator, (string state, float seconds, string message)[] clips)> Watched = new();
        /// <summary>
        /// Clips that were started and are waiting for Time.time to reach their due time.
        /// </summary>
        private static readonly List<(float due, GameObject target, string message)> Playing = new();

        public static void Clear()
        {
            Watched.Clear();
            Playing.Clear();
        }

        public static void Watch(Animator animator, params (string, float, string)[] clips) => Watched.Add((animator, clips));

        public static void Tick()
        {
            // Both loops walk over copies, since a message handler may watch another animator or
            // start another clip while the loop runs.
            foreach (var (animator, clips) in Watched.ToArray())
            {
                // An animator that Unity has destroyed compares as false and is skipped.
                if (!animator) continue;
                // Every state the Animator was told is drained. A state with no matching clip is
                // dropped without effect.
                while (animator.told.Count > 0)
                {
                    var told = animator.told.Dequeue();
                    // Playing Respawn at Time.time 5.0 queues InvokeRespawnAnimationComplete for
                    // the first Tick at or after 6.0.
                    foreach (var clip in clips.Where(c => c.state == told))
                        Playing.Add((Time.time + clip.seconds, animator.gameObject, clip.message));
                }
            }
            foreach (var clip in Playing.ToArray())
            {
                if (Time.time < clip.due) continue;
                // The entry is removed before its message is sent, so a handler that ticks again
                // cannot deliver it twice.
                Playing.Remove(clip);
                // The target may have been destroyed while the clip played. In that case the
                // message is dropped.
                if (clip.target) clip.target.SendMessage(clip.message);
            }
        }
    }

    /// <summary>The host's physics: trigger zones one unit high around points, and a jump's flight and landing.</summary>
    private static class Physics
    {
        private static readonly List<(GameObject zone, float halfWidth)> Zones = new();
        /// <summary>
        /// Holds the zones the player is inside, and also the thrown objects that have already left
        /// the bounds. Each exit message is therefore sent once.
        /// </summary>
        private static readonly HashSet<GameObject> Inside = new();
        private static readonly List<GameObject> Walls = new();
        private static readonly List<Transform> Spawners = new();
        /// <summary>
        /// This collider is passed as the other side when a thrown object leaves the level.
        /// </summary>
        private static readonly Collider2D Bounds = new GameObject("bounds").AddComponent<Collider2D>();
        private static GameObject _body;
        private static PlatformerMotor2D _motor;
        /// <summary>
        /// The Time.time at which the current jump lands.
        /// </summary>
        private static float _landing;

        public static void Clear()
        {
            Zones.Clear();
            Inside.Clear();
            Walls.Clear();
            Spawners.Clear();
        }

        public static void Wall(GameObject wall) => Walls.Add(wall);

        /// <summary>What the spawner makes moves by its rigidbody and leaves the level's bounds, forty units wide.</summary>
        public static void Spawner(Transform spawner) => Spawners.Add(spawner);

        public static void Zone(GameObject zone, float halfWidth) => Zones.Add((zone, halfWidth));

        public static void Player(GameObject body)
        {
            _body = body;
            _motor = body.GetComponent<PlatformerMotor2D>();
            // The body starts on the ground.
            _motor.grounded = true;
            _motor.onJump += () =>
            {
                // A jump pressed in mid-air does nothing. Only a grounded jump lifts the body 2
                // units, for 0.8 seconds.
                if (!_motor.grounded) return;
                _motor.grounded = false;
                _body.transform.position = _body.transform.position + new Vector3(0, 2);
                _landing = Time.time + 0.8f;
            };
        }

        public static void Tick()
        {
            // Thrown objects keep moving even while the player is inactive, because this loop runs
            // before the check on the player.
            foreach (var spawner in Spawners.Where(s => s))
                foreach (Transform thrown in spawner)
                {
                    if (thrown.TryGetComponent(out Rigidbody2D body))
                        thrown.position = thrown.position + (Vector3)(body.velocity * Time.deltaTime);
                    // The bounds are centered on x = 10, 20 to either side, so x runs from -10 to
                    // 30.
                    if (Math.Abs(thrown.position.x - 10) > 20 && Inside.Add(thrown.gameObject))
                        thrown.gameObject.SendMessage("OnTriggerExit2D", Bounds);
                }
            // While GamePlayManager keeps the player deactivated, walls, landing and zones are all
            // skipped.
            if (!_body || !_body.activeInHierarchy) return;
            foreach (var wall in Walls)
                if (wall && wall.activeInHierarchy && Math.Abs(_body.transform.position.x - wall.transform.position.x) < 0.5f)
                    _body.transform.position = new Vector3(wall.transform.position.x - 0.5f, _body.transform.position.y);
            if (!_motor.grounded && Time.time >= _landing)
            {
                var position = _body.transform.position;
                // Landing always puts the body back at height 0, whatever height it had.
                _body.transform.position = new Vector3(position.x, 0);
                _motor.grounded = true;
                _motor.onLanded?.Invoke();
            }
            var at = _body.transform.position;
            foreach (var (zone, halfWidth) in Zones)
            {
                if (!zone) continue;
                var offset = at - zone.transform.position;
                // A zone covers its half-width to either side of its point and one unit upward
                // from it. An inactive zone counts as empty, so deactivating it while the player
                // is inside sends an exit.
                bool inside = zone.activeInHierarchy && Math.Abs(offset.x) <= halfWidth && offset.y >= 0 && offset.y < 1;
                // Messages go out only when the state changes, so standing in a zone sends one
                // enter and no repeats.
                if (inside == Inside.Contains(zone)) continue;
                if (inside) Inside.Add(zone);
                else Inside.Remove(zone);
                // The other collider is the player's own Collider2D, added when the character was
                // built.
                zone.SendMessage(inside ? "OnTriggerEnter2D" : "OnTriggerExit2D", _body.GetComponent<Collider2D>());
            }
        }
    }
}
