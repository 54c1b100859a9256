/*
 * Checks that a restart on the same data folder returns to the main menu and shows the gold that
 * was added before it.
 */
using Selbevex.Scripts.Controllers;
using Views;
using Xunit;

public class StartTests
{
    [Fact]
    public void GameStartsIntoTheMainMenuShowingTheSavedGold()
    {
        var dataPath = TestGame.NewDataPath();
        var scene = TestGame.Start(dataPath);
        Assert.Equal(ContentType.MainMenu, scene.UIController.CurrentView);
        Game.Instance.AddGold(7);

        // Same data folder, so the 7 gold added above must come back from storage.
        scene = TestGame.Start(dataPath);
        Program.Wait(1f);

        Assert.Equal(ContentType.MainMenu, scene.UIController.CurrentView);
        Assert.True(scene.UIController.MainMenuPanelView.gameObject.activeInHierarchy);
        Assert.Equal(7, Game.Instance.PlayerData.Gold);
        Assert.Equal("7", TestGame.Text(scene, "GoldText"));
    }
}
