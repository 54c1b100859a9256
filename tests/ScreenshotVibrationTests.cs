/*
 * Plays runs through TestGame and Program and checks the result view's screenshot: its capture to
 * screenshot.png, its display, sharing and deletion, retries when the captured file can't be read,
 * and the release of former textures; it also checks whether a hit vibrates. What the share and
 * vibration calls write to the console is read through Capture, which PlayUntilHit wraps around
 * each frame until the WatchAd view opens.
 */
using System;
using System.IO;
using System.Linq;
using Selbevex.Scripts.Controllers;
using UnityEngine;
using UnityEngine.UI;
using UnityNativeShareKit;
using Views;
using Xunit;

public class ScreenshotVibrationTests
{
    [Fact]
    public void ResultViewGetsItsScreenshotWhichIsSharedAndDeletedOnLeaving()
    {
        var scene = TestGame.Start();
        PlayUntilHit(scene);
        Program.Wait(1f);
        Program.Click("WatchAdCloseButton");
        Program.Wait(2f);
        Assert.Equal(ContentType.SkirmishResult, scene.UIController.CurrentView);

        var image = Find<Image>(scene, "ScreenshotImage");
        var path = Path.Combine(Application.persistentDataPath, "screenshot.png");
        Assert.NotNull(image.sprite);
        // A full-screen capture: the sprite's texture is as tall as the screen.
        Assert.Equal(Screen.height, image.sprite.texture.height);
        Assert.True(File.Exists(path));
        Assert.True(Find<Image>(scene, "ScreenshotOverlay").gameObject.activeSelf);
        Assert.Equal(Vector3.one, Find<RectTransform>(scene, "ScreenshotContainer").localScale);

        Assert.True(Program.Click("PreviewButton"));
        Program.Wait(0.5f);
        Assert.False(Find<Button>(scene, "PreviewButton").interactable);
        // Sharing writes the screenshot's path to the console after a [Share] tag.
        var log = Capture(() => Assert.True(Program.Click("ShareButton")));
        Assert.Contains("[Share] " + path, log);
        Program.Wait(0.5f);
        Assert.False(Find<Button>(scene, "ShareButton").gameObject.activeSelf);
        Assert.True(Find<Button>(scene, "PreviewButton").interactable);

        Program.Click("SkirmishChallengesButton");
        Program.Wait(1f);
        // Leaving the result view for the challenges deletes the file and clears the sprite.
        Assert.False(File.Exists(path));
        Assert.Null(image.sprite);
    }

    [Fact]
    public void UnreadableScreenshotIsRetriedUpToTheMaximumTries()
    {
        var captures = 0;
        Action<string> spoil = path =>
        {
            captures++;
            File.WriteAllText(path, "not an image");
        };
        // Subscribed before the scene is built, so the file is spoilt before the controller reads it.
        TakeAndShareScreenshot.ScreenShotCaptured += spoil;
        var scene = TestGame.Start();
        try
        {
            scene.Canvas.GetComponentInChildren<ScreenshotController>().TakeScreenShot();
            Program.Wait(1f);
        }
        finally
        {
            // The event is static, so the handler is removed even when the test fails, or it would
            // spoil later tests' captures.
            TakeAndShareScreenshot.ScreenShotCaptured -= spoil;
        }

        // Three captures, each spoilt, use up the tries and leave no sprite.
        Assert.Equal(3, captures);
        Assert.Null(Find<Image>(scene, "ScreenshotImage").sprite);
    }

    [Fact]
    public void AScreenshotTakenAgainOrLeftReleasesTheFormerTexture()
    {
        var scene = TestGame.Start();
        var controller = scene.Canvas.GetComponentInChildren<ScreenshotController>();
        var image = Find<Image>(scene, "ScreenshotImage");
        controller.TakeScreenShot();
        Program.Wait(0.5f);
        var first = image.sprite.texture;
        controller.TakeScreenShot();
        Program.Wait(0.5f);
        // Unity's == reports a destroyed object as null, so this checks the first texture was
        // destroyed when the second capture replaced it.
        Assert.True(first == null);

        var second = image.sprite.texture;
        Program.Click("ChallengesButton");
        Program.Wait(1f);
        Assert.True(second == null);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void HitVibratesOnlyWhileVibrationIsOn(bool vibration)
    {
        var scene = TestGame.Start();
        if (!vibration)
        {
            Program.Click("OptionsButton");
            Program.Wait(1f);
            Program.Click("VibrationToggle");
            Program.Click("OptionsButton");
            Program.Wait(1f);
        }

        // Turning VibrationToggle off in the options leaves vibration disabled, and the hit
        // frame's log then lacks [Vibrator].
        Assert.Equal(vibration, Game.Instance.VibrationController.IsVibrationEnabled);
        Assert.Equal(vibration, PlayUntilHit(scene).Contains("[Vibrator]"));
    }

    // Plays a run with no steering until a rocket hits the plane; returns the log of the hit's frame.
    private static string PlayUntilHit(Scene scene)
    {
        Program.Click("PlayButton");
        var log = string.Empty;
        // At most 3600 frames of 1/60 s, a minute of game time; log keeps only the last frame's
        // output, the one in which the hit opened WatchAd.
        for (var frame = 0; frame < 60 * 60 && scene.UIController.CurrentView != ContentType.WatchAd; frame++)
        {
            log = Capture(() => Program.Wait(1f / 60f));
        }

        Assert.Equal(ContentType.WatchAd, scene.UIController.CurrentView);
        return log;
    }

    private static T Find<T>(Scene scene, string name) where T : Component
    {
        // Searches inactive objects too; First throws when no component has the name.
        return scene.Canvas.GetComponentsInChildren<T>(true).First(component => component.name == name);
    }

    internal static string Capture(Action action)
    {
        // The console is restored in finally, so a failing action still leaves output going to the
        // former writer.
        var output = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(output);
        }

        return log.ToString();
    }
}
