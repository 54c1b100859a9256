/*
 * Drives the customization shop through clicks on named buttons. After each click it checks gold,
 * owned and equipped items, the texts shown, and the avatar, camera and popups those clicks
 * change. Every test enters the shop through OpenShop, which starts a game, sets gold and VIP,
 * runs an optional hook on the scene and then clicks into the shop. Game.Instance.PlayerData is
 * fetched again after every start.
 */
using System;
using System.Linq;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Enums;
using Views;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// The hook runs after the game has started but before the shop is opened, so a change it makes
    /// to the scene's prefabs is already in place when the shop shows its items.
    /// </summary>
    private static Scene OpenShop(string dataPath = null, int gold = 0, bool vip = false, Action<Scene> before = null)
    {
        var scene = TestGame.Start(dataPath);
        Game.Instance.AddGold(gold);
        Game.Instance.PlayerData.IsVip = vip;
        before?.Invoke(scene);
        Assert.True(Program.Click("CustomizationButton"));
        Program.Wait(6f);
        Assert.Equal(ContentType.Customization, scene.UIController.CurrentView);
        return scene;
    }

    [Fact]
    public void BuyingAShipSpendsItsPriceEquipsItAndSurvivesARestart()
    {
        var dataPath = TestGame.NewDataPath();
        // With 25 gold the Dart buy leaves 15, so the Dart costs 10.
        var scene = OpenShop(dataPath, 25);

        Assert.True(Program.Click("ShipItem:Dart"));
        Program.Wait(0.5f);
        Assert.Equal(15, Game.Instance.PlayerData.Gold);
        Assert.Equal("15", TestGame.Text(scene, "GoldText"));
        // Unity names an instantiated copy after its prefab with "(Clone)" appended, so this shows
        // the Dart prefab now sits on the player carrier.
        Assert.Equal("Dart(Clone)", scene.PlayerCarrier.Avatar.name);

        Assert.True(Program.Click("CustomizationBackButton"));
        Program.Wait(2f);
        Assert.Equal(ContentType.MainMenu, scene.UIController.CurrentView);
        // Passing true also counts inactive objects, so leaving the shop must destroy its items
        // and not just hide them.
        Assert.Empty(scene.Canvas.GetComponentsInChildren<Selbevex.Scripts.Views.BaseCustomizationItem>(true));

        // Starting again on the same data folder reloads what the purchase saved.
        scene = TestGame.Start(dataPath);
        var player = Game.Instance.PlayerData;
        Assert.Equal(15, (int) player.Gold);
        Assert.Contains(ShipType.Dart, player.UnlockedShips);
        Assert.Equal(ShipType.Dart, player.ActiveShip);
        Assert.Equal("Dart(Clone)", scene.PlayerCarrier.Avatar.name);
    }

    [Fact]
    public void SelectEquipsOwnedItemsBuysAffordableOnesAndLeavesTooDearOnes()
    {
        // 30 gold is spent to exactly zero by Neon, Crimson and the 10-gold Dart, so Neon and
        // Crimson cost 20 together.
        var scene = OpenShop(gold: 30);
        var player = Game.Instance.PlayerData;

        // Affordable items of each kind are bought and equipped.
        Program.Click("TrailItem:Neon");
        Program.Click("BackgroundItem:Crimson");
        Program.Click("ShipItem:Dart");
        Assert.Equal(0, (int) player.Gold);
        Assert.Equal(TrailType.Neon, player.ActiveTrail);
        Assert.Equal("Trail_Neon(Clone)", scene.PlayerCarrier.Avatar.Trail.name);
        Assert.Equal(BackgroundType.Crimson, player.ActiveBackground);
        // Equipping a background sets the player camera's clear colour to that background prefab's
        // colour.
        Assert.Equal(scene.AssetContainer.BackgroundPrefabs[BackgroundType.Crimson].BgColor,
            scene.CameraController.PlayerCamera.backgroundColor);

        // Too dear: nothing spent or owned; a ship shows its requirements.
        Program.Click("FuryItem:Toxic");
        Program.Click("ShipItem:Falcon");
        Assert.Equal(FuryType.Default, player.ActiveFury);
        Assert.DoesNotContain(FuryType.Toxic, player.UnlockedFuryTypes);
        Assert.DoesNotContain(ShipType.Falcon, player.UnlockedShips);
        Assert.Equal(ShipType.Dart, player.ActiveShip);
        Assert.Equal("UNLOCK FOR 60 GOLD", TestGame.Text(scene, "InfoText"));

        // Owned: equipped again for free.
        Program.Click("ShipItem:Default");
        Program.Click("TrailItem:Default");
        Assert.Equal(ShipType.Default, player.ActiveShip);
        Assert.Equal(TrailType.Default, player.ActiveTrail);
        Assert.Equal("Default(Clone)", scene.PlayerCarrier.Avatar.name);
        Assert.Equal(0, (int) player.Gold);
        // Text returns null when no active Text has the name, so the requirement line is hidden
        // again once an owned ship is picked.
        Assert.Null(TestGame.Text(scene, "InfoText"));
    }

    [Fact]
    public void VipEquipsAnyAvailableShipFreeButNoPlayerTakesAnUpcomingOne()
    {
        // Puts the Dart's release 2.5 days ahead, stored in DateTime's binary form.
        Action<Scene> dartUpcoming = scene => scene.AssetContainer.AllShipPrefabs.First(ship => ship.name == "Dart")
            .AvailableTimestamp = DateTime.UtcNow.AddDays(2.5).ToBinary();

        var scene = OpenShop(vip: true, before: dartUpcoming);
        var player = Game.Instance.PlayerData;
        Program.Click("ShipItem:Falcon");
        Assert.Equal(ShipType.Falcon, player.ActiveShip);
        // A VIP equips the Falcon without buying it, so it is not added to the unlocked ships.
        Assert.DoesNotContain(ShipType.Falcon, player.UnlockedShips);
        Program.Click("ShipItem:Dart");
        Assert.Equal(ShipType.Falcon, player.ActiveShip);
        Assert.Equal(0, (int) player.Gold);

        // Called without a data path, this start gets a new data folder and so a new player who is
        // not VIP.
        scene = OpenShop(gold: 100, before: dartUpcoming);
        player = Game.Instance.PlayerData;
        // 2.5 days ahead is shown as "3 DAYS".
        Assert.Equal("3 DAYS", TestGame.Text(scene, "RemainingTime"));
        Program.Click("ShipItem:Dart");
        Program.Wait(0.5f);
        Assert.Equal(100, (int) player.Gold);
        Assert.DoesNotContain(ShipType.Dart, player.UnlockedShips);
        Assert.Equal(ShipType.Default, player.ActiveShip);
        Assert.True(scene.UIController.SubscriptionPopup.gameObject.activeInHierarchy);
    }
}
