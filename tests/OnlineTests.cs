// Issues 2 and 9: PanAd on the ad network's stand-in, PanDownloadManager over real HTTP from a loopback server of the
// test's own, and the online ships that arrive through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Assets.Dranolio.PanDownloadManager;
using Dranolio.PanAd;
using Dranolio.PanDownloadManager;
using FyberPlugin;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Enums;
using Selbevex.Scripts.Views;
using UnityEngine;
using Views;
using Xunit;

/// <summary>
/// Runs PanAd and PanDownloadManager on a fresh engine from EngineLoop, stepping game time by hand;
/// downloads go over real HTTP to the nested Server, so WaitFor keeps stepping frames while real
/// time passes.
/// </summary>
public class OnlineTests
{
    [Fact]
    public void PanAdFillsTheEnabledFormatsAfterTenSecondsPlaysTheRewardedVideoAndStopsRemovedFormats()
    {
        var events = new List<string>();
        var ad = NewPanAd(events);
        ad.EnableAds(true, true, true, true);
        // Caching guards: the first pass marks the enabled formats as caching, so a cache call now is refused.
        ad.CacheRewardedVideo();
        // 9.9 seconds give no event; 0.2 more pass the ten-second mark and all four formats fill
        // in the order asserted, with no second rewarded fill from the refused cache call.
        EngineLoop.Run(9.9f);
        Assert.Empty(Take(events));
        EngineLoop.Run(0.2f);
        Assert.Equal(new[] { "Banner Fill", "Interstitial Fill", "RewardedVideo Fill", "OfferWall Fill" }, Take(events));

        // A held video plays at once: started and finished are both reported within this call,
        // without stepping the engine.
        ad.StartRewardedVideo();
        Assert.Equal(new[] { "started RewardedVideo", "finished RewardedVideo Watched" }, Take(events));
        // None held: NotAvailable and a new request; a cache call while that one is pending is refused (one fill).
        ad.StartRewardedVideo();
        ad.CacheRewardedVideo();
        // The new request fills within 0.1 s, with no ten-second wait.
        EngineLoop.Run(0.1f);
        Assert.Equal(new[] { "finished RewardedVideo NotAvailable", "RewardedVideo Fill" }, Take(events));

        // The first show starts the banner; after a hide, a show only shows it again.
        ad.ToggleBannerVisibility(true);
        ad.ToggleBannerVisibility(false);
        ad.ToggleBannerVisibility(true);
        // Three toggles give one event: hiding and showing again report nothing.
        Assert.Equal(new[] { "started Banner" }, Take(events));

        // After the first two formats are removed, showing the banner and starting an interstitial
        // report nothing, while the offer wall still plays.
        ad.RemoveAds(true, true, false, false);
        ad.ToggleBannerVisibility(true);
        ad.StartInterstitialAd();
        Assert.Empty(Take(events));
        ad.StartOfferWall();
        Assert.Equal(new[] { "started OfferWall", "finished OfferWall Watched" }, Take(events));

        // DisableAds stops every format: neither start calls nor a frame step report anything.
        ad.DisableAds();
        ad.StartRewardedVideo();
        ad.StartOfferWall();
        EngineLoop.Run(0.1f);
        Assert.Empty(Take(events));
    }

    [Fact]
    public void ANewBannerIsStartedAtItsFirstShow()
    {
        var events = new List<string>();
        var ad = NewPanAd(events);
        ad.EnableAds(true, false, false, false);
        EngineLoop.Run(10.1f);
        ad.ToggleBannerVisibility(true);
        ad.DisableAds();
        ad.EnableAds(true, false, false, false);
        EngineLoop.Run(10.1f);
        // Drops the fills and the first banner's start, so only the show of the new banner is
        // checked.
        Take(events);

        ad.ToggleBannerVisibility(true);
        Assert.Equal(new[] { "started Banner" }, Take(events));
    }

