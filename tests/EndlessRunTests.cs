/*
 * Plays Endless runs through the Program and TestGame helpers. Most tests begin with StartRun:
 * start the game, tap Play, and let 3 s pass. They then force events by placing rockets or coins
 * on the plane (HitPlane, LiveRocket) or by calling game methods directly, and wait with WaitFor
 * for a view to open. The checks cover the run's flow from Play to the result, immunity, best
 * score and gold kept on disk, steering by drag, pointer-up events, coin drops, recursion rockets
 * and the overlay's score binding.
 */
using System.Globalization;
using System.Linq;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities;
using UnityEngine;
using UnityEngine.UI;
using Views;
using Xunit;

public class EndlessRunTests
{
    [Fact]
    public void EndlessRunPlaysFromPlayToTheResultAndKeepsBestScoreAndGold()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = TestGame.Start(dataPath);

        Program.Click("PlayButton");
        Program.Wait(3f);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.Equal(GameStatus.Playing, scene.Game.Status);
        Assert.Equal("0", TestGame.Text(scene, "Score"));
        // Parsed with the invariant culture, so a "." decimal separator reads the same on any
        // machine. The second read 2 s later must be larger, so the timer counts up.
        var timer = float.Parse(Timer(scene), CultureInfo.InvariantCulture);
        Program.Wait(2f);
        Assert.True(float.Parse(Timer(scene), CultureInfo.InvariantCulture) > timer);

        // Seed 1, no steering: rockets explode, the plane flies through one coin and is hit at about 18 s.
        WaitFor(scene, ContentType.WatchAd, 25f);
        // The run is paused while the WatchAd popup is shown. The popup repeats the run's score
        // and shows a countdown.
        Assert.Equal(GameStatus.Paused, scene.Game.Status);
        var score = TestGame.Text(scene, "Score");
        Assert.True(int.Parse(score) > 0);
        Assert.Equal(score, TestGame.Text(scene, "WatchAdScore"));
        Assert.NotNull(TestGame.Text(scene, "Countdown"));

        // Left alone, the countdown ends in the skirmish result within 7 s. The 2.5 s after that
        // are waited before the texts are read.
        WaitFor(scene, ContentType.SkirmishResult, 7f);
        Program.Wait(2.5f);
        Assert.Equal(GameStatus.GameOver, scene.Game.Status);
        Assert.Equal(score, TestGame.Text(scene, "Score"));
        Assert.Equal(score, TestGame.Text(scene, "BestScore"));
        Assert.NotNull(TestGame.Text(scene, "NewHighScore"));
        // The one coin flown through earns 1 gold.
        Assert.Equal(1, scene.Game.PlayerData.Gold);

