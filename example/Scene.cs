/*
 * Builds the game scene in code and drives it through text commands. Build makes every object
 * under a root kept inactive while each script's serialized fields are filled by reflection
 * through Set and Rows, so activating the root wakes all scripts with their references already in
 * place. Command turns a line into a UiManager button call, a wait, a drag or a tap, each run as
 * frames of Step seconds through Host. Screen prints the state, the shown UI and the objects in
 * play, reporting only the sounds and addresses added since its last call. Build must come first,
 * as the other methods read the fields it fills.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The scene, built in code as loading it would build it: every object under one inactive root,
/// every serialized field set, then the root activated. The start and the tests both drive it
/// through the commands below. Art is blank named placeholders.
/// </summary>
public class Scene
{
    /// <summary>
    /// Length in seconds of every frame this class runs; Wait turns a span into whole frames of it,
    /// so one second is 50 frames.
    /// </summary>
    public const float Step = 0.02f;
    /// <summary>
    /// The platform's x and z scale. Hole triggers are children of the scaled platform, so their
    /// positions and sizes are divided by this to land at the world offsets given in the boards
    /// table.
    /// </summary>
    private const float PlatformSize = 20;
    /// <summary>
    /// Indexed by GameManager.GetGameState() in Screen, so a state outside 0 to 4 throws
    /// IndexOutOfRangeException there.
    /// </summary>
    private static readonly string[] StateNames = { "start", "playing", "game over", "platform shop", "second shop" };

    public GameManager Manager;
    public UiManager Buttons;
    public PlatformController GamePlatform;
    public Transform Canvas;
    public RectTransform Carousel;
    /// <summary>
    /// How many Host.Sounds and Host.Addresses entries earlier Screen calls already printed; each
    /// call prints only what lies past these counts and then moves them to the lists' current ends.
    /// </summary>
    private int soundsShown;
    private int addressesShown;

    /// <summary>
    /// Returns the scene only after the root is activated and one frame has run, so every reference
    /// a script could read when it wakes has to be set before that activation.
    /// </summary>
    public static Scene Build()
    {
        var scene = new Scene();
        GameObject root = Make("Scene", null);
        // With the root inactive, AddComponent wakes no script; were it active, each script would
        // get Awake and OnEnable the moment it is added, with its fields still unset.
        root.SetActive(false);
        Transform world = root.transform;
        // As the root's first child, this object's GameManager gets Awake before every other
        // script, and OnEnable before every other OnEnable, when the root is activated, since
        // SyncTree walks the tree in order.
        GameObject managerObject = Make("GameManager", world);

        GameObject camera = Make("Main Camera", world, typeof(Camera));
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, 30, 0);

        // Assets: blank placeholders, each known by its name.
        Material white = Asset<Material>("White");
        // One mesh per row of the boards table, picked there by row number b rather than by board
        // index.
        Mesh[] meshes = Enumerable.Range(0, 5).Select(i => Asset<Mesh>("BoardMesh" + i)).ToArray();
        AudioClip click = Asset<AudioClip>("Click");

        GameObject platformObject = Make("Platform", world, typeof(PlatformController), typeof(Rigidbody), typeof(MeshFilter), typeof(MeshRenderer), typeof(MeshCollider));
        platformObject.tag = "Platform";
        platformObject.transform.localScale = new Vector3(PlatformSize, 1, PlatformSize);
        // Kinematic, so gravity and collisions never move the platform; only changes to its
        // transform do.
        platformObject.GetComponent<Rigidbody>().isKinematic = true;
        var platform = platformObject.GetComponent<PlatformController>();
        // Private serialized fields are filled by name through Set; public ones, such as
        // fallBelowPlatformSpeed below, are assigned directly.
        Set(platform, "rotationSpeed", 5f, "maxDeltaTouch", 20f, "maxRotation", 20f);
        scene.GamePlatform = platform;
        // Each board's light and hole triggers are put under this, so they take the platform's
        // scale and tilt.
        Transform lightsAndColliders = Make("LightsAndColliders", platformObject.transform).transform;
        GameObject plane = Make("Plane", world);

        GameObject templates = Make("Templates", world);
        // Templates stay under this inactive object so they never wake or show; a copy keeps its
        // template's own activeSelf, which is true, so a copy placed under an active parent wakes
        // at once.
        templates.SetActive(false);
        ParticleSystem explosion = Make("Explosion", templates.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        ParticleSystem diamondEffect = Make("DiamondEffect", templates.transform, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        GameObject ballObject = Make("Ball", templates.transform, typeof(BallController), typeof(Rigidbody), typeof(AudioSource), typeof(MeshRenderer), typeof(CapsuleCollider));
        ballObject.tag = "Ball";
        var ball = ballObject.GetComponent<BallController>();
        ball.fallBelowPlatformSpeed = 10;
        Set(ball, "ballHit", Asset<AudioClip>("BallHit"), "ballExplode", Asset<AudioClip>("Explode"), "platform", platform,
            "explosionEffect", explosion, "mainCamera", camera.GetComponent<Camera>());
        GameObject diamondObject = Make("Diamond", templates.transform, typeof(DiamondHandler), typeof(CapsuleCollider));
        // A trigger, so the diamond reports overlaps instead of blocking other colliders.
        diamondObject.GetComponent<CapsuleCollider>().isTrigger = true;
        Set(diamondObject.GetComponent<DiamondHandler>(), "diamondEffect", diamondEffect, "diamondSound", Asset<AudioClip>("Diamond"),
            "mainCameraTransform", camera.transform);

        // The UI: one panel for each state, the buttons being the UiManager methods of their names.
        Transform canvas = Ui("Canvas", world, typeof(UiManager), typeof(AudioSource)).transform;
        scene.Canvas = canvas;
        GameObject startPanel = Ui("StartPanel", canvas);
        Text bestScoreStart = Label("BestScore", startPanel);
        Text diamondsStart = Label("Diamonds", startPanel);
        Image musicButton = Ui("MusicButton", startPanel.transform, typeof(Image)).GetComponent<Image>();
        Boxes(startPanel, "PlayButton", "ShopButton", "Shop2Button", "RateButton");

        GameObject gamePanel = Ui("GamePanel", canvas);
        Text scoreInGame = Label("Score", gamePanel);
        Text diamondsInGame = Label("Diamonds", gamePanel);
        // These three labels are handed to both the ItemSpawner and the GameManager below, so both
        // scripts write to the same Text objects.
        Text onlyYellow = Label("OnlyYellowTime", gamePanel);
        Text onlyBlue = Label("OnlyBlueTime", gamePanel);
        Text stopRed = Label("NoRedTime", gamePanel);
        // Six labels, the same count as boostsPrices and as the second shop's price and quantity
        // labels.
        Text[] boostCounts = Enumerable.Range(0, 6).Select(i => Label("Boost" + i, gamePanel)).ToArray();

        GameObject overPanel = Ui("GameOverPanel", canvas, typeof(GameOverPlayer), typeof(AudioSource));
        Set(overPanel.GetComponent<GameOverPlayer>(), "gameOverSfx", Asset<AudioClip>("GameOver"));
        // Order matters: entries 0, 1 and 2 are passed below as the new-mode, new-platform and
        // new-record panels to both UiManager and GameManager, and Screen prints each one's
        // Animator "position".
        RectTransform[] overPanels = new[] { "NewModePanel", "NewPlatformPanel", "NewRecordPanel" }
            .Select(n => (RectTransform)Ui(n, overPanel.transform, typeof(Animator)).transform).ToArray();
        Boxes(overPanels[0].gameObject, "CheckNewMode", "SkipNewMode");
        RectTransform replay = Boxes(overPanel, "ReplayButton", "BackToStartButton")[0];

        GameObject shopPanel = Ui("ShopPanel", canvas, typeof(ShopHandler), typeof(AudioSource));
        var carousel = (RectTransform)Ui("Carousel", shopPanel.transform).transform;
        scene.Carousel = carousel;
        RectTransform[] boardPanels = { (RectTransform)Ui("OneBallBoards", carousel).transform, (RectTransform)Ui("TwoBallBoards", carousel).transform };
        // Entries 0 and 1 become GameManager's shop1BallButton and shop2BallsButton, and entry 2
        // is the choose button given to both ShopHandler and UiManager.
        RectTransform[] shopButtons = Boxes(shopPanel, "PlatformsButton1Ball", "PlatformsButton2Balls", "ChoosePlatform", "BackToStartButton");
        RectTransform locked = (RectTransform)Ui("LockedPanel", shopPanel.transform).transform;
        RectTransform buy = Boxes(shopPanel, "BuyPanel")[0];
        Set(shopPanel.GetComponent<ShopHandler>(), "platformsPanel", carousel, "buyPanel", buy, "lockedPanel", locked,
            "chooseButton", shopButtons[2], "platformsPanel1Ball", boardPanels[0], "platformsPanel2Balls", boardPanels[1],
            "diamondsPriceText", Label("Price", buy.gameObject), "ballsPriceText", Label("Price", locked.gameObject),
            "ballsShopText", Label("BestScore", shopPanel), "snapSpeed", 20f, "swipeSpeed", 0.05f, "velocityMultiplier", 0.005f,
            "velocitySpeed", 1f, "velocityMinSpeed", 0.1f, "minTouchSwipe", 100f, "minLightIntensity", 0f, "maxLightIntensity", 2f,
            "swipeOutOfRange", 3f, "minScale", new Vector3(1, 1, 1), "maxScale", new Vector3(1.5f, 1.5f, 1.5f), "uiSfx", click);
        // The same 10 as the spacing of the boards along the carousel below.
        shopPanel.GetComponent<ShopHandler>().platformOffset = 10;

        GameObject shop2Panel = Ui("Shop2Panel", canvas, typeof(Shop2Handler));
        GameObject boostsPanel = Ui("BoostsPanel", shop2Panel.transform);
        GameObject colorsPanel = Ui("ColorsPanel", shop2Panel.transform);
        Material[] colours = { white, Asset<Material>("Orange"), Asset<Material>("Green") };
        // One BuyColor panel per material; the same array becomes the manager's platformMaterials,
        // so the two counts always agree.
        for (int i = 0; i < colours.Length; i++)
        {
            Ui("BuyColor" + i, colorsPanel.transform, typeof(BuyColorPanel));
        }
        RectTransform[] shop2Buttons = Boxes(shop2Panel, "BoostsButton", "ColorsButton", "BackToStartButton");
        Set(shop2Panel.GetComponent<Shop2Handler>(), "diamondsText", Label("Diamonds", shop2Panel), "boostsPanel", boostsPanel.transform,
            "colorsPanel", colorsPanel.transform, "boostsButton", shop2Buttons[0], "colorsButton", shop2Buttons[1],
            "onlyYellowBallsLocked", Ui("OnlyYellowLocked", boostsPanel.transform).transform,
            "onlyBlueBallsLocked", Ui("OnlyBlueLocked", boostsPanel.transform).transform, "boostsButtonsY", 0, "colorsButtonsY", 100,
            "boostsPriceTexts", Enumerable.Range(0, 6).Select(i => Label("Price" + i, boostsPanel)).ToArray(),
            "boostsQuantityTexts", Enumerable.Range(0, 6).Select(i => Label("Quantity" + i, boostsPanel)).ToArray());
        // Saved with every panel shown, so that every board wakes with the scene, but for the
        // game-over panel, which would sound; the first state hides the rest.
        overPanel.SetActive(false);

        // Boards: price, blue balls, and holes as (x, z, radius, ball type).
        var boards = new[]
        {
            (0, false, new[] { (5f, 5f, 2f, 1) }),
            (5, false, new[] { (-5f, 5f, 2f, 1), (5f, -5f, 2f, 1) }),
            (10, false, new[] { (0f, 6f, 1.5f, 1), (-6f, -4f, 1.5f, 1), (6f, -4f, 1.5f, 1) }),
            (0, true, new[] { (-5f, 5f, 2f, 1), (5f, 5f, 2f, 2) }),
            (5, true, new[] { (-5f, -5f, 1.5f, 1), (5f, 5f, 1.5f, 2) }),
        };
        // One clip shared by every hole trigger of every board.
        AudioClip scoreClip = Asset<AudioClip>("Score");
        for (int b = 0; b < boards.Length; b++)
        {
            (int price, bool blue, (float x, float z, float r, int type)[] holes) = boards[b];
            // Rows 0 to 2 are one-ball boards and rows 3 and 4 two-ball ones, so blue rows count
            // again from 0: row 4 gives index 1 and the name TwoBall1. This holds only while the
            // blue rows come last, starting at row 3.
            int index = blue ? b - 3 : b;
            string name = (blue ? "TwoBall" : "OneBall") + index;
            GameObject set = Make(name + "Set", lightsAndColliders, typeof(LightsAndColliders));
            Make("Light", set.transform, typeof(Light));
            foreach (var hole in holes)
            {
                GameObject trigger = Make("Hole" + hole.type, set.transform, typeof(Collider), typeof(AudioSource), typeof(WinChecker));
                trigger.GetComponent<Collider>().isTrigger = true;
                trigger.GetComponent<AudioSource>().clip = scoreClip;
                // A hole at x 5, z -5 lands at local (0.25, 0.5, -0.25), which the platform's
                // scale of 20 turns back into 5 and -5 world units from its centre.
                trigger.transform.localPosition = new Vector3(hole.x / PlatformSize, 0.5f, hole.z / PlatformSize);
                // The ball's unit box touches this square only while the ball's centre lies within
                // the hole's circle.
                float side = hole.r * (float)Math.Sqrt(2) - 1;
                // For radius 2, side is 2 × 1.414 − 1 ≈ 1.83, stored as 0.0914 so the platform's
                // scale makes it 1.83 world units; the y scale of 2 stays as is, the platform's
                // own y scale being 1.
                trigger.transform.localScale = new Vector3(side / PlatformSize, 2, side / PlatformSize);
                Set(trigger.GetComponent<WinChecker>(), "type", hole.type);
            }
            // The first board of each carousel gets PrimaryPlatform instead of Platform.
            GameObject board = Ui(name, boardPanels[blue ? 1 : 0], index == 0 ? typeof(PrimaryPlatform) : typeof(Platform), typeof(MeshFilter), typeof(MeshRenderer));
            // Boards stand 10 apart along x, so OneBall2 sits at x 20.
            board.transform.localPosition = new Vector3(index * 10, 0, 0);
            board.GetComponent<MeshFilter>().mesh = meshes[b];
            board.GetComponent<MeshRenderer>().material = white;
            Make("Light", board.transform, typeof(Light));
            var template = board.GetComponent<Platform>();
            template.price = price;
            template.spawnBlueBalls = blue;
            template.lightsAndColliders = set;
            // Unlike the triggers, these centres and radii stay in the table's own units, not
            // divided by PlatformSize.
            template.holes = holes.Select(h => new Platform.Holes { center = new Vector3(h.x, 0, h.z), radius = h.r }).ToArray();
        }

        GameObject items = Make("Items", world, typeof(ItemSpawner), typeof(AudioSource));
        var itemSpawner = items.GetComponent<ItemSpawner>();
        // A table's last row only closes the one before it: past it, the values stay as they were.
        Rows(itemSpawner, "spawnTimes", new[] { 0f, 2f, 3f }, new[] { 30f, 1.5f, 2.5f }, new[] { 60f, 1f, 2f }, new[] { 600f, 1f, 2f });
        Rows(itemSpawner, "spawnRanges", new[] { 0f, -6f, 6f }, new[] { 30f, -8f, 8f }, new[] { 600f, -8f, 8f });
        Rows(itemSpawner, "enemyChances", new[] { 0f, 0.2f }, new[] { 30f, 0.3f }, new[] { 600f, 0.3f });
        Rows(itemSpawner, "ballsStrength", new[] { 0f, 0.5f }, new[] { 30f, 0.8f }, new[] { 600f, 0.8f });
        Set(itemSpawner, "platform", platform, "ball", ball, "enemyMaterial", Asset<Material>("Red"), "yellowMaterial", Asset<Material>("Yellow"),
            "blueMaterial", Asset<Material>("Blue"), "onlyYellowBallsTimeText", onlyYellow, "onlyBlueBallsTimeText", onlyBlue,
            "stopRedBallsTimeText", stopRed, "ballY", 8f, "timerTest", Label("Timer", gamePanel),
            "spawnTimesTest", Label("SpawnTime", gamePanel), "weightTest", Label("Weight", gamePanel));
        GameObject diamonds = Make("Diamonds", world, typeof(DiamondSpawner));
        // The template is passed as its DiamondHandler; Instantiate on a component copies its
        // whole object and returns the copy's component.
        Set(diamonds.GetComponent<DiamondSpawner>(), "diamond", diamondObject.GetComponent<DiamondHandler>());
        // Both spawners start inactive, so their scripts stay unwoken and spawn nothing until
        // their objects are activated.
        items.SetActive(false);
        diamonds.SetActive(false);

        Set(canvas.GetComponent<UiManager>(), "uiSfx", click, "boostSfx", Asset<AudioClip>("Boost"), "errorSfx", Asset<AudioClip>("Error"),
            "musicOffSprite", Asset<Sprite>("MusicOff"), "musicOnSprite", Asset<Sprite>("MusicOn"), "musicButton", musicButton,
            "platform", platform, "shopHandler", shopPanel.GetComponent<ShopHandler>(), "shop2Handler", shop2Panel.GetComponent<Shop2Handler>(),
            "chooseButton", shopButtons[2], "platformsPanel", carousel, "newModePanel", overPanels[0], "newPlatformPanel", overPanels[1],
            "newRecordPanel", overPanels[2], "replayButton", replay);

        // Added under the inactive root, so it too waits for the activation below before waking.
        var manager = managerObject.AddComponent<GameManager>();
        scene.Manager = manager;
        scene.Buttons = canvas.GetComponent<UiManager>();
        Set(manager, "platform", platform, "items", itemSpawner, "diamonds", diamonds.GetComponent<DiamondSpawner>(),
            "platformsParent", carousel, "platforms1BallParent", boardPanels[0], "platforms2BallsParent", boardPanels[1],
            "plane", plane.transform, "lightsAndCollidersParent", lightsAndColliders, "uiManager", scene.Buttons,
            "startPanel", startPanel, "gamePanel", gamePanel, "gameOverPanel", overPanel, "shopPanel", shopPanel, "shop2Panel", shop2Panel,
            "bestScoreStartText", bestScoreStart, "diamondsStartText", diamondsStart, "scoreInGameText", scoreInGame,
            "diamondsInGameText", diamondsInGame, "scoreOverText", Label("Score", overPanel), "bestScoreOverText", Label("Best", overPanel),
            "gainedDiamondsOverText", Label("Gained", overPanel), "totalDiamondsOverText", Label("Total", overPanel), "replayButton", replay,
            "onlyYellowBallsTimeText", onlyYellow, "onlyBlueBallsTimeText", onlyBlue, "stopRedBallsTimeText", stopRed,
            "newModePanel", overPanels[0], "newPlatformPanel", overPanels[1], "newRecordPanel", overPanels[2],
            "shop1BallButton", shopButtons[0], "shop2BallsButton", shopButtons[1],
            "platformPositionInGame", new Vector3(0, 0, 0), "platformPositionOutOfGame", new Vector3(0, -5, 0));
        manager.boostsAmountTexts = boostCounts;
        manager.boostsPrices = new[] { 10, 10, 10, 5, 5, 5 };
        manager.unlockNewModePlatforms = new[] { 2 };
        manager.platformMaterials = colours;
        manager.platformColorPrice = 10;

        // Wakes every active script, Awake for all in tree order and then OnEnable for all; Items,
        // Diamonds, the game-over panel and the templates stay asleep, being inactive.
        root.SetActive(true);
        // One frame runs before the scene is returned, so the first command meets a scene that has
        // already stepped once.
        Host.Frame(Step);
        return scene;
    }

    /// <summary>
    /// One typed command: a UiManager method name with an optional whole number, `wait S`,
    /// `drag X0 Y0 X1 Y1` or `tap X Y`.
    /// </summary>
    public void Command(string line)
    {
        // Runs of spaces are ignored; an empty line leaves no words, so words[0] throws
        // IndexOutOfRangeException.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Every word after the first must parse as an invariant-culture number, with a dot as
        // decimal point, or FormatException is thrown before any command runs; "tap 120 40" gives
        // [120, 40].
        float[] numbers = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        switch (words[0])
        {
            case "wait":
                Wait(numbers[0]);
                break;
            case "drag":
                Drag(numbers[0], numbers[1], numbers[2], numbers[3]);
                break;
            case "tap":
                Tap(numbers[0], numbers[1]);
                break;
            default:
                // A button that the scene holds, named after its method, is pressed only while shown,
                // as a hidden one, such as a locked board's choose button, cannot be touched.
                Transform[] objects = Canvas.GetComponentsInChildren<Transform>(true).Where(t => t.name == words[0]).ToArray();
                // A name matching no object under the canvas skips this check, so such a method is
                // called whatever is shown; where several objects share the name, as
                // BackToStartButton does, one shown copy is enough.
                if (objects.Length > 0 && !objects.Any(t => t.gameObject.activeInHierarchy))
                {
                    throw new ArgumentException(words[0] + " is not shown");
                }
                // DeclaredOnly keeps members inherited from MonoBehaviour out of the commands; an
                // overloaded method name makes GetMethod throw AmbiguousMatchException.
                MethodInfo button = typeof(UiManager).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    ?? throw new ArgumentException("no such command: " + words[0]);
                // Each number is cast to int, truncating toward zero so 2.9 becomes 2; the count
                // must match the method's parameters or Invoke throws, and DoNotWrapExceptions
                // lets the method's own exception through unwrapped.
                button.Invoke(Buttons, BindingFlags.DoNotWrapExceptions, null, numbers.Select(n => (object)(int)n).ToArray(), null);
                // Called after every button, as the button ran outside any frame and may have
                // destroyed objects.
                Host.RemoveDestroyed();
                break;
        }
    }

    public void Wait(float seconds)
    {
        // Rounds to whole frames with banker's rounding: one second runs 50 frames, while a span
        // under half a Step, or a negative one, runs none.
        for (int i = (int)Math.Round(seconds / Step); i > 0; i--)
        {
            Host.Frame(Step);
        }
    }

    /// <summary>Touches, moves over ten frames and lifts.</summary>
    public void Drag(float x0, float y0, float x1, float y1)
    {
        // Twelve frames in all: one touch down, ten moves and one lift.
        const int Moves = 10;
        float dx = (x1 - x0) / Moves;
        float dy = (y1 - y0) / Moves;
        Touch(TouchPhase.Began, x0, y0, 0, 0);
        for (int i = 1; i <= Moves; i++)
        {
            // Each move carries the per-move step as its delta: a drag from (0, 0) to (100, 0)
            // moves to x 10, 20 and so on up to 100, each with delta (10, 0), so the last move
            // already sits at the end point.
            Touch(TouchPhase.Moved, x0 + dx * i, y0 + dy * i, dx, dy);
        }
        Touch(TouchPhase.Ended, x1, y1, 0, 0);
    }

    public void Tap(float x, float y)
    {
        Touch(TouchPhase.Began, x, y, 0, 0);
        Touch(TouchPhase.Ended, x, y, 0, 0);
    }

    private static void Touch(TouchPhase phase, float x, float y, float dx, float dy)
    {
        // Each touch runs a frame of its own, so every phase lasts exactly one Step.
        Host.Frame(Step, new Touch { phase = phase, position = new Vector2(x, y), deltaPosition = new Vector2(dx, dy) });
    }

    /// <summary>
    /// The state, each active UI object with its text, the platform's board, colour and tilt, the
    /// balls and diamonds, and the sounds and addresses recorded since the last call.
    /// </summary>
    public string Screen()
    {
        var screen = new StringBuilder();
        int state = Manager.GetGameState();
        screen.AppendLine("state " + state + " (" + StateNames[state] + ")");
        // Only the canvas's direct children that are shown: GetComponentsInChildren without
        // includeInactive leaves out inactive objects and their subtrees, so a hidden panel is not
        // listed at all.
        foreach (Transform panel in Canvas.GetComponentsInChildren<Transform>().Where(t => t.parent == Canvas))
        {
            // Skip(1) drops the panel itself, which is collected first; objects with a Light are
            // left out.
            IEnumerable<string> shown = panel.GetComponentsInChildren<Transform>().Skip(1)
                .Where(t => t.GetComponent<Light>() == null).Select(t => Describe(t.gameObject));
            screen.AppendLine(panel.name + ": " + string.Join(", ", shown));
        }
        if (GamePlatform.gameObject.activeInHierarchy)
        {
            Vector3 tilt = GamePlatform.transform.rotation.eulerAngles;
            screen.AppendLine(Format("platform: {0}, {1}, tilt x {2:0.0} z {3:0.0}", GamePlatform.GetComponent<MeshFilter>().mesh,
                GamePlatform.GetComponent<MeshRenderer>().material, Signed(tilt.x), Signed(tilt.z)));
        }
        string[] colours = { "red", "yellow", "blue" };
        // ballType indexes the colours array, so 0 prints red, 1 yellow and 2 blue;
        // FindObjectsOfType lists only active objects, so the template ball under the inactive
        // Templates object never appears, only copies in play.
        IEnumerable<string> balls = UnityEngine.Object.FindObjectsOfType<BallController>().Select(b => colours[b.ballType] + " " + b.transform.position);
        screen.AppendLine("balls: " + string.Join(", ", balls));
        screen.AppendLine("diamonds: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<DiamondHandler>().Select(d => d.transform.position)));
        screen.AppendLine("sounds: " + string.Join(", ", Host.Sounds.Skip(soundsShown)));
        screen.AppendLine("addresses: " + string.Join(", ", Host.Addresses.Skip(addressesShown)));
        // Recorded after printing, so the next call starts where this one ended.
        soundsShown = Host.Sounds.Count;
        addressesShown = Host.Addresses.Count;
        return screen.ToString();
    }

    private string Describe(GameObject g)
    {
        string text = g.GetComponent<Text>()?.text;
        Image image = g.GetComponent<Image>();
        Platform board = g.GetComponent<Platform>();
        Animator animator = g.GetComponent<Animator>();
        // The first matching kind wins, in the order text, image, board, animator, so an object
        // with both a Text and an Image prints only its text.
        if (text != null)
        {
            return g.name + " \"" + text + "\"";
        }
        if (image != null)
        {
            return g.name + " [" + image.sprite + "]";
        }
        if (board != null)
        {
            // The board's scale and its brightest shop light; Max throws if lightsInShop is empty.
            return Format("{0} (size {1:0.00}, light {2:0.0})", g.name, g.transform.localScale.x, board.lightsInShop.Max(l => l.intensity));
        }
        if (animator != null)
        {
            return g.name + " (position " + animator.GetInteger("position") + ")";
        }
        // Among the plain objects, only the carousel adds its x position.
        return g.transform == Carousel ? Format("{0} (x {1:0.0})", g.name, Carousel.localPosition.x) : g.name;
    }

    private static float Signed(float angle)
    {
        // Maps eulerAngles' 0 to 360 range to −180 to 180: 350 becomes −10, while 180 itself stays
        // 180.
        return angle > 180 ? angle - 360 : angle;
    }

    private static string Format(string format, params object[] values)
    {
        // Invariant culture keeps a dot as decimal point whatever the machine's culture.
        return string.Format(CultureInfo.InvariantCulture, format, values);
    }

    private static GameObject Make(string name, Transform parent, params Type[] components)
    {
        return Attach(new GameObject(name), parent, components);
    }

    private static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        // Only the RectTransform type goes to the constructor; every script and other component is
        // added afterwards by Attach.
        return Attach(new GameObject(name, typeof(RectTransform)), parent, components);
    }

    // Scripts are added only once the object is under the inactive root, so none wakes early.
    private static GameObject Attach(GameObject g, Transform parent, Type[] components)
    {
        g.transform.parent = parent;
        foreach (Type type in components)
        {
            g.AddComponent(type);
        }
        return g;
    }

    private static Text Label(string name, GameObject parent)
    {
        return Ui(name, parent.transform, typeof(Text)).GetComponent<Text>();
    }

    /// <summary>Plain UI objects, such as the buttons, each named after the method it calls.</summary>
    private static RectTransform[] Boxes(GameObject panel, params string[] names)
    {
        return names.Select(n => (RectTransform)Ui(n, panel.transform).transform).ToArray();
    }

    private static T Asset<T>(string name) where T : UnityEngine.Object, new()
    {
        // The asset carries only its name, which is what Screen prints for meshes, materials and
        // sprites.
        return new T { name = name };
    }

    /// <summary>Sets serialized fields by name, as loading the scene would: name, value, name, value...</summary>
    private static void Set(object target, params object[] pairs)
    {
        // Arguments alternate name and value; an odd count makes pairs[i + 1] throw, and a value
        // of the wrong type makes SetValue throw ArgumentException.
        for (int i = 0; i < pairs.Length; i += 2)
        {
            Field(target.GetType(), (string)pairs[i]).SetValue(target, pairs[i + 1]);
        }
    }

    /// <summary>Fills a serialized table of the script's own row type, one row of values per entry.</summary>
    private static void Rows(object target, string name, params float[][] rows)
    {
        FieldInfo field = Field(target.GetType(), name);
        // The field must be an array, its element type being the row type; only the row type's
        // public instance fields become columns.
        Type rowType = field.FieldType.GetElementType();
        // Sorted by MetadataToken so the column order does not hang on GetFields, which promises
        // no order; values then go to columns by position.
        FieldInfo[] columns = rowType.GetFields().OrderBy(f => f.MetadataToken).ToArray();
        Array table = Array.CreateInstance(rowType, rows.Length);
        for (int i = 0; i < rows.Length; i++)
        {
            object row = Activator.CreateInstance(rowType);
            for (int j = 0; j < columns.Length; j++)
            {
                // Every value is a float, so each column must accept one; a row with fewer values
                // than columns throws IndexOutOfRangeException, and extra values are ignored.
                columns[j].SetValue(row, rows[i][j]);
            }
            table.SetValue(row, i);
        }
        field.SetValue(target, table);
    }

    private static FieldInfo Field(Type type, string name)
    {
        // NonPublic finds private fields declared on the type itself but not private ones of its
        // base classes, so such a field throws MissingFieldException here.
        return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?? throw new MissingFieldException(type.Name, name);
    }
}