    [Fact]
    public void DownloadManagerReturnsTheJsonAndThePngAndLeavesOutFailedFiles()
    {
        using var server = new Server(ServeContent);
        var json = new PanDownloadRequest(server.Address + "assetinfo.json", FileTypes.Text);
        var missing = new PanDownloadRequest(server.Address + "missing.png", FileTypes.Texture2D);
        var png = new PanDownloadRequest(server.Address + "nova.png", FileTypes.Texture2D);
        // AbsolutePath leaves out the query, so this serves the same file under the same Hits key,
        // with a charset added to its type.
        var withCharset = new PanDownloadRequest(server.Address + "assetinfo.json?charset", FileTypes.Text);

        var (files, lost) = Download(2, 5f, json, missing, png, withCharset);

        Assert.Equal(File.ReadAllText(ContentFile("assetinfo.json")), ((PanDownloadedText) files[json]).Text);
        var texture = ((PanDownloadedTexture2D) files[png]).Texture2D;
        Assert.Equal((64, 48), (texture.width, texture.height));
        Assert.False(files.ContainsKey(missing));
        // With MaxTryCount 2 the missing file is requested three times, the first try and two
        // retries, and ConnectionLost fires once for it.
        Assert.Equal((3, 1), (server.Hits["/missing.png"], lost));
        // The kind of file follows the Content-Type by exact match: JSON with a charset is none of them.
        Assert.False(files.ContainsKey(withCharset));
    }

    [Fact]
    public void TotalProgressIsOneWhenEveryFileOfTheBatchIsDownloaded()
    {
        using var server = new Server(ServeContent);
        // Every file is requested as Text, with FileSize set to its exact byte length on disk.
        var requests = new[] { "assetinfo.json", "nova.png", "comet.png" }.Select(name =>
            new PanDownloadRequest(server.Address + name, FileTypes.Text)
                { FileSize = File.ReadAllBytes(ContentFile(name)).Length }).ToArray();

        Download(0, 5f, requests);

        Assert.Equal(1f, UnityEngine.Object.FindObjectOfType<PanDownloadManager>().GetTotalDownloadProgress());
    }

    [Fact]
    public void DownloadTimesOutOnlyWhenAWindowPassesWithoutProgress()
    {
        using var release = new ManualResetEventSlim();
        using var server = new Server(context =>
        {
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = 1000;
            // The slow file gains a tenth every 0.1 s; the stalled one sends half and then nothing.
            var slow = context.Request.Url.AbsolutePath == "/slow";
            for (var i = 0; i < (slow ? 10 : 5); i++)
            {
                context.Response.OutputStream.Write(new byte[100], 0, 100);
                context.Response.OutputStream.Flush();
                Thread.Sleep(slow ? 100 : 0);
            }
            // The stalled answer holds its response open until the test sets release, at most 20
            // seconds.
            if (!slow)
                release.Wait(20000);
            context.Response.Close();
        });
        var slowFile = new PanDownloadRequest(server.Address + "slow", FileTypes.Text);
        var stalled = new PanDownloadRequest(server.Address + "stalled", FileTypes.Text);

        // One retry and a 0.3 s window: the slow file, about a second in all, gains within every
        // window and completes, while the stalled one times out on both tries.
        var (files, lost) = Download(1, 0.3f, slowFile, stalled);
        release.Set();

        Assert.Equal(1000, ((PanDownloadedText) files[slowFile]).Text.Length);
        Assert.False(files.ContainsKey(stalled));
        Assert.Equal(1, lost);
        // Hits are counted on the server's task, so the count is polled; two hits are the first
        // try and its one retry.
        WaitFor(() => server.Hits.GetValueOrDefault("/stalled") == 2);
    }

    [Fact]
    public void DownloadThatStallsAfterSeveralGoodWindowsTimesOut()
    {
        using var release = new ManualResetEventSlim();
        // Six chunks 100 ms apart keep progress for about 0.6 s, two 0.3 s windows, before the
        // stall.
        using var server = new Server(context => Send(context, 6, release, 100));
        var late = new PanDownloadRequest(server.Address + "late", FileTypes.Text);

        var (files, lost) = Download(0, 0.3f, late);
        release.Set();

        // With no retries the stall alone fails the file: none are returned and the connection is
        // lost once.
        Assert.Equal((0, 1), (files.Count, lost));
    }

    [Fact]
    public void ADownloadThatTimedOutOnceSucceedsOnItsRetry()
    {
        using var release = new ManualResetEventSlim();
        var tries = 0;
        // The first try sends half at once and stalls; the retry sends all, a tenth every 0.1 s.
        using var server = new Server(context =>
            Send(context, Interlocked.Increment(ref tries) == 1 ? 5 : 10, release, tries == 1 ? 0 : 100));
        var file = new PanDownloadRequest(server.Address + "file", FileTypes.Text);

        var (files, lost) = Download(1, 0.3f, file);
        release.Set();

        // A timeout followed by a good retry returns the file and raises no ConnectionLost.
        Assert.Equal((1000, 0), (((PanDownloadedText) files[file]).Text.Length, lost));
    }

