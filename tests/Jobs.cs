/*
 * Plays the game end to end. Each test builds a scene from saved key and value pairs with New or
 * Playing, then drives it with the commands a player's buttons, drags, taps and waits would send.
 * It reads back panel texts, PlayerPrefs, the sounds in Host.Sounds and the objects left in the
 * scene. Timed checks pair a Wait just short of a moment with one just past it, so the change must
 * fall inside that window. The asserts read game state 0 as the start screen, 1 as a run, 2 as
 * game over, 3 as the board shop and 4 as the second shop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>One short test for each job of the game, played as the start plays it.</summary>
public class Jobs
{
    /// <summary>
    /// The saved board index 1 selects BoardMesh1 for both the mesh and the collider, and the
    /// OneBall1Set light set. The best score comes from bestScore1_1, so 7 shows while the board
    /// waits at y -5, level.
    /// </summary>
    [Fact]
    public void StartScreenShowsTheSavedBoardScoreAndColour()
    {
        Scene scene = New(("currentPlatform", 1), ("bestScore1_1", 7), ("diamonds", 12), ("platformMaterial", 2), ("platformColor2", 1));

        Assert.Equal(0, scene.Manager.GetGameState());
        Assert.Equal("7", Text(scene, "StartPanel/BestScore"));
        Assert.Equal("12", Text(scene, "StartPanel/Diamonds"));
        Transform platform = scene.GamePlatform.transform;
        Assert.Equal(-5, platform.position.y);
        Assert.Equal(Vector3.zero, platform.rotation.eulerAngles);
        Assert.Equal("BoardMesh1", platform.GetComponent<MeshFilter>().mesh.name);
        Assert.Equal("BoardMesh1", platform.GetComponent<MeshCollider>().sharedMesh.name);
        Assert.Equal("Green", platform.GetComponent<MeshRenderer>().material.name);
        string[] sets = platform.GetComponentsInChildren<LightsAndColliders>().Select(l => l.name).ToArray();
        Assert.Equal(new[] { "OneBall1Set" }, sets);
    }

    /// <summary>
    /// A saved boost count shows on its slot ("boost2" 3 gives "3"), and an unsaved one shows "0".
    /// Play raises the board from -5 to 0 and starts exactly one of each spawner.
    /// </summary>
    [Fact]
    public void PlayMovesThePlatformInAndStartsBothSpawners()
    {
        Scene scene = New(("boost2", 3));

        scene.Command("PlayButton");

        Assert.Equal(1, scene.Manager.GetGameState());
        Assert.Equal(0, scene.GamePlatform.transform.position.y);
        Assert.False(Shown(scene, "StartPanel"));
        Assert.Equal(new[] { "0", "0", "30s", "30s", "30s", "3", "0" },
            new[] { "Score", "Diamonds", "OnlyYellowTime", "OnlyBlueTime", "NoRedTime", "Boost2", "Boost0" }.Select(n => Text(scene, "GamePanel/" + n)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<ItemSpawner>());
        Assert.Single(UnityEngine.Object.FindObjectsOfType<DiamondSpawner>());
    }

    [Fact]
    public void BallsDropOutsideTheHolesInTheBoardsColours()
    {
        Scene scene = Playing();
        var seen = new List<BallController>();
        Host.Frame(Scene.Step);
        Assert.Equal("TIMER: 0", Text(scene, "GamePanel/Timer"));
        Assert.Equal("SPAWN TIME: 2 - 3", Text(scene, "GamePanel/SpawnTime"));
        Assert.Equal("WEIGHT: 0.5", Text(scene, "GamePanel/Weight"));

        // The loop ends once two ball types have been seen. On this board those two must be Red
        // and Yellow, while the type-2 board started below is asked for Blue.
        while (seen.Select(b => b.ballType).Distinct().Count() < 2)
        {
            BallController ball = Ball();
            Vector3 p = ball.transform.position;
            Assert.Equal(8, p.y);
            float range = Time.time < 30 ? 6 : 8;
            Assert.InRange(p.x, -range, range);
            Assert.InRange(p.z, -range, range);
            Assert.True((p.x - 5) * (p.x - 5) + (p.z - 5) * (p.z - 5) > 4, "a ball dropped into the hole");
            seen.Add(ball);
        }

        Assert.Equal(new[] { Red, Yellow }, seen.Select(b => b.ballType).Distinct().OrderBy(t => t));
        Playing(("currentPlatformType", 2));
        Ball(Blue);

        // A board whose hole covers the whole drop area: the spawner tries again each frame, and the game goes on.
        scene = New();
        // Within the first 30 seconds the drop square is ±6. Its farthest corner lies √72 ≈ 8.49
        // from the origin, inside radius 9, so no drop point is ever valid.
        scene.Manager.platforms[0][0].holes = new[] { new Platform.Holes { center = Vector3.zero, radius = 9 } };
        scene.Command("PlayButton");
        // Waiting on a background thread with a 10 second join turns an endless spawn loop into a
        // failed assert instead of a hung test run. Being a background thread, it cannot keep the
        // process alive.
        var frames = new Thread(() => scene.Wait(4)) { IsBackground = true };
        frames.Start();
        Assert.True(frames.Join(10000), "the spawner froze the game");
        Assert.Equal((1, 0), (scene.Manager.GetGameState(), Balls().Length));
    }

    /// <summary>
    /// Both asserts fit a tilt of one tenth of a degree per unit dragged. A vertical drag of 100
    /// gives 10° about x, and a horizontal drag of -50 gives 5° about z.
    /// </summary>
    [Fact]
    public void DraggingTiltsThePlatform()
    {
        Scene scene = Playing();

        scene.Command("drag 0 0 0 100");
        scene.Command("drag 0 0 -50 0");

        Vector3 tilt = scene.GamePlatform.transform.rotation.eulerAngles;
        Assert.Equal(10, tilt.x, 2);
        Assert.Equal(5, tilt.z, 2);
    }

    /// <summary>
    /// The tilt is half the landing offset in degrees, wrapped into 0–360 the way eulerAngles
    /// reports it. A ball at x 4, z -2 gives x tilt (-1 + 360) % 360 = 359 and z tilt (-2 + 360) %
    /// 360 = 358.
    /// </summary>
    [Fact]
    public void ALandingBallTiltsThePlatformTowardItsSide()
    {
        Scene scene = Playing();

        Until(() => Host.Sounds.Contains("BallHit"));

        Vector3 p = Balls().Single().transform.position;
        Vector3 tilt = scene.GamePlatform.transform.rotation.eulerAngles;
        Assert.Equal((p.z * 0.5f + 360) % 360, tilt.x, 2);
        Assert.Equal((-p.x * 0.5f + 360) % 360, tilt.z, 2);
    }

    /// <summary>
    /// (5, 5) is the hole's centre. A matching ball scores within one frame and is removed between
    /// 1.4 and 1.5 seconds later. A wrong ball ends the run between 0.45 and 0.55 seconds after it
    /// enters.
    /// </summary>
    [Fact]
    public void ABallInAHoleOfItsTypeScoresAndAWrongOneEndsTheGame()
    {
        Scene scene = Playing();
        BallController yellow = Ball(Yellow);

        Put(yellow, 5, 5);
        Host.Frame(Scene.Step);

        Assert.Equal("1", Text(scene, "GamePanel/Score"));
        Assert.Contains("Score", Host.Sounds);
        scene.Wait(1.4f);
        Assert.Contains(yellow, Balls());
        scene.Wait(0.1f);
        Assert.DoesNotContain(yellow, Balls());

        Put(Ball(Red), 5, 5);
        scene.Wait(0.45f);
        Assert.Equal(1, scene.Manager.GetGameState());
        scene.Wait(0.1f);
        Assert.Equal(2, scene.Manager.GetGameState());
    }

    /// <summary>
    /// x 30 lies past the board's edge. After 3 seconds the red ball falls at exactly -10. Gravity
    /// alone would give about -29.4 by then, so its fall speed is held at -10. A yellow ball off
    /// the other edge must end the run within 2.2 seconds.
    /// </summary>
    [Fact]
    public void AYellowBallOffTheEdgeEndsTheGameButARedOneFallsAway()
    {
        Scene scene = Playing();
        BallController red = Ball(Red);

        Put(red, 30, 0);
        scene.Wait(3);

        Assert.Equal(1, scene.Manager.GetGameState());
        Assert.True(red.transform.position.y < -9);
        Assert.Equal(-10, red.GetComponent<Rigidbody>().velocity.y);
        Put(Ball(Yellow), -30, 0);
        Until(() => scene.Manager.GetGameState() == 2, 2.2f);
    }

    /// <summary>
    /// The first diamond must appear between 5 and 10.1 seconds into the run and, like the balls,
    /// outside the hole. Moving a ball onto it collects it within one frame, with its sound and
    /// effect.
    /// </summary>
    [Fact]
    public void ABallTouchingADiamondCollectsIt()
    {
        Scene scene = Playing();
        DiamondHandler diamond = null;

        Until(() => (diamond = UnityEngine.Object.FindObjectsOfType<DiamondHandler>().FirstOrDefault()) != null, 10.1f);

        Assert.InRange(Time.time, 5, 10.1f);
        Vector3 p = diamond.transform.position;
        Assert.True((p.x - 5) * (p.x - 5) + (p.z - 5) * (p.z - 5) > 4, "a diamond in the hole");
        Put(Balls().First(), p.x, p.z);
        Host.Frame(Scene.Step);
        Assert.Equal("1", Text(scene, "GamePanel/Diamonds"));
        Assert.Contains("Diamond", Host.Sounds);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), e => e.name == "DiamondEffect");
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<DiamondHandler>());
    }

    /// <summary>
    /// The yellow ball scores 1 and is the only gain. The 3 saved diamonds stay the total, and 1 is
    /// saved as the new best under bestScore1_0. Every ball left is frozen, and the physics step
    /// then skips it.
    /// </summary>
    [Fact]
    public void GameOverShowsTheRunFreezesTheBallsAndSavesANewBest()
    {
        Scene scene = Playing(("diamonds", 3));
        Put(Ball(Yellow), 5, 5);

        Lose(scene);

        Assert.True(Shown(scene, "GameOverPanel"));
        Assert.Equal(new[] { "1", "BEST: 1", "0", "TOTAL: 3" },
            new[] { "Score", "Best", "Gained", "Total" }.Select(n => Text(scene, "GameOverPanel/" + n)));
        Assert.Equal(1, PlayerPrefs.GetInt("bestScore1_0"));
        Assert.True(Shown(scene, "GameOverPanel/NewRecordPanel"));
        Assert.Equal(3, Ui(scene, "GameOverPanel/NewRecordPanel").GetComponent<Animator>().GetInteger("position"));
        Assert.Contains("GameOver", Host.Sounds);
        Assert.All(Balls(), b => Assert.Equal(RigidbodyConstraints.FreezePosition, b.GetComponent<Rigidbody>().constraints));
    }

    /// <summary>
    /// After Replay and Play, one frame must leave no balls from the lost run. The score of 4 added
    /// in that run must then show as the best on the refreshed start screen.
    /// </summary>
    [Fact]
    public void ReplayAndBackReturnToARefreshedStartScreen()
    {
        Scene scene = Playing();
        scene.Manager.AddScore(4);
        Lose(scene);

        scene.Command("ReplayButton");
        scene.Command("PlayButton");
        Host.Frame(Scene.Step);

        Assert.Equal(1, scene.Manager.GetGameState());
        Assert.Empty(Balls());
        Lose(scene);
        scene.Command("BackToStartButton");
        Assert.Equal(0, scene.Manager.GetGameState());
        Assert.True(Shown(scene, "StartPanel"));
        Assert.Equal("4", Text(scene, "StartPanel/BestScore"));
    }

    /// <summary>
    /// With music off, no sound is recorded during a whole run and game over. Switching it back on
    /// records only its own Click.
    /// </summary>
    [Fact]
    public void MusicButtonSilencesEverySoundUntilItIsOnAgain()
    {
        Scene scene = New();

        scene.Command("MusicButton");
        scene.Command("PlayButton");
        Until(() => Balls().Length > 1);

        Assert.Equal(0, PlayerPrefs.GetInt("playMusic", 1));
        Assert.Equal("MusicOff", Ui(scene, "StartPanel/MusicButton").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Lose(scene);
        scene.Command("BackToStartButton");
        Assert.Empty(Host.Sounds);
        scene.Command("MusicButton");
        Assert.Equal("MusicOn", Ui(scene, "StartPanel/MusicButton").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal(new[] { "Click" }, Host.Sounds);
    }

    /// <summary>
    /// The centred board is scaled to 1.5 and the others to 1. A drag of 200 to the left moves the
    /// carousel by one board spacing of 10 to x -10, which centres OneBall1 at price 5. Buying it
    /// costs 20 - 5 = 15 and returns to the start screen.
    /// </summary>
    [Fact]
    public void PlatformShopSwipesSnapsBuysAndChooses()
    {
        Scene scene = New(("diamonds", 20));

        scene.Command("ShopButton");

        Assert.Equal(3, scene.Manager.GetGameState());
        Assert.Equal(1.5f, Ui(scene, "ShopPanel/Carousel/OneBallBoards/OneBall0").transform.localScale.x);
        Assert.True(Shown(scene, "ShopPanel/ChoosePlatform"));
        Assert.False(Shown(scene, "ShopPanel/PlatformsButton1Ball") || Shown(scene, "ShopPanel/PlatformsButton2Balls"));
        Host.Sounds.Clear();
        scene.Command("drag 200 0 0 0");
        scene.Command("wait 2");
        Assert.Equal(-10, scene.Carousel.localPosition.x);
        Assert.Equal(1.5f, Ui(scene, "ShopPanel/Carousel/OneBallBoards/OneBall1").transform.localScale.x);
        Assert.Equal(1, Ui(scene, "ShopPanel/Carousel/OneBallBoards/OneBall0").transform.localScale.x);
        Assert.Equal("5", Text(scene, "ShopPanel/LockedPanel/Price"));
        Assert.False(Shown(scene, "ShopPanel/ChoosePlatform"));
        Assert.Equal(new[] { "Click" }, Host.Sounds);

        scene.Command("BuyPlatform");
        Assert.Equal((0, 15, 1), (scene.Manager.GetGameState(), PlayerPrefs.GetInt("diamonds"), PlayerPrefs.GetInt("currentPlatform")));
        scene.Command("ShopButton");
        scene.Command("drag 0 0 200 0");
        scene.Command("wait 2");
        scene.Command("ChoosePlatform");
        Assert.Equal((0, 0, 1), (scene.Manager.GetGameState(), PlayerPrefs.GetInt("currentPlatform"), PlayerPrefs.GetInt("currentPlatformType")));

        // On a canvas off the world's origin, with a two-ball board current, a board set a hair short of
        // its place: the carousel keeps its height, the board snapped to is the one shown, and buying it
        // selects it with its type.
        scene = New(("diamonds", 20), ("2BallsModeEnabled", 1), ("currentPlatformType", 2));
        scene.Canvas.position = new Vector3(0, 5, 0);
        Ui(scene, "ShopPanel/Carousel/OneBallBoards/OneBall1").transform.localPosition = new Vector3(9.9999f, 0, 0);
        scene.Command("ShopButton");
        scene.Command("PlatformsButton1Ball");
        scene.Command("drag 200 0 0 0");
        scene.Command("wait 2");
        Assert.Equal((0f, 0f), (scene.Carousel.localPosition.y, scene.Carousel.localPosition.z));
        Assert.False(Shown(scene, "ShopPanel/ChoosePlatform"));
        scene.Command("BuyPlatform");
        Assert.Equal((1, 1), (PlayerPrefs.GetInt("currentPlatform"), PlayerPrefs.GetInt("currentPlatformType")));
    }

    /// <summary>
    /// Boost 3 costs 5 (22 → 17), and the locked boost 0 buys nothing and stays silent. Colour 1
    /// costs 10 (17 → 7), switches the board to Orange and leaves the shop.
    /// </summary>
    [Fact]
    public void SecondShopSellsBoostsAndColours()
    {
        Scene scene = New(("diamonds", 22));

        scene.Command("Shop2Button");

        Assert.Equal(4, scene.Manager.GetGameState());
        Assert.Equal("22", Text(scene, "Shop2Panel/Diamonds"));
        Assert.Equal("5", Text(scene, "Shop2Panel/BoostsPanel/Price3"));
        Assert.True(Shown(scene, "Shop2Panel/BoostsPanel/OnlyYellowLocked") && Shown(scene, "Shop2Panel/BoostsPanel/OnlyBlueLocked"));
        scene.Command("BuyBoost 3");
        Assert.Equal("Quantity: 1", Text(scene, "Shop2Panel/BoostsPanel/Quantity3"));
        Assert.Equal("17", Text(scene, "Shop2Panel/Diamonds"));
        Host.Sounds.Clear();
        scene.Command("BuyBoost 0");
        Assert.Empty(Host.Sounds);
        scene.Command("ColorsButton");
        Assert.Equal(new[] { false, true, true }, new[] { 0, 1, 2 }.Select(i => Shown(scene, "Shop2Panel/ColorsPanel/BuyColor" + i)));
        scene.Command("ChangeColorOfPlatform 1");
        Assert.Equal((0, 7, 1), (scene.Manager.GetGameState(), PlayerPrefs.GetInt("diamonds"), PlayerPrefs.GetInt("platformColor1")));
        Assert.Equal("Orange", scene.GamePlatform.GetComponent<MeshRenderer>().material.name);

        // With 7 diamonds left, boost 2 and colour 2 both fail with Error. Only the tab switches
        // click, and the shop stays open on its boosts tab.
        scene.Command("Shop2Button");
        Host.Sounds.Clear();
        scene.Command("BuyBoost 2");
        scene.Command("ColorsButton");
        scene.Command("ChangeColorOfPlatform 2");
        scene.Command("BoostsButton");
        Assert.Equal(new[] { "Error", "Click", "Error", "Click" }, Host.Sounds);
        Assert.Equal((4, 7), (scene.Manager.GetGameState(), PlayerPrefs.GetInt("diamonds")));
        Assert.True(Shown(scene, "Shop2Panel/BoostsPanel"));
    }

    /// <summary>
    /// Between them the boosts stretch both spawn bounds by 1.25 (2 - 3 becomes 2.5 - 3.75) and cut
    /// the weight by 0.8 (0.5 becomes 0.4). They replace the yellow-only timer with a blue-only one
    /// that reads about 29 after a second. Each boost plays one Boost sound and spends its single
    /// saved charge.
    /// </summary>
    [Fact]
    public void BoostsChangeTheRunAndUseACharge()
    {
        Scene scene = Playing(("currentPlatformType", 2), ("boost0", 1), ("boost1", 1), ("boost2", 1), ("boost3", 1), ("boost5", 1));

        scene.Command("RunBoost 0");
        Assert.All(new[] { Ball(), Ball() }, b => Assert.Equal(Yellow, b.ballType));
        scene.Command("RunBoost 1");
        scene.Command("RunBoost 3");
        scene.Command("RunBoost 5");
        scene.Command("RunBoost 2");
        scene.Wait(1);

        Assert.Equal((0, 30), (scene.Manager.onlyYellowBallsTimer, Mathf.RoundToInt(scene.Manager.onlyBlueBallsTimer + 1)));
        Assert.Equal("29s", Text(scene, "GamePanel/NoRedTime"));
        Assert.Equal("SPAWN TIME: 2.5 - 3.75", Text(scene, "GamePanel/SpawnTime"));
        Assert.Equal("WEIGHT: 0.4", Text(scene, "GamePanel/Weight"));
        Assert.Equal(new[] { "0", "0", "0", "0" }, new[] { 1, 2, 3, 5 }.Select(i => Text(scene, "GamePanel/Boost" + i)));
        Assert.Equal(0, PlayerPrefs.GetInt("boost3"));
        Assert.Equal(Enumerable.Repeat("Boost", 5), Host.Sounds.Where(s => s == "Boost"));
        Assert.All(new[] { Ball(), Ball() }, b => Assert.Equal(Blue, b.ballType));
    }

    /// <summary>
    /// The tap is made at the landed ball's x and z. Destroy mode ends after one explosion, so a
    /// tap on the next ball, once it is below 1.1, leaves that ball in place.
    /// </summary>
    [Fact]
    public void DestroyModeExplodesOneTappedBall()
    {
        Scene scene = Playing(("boost4", 1));
        Until(() => Host.Sounds.Contains("BallHit"));
        BallController ball = Balls().Single();
        Vector3 p = ball.transform.position;

        scene.Command("RunBoost 4");
        scene.Tap(p.x, p.z);

        Assert.DoesNotContain(ball, Balls());
        Assert.Contains("Explode", Host.Sounds);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<ParticleSystem>(), e => e.name == "Explosion");
        Assert.False(scene.Manager.destroyMode);
        BallController next = Ball();
        Until(() => next.transform.position.y < 1.1f);
        scene.Tap(next.transform.position.x, next.transform.position.z);
        Assert.Contains(next, Balls());
    }

    /// <summary>
    /// Skipping hides the offer, shows Replay and moves both other panels' animators to position
    /// -1. Accepting opens the board shop on two-ball boards, with type 2 and board 0 saved and
    /// TwoBall0 centred.
    /// </summary>
    [Fact]
    public void NewModeOpensTheTwoBallShopOrIsSkipped()
    {
        Scene scene = Unlocked();

        scene.Command("SkipNewMode");

        Assert.False(Shown(scene, "GameOverPanel/NewModePanel"));
        Assert.True(Shown(scene, "GameOverPanel/ReplayButton"));
        Assert.All(new[] { "NewRecordPanel", "NewPlatformPanel" },
            p => Assert.Equal(-1, Ui(scene, "GameOverPanel/" + p).GetComponent<Animator>().GetInteger("position")));
        scene = Unlocked();
        scene.Command("CheckNewMode");
        Assert.Equal((3, 2, 0), (scene.Manager.GetGameState(), PlayerPrefs.GetInt("currentPlatformType"), PlayerPrefs.GetInt("currentPlatform")));
        Assert.True(Shown(scene, "ShopPanel/Carousel/TwoBallBoards") && Shown(scene, "ShopPanel/PlatformsButton1Ball"));
        Assert.False(Shown(scene, "ShopPanel/Carousel/OneBallBoards"));
        Assert.Equal(1.5f, Ui(scene, "ShopPanel/Carousel/TwoBallBoards/TwoBall0").transform.localScale.x);
    }

    [Fact]
    public void RateOpensTheStorePage()
    {
        Scene scene = New();

        scene.Command("RateButton");

        Assert.StartsWith("market://details?id=", Host.Addresses.Single());
        Assert.Equal(new[] { "Click" }, Host.Sounds);
    }

    /// <summary>A game over on board 1 that crosses board 2's price and so unlocks two-ball mode.</summary>
    internal static Scene Unlocked()
    {
        Scene scene = Playing(("currentPlatform", 1), ("bestScore1_0", 5));
        scene.Manager.AddScore(10);
        Lose(scene);
        // Both scenes in NewModeOpensTheTwoBallShopOrIsSkipped start from this shown offer.
        Assert.True(Shown(scene, "GameOverPanel/NewModePanel"));
        return scene;
    }
}
