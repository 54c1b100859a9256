using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities;
using UnityEngine;
using Views;
using Xunit;

public class ContinueTests
{
    // Flies until a rocket hits the plane and the WatchAd popup has opened (its opening takes half a second).
    private static void PlayUntilWatchAd(Scene scene)
    {
        for (var i = 0; i < 250 && scene.UIController.CurrentView != ContentType.WatchAd; i++)
        {
            Program.Wait(0.1f);
        }

        Assert.Equal(ContentType.WatchAd, scene.UIController.CurrentView);
        Program.Wait(0.6f);
    }

    [Fact]
    public void ContinueAfterTheRewardedVideoResumesTheRunWithItsScore()
    {
        // Seed 4: the first hit comes after PanAd's ten-second first caching, so a video is held.
        var scene = TestGame.Start(seed: 4);
        Program.Click("PlayButton");
        PlayUntilWatchAd(scene);
        var score = TestGame.Text(scene, "WatchAdScore");
        Assert.NotEqual("0", score);

        Program.Click("ContinueButton");
        Program.Wait(0.1f);

        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.False(scene.UIController.WatchAdPopupView.gameObject.activeSelf);
        Assert.True(scene.UIController.GameplayOverlay.gameObject.activeSelf);
        Assert.Equal(score, TestGame.Text(scene, "Score"));
        Assert.Equal(GameStatus.Playing, Game.Instance.Status);
        Assert.True(scene.ProjectileController.enabled);
        Assert.True(scene.PlayerCarrier.Immune);

        Program.Wait(2.1f);
        Assert.False(scene.PlayerCarrier.Immune);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
    }

    [Fact]
    public void ContinueWithNoVideoEndsTheRun()
    {
        // A hit in the first ten seconds: PanAd has requested no video yet.
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        Rocket[] rockets;
        while ((rockets = Object.FindObjectsOfType<Rocket>()).Length == 0)
        {
            Program.Wait(0.1f);
        }

        rockets[0].transform.position = scene.PlayerCarrier.transform.position;
        PlayUntilWatchAd(scene);
        Assert.True(Time.time < 10f);

        Program.Click("ContinueButton");
        Program.Wait(1f);

        Assert.Equal(GameStatus.GameOver, Game.Instance.Status);
        Assert.Equal(ContentType.SkirmishResult, scene.UIController.CurrentView);
        Assert.False(scene.ProjectileController.enabled);
    }
}