    [Fact]
    public void OnlineShipsArriveFromTheContentServerAndTheAvailableOneIsBoughtInTheShop()
    {
        using var server = new Server(ServeContent);
        // The game's content URL points at the local server's assetinfo.json; WaitFor steps frames
        // until the online assets are in.
        var scene = TestGame.Start(contentUrl: server.Address + "assetinfo.json");
        WaitFor(() => scene.AssetContainer.OnlineAssetsReady);

        // Online ships are the prefabs with the Custom ship type; comet (SubId 1) is available and
        // nova (SubId 2) is not.
        var online = scene.AssetContainer.AllShipPrefabs.Where(ship => ship.Id == (int) ShipType.Custom).ToList();
        Assert.Equal(new[] { "comet 1 True", "nova 2 False" },
            online.Select(ship => $"{ship.name} {ship.SubId} {ship.IsAvailable()}"));
        Assert.Equal(64, online[0].Thumbnail.texture.width);

        var player = Game.Instance.PlayerData;
        Game.Instance.AddGold(100);
        Program.Click("CustomizationButton");
        Program.Wait(1f);
        // Choosing the unavailable nova unlocks nothing; three seconds later the subscription view
        // is open and is closed.
        Assert.True(Program.Click("ShipItem:nova"));
        Assert.False(player.IsShipUnlocked(online[1]));
        Program.Wait(3f);
        Assert.True(Program.Click("SubscriptionCloseButton"));
        Program.Wait(1f);
        // Comet is bought with the added gold: its SubId goes into UnlockedOnlineShips, it becomes
        // active and the plane's avatar is the online ship's clone.
        Assert.True(Program.Click("ShipItem:comet"));
        Assert.Equal(new List<int> { 1 }, player.UnlockedOnlineShips);
        Assert.True(player.IsShipActive(online[0]));
        Assert.Equal("OnlineShip(Clone)", scene.PlayerCarrier.Avatar.name);
    }

    [Fact]
    public void WithTheContentServerDownTheShopOpensWithTheLocalShipsAlone()
    {
        // No content URL is passed, yet the online assets still report ready and the shop stays
        // open.
        var scene = TestGame.Start();
        Program.Click("CustomizationButton");
        WaitFor(() => scene.AssetContainer.OnlineAssetsReady);
        Program.Wait(6f);

        Assert.Equal(ContentType.Customization, scene.UIController.CurrentView);
        Assert.DoesNotContain(scene.AssetContainer.AllShipPrefabs, ship => ship.Id == (int) ShipType.Custom);
        // The shop lists exactly the local prefabs: item names and prefab names, each sorted,
        // match one for one.
        Assert.Equal(scene.AssetContainer.AllShipPrefabs.Select(ship => ship.name).OrderBy(name => name),
            UnityEngine.Object.FindObjectsOfType<ShipCustomizationItem>().Select(item => item._data.name)
                .OrderBy(name => name));
    }

