/*
 * Exercises the game's rules through the shared helpers from Play, which build a fresh or already
 * playing scene, send UI commands and drag gestures, step frames and read UI text, panels and
 * saved PlayerPrefs. Each test sets the starting prefs or tilt, drives the scene and asserts on
 * the visible result. The private helpers at the end wrap repeated command sequences so the
 * game-over tests read as score, lose and replay.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>The rules that the jobs rest on, related cases grouped.</summary>
public class Rules
{
    [Fact]
    public void ALandingTiltIsClampedToMaxRotationOnEachSideAndWraps()
    {
        // From (x, z), a ball landing at (ball x, ball z) with strength 0.5 gives (x, z).
        var cases = new[]
        {
            (18f, 342f, 8f, 8f, 20f, 340f),
            (25f, 330f, 0f, -8f, 25f, 330f),
            (0f, 0f, 2f, -2f, 359f, 359f),
        };
        foreach ((float x, float z, float ballX, float ballZ, float expectedX, float expectedZ) in cases)
        {
            // A fresh playing scene per case keeps one case's tilt and ball from leaking into the
            // next.
            Scene scene = Playing();
            BallController ball = Ball();
            scene.GamePlatform.transform.rotation = Quaternion.Euler(new Vector3(x, 0, z));

            Put(ball, ballX, ballZ);
            // One frame is enough for the landing to apply its tilt. In the second case the start
            // is already past the limit and the expected value equals the start, so a landing
            // there leaves the tilt as it is.
            Host.Frame(Scene.Step);

            Vector3 tilt = scene.GamePlatform.transform.rotation.eulerAngles;
            // eulerAngles reports angles in 0 to 360, so a tilt just below zero reads as 359; that
            // is the wrap the third case expects.
            Assert.Equal(expectedX, tilt.x, 0.01);
            Assert.Equal(expectedZ, tilt.z, 0.01);
        }
    }

    [Fact]
    public void DragTiltStopsPastMaxRotationButDragsBackAndWraps()
    {
        // From (x, z), a drag of ten steps of one degree (up, down, left or right) gives (x, z).
        var cases = new[]
        {
            (19.5f, 0f, "0 0 0 100", 20.5f, 0f),
            (25f, 0f, "0 100 0 0", 15f, 0f),
            (340.5f, 0f, "0 100 0 0", 339.5f, 0f),
            (335f, 0f, "0 0 0 100", 345f, 0f),
            (0.5f, 0f, "0 100 0 0", 350.5f, 0f),
            (0f, 19.5f, "100 0 0 0", 0f, 20.5f),
            (0f, 340.5f, "0 0 100 0", 0f, 339.5f),
        };
        foreach ((float x, float z, string drag, float expectedX, float expectedZ) in cases)
        {
            Scene scene = Playing();
            scene.GamePlatform.transform.rotation = Quaternion.Euler(new Vector3(x, 0, z));

            // From 19.5 only one degree of the ten is applied, giving 20.5, while from 25 all ten
            // apply back toward zero, giving 15. So a drag is refused once the tilt is past the
            // limit, but never when it moves back.
            scene.Command("drag " + drag);

            Vector3 tilt = scene.GamePlatform.transform.rotation.eulerAngles;
            Assert.Equal(expectedX, tilt.x, 0.01);
            Assert.Equal(expectedZ, tilt.z, 0.01);
        }
    }

    [Fact]
    public void PlatformShopListsBoardsUpToTheFirstLockedOne()
    {
        // With nothing scored, boards 0 and 1 are listed: the swipe stops at board 1, locked.
        Scene scene = New();
        scene.Command("ShopButton");
        Swipe(scene);
        Swipe(scene);
        // Each listed board moves the carousel by 10, so two swipes stopping at -10 show the
        // second swipe went nowhere past board 1.
        Assert.Equal(-10, scene.Carousel.localPosition.x);
        Assert.Equal("5", Text(scene, "ShopPanel/LockedPanel/Price"));
        Assert.False(Shown(scene, "ShopPanel/ChoosePlatform"));
        // With board 1 locked, the ChoosePlatform command throws instead of changing the current
        // board, and the saved board stays 0.
        Assert.Throws<System.ArgumentException>(() => scene.Command("ChoosePlatform"));
        Assert.Equal(0, PlayerPrefs.GetInt("currentPlatform"));

        // Board 0's best reaches board 1's price: board 1 can be chosen, and board 2 is listed, locked.
        scene = New(("bestScore1_0", 5), ("2BallsModeEnabled", 1));
        scene.Command("ShopButton");
        Assert.True(Shown(scene, "ShopPanel/PlatformsButton1Ball") && Shown(scene, "ShopPanel/PlatformsButton2Balls"));
        Swipe(scene);
        Assert.True(Shown(scene, "ShopPanel/ChoosePlatform"));
        Assert.False(Shown(scene, "ShopPanel/LockedPanel"));
        Swipe(scene);
        Swipe(scene);
        // Three swipes stop at -20, one board further than before, because board 2 is now listed
        // but still locked.
        Assert.Equal(-20, scene.Carousel.localPosition.x);
        Assert.Equal("10", Text(scene, "ShopPanel/LockedPanel/Price"));
    }

    [Fact]
    public void SpawnerPicksTheTableRowOfTheGameTime()
    {
        Scene scene = Playing();

        // A row holds from its time up to the next row's; past the last row's time the values stay.
        var cases = new[] { (29.9f, "2 - 3", "0.5"), (45f, "1.5 - 2.5", "0.8"), (60.5f, "1 - 2", "0.8"), (10f, "2 - 3", "0.5"), (700f, "2 - 3", "0.5") };
        foreach ((float timer, string spawnTime, string weight) in cases)
        {
            // The timer is written directly, and the same scene is reused. The jump back to 10
            // after 60.5 checks that the row is looked up from the timer each frame rather than
            // only moving forward.
            scene.Manager.gameTimer = timer;
            Host.Frame(Scene.Step);

            Assert.Equal("SPAWN TIME: " + spawnTime, Text(scene, "GamePanel/SpawnTime"));
            Assert.Equal("WEIGHT: " + weight, Text(scene, "GamePanel/Weight"));
        }
    }

    [Fact]
    public void BoostsAreRefusedWhenNoneIsLeftOrOneRunsOrInOneBallMode()
    {
        Scene scene = Playing(("boost0", 1), ("boost2", 2), ("boost4", 2));
        // Clearing the recorded sounds leaves only the six boost responses to compare.
        Host.Sounds.Clear();

        foreach (string boost in new[] { "1", "0", "2", "2", "4", "4" })
        {
            scene.Command("RunBoost " + boost);
        }

        // Boost 1 has no count saved, so it errors. Each of 2 and 4 succeeds once and errors on
        // the immediate repeat while it runs. Boost 0 errors despite a count of 1.
        Assert.Equal(new[] { "Error", "Error", "Boost", "Error", "Boost", "Error" }, Host.Sounds);
        // Only successful boosts spend a count: 2 and 4 drop from 2 to 1, and 0 keeps its 1.
        Assert.Equal(new[] { 1, 0, 1, 1 }, new[] { 0, 1, 2, 4 }.Select(i => PlayerPrefs.GetInt("boost" + i)));
        Assert.Equal(new[] { "1", "1", "1" }, new[] { 0, 2, 4 }.Select(i => Text(scene, "GamePanel/Boost" + i)));
    }

    [Fact]
    public void GameOverUnlocksTheNextBoardAndTwoBallModeOnce()
    {
        // A new best below board 1's price is a record alone.
        Scene scene = Playing(("bestScore1_0", 2));
        End(scene, 3);
        Assert.Equal((true, false, false), Panels(scene));
        // The position integer falls as more panels are shown: 3 with one panel, 2 with two, 1
        // with three.
        Assert.Equal(3, Position(scene, "NewRecordPanel"));
        Assert.Equal(0, PlayerPrefs.GetInt("currentPlatform"));

        // Crossing board 1's price unlocks it and makes it current.
        Again(scene);
        End(scene, 6);
        Assert.Equal((true, true, false), Panels(scene));
        Assert.Equal((2, 2), (Position(scene, "NewRecordPanel"), Position(scene, "NewPlatformPanel")));
        Assert.Equal((1, 0), (PlayerPrefs.GetInt("currentPlatform"), PlayerPrefs.GetInt("2BallsModeEnabled")));

        // Reaching board 2, the listed one, also grants two-ball mode.
        Again(scene);
        End(scene, 12);
        Assert.Equal((true, true, true), Panels(scene));
        Assert.False(Shown(scene, "GameOverPanel/ReplayButton"));
        Assert.Equal((1, 1), (Position(scene, "NewRecordPanel"), Position(scene, "NewPlatformPanel")));
        Assert.Equal((2, 1), (PlayerPrefs.GetInt("currentPlatform"), PlayerPrefs.GetInt("2BallsModeEnabled")));

        // But only once.
        PlayerPrefs.SetInt("currentPlatform", 1);
        PlayerPrefs.SetInt("bestScore1_1", 0);
        scene.Command("SkipNewMode");
        Again(scene);
        End(scene, 12);
        Assert.Equal((true, true, false), Panels(scene));
        Assert.True(Shown(scene, "GameOverPanel/ReplayButton"));
    }

    [Fact]
    public void GameOverAddsOneExtraDiamondPerTenScoreAtOnceAndCountsThemUp()
    {
        Scene scene = Playing(("diamonds", 4));
        // A score of 25 gives two extra diamonds (one per full ten), taking the saved count from 4
        // to 6.
        scene.Manager.AddScore(25);

        Put(Ball(Yellow), -30, 0);
        // Putting the yellow ball far off the platform ends the run; the loop waits until the
        // manager reports state 2 before reading the game-over panel.
        Until(() => scene.Manager.GetGameState() == 2);

        Assert.Equal(6, PlayerPrefs.GetInt("diamonds"));
        Assert.Equal(("0", "TOTAL: 4"), (Text(scene, "GameOverPanel/Gained"), Text(scene, "GameOverPanel/Total")));
        // The saved total changes at once, but the panel counts up. Nothing shows before 1.6
        // seconds, then one diamond more every 0.5 seconds.
        scene.Wait(1.6f);
        Assert.Equal(("1", "TOTAL: 5"), (Text(scene, "GameOverPanel/Gained"), Text(scene, "GameOverPanel/Total")));
        scene.Wait(0.5f);
        Assert.Equal(("2", "TOTAL: 6"), (Text(scene, "GameOverPanel/Gained"), Text(scene, "GameOverPanel/Total")));
    }

    private static void Swipe(Scene scene)
    {
        scene.Command("drag 200 0 0 0");
        // Waiting after each drag lets the carousel settle before the next swipe or position
        // check.
        scene.Command("wait 2");
    }

    private static void End(Scene scene, int score)
    {
        scene.Manager.AddScore(score);
        Lose(scene);
    }

    private static void Again(Scene scene)
    {
        // Replay must come before Play to start the next run from the game-over panel.
        scene.Command("ReplayButton");
        scene.Command("PlayButton");
    }

    private static (bool, bool, bool) Panels(Scene scene)
    {
        // The tuple order is record, new board, new mode, matching the asserted triples.
        return (Shown(scene, "GameOverPanel/NewRecordPanel"), Shown(scene, "GameOverPanel/NewPlatformPanel"), Shown(scene, "GameOverPanel/NewModePanel"));
    }

    private static int Position(Scene scene, string panel)
    {
        return Ui(scene, "GameOverPanel/" + panel).GetComponent<Animator>().GetInteger("position");
    }
}
