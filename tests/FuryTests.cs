/*
 * Plays runs of the game through TestGame and Program and checks fury mode, the shield and magnet
 * pickups, pickup expiry and the VIP magnet against the overlay, the camera, the score and the
 * player's gold. Each test starts a scene, clicks PlayButton and then advances game time with
 * Program.Wait, so every time bound asserted counts from those waits. Pickups and coins are placed
 * with PoolManager.SpawnObject relative to the carrier's position and Heading. Rockets are found
 * with LiveRocket and moved onto the plane or its trail.
 */
using System.Linq;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities;
using UnityEngine;
using Views;
using Xunit;
using Object = UnityEngine.Object;

public class FuryTests
{
    // A run that an earlier test left going keeps its scene's handlers on the game's static events (Player.Hit,
    // Rocket.Exploded, ...): end it first, as the game ends a run.
    public FuryTests()
    {
        // Game.Instance is null before any scene was built; a status of Intro or GameOver means no
        // run is live, so only a run in another status is stopped.
        if (Game.Instance != null && Game.Instance.Status != GameStatus.Intro && Game.Instance.Status != GameStatus.GameOver)
            Game.Instance.GameSceneController.StopGame(false);
    }

    [Fact]
    public void FlyingBesideARocketFillsFuryWhoseTrailExplodesRocketsThenFuryEnds()
    {
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        var carrier = scene.PlayerCarrier;
        var camera = scene.CameraController.PlayerCamera;
        var cameraSize = camera.orthographicSize;
        // Something on the rockets' layer keeps beside the plane: inside its fury circle, clear of the plane itself.
        var beside = new GameObject("BesideRocket") { layer = (int) GameLayersEnum.FurySpawn };
        beside.transform.SetParent(carrier.transform, false);
        // With worldPositionStays false the offset is taken in the carrier's own space, so the
        // object rides 2 units to the plane's right wherever it flies.
        beside.transform.localPosition = Vector3.right * 2f;
        var area = beside.AddComponent<CircleCollider2D>();
        area.isTrigger = true;
        area.radius = 0.3f;

        // Two seconds beside the rocket layer leave the fury circle between half and 0.99 filled
        // with fury still off; one more second turns fury on, so a full fill lands between these
        // checkpoints.
        Program.Wait(2f);
        Assert.False(scene.GameSceneController.FuryMode);
        Assert.InRange(Overlay(scene, "FuryParent/FuryCircle").GetComponent<UnityEngine.UI.Image>().fillAmount, 0.5f, 0.99f);

        Program.Wait(1f);
        Assert.True(scene.GameSceneController.FuryMode);
        // Removed once fury is on, so the rest of the test runs with nothing held beside the
        // plane.
        Object.Destroy(beside);
        Assert.True(carrier.Immune);
        Assert.True(Overlay(scene, "FuryBorder").activeSelf);
        Assert.True(Overlay(scene, "FuryVignette").activeSelf);
        Assert.StartsWith("x", TestGame.Text(scene, "FuryMultiplier"));

        // A rocket put on the trail behind the straight-flying plane is exploded by the trail, scoring with the combo.
        Program.Wait(1f);
        // A second into fury the camera has zoomed out: its orthographic size exceeds 110% of the
        // size read as the run began, e.g. over 5.5 for 5.
        Assert.True(camera.orthographicSize > cameraSize * 1.1f);
        var rocket = LiveRocket();
        Rocket hitByTrail = null;
        carrier.Avatar.Trail.CollidedWithRocket += r => hitByTrail = r;
        int score = int.Parse(TestGame.Text(scene, "Score"));
        int combo = scene.GameSceneController.FuryCombo;
        // Five units back along Heading, on a straight flight, is where the trail lies.
        rocket.transform.position = carrier.transform.position - (Vector3) carrier.Heading * 5f;
        Program.Wait(0.1f);
        Assert.Same(rocket, hitByTrail);
        Assert.True(rocket.Exploding);
        Assert.True(combo > 0);
        // Score and combo were read before the rocket moved; e.g. a score of 100 and a combo of 2
        // require at least 107 after the trail's explosion.
        Assert.True(int.Parse(TestGame.Text(scene, "Score")) >= score + 5 + combo);

        // Fury began within the third second; eight to nine seconds later it has ended while
        // immunity still holds, and two seconds more bring the camera back within 5% of its first
        // size and end immunity.
        Program.Wait(7f);
        Assert.False(scene.GameSceneController.FuryMode);
        Assert.False(Overlay(scene, "FuryBorder").activeSelf);
        Assert.True(carrier.Immune);
        Program.Wait(2f);
        Assert.True(camera.orthographicSize < cameraSize * 1.05f);
        Assert.False(carrier.Immune);
    }