        // A fresh start on the same data path reads back the best score and the gold.
        scene = TestGame.Start(dataPath);
        Assert.Equal(int.Parse(score), scene.Game.PlayerData.BestScore);
        Assert.Equal("1", TestGame.Text(scene, "GoldText"));
    }

    [Fact]
    public void ARocketEndsTheRunOnlyWhenThePlaneIsNotImmune()
    {
        var scene = StartRun();
        // With a 1 s immunity the first hit changes nothing: the run is still Playing, no view
        // opens and the score stays "0".
        scene.PlayerCarrier.StartImmunityTimer(1f);
        HitPlane(scene);
        Assert.Equal(GameStatus.Playing, scene.Game.Status);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.Equal("0", TestGame.Text(scene, "Score"));

        // After 1.5 s the immunity is over, so the second hit pauses the run, opens WatchAd and
        // disables the projectile controller.
        Program.Wait(1.5f);
        Assert.False(scene.PlayerCarrier.Immune);
        HitPlane(scene);
        Assert.Equal(GameStatus.Paused, scene.Game.Status);
        Assert.Equal(ContentType.WatchAd, scene.UIController.CurrentView);
        Assert.False(scene.ProjectileController.enabled);
    }

    [Fact]
    public void ALowerScoreKeepsTheBestScoreAndPlayStartsAFreshSteerableRun()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = TestGame.Start(dataPath);
        // Best score 1000 is saved first. StartRun(dataPath) then starts a new game that loads it.
        scene.Game.PlayerData.BestScore = 1000;
        scene.Game.PlayerData.Save();

        scene = StartRun(dataPath);
        HitPlane(scene);
        Program.Wait(1f);
        // Closing the popup skips its countdown, so the result opens within 2 s.
        Program.Click("WatchAdCloseButton");
        WaitFor(scene, ContentType.SkirmishResult, 2f);
        Program.Wait(2.5f);
        Assert.Equal("0", TestGame.Text(scene, "Score"));
        Assert.Equal("1000", TestGame.Text(scene, "BestScore"));
        // A run scoring 0 against a best of 1000 shows no new-high-score text and leaves the saved
        // best at 1000.
        Assert.Null(TestGame.Text(scene, "NewHighScore"));

        Program.Click("SkirmishPlayButton");
        Program.Wait(1f);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.Equal(GameStatus.Playing, scene.Game.Status);
        Assert.True(scene.PlayerCarrier.gameObject.activeInHierarchy);
        Assert.Equal("0", TestGame.Text(scene, "Score"));
        // A fresh run's heading has x below 0.1 until a drag. A 300 pixel drag to the right raises
        // it above 0.5 within half a second.
        Assert.True(scene.PlayerCarrier.Heading.x < 0.1f);
        Program.Drag(new Vector2(300f, 0f));
        Program.Wait(0.5f);
        Assert.True(scene.PlayerCarrier.Heading.x > 0.5f);
        Assert.Equal(1000, (int) TestGame.Start(dataPath).Game.PlayerData.BestScore);
    }

    [Fact]
    public void ATapWhoseFingerWandersAFewPixelsDoesNotSteer()
    {
        var scene = StartRun();
        // A 5 pixel drag leaves the heading's x below 0.1, so moves this small do not steer.
        Program.Drag(new Vector2(5f, 0f));
        Program.Wait(0.5f);
        Assert.True(scene.PlayerCarrier.Heading.x < 0.1f);
    }

    [Fact]
    public void PointerUpIsRaisedOnceWhenTheFingerLifts()
    {
        var scene = StartRun();
        var ups = 0;
        // Counts PointerUp raises. One 300 pixel drag must raise it exactly once.
        scene.GameSceneController.InputController.PointerUp += id => ups++;
        Program.Drag(new Vector2(300f, 0f));
        Program.Wait(1f);
        Assert.Equal(1, ups);
    }

    [Fact]
    public void AnExplodedRocketScoresAndDropsACoinThatThePlaneCollects()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = StartRun(dataPath);
        var rocket = LiveRocket();
        // The rocket is placed 6 units to the plane's right before it is exploded, then 0.1 s is
        // waited.
        rocket.transform.position = scene.PlayerCarrier.transform.position + new Vector3(6f, 0f, 0f);
        rocket.Explode(0);
        Program.Wait(0.1f);

        var floating = scene.Canvas.GetComponentsInChildren<Text>().First(text => text.name.StartsWith("FloatingText"));
        // The floating text shows "+" and the run's score, which is then the points from this one
        // rocket.
        Assert.Equal("+" + TestGame.Text(scene, "Score"), floating.text);
        // Single fails unless exactly one active coin exists after the explosion.
        var coin = Object.FindObjectsOfType<Coin>().Single(item => item.gameObject.activeInHierarchy);
        Program.Wait(0.5f);
        // Half a second later the gold is still 0, so the coin has not been collected yet.
        Assert.Equal(0, scene.Game.PlayerData.Gold);

        // Moving the coin onto the Player collects it: gold and GoldText become 1, and the coin is
        // inactive a second later. A fresh start reads the 1 gold back from disk.
        coin.transform.position = Object.FindObjectOfType<Player>().transform.position;
        Program.Wait(0.1f);
        Assert.Equal(1, scene.Game.PlayerData.Gold);
        Assert.Equal("1", TestGame.Text(scene, "GoldText"));
        Program.Wait(1f);
        Assert.False(coin.gameObject.activeInHierarchy);
        Assert.Equal(1, (int) TestGame.Start(dataPath).Game.PlayerData.Gold);
    }

    [Fact]
    public void ARecursionRocketSplitsIntoTwoRocketsOneDepthLess()
    {
        var scene = StartRun();
        scene.ProjectileController.LaunchRocketFromAnExternalLauncher(FarLauncher(scene), 1);
        var parent = Object.FindObjectsOfType<RecursionRocket>().Single();
        // Depth is set to 2 by hand. After 4.1 s the rocket has split, and every RecursionRocket
        // other than the parent has depth 1.
        parent.Depth = 2;
        Program.Wait(4.1f);
        var children = Object.FindObjectsOfType<RecursionRocket>().Where(rocket => rocket != parent);
        Assert.Equal(new[] { 1, 1 }, children.Select(rocket => rocket.Depth));
    }

    [Fact]
    public void ARecursionRocketTakenAgainFromThePoolStartsAtItsPrefabsDepth()
    {
        var scene = StartRun();
        var launcher = FarLauncher(scene);
        scene.ProjectileController.LaunchRocketFromAnExternalLauncher(launcher, 1);
        Program.Wait(4.1f);
        // Every recursion rocket is exploded, then 2 s pass before three more launches.
        foreach (var rocket in Object.FindObjectsOfType<RecursionRocket>())
            rocket.Explode(-1);
        Program.Wait(2f);
        for (var i = 0; i < 3; i++)
            scene.ProjectileController.LaunchRocketFromAnExternalLauncher(launcher, 1);
        // Each RecursionRocket found has depth 1, so a rocket reused from the pool does not carry
        // a depth from its earlier flight.
        Assert.All(Object.FindObjectsOfType<RecursionRocket>(), rocket => Assert.Equal(1, rocket.Depth));
    }

    [Fact]
    public void AnOverlayDisabledInARunNoLongerTakesItsScore()
    {
        var scene = StartRun();
        var overlay = scene.UIController.GameplayOverlay.gameObject;
        // The Score text is taken before the overlay is switched off, so it can still be read
        // afterwards.
        var score = overlay.transform.Find("Score").GetComponent<Text>();
        overlay.SetActive(false);
        var raised = 0;
        scene.Game.ScoreChanged += value => raised = value;
        var rocket = LiveRocket();
        rocket.transform.position = scene.PlayerCarrier.transform.position + new Vector3(6f, 0f, 0f);
        rocket.Explode(0);
        Program.Wait(0.1f);
        // Game.ScoreChanged is still raised with a positive score, but the disabled overlay's text
        // stays "0".
        Assert.True(raised > 0);
        Assert.Equal("0", score.text);
    }

    private static Scene StartRun(string dataPath = null)
    {
        var scene = TestGame.Start(dataPath);
        Program.Click("PlayButton");
        // 3 s after Play the run is under way, with rockets to take and the plane steerable.
        Program.Wait(3f);
        return scene;
    }

    // A launcher far to the plane's side: its rockets fly for seconds before they reach anything.
    private static Transform FarLauncher(Scene scene)
    {
        var launcher = new GameObject("Launcher").transform;
        // 100 units to the plane's right.
        launcher.position = scene.PlayerCarrier.transform.position + Vector3.right * 100f;
        return launcher;
    }

    private static Rocket LiveRocket()
    {
        // First throws when no active, unexploded rocket exists. Callers depend on one being in
        // flight.
        return Object.FindObjectsOfType<Rocket>().First(rocket => rocket.gameObject.activeInHierarchy && !rocket.Exploding);
    }

    // A rocket put onto the plane's hit collider.
    private static void HitPlane(Scene scene)
    {
        // 0.1 s is waited so the overlap is detected before the caller checks the result.
        LiveRocket().transform.position = Object.FindObjectOfType<Player>().transform.position;
        Program.Wait(0.1f);
    }

    private static void WaitFor(Scene scene, ContentType view, float seconds)
    {
        // Polls every 0.25 s up to seconds. Unlike ChallengeTests' WaitForResult, it adds no wait
        // after the loop, so callers wait on their own before reading texts.
        for (var time = 0f; time < seconds && scene.UIController.CurrentView != view; time += 0.25f)
        {
            Program.Wait(0.25f);
        }

        Assert.Equal(view, scene.UIController.CurrentView);
    }

    // The count-up runs in the timer's text; its container stays hidden in Endless.
    private static string Timer(Scene scene)
    {
        // The true argument includes inactive objects, so the timer's text is found even though
        // its container is hidden.
        return scene.Canvas.GetComponentsInChildren<Text>(true).First(text => text.name == "TimerText").text;
    }
}
