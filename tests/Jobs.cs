using System.Linq;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>One short test for each job of the game, played as the start plays it.</summary>
public class Jobs
{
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
}
