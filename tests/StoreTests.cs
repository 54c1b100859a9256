/*
 * Drives the store through the UI. It covers purchases the store refuses, the pending animation,
 * receipts checked by a local HTTP server, and a vibration setting kept across restarts. Start
 * clears the static store connection before each game. StoreStandIn.Paid makes the store accept
 * purchases and is reset in a finally block. Serve records each request as "path body" and answers
 * with a status read anew for every request. WaitUntil steps game frames while that server answers
 * on its own thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Entities.Avatars.Components;
using UnityEngine.Purchasing;
using Xunit;

public class StoreTests
{
    [Fact]
    public void UnpaidPurchasesFailAndChangeNothing()
    {
        var scene = Start(null);
        var player = Game.Instance.PlayerData;

        Assert.True(Program.Click("VipButton"));
        Program.Wait(0.5f);
        Assert.Equal("Join the <b><i>FIRST CLASS</i></b> now!", TestGame.Text(scene, "Header"));
        Assert.Equal("TRY FOR FREE!", TestGame.Text(scene, "MonthlyText"));
        Assert.Equal("ANNUAL PLAN", TestGame.Text(scene, "YearlyText"));
        // The close button cannot be clicked right after the popup opens; three seconds of game
        // time later it can.
        Assert.False(Program.Click("SubscriptionCloseButton"));
        Program.Wait(3f);
        Assert.True(Program.Click("SubscriptionCloseButton"));
        Assert.True(scene.UIController.MainMenuPanelView.gameObject.activeSelf);

        Program.Click("VipButton");
        Program.Click("MonthlyButton");
        AssertPurchaseFails(scene);

        Program.Click("OptionsButton");
        Program.Wait(1f);
        Program.Click("NoAdsButton");
        AssertPurchaseFails(scene);

        // The text Capture returns for the restore click must hold the store's refusal.
        var log = ScreenshotVibrationTests.Capture(() => Program.Click("RestoreButton"));
        Assert.Contains("RestorePurchases FAIL. Not supported on this platform", log);

        Assert.False(player.IsVip);
        Assert.True(player.IsAdsActive);
        Assert.Equal(0, player.Gold);
    }

    [Fact]
    public void PendingDotsRestOnceTheResultIsShown()
    {
        var scene = Start(null);
        var dot = (UnityEngine.RectTransform) scene.UIController.PurchaseResultPopup.transform.Find("Pending/Dot0");
        Program.Click("VipButton");
        Program.Click("MonthlyButton");
        // By five seconds the unpaid purchase has already failed, so the first dot must stay in
        // the same place over the next three seconds.
        Program.Wait(5f);
        var y = dot.anchoredPosition.y;
        Program.Wait(3f);
        Assert.Equal(y, dot.anchoredPosition.y);
    }

    [Theory]
    [InlineData(200)]
    [InlineData(403)]
    public void PaidSubscriptionIsValidatedByTheServer(int answer)
    {
        var requests = new List<string>();
        // The server's status lambda reads the local answer, so setting answer later changes what
        // the server answers from then on.
        using var server = Serve(requests, () => answer);
        // Paid is static, so it is set back in finally and the other tests keep a store that
        // refuses.
        StoreStandIn.Paid = true;
        try
        {
            var dataPath = TestGame.NewDataPath();
            var scene = Start(dataPath, server.Address);
            Program.Click("VipButton");
            Program.Click("MonthlyButton");
            WaitUntil(() => TestGame.Text(scene, "ResultText2") is "SUCCESSFUL" or "FAILED");

            var paid = answer == 200;
            Assert.Equal(paid ? "SUCCESSFUL" : "FAILED", TestGame.Text(scene, "ResultText2"));
            // Each entry is "path body", so the first request is the subscription check carrying
            // the monthly receipt.
            Assert.Equal("/validateSubscription receipt=test-receipt-sub_monthly_new-1&appName=NeonPlane", requests[0]);
            Assert.Equal(paid, Game.Instance.PlayerData.IsVip);
            Assert.Equal(!paid, scene.UIController.MainMenuPanelView.transform.Find("VipButton").gameObject.activeSelf);
            if (!paid)
            {
                return;
            }

            // No-ads is validated as a product.
            Program.Click("AcceptButton");
            Program.Click("OptionsButton");
            Program.Wait(1f);
            Program.Click("NoAdsButton");
            WaitUntil(() => requests.Count == 2 && !Game.Instance.PlayerData.IsAdsActive);
            // StartsWith, because the product request's body continues after the receipt.
            Assert.StartsWith("/validateProduct receipt=test-receipt-noads-2", requests[1]);

            // A VIP plays with the coin magnet on.
            Program.Click("AcceptButton");
            Program.Click("OptionsButton");
            Program.Wait(1f);
            Assert.True(Program.Click("PlayButton"));
            Program.Wait(1f);
            Assert.True(scene.PlayerCarrier.GetComponentInChildren<CoinMagnet>(true).gameObject.activeSelf);

            // The stored receipt is validated again at start: a refusal ends VIP.
            answer = 403;
            // Same data folder, so the stored receipt is sent again as the third request.
            Start(dataPath, server.Address);
            WaitUntil(() => !Game.Instance.PlayerData.IsVip);
            Assert.Equal("/validateSubscription receipt=test-receipt-sub_monthly_new-1&appName=NeonPlane", requests[2]);
        }
        finally
        {
            StoreStandIn.Paid = false;
        }
    }

    [Fact]
    public void VibrationSettingIsKeptAcrossRestarts()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = Start(dataPath);
        // The first click turns vibration on and the second turns it off; the restart must keep it
        // off.
        Program.Click("VibrationToggle");
        Assert.True(Game.Instance.VibrationController.IsVibrationEnabled);

        Program.Click("OptionsButton");
        Program.Wait(1f);
        Program.Click("VibrationToggle");
        Assert.False(Game.Instance.VibrationController.IsVibrationEnabled);

        scene = Start(dataPath);
        Assert.False(Game.Instance.VibrationController.IsVibrationEnabled);
        Assert.Equal("vibration_off", Sprite(scene, "VibrationToggle"));
    }

    // The store connection is static, kept by IAPController across scenes: a fresh game gets a fresh store.
    private static Scene Start(string dataPath, string validationAddress = SceneBuilder.DefaultValidationAddress)
    {
        // Both fields are static, so the instance argument is null. If either field is renamed,
        // GetField returns null and SetValue throws.
        foreach (var name in new[] { "_mStoreController", "_mStoreExtensionProvider" })
        {
            typeof(IAPController).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        return TestGame.Start(dataPath, validationAddress: validationAddress);
    }

    private static void AssertPurchaseFails(Scene scene)
    {
        Program.Wait(0.1f);
        // The message is split over two texts, which are joined here with a space.
        Assert.Equal("PLEASE WAIT", TestGame.Text(scene, "ResultText1") + " " + TestGame.Text(scene, "ResultText2"));
        // Accept cannot be clicked while the purchase is pending; once the failure shows, one
        // click closes the popup.
        Assert.False(Program.Click("AcceptButton"));
        Program.Wait(2f);
        Assert.Equal("PURCHASE FAILED", TestGame.Text(scene, "ResultText1") + " " + TestGame.Text(scene, "ResultText2"));
        Assert.True(Program.Click("AcceptButton"));
        Assert.False(scene.UIController.PurchaseResultPopup.gameObject.activeSelf);
    }

    private static string Sprite(Scene scene, string name)
    {
        // Transform.Find takes a path from the canvas and also finds inactive children.
        return scene.Canvas.transform.Find("MainMenu/Options/" + name).GetComponent<UnityEngine.UI.Image>().sprite.name;
    }

    // Steps frames (the store and the validation queue wait in game time) until the condition holds, at most 10 s of
    // real time for the loopback server.
    private static void WaitUntil(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (!condition() && DateTime.UtcNow < deadline)
        {
            Program.Wait(0.1f);
            // The short sleep gives the server's thread real time between frames.
            Thread.Sleep(5);
        }

        // A last check, so a condition still false at the deadline fails the test.
        Assert.True(condition());
    }

    // The validation server's stand-in: a loopback listener on a free port that records "path body" and answers
    // with the given status, an expiry date with 200.
    private static Server Serve(List<string> requests, Func<int> status)
    {
        // Port 0 lets the system choose a free port. The probe is stopped at once so the
        // HttpListener can bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint) probe.LocalEndpoint).Port;
        probe.Stop();
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // A background thread does not keep the test process alive if the listener is left open.
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives. It throws once Dispose closes the
                    // listener, and the catch then ends the thread.
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    // The list is filled here on the server thread while the test thread reads it.
                    lock (requests)
                    {
                        requests.Add(context.Request.Url.AbsolutePath + " " + reader.ReadToEnd());
                    }
                }

                // The status is read anew for every request.
                context.Response.StatusCode = status();
                var body = Encoding.UTF8.GetBytes(context.Response.StatusCode == 200 ? "{\"ExpireDate\":4102444800}" : "{}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }) { IsBackground = true }.Start();
        // The address has no trailing slash, so the game's paths such as "/validateSubscription"
        // are appended directly.
        return new Server { Listener = listener, Address = "http://127.0.0.1:" + port };
    }

    private sealed class Server : IDisposable
    {
        public HttpListener Listener;
        public string Address;

        public void Dispose()
        {
            // Closing the listener also ends the thread Serve started.
            Listener.Close();
        }
    }
}
