/*
 * Plays the challenge modes through the Program and TestGame helpers, as a player would.
 * StartChallenge opens a challenge from the main menu. Each test then steers the plane (SteerAway)
 * or moves rockets, the plane or the enemy before every frame (PlayUntilOver), and waits in
 * WaitForResult for a view to open. The checks cover the result texts, the coins and challenge
 * level rewarded, what survives a fresh TestGame.Start on the same data path, enemy collisions,
 * and the TimeTrial timer around the WatchAd popup.
 */
using System;
using System.Linq;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities;
using UnityEngine;
using UnityEngine.UI;
using Views;
using Xunit;
using Object = UnityEngine.Object;

public class ChallengeTests
{
    // The main menu's challenges view, then the challenge's button, as a player taps them.
    private static Scene StartChallenge(GameMode mode, string dataPath = null)
    {
        var scene = TestGame.Start(dataPath);
        Program.Click("ChallengesButton");
        Program.Wait(1f);
        // The button name is "Challenge:" plus the enum name, e.g. "Challenge:TimeTrial".
        // Asserting Click's result makes the test stop here when Click reports false, rather than
        // failing later on an unrelated check.
        Assert.True(Program.Click("Challenge:" + mode));
        Program.Wait(1f);
        return scene;
    }

    // Flies a square away from the rockets, then waits until the run ends.
    private static void SteerAway(Scene scene)
    {
        // Right, up, left and down by 300 pixels, 2 s each, so the plane flies a square for 8 s.
        // WaitForResult then allows up to 10 s more for the result view.
        foreach (var delta in new[] { new Vector2(300, 0), new Vector2(0, 300), new Vector2(-300, 0), new Vector2(0, -300) })
        {
            Program.Drag(delta);
            Program.Wait(2f);
        }

        WaitForResult(scene, 10f);
    }

    private static void WaitForResult(Scene scene, float seconds, ContentType view = ContentType.ChallengeResult)
    {
        // Polls every 0.25 s and stops as soon as the view is current. For example, seconds = 10
        // allows at most 40 polls.
        for (var time = 0f; time < seconds && scene.UIController.CurrentView != view; time += 0.25f)
        {
            Program.Wait(0.25f);
        }

        // This wait runs whether or not the view has opened, so a call takes up to seconds + 2 of
        // waiting. The assert checks the view as it stands after those 2 s.
        Program.Wait(2f);
        Assert.Equal(view, scene.UIController.CurrentView);
    }

    // Runs frames while the action moves things (set positions) before each, until the run ends.
    private static void PlayUntilOver(Action move, float seconds = 30f)
    {
        // Allows seconds × 60 frames of 1/60 s each (1800 frames for the default 30 s). It stops
        // early once the game leaves Playing. move runs before each frame, so its positions are in
        // place when that frame is simulated.
        for (var frame = 0; frame < seconds * 60 && Game.Instance.Status == GameStatus.Playing; frame++)
        {
            move();
            Program.Wait(1f / 60f);
        }
    }

    private static Rocket LiveRocket()
    {
        // Counts only rockets whose collider is enabled. Gives null when there is none, which
        // callers test before use.
        return Object.FindObjectsOfType<Rocket>().FirstOrDefault(rocket => rocket.Collider.enabled);
    }

    [Fact]
    public void TimeTrialSurvivedIsSuccessfulAddsTheRewardAndKeepsTheNextLevel()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = StartChallenge(GameMode.TimeTrial, dataPath);
        // A fresh TimeTrial shows "10" on its timer before the plane has moved.
        Assert.Equal("10", TestGame.Text(scene, "TimerText"));

        SteerAway(scene);

        Assert.Equal("SUCCESSFUL", TestGame.Text(scene, "ChallengeResultText"));
        // The success reward is 20 coins, which on a new data path is also the whole balance.
        Assert.Equal("+20", TestGame.Text(scene, "EarnedCoins"));
        Assert.Equal("20", TestGame.Text(scene, "CoinBalance"));
        Assert.Equal("2", TestGame.Text(scene, "NewLevel"));
        Program.Click("ResultMainMenuButton");
        Program.Wait(1f);
        Assert.Equal(ContentType.MainMenu, scene.UIController.CurrentView);
        // Leaving through the result's main menu button sets the mode back to Endless.
        Assert.Equal(GameMode.Endless, Game.Instance.Mode);
        Assert.Equal("20", TestGame.Text(scene, "GoldText"));