    [Fact]
    public void AShieldTakenAbsorbsTheNextRocketHitAndTheHitAfterItEndsTheRun()
    {
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        Program.Wait(2f);
        var carrier = scene.PlayerCarrier;
        var shield = PoolManager.SpawnObject(scene.Prefabs.transform.Find("Shield").gameObject,
            carrier.transform.position + (Vector3) carrier.Heading * 3f, Quaternion.identity);
        Program.Wait(0.5f);
        Assert.False(shield.activeSelf);
        Assert.True(scene.GameSceneController.Shielded);
        Assert.True(carrier.transform.Find("ShieldEffect").gameObject.activeSelf);
        Assert.True(Overlay(scene, "ShieldIndicator").activeSelf);

        HitPlane(scene);
        // The shield takes the first hit: no view opens, the run stays Playing, and the shield
        // state and its effect are cleared.
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.Equal(GameStatus.Playing, Game.Instance.Status);
        Assert.False(scene.GameSceneController.Shielded);
        Assert.False(carrier.transform.Find("ShieldEffect").gameObject.activeSelf);

        Program.Wait(1f);
        HitPlane(scene);
        Assert.Equal(ContentType.WatchAd, scene.UIController.CurrentView);
    }

    [Fact]
    public void AMagnetTakenPullsCoinsBesideThePlaneInForTenSeconds()
    {
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        Program.Wait(2f);
        var carrier = scene.PlayerCarrier;
        var coinMagnet = carrier.transform.Find("CoinMagnet").gameObject;
        // Without a magnet the plane passes this coin: it stays active and no gold is earned.
        var passedBy = SpawnCoinBeside(scene);
        Program.Wait(1f);
        Assert.True(passedBy.activeSelf);
        Assert.Equal(0, Game.Instance.PlayerData.Gold);

        PoolManager.SpawnObject(scene.Prefabs.transform.Find("Magnet").gameObject,
            carrier.transform.position + (Vector3) carrier.Heading * 3f, Quaternion.identity);
        Program.Wait(0.5f);
        Assert.True(coinMagnet.activeSelf);
        Assert.True(Overlay(scene, "MagnetIndicator").activeSelf);
        var pulled = SpawnCoinBeside(scene);
        Program.Wait(1f);
        Assert.False(pulled.activeSelf);
        Assert.Equal(1, Game.Instance.PlayerData.Gold);

        // The magnet is still on about nine and a half seconds after it was placed and off by
        // twelve; the None view shows the run still going, so the magnet ran out on its own time.
        Program.Wait(8f);
        Assert.True(coinMagnet.activeSelf);
        Program.Wait(2.5f);
        Assert.Equal(ContentType.None, scene.UIController.CurrentView);
        Assert.False(coinMagnet.activeSelf);
        Assert.False(Overlay(scene, "MagnetIndicator").activeSelf);
    }

    [Fact]
    public void AMagnetTakenAsTheLastOneEndsKeepsTheMagnetOn()
    {
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        Program.Wait(2f);
        var carrier = scene.PlayerCarrier;
        var magnetPrefab = scene.Prefabs.transform.Find("Magnet").gameObject;
        PoolManager.SpawnObject(magnetPrefab, carrier.transform.position + (Vector3) carrier.Heading, Quaternion.identity);
        Program.Wait(0.5f);
        // Polls in 0.05 s steps until the indicator's object goes inactive, which marks the first
        // magnet's end.
        while (Overlay(scene, "MagnetIndicator").activeSelf)
            Program.Wait(0.05f);

        // The second magnet is taken while the first one's close animation still runs.
        PoolManager.SpawnObject(magnetPrefab, carrier.transform.position + (Vector3) carrier.Heading, Quaternion.identity);
        Program.Wait(1f);
        Assert.True(Overlay(scene, "MagnetIndicator").activeSelf);
        Assert.True(carrier.transform.Find("CoinMagnet").gameObject.activeSelf);
    }