    // A fresh engine with one PanAd whose static Actions are recorded ("Banner Fill", "started Banner", ...).
    private static PanAd NewPanAd(List<string> events)
    {
        EngineLoop.Reset();
        // PanAds of earlier scenes stay subscribed to the SDK's static callbacks (PanAd has no OnDestroy): drop them.
        foreach (var field in typeof(FyberCallback).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
            field.SetValue(null, null);
        // Assignment replaces any handler an earlier test set on these static Actions, so only
        // this list records.
        PanAd.AdRequestResult = (type, result) => events.Add($"{type} {result}");
        PanAd.AdStarted = type => events.Add($"started {type}");
        PanAd.AdFinished = (type, result) => events.Add($"finished {type} {result}");
        return new GameObject("PanAd").AddComponent<PanAd>();
    }

    private static List<string> Take(List<string> events)
    {
        // Copies, then clears, so each check sees only the events since the last Take.
        var taken = events.ToList();
        events.Clear();
        return taken;
    }

    // A loopback HTTP server on a free port; each request is answered on a task of its own (so one may stall).
    private sealed class Server : IDisposable
    {
        public readonly string Address;
        public readonly ConcurrentDictionary<string, int> Hits = new ConcurrentDictionary<string, int>();
        private readonly HttpListener _listener = new HttpListener();

        public Server(Action<HttpListenerContext> answer)
        {
            // Port 0 lets the system pick a free port; the probe is stopped so HttpListener can
            // bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Address = $"http://127.0.0.1:{((IPEndPoint) probe.LocalEndpoint).Port}/";
            probe.Stop();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    // Each request is counted by path before it is answered; the answer runs on
                    // its own task so a stalled reply does not hold up the next request, such as a
                    // retry.
                    Hits.AddOrUpdate(context.Request.Url.AbsolutePath, 1, (path, count) => count + 1);
                    _ = Task.Run(() => answer(context));
                }
            });
        }

        /// <summary>
        /// Aborting the listener stops IsListening, which ends the accepting loop.
        /// </summary>
        public void Dispose() => _listener.Abort();
    }

    // The content server's stand-in: the files under stubs/content, JSON as application/json, PNG as image/png
    // (with "?charset" the JSON's type gets "; charset=utf-8").
    private static void ServeContent(HttpListenerContext context)
    {
        // TrimStart drops the leading slash so the path joins stubs/content; the query is not part
        // of AbsolutePath.
        var path = ContentFile(context.Request.Url.AbsolutePath.TrimStart('/'));
        if (!File.Exists(path))
        {
            // A missing file gets a 404 with no body.
            context.Response.StatusCode = 404;
            context.Response.Close();
            return;
        }

        var body = File.ReadAllBytes(path);
        // Anything not ending in .json goes out as image/png.
        context.Response.ContentType = !path.EndsWith(".json") ? "image/png"
            : context.Request.Url.Query == "?charset" ? "application/json; charset=utf-8" : "application/json";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    // Sends JSON of 1000 bytes, 100 bytes every `pause` ms; after `chunks` of them (under 10) it stalls until released.
    private static void Send(HttpListenerContext context, int chunks, ManualResetEventSlim release, int pause)
    {
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = 1000;
        for (var i = 0; i < chunks; i++)
        {
            context.Response.OutputStream.Write(new byte[100], 0, 100);
            // Flushing each chunk sends it at once, so the client sees progress chunk by chunk.
            context.Response.OutputStream.Flush();
            Thread.Sleep(pause);
        }
        // Ten chunks make the full 1000 bytes, so only a shorter answer waits for release.
        if (chunks < 10)
            release.Wait(20000);
        context.Response.Close();
    }

    private static string ContentFile(string name)
    {
        var folder = AppContext.BaseDirectory;
        // Walks up from the base directory until one holds stubs/content; TrimEnd makes
        // GetDirectoryName drop a whole folder, e.g. /repo/bin/Debug/ becomes /repo/bin/Debug and
        // then /repo/bin.
        while (!Directory.Exists(Path.Combine(folder, "stubs/content")))
            folder = Path.GetDirectoryName(folder.TrimEnd('/'));
        return Path.Combine(folder, "stubs/content", name);
    }

    // A fresh engine with one PanDownloadManager: what AllDownloadsAreCompleted hands on, and the ConnectionLost count.
    private static (Dictionary<PanDownloadRequest, PanDownloadedFile>, int) Download(int maxTryCount,
        float timeoutDuration, params PanDownloadRequest[] requests)
    {
        EngineLoop.Reset();
        var manager = new GameObject("PanDownloadManager").AddComponent<PanDownloadManager>();
        manager.MaxTryCount = maxTryCount;
        manager.TimeoutDuration = timeoutDuration;
        Dictionary<PanDownloadRequest, PanDownloadedFile> files = null;
        var lost = 0;
        manager.ConnectionLost += () => lost++;
        manager.AllDownloadsAreCompleted += result => files = result;
        // WaitFor then steps frames until AllDownloadsAreCompleted has handed on its result,
        // failing the test after ten real seconds.
        manager.DownloadFiles(requests.ToList());
        WaitFor(() => files != null);
        return (files, lost);
    }

    // Steps frames while real time passes (HTTP runs in real time), until done or ten real seconds.
    private static void WaitFor(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            // Each pass advances the engine by a 60th of a second and sleeps 2 ms, so engine time
            // can run ahead of real time.
            EngineLoop.Step(1f / 60f);
            Thread.Sleep(2);
        }

        // Checked again after the loop so a wait that ran out fails the test.
        Assert.True(done());
    }
}
