// The tests' shared start: a fresh engine, a player of their own (a new data folder unless one is given, so a restart
// can be played), the seed of the run, and the example's scene, as the start builds it.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    // Nothing listens here: the online ships are then left out at once.
    public const string NoContentServer = "http://127.0.0.1:9/assetinfo.json";

    public static Scene Start(string dataPath = null, int seed = 1, string contentUrl = NoContentServer,
        string validationAddress = SceneBuilder.DefaultValidationAddress)
    {
        EngineLoop.Reset();
        ClearStaticEvents();
        Application.SetPersistentDataPath(dataPath ?? NewDataPath());
        PlayerPrefs.Reload();
        UnityEngine.Random.InitState(seed);
        var scene = SceneBuilder.Build(contentUrl, validationAddress);
        Program.Wait(0.1f);
        return scene;
    }

    // The scene of a former test may have left its handlers on the game's static events (a run not ended):
    // a fresh scene starts with none, as a fresh process would.
    private static void ClearStaticEvents()
    {
        foreach (var type in typeof(Selbevex.Scripts.Controllers.Game).Assembly.GetTypes())
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, null);
    }

    // The text of the active Text so named under the canvas.
    public static string Text(Scene scene, string name)
    {
        foreach (var text in scene.Canvas.GetComponentsInChildren<UnityEngine.UI.Text>())
            if (text.name == name)
                return text.text;
        return null;
    }

    public static string NewDataPath()
    {
        return Directory.CreateTempSubdirectory("game-test-").FullName;
    }
}