    [Fact]
    public void PickupsNotTakenExpireAndCoinsLeftAreReleasedWhenTheRunEnds()
    {
        var scene = TestGame.Start();
        Program.Click("PlayButton");
        Program.Wait(0.5f);
        // Eight units to the plane's left, with the magnet three above that, both pickups are
        // placed where the plane does not take them.
        var aside = scene.PlayerCarrier.transform.position + Vector3.right * -8f;
        var shield = PoolManager.SpawnObject(scene.Prefabs.transform.Find("Shield").gameObject, aside, Quaternion.identity);
        var magnet = PoolManager.SpawnObject(scene.Prefabs.transform.Find("Magnet").gameObject,
            aside + Vector3.up * 3f, Quaternion.identity);
        Program.Wait(2f);
        var rocket = LiveRocket();
        rocket.transform.position = scene.PlayerCarrier.transform.position + Vector3.right * 6f;
        // Explode leaves a coin at the rocket's spot; Single fails the test unless exactly one
        // coin lies within 0.1 of it.
        rocket.Explode(0);
        var coin = Object.FindObjectsOfType<Coin>().Single(c => Vector2.Distance(c.transform.position, rocket.transform.position) < 0.1f);

        HitPlane(scene);
        Program.Wait(1f);
        Assert.True(coin.gameObject.activeSelf);
        // Closing the ad offer ends the run: the result view opens and the coin left in the scene
        // is released.
        Assert.True(Program.Click("WatchAdCloseButton"));
        Program.Wait(0.5f);
        Assert.Equal(ContentType.SkirmishResult, scene.UIController.CurrentView);
        Assert.False(coin.gameObject.activeSelf);
        Assert.True(shield.activeSelf && magnet.activeSelf);

        // The pickups outlive the run; placed about half a second into it, they are gone more than
        // fifteen seconds later.
        Program.Wait(11.5f);
        Assert.False(shield.activeSelf);
        Assert.False(magnet.activeSelf);
    }

    [Fact]
    public void AVipPlayerHasTheMagnetForTheWholeRun()
    {
        var scene = TestGame.Start();
        Game.Instance.PlayerData.IsVip = true;
        Program.Click("PlayButton");
        Program.Wait(1f);
        Assert.True(scene.PlayerCarrier.transform.Find("CoinMagnet").gameObject.activeSelf);
        Assert.True(Overlay(scene, "MagnetIndicator").activeSelf);
    }

    private static GameObject Overlay(Scene scene, string path)
    {
        // Transform.Find returns null for a missing path, so .gameObject then throws and fails the
        // test.
        return scene.Canvas.transform.Find("GameplayOverlay/" + path).gameObject;
    }

    // Ahead of the plane, 2.5 units to its side: inside the magnet's radius (3), out of the plane's reach.
    private static GameObject SpawnCoinBeside(Scene scene)
    {
        var carrier = scene.PlayerCarrier;
        // Heading turned 90° counterclockwise: a heading of (1, 0) gives (0, 2.5), putting the
        // coin 4 ahead and 2.5 to the left.
        var side = new Vector3(-carrier.Heading.y, carrier.Heading.x, 0f) * 2.5f;
        return PoolManager.SpawnObject(scene.Prefabs.transform.Find("Coin").gameObject,
            carrier.transform.position + (Vector3) carrier.Heading * 4f + side, Quaternion.identity);
    }

    private static Rocket LiveRocket()
    {
        // Up to 50 polls 0.1 s of game time apart, about five seconds, for a rocket that is not
        // exploding; otherwise the test fails with this message.
        for (var i = 0; i < 50; i++)
        {
            var rocket = Object.FindObjectsOfType<Rocket>().FirstOrDefault(r => !r.Exploding);
            if (rocket != null)
                return rocket;
            Program.Wait(0.1f);
        }

        throw new Xunit.Sdk.XunitException("no rocket flying");
    }

    private static void HitPlane(Scene scene)
    {
        var rocket = LiveRocket();
        // Placed on the avatar; 0.1 s lets the collision happen, and Exploding confirms the rocket
        // hit.
        rocket.transform.position = scene.PlayerCarrier.Avatar.transform.position;
        Program.Wait(0.1f);
        Assert.True(rocket.Exploding);
    }
}
