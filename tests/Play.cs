using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts each test from a clean world and plays the scene that the start builds.</summary>
public static class Play
{
    public const int Red = 0;
    public const int Yellow = 1;
    public const int Blue = 2;

    /// <summary>A clean world with these saved values, then the start's scene, as at launch.</summary>
    public static Scene New(params (string key, int value)[] saved)
    {
        Host.Reset();
        GameManager.instance = null;
        foreach ((string key, int value) in saved)
        {
            PlayerPrefs.SetInt(key, value);
        }
        return Scene.Build();
    }

    /// <summary>A new scene with these saved values, after PlayButton.</summary>
    public static Scene Playing(params (string key, int value)[] saved)
    {
        Scene scene = New(saved);
        scene.Command("PlayButton");
        return scene;
    }

    /// <summary>
    /// Runs frames until the condition holds, failing after that many seconds, with the platform
    /// held level between frames as a steady player would hold it.
    /// </summary>
    public static void Until(Func<bool> condition, float seconds = 10)
    {
        Transform platform = UnityEngine.Object.FindObjectsOfType<PlatformController>().Single().transform;
        for (float t = 0; !condition(); t += Scene.Step)
        {
            Assert.True(t < seconds, "waited " + seconds + " s in vain, state " + GameManager.instance.GetGameState() + " at " + Time.time);
            platform.rotation = Quaternion.identity;
            Host.Frame(Scene.Step);
        }
    }

    /// <summary>The next ball of that type, or of any, that the spawner drops.</summary>
    public static BallController Ball(int type = -1)
    {
        BallController[] before = Balls();
        BallController ball = null;
        Until(() => (ball = Balls().FirstOrDefault(b => (type < 0 || b.ballType == type) && !before.Contains(b))) != null, 60);
        return ball;
    }

    public static BallController[] Balls()
    {
        return UnityEngine.Object.FindObjectsOfType<BallController>();
    }

    /// <summary>Puts the ball on the platform's top at (x, z), as rolling would bring it there.</summary>
    public static void Put(BallController ball, float x, float z)
    {
        ball.transform.position = new Vector3(x, 1, z);
        ball.GetComponent<Rigidbody>().velocity = Vector3.zero;
    }

    /// <summary>Rolls a yellow ball off the edge and waits for the game to end.</summary>
    public static void Lose(Scene scene)
    {
        Put(Ball(Yellow), 30, 0);
        Until(() => scene.Manager.GetGameState() == 2);
    }

    /// <summary>The UI object at that path under the canvas, such as "GamePanel/Score".</summary>
    public static GameObject Ui(Scene scene, string path)
    {
        Transform at = scene.Canvas;
        foreach (string name in path.Split('/'))
        {
            at = at.GetComponentsInChildren<Transform>(true).First(t => t.parent == at && t.name == name);
        }
        return at.gameObject;
    }

    public static string Text(Scene scene, string path)
    {
        return Ui(scene, path).GetComponent<Text>().text;
    }

    public static bool Shown(Scene scene, string path)
    {
        return Ui(scene, path).activeInHierarchy;
    }
}