        // Starting again from the same data path shows that the new level and the gold were saved,
        // not only shown.
        TestGame.Start(dataPath);
        Assert.Equal(2, Game.Instance.PlayerData.ChallengeLevels[GameMode.TimeTrial]);
        Assert.Equal(20, Game.Instance.PlayerData.Gold);
    }

    [Theory]
    [InlineData(GameMode.Waves, "10/10")]
    [InlineData(GameMode.Fury, "1/1")]
    [InlineData(GameMode.Enemies, "1/1")]
    public void ReachingTheTargetIsSuccessful(GameMode mode, string counter)
    {
        var scene = StartChallenge(mode);
        // Single throws unless exactly one Text under the canvas is named Score, so the counter
        // must be unique.
        var counterText = scene.Canvas.GetComponentsInChildren<Text>().Single(text => text.name == "Score");
        var plane = scene.PlayerCarrier.transform;
        if (mode == GameMode.Waves)
        {
            // The plane outruns the wave until every rocket has burnt out (and exploded).
            PlayUntilOver(() => plane.position += (Vector3) scene.PlayerCarrier.Heading * 0.2f);
        }
        else if (mode == GameMode.Enemies)
        {
            // The plane circles the enemy in its cannons' range; each rocket they fire flies into the enemy's body,
            // explodes there and takes one of the cannons.
            PlayUntilOver(() =>
            {
                var enemy = Object.FindObjectOfType<Enemy>();
                if (enemy != null)
                {
                    // A circle of radius 8 around the enemy, with Time.time as the angle in
                    // radians, so one lap takes about 6.3 s.
                    plane.position = enemy.transform.position + new Vector3(Mathf.Cos(Time.time), Mathf.Sin(Time.time)) * 8f;
                    if (LiveRocket() is Rocket rocket)
                    {
                        rocket.transform.position = enemy.transform.position;
                    }
                }
            });
        }
        else
        {
            // A rocket kept beside the plane, in the fury circle, fills it.
            PlayUntilOver(() =>
            {
                // The rocket is moved only while fury mode is off, and is put 2.5 units to the
                // plane's right.
                if (!scene.GameSceneController.FuryMode && LiveRocket() is Rocket rocket)
                {
                    rocket.transform.position = plane.position + plane.right * 2.5f;
                }
            });
        }

        WaitForResult(scene, 5f);
        Assert.Equal(counter, counterText.text);
        Assert.Equal("SUCCESSFUL", TestGame.Text(scene, "ChallengeResultText"));
        // A won challenge raises that mode's level from 1 to 2.
        Assert.Equal(2, Game.Instance.PlayerData.ChallengeLevels[mode]);
        // After an Enemies win, and in the other modes too, no Enemy object is left in the scene.
        Assert.Empty(Object.FindObjectsOfType<Enemy>());
    }

    [Fact]
    public void TheEnemysBodyHitsThePlaneButNotItsFuryCircle()
    {
        var scene = StartChallenge(GameMode.Enemies);
        Program.Wait(1.5f); // the plane's avatar is back on it
        var enemy = Object.FindObjectOfType<Enemy>();
        var plane = scene.PlayerCarrier.transform;
        // 4 units off, the fury circle overlaps the body and the plane does not: no cannon is taken.
        plane.position = enemy.transform.position + new Vector3(-4f, 0f, 0f);
        Program.Wait(0.1f);
        // At 4 units the enemy keeps all 4 lives and no view opens.
        Assert.Equal(4, enemy.Lives);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);

        plane.position = enemy.transform.position + new Vector3(-1f, 0f, 0f);
        Program.Wait(0.1f);
        // At 1 unit the body hit costs one life, from 4 to 3. The WatchAd popup must then open
        // within the next second (plus WaitForResult's 2 s).
        Assert.Equal(3, enemy.Lives);
        WaitForResult(scene, 1f, ContentType.WatchAd);
    }

    [Fact]
    public void TheTimeTrialTimerHoldsInTheWatchAdPopupAndCountsOnAfterAContinue()
    {
        var dataPath = TestGame.NewDataPath();
        // The TimeTrial level is set to 36 and saved before the challenge starts, so the challenge
        // is started at that level.
        TestGame.Start(dataPath).Game.PlayerData.ChallengeLevels[GameMode.TimeTrial] = 36;
        Game.Instance.PlayerData.Save();
        var scene = StartChallenge(GameMode.TimeTrial, dataPath);
        Program.Wait(10.5f);
        // Past PanAd's first caching (a video is held); a rocket put on the plane once it is not immune (fury).
        for (var i = 0; i < 100 && scene.UIController.CurrentView != ContentType.WatchAd; i++)
        {
            if (!scene.PlayerCarrier.Immune && LiveRocket() != null)
                LiveRocket().transform.position = scene.PlayerCarrier.Avatar.transform.position;
            Program.Wait(0.1f);
        }

        WaitForResult(scene, 1f, ContentType.WatchAd);
        // The timer text is read while the popup is open and must be unchanged 2 s later.
        var shown = int.Parse(TestGame.Text(scene, "TimerText"));
        Program.Wait(2f);
        Assert.Equal(shown, int.Parse(TestGame.Text(scene, "TimerText")));

        Program.Click("ContinueButton");
        // After Continue the timer counts on, one per second: 3.05 s later it is 3 below the held
        // value. The extra 0.05 s lets the third tick pass before the read.
        Program.Wait(3.05f);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.Equal(shown - 3, int.Parse(TestGame.Text(scene, "TimerText")));
    }

    [Fact]
    public void AHitFailsAfterTheWatchAdCountdownWithNoReward()
    {
        var scene = StartChallenge(GameMode.Waves);
        // Nobody steers, so a hit opens WatchAd within 20 s. Without Continue, its countdown leads
        // to the result within 10 s more.
        WaitForResult(scene, 20f, ContentType.WatchAd);
        WaitForResult(scene, 10f);

        Assert.Equal("FAILED", TestGame.Text(scene, "ChallengeResultText"));
        // A failure shows no EarnedCoins text, where a success shows "+20".
        Assert.Null(TestGame.Text(scene, "EarnedCoins"));
        Assert.Equal(1, Game.Instance.PlayerData.ChallengeLevels[GameMode.Waves]);
        Program.Click("ResultPlayButton");
        Program.Wait(1f);
        Assert.Equal(GameMode.Waves, Game.Instance.Mode);
        // ResultPlayButton restarts the same mode with its counter back at "0/10", and no gold was
        // given.
        Assert.Equal("0/10", TestGame.Text(scene, "Score"));
        Assert.Equal(0, Game.Instance.PlayerData.Gold);
    }
}
