// The start: does the engine's part. It builds the scene (SceneBuilder), steps frames at a fixed simulated rate and
// reads commands from standard input, one a line: wait SECONDS, click NAME, drag DX DY, show, quit.
// Arguments (or environment): the persistent data path [GAME_DATA_PATH, default ./unity-data] and the seed of
// UnityEngine.Random [GAME_SEED, default 1]; CONTENT_URL overrides the content server's address. Frames are paced at
// GAME_SPEED simulated seconds per real second (default 10; 0: unpaced), so that real HTTP keeps up with game time.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Enums;
using Selbevex.Scripts.Views;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    private const float FrameTime = 1f / 60f;

    private static readonly Stopwatch RealTime = Stopwatch.StartNew();
    private static double _simulatedTime;
    private static double _speed;

    public static void Main(string[] args)
    {
        var dataPath = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "unity-data";
        var seed = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SEED") ?? "1";
        Application.SetPersistentDataPath(Path.GetFullPath(dataPath));
        UnityEngine.Random.InitState(int.Parse(seed));
        _speed = double.Parse(Environment.GetEnvironmentVariable("GAME_SPEED") ?? "10", CultureInfo.InvariantCulture);
        var scene = SceneBuilder.Build(Environment.GetEnvironmentVariable("CONTENT_URL") ?? SceneBuilder.DefaultContentUrl);
        Frame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
            {
                continue;
            }

            Console.WriteLine("> " + line);
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            switch (words[0])
            {
                case "wait":
                    Wait(Number(words, 1));
                    break;
                case "click":
                    Click(words.Length > 1 ? words[1] : "");
                    break;
                case "drag":
                    Drag(new Vector2(Number(words, 1), Number(words, 2)));
                    break;
                case "show":
                    Show(scene);
                    break;
                case "quit":
                    return;
                default:
                    Console.WriteLine("commands: wait SECONDS | click NAME | drag DX DY | show | quit");
                    break;
            }
        }
    }

    private static float Number(string[] words, int index)
    {
        return words.Length > index ? float.Parse(words[index], CultureInfo.InvariantCulture) : 0f;
    }

    public static void Wait(float seconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++)
        {
            Frame();
        }
    }

    private static void Frame()
    {
        EngineLoop.Step(FrameTime);
        _simulatedTime += FrameTime;
        var ahead = _speed > 0 ? _simulatedTime / _speed - RealTime.Elapsed.TotalSeconds : 0;
        if (ahead > 0)
        {
            Thread.Sleep(TimeSpan.FromSeconds(ahead));
        }
    }

    // Clicks the tappable Button (or flips the Toggle) so named: exact name, then NAME + "Button", then a unique prefix.
    public static bool Click(string name)
    {
        var tappable = Tappables();
        var match = tappable.Where(pair => Same(pair.Key, name)).ToList();
        if (match.Count == 0)
        {
            match = tappable.Where(pair => Same(pair.Key, name + "Button")).ToList();
        }

        if (match.Count == 0)
        {
            match = tappable.Where(pair => pair.Key.StartsWith(name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        if (match.Count != 1)
        {
            Console.WriteLine($"no single button '{name}'; buttons: {string.Join(", ", tappable.Select(pair => pair.Key))}");
            return false;
        }

        if (match[0].Value is Toggle toggle)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            ((Button) match[0].Value).onClick.Invoke();
        }

        return true;
    }

    private static bool Same(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    // A finger down at the screen's centre, moved by (DX, DY) pixels over 0.3 s, then lifted (touch and mouse alike).
    public static void Drag(Vector2 delta)
    {
        var start = new Vector2(Screen.width / 2f, Screen.height / 2f);
        const int moves = 18;
        Finger(start, Vector2.zero, TouchPhase.Began, true);
        for (var i = 1; i <= moves; i++)
        {
            Finger(start + delta * i / moves, delta / moves, TouchPhase.Moved, true);
        }

        Finger(start + delta, Vector2.zero, TouchPhase.Ended, false);
    }

    private static void Finger(Vector2 position, Vector2 delta, TouchPhase phase, bool pressed)
    {
        Input.SetTouches(new Touch { fingerId = 0, position = position, deltaPosition = delta, phase = phase, tapCount = 1 });
        Input.SetMouse(position, pressed);
        Frame();
    }

    // What a screen would show: the view, the texts, the sprites (blank art left out), the buttons and the plane.
    public static void Show(Scene scene)
    {
        Console.WriteLine($"view: {scene.UIController.CurrentView}   (time {Time.time:F2} s)");
        Console.WriteLine("texts:");
        foreach (var text in Object.FindObjectsOfType<Text>())
        {
            if (text.isActiveAndEnabled && Visible(text) && !string.IsNullOrEmpty(text.text))
            {
                var value = text.text.Replace("\n", " / ");
                Console.WriteLine($"  {Label(text)}: {(value.Length > 90 ? value.Substring(0, 87) + "..." : value)}");
            }
        }

        // Sprites of one shop item are shown together: "ShipItem:Dart(thumb_Dart circle lock)".
        var sprites = new List<KeyValuePair<string, string>>();
        foreach (var image in Object.FindObjectsOfType<Image>())
        {
            if (image.isActiveAndEnabled && Visible(image) && image.sprite != null && image.sprite.name != "blank")
            {
                sprites.Add(new KeyValuePair<string, string>(ItemKey(image) ?? image.name, SpriteName(image.sprite)));
            }
        }

        Console.WriteLine("sprites: " + string.Join(", ", sprites.GroupBy(pair => pair.Key).Select(group =>
            group.Key.Contains(':') ? $"{group.Key}({string.Join(" ", group.Select(pair => pair.Value))})"
                : string.Join(", ", group.Select(pair => $"{group.Key}: {pair.Value}")))));

        // The world in the player camera's view, counted by sprite: "rocket x3".
        var world = new List<string>();
        foreach (var renderer in Object.FindObjectsOfType<SpriteRenderer>())
        {
            var point = scene.CameraController.PlayerCamera.WorldToViewportPoint(renderer.transform.position);
            if (renderer.enabled && renderer.sprite != null && renderer.sprite.name != "blank"
                && point.x >= 0f && point.x <= 1f && point.y >= 0f && point.y <= 1f)
            {
                world.Add(SpriteName(renderer.sprite));
            }
        }

        Console.WriteLine("world: " + string.Join(", ", world.GroupBy(name => name)
            .Select(group => group.Count() > 1 ? $"{group.Key} x{group.Count()}" : group.Key)));
        Console.WriteLine("buttons: " + string.Join(", ", Tappables().Select(pair => pair.Key)));
        // Online ships share one plain avatar prefab: the equipped ship's name follows it then.
        var carrier = scene.PlayerCarrier;
        var avatar = carrier.gameObject.activeInHierarchy ? carrier.Avatar : null;
        var player = scene.Game.PlayerData;
        var ship = scene.AssetContainer.AllShipPrefabs.FirstOrDefault(data => data.Id == (int) player.ActiveShip
            && (player.ActiveShip != ShipType.Custom || data.SubId == player.ActiveShipId));
        var shipName = avatar != null && ship != null && avatar.name != ship.name + "(Clone)" ? $" ({ship.name})" : "";
        Console.WriteLine($"plane: {(avatar != null ? avatar.name + shipName : "-")}   trail: {(avatar != null && avatar.Trail != null ? avatar.Trail.name : "-")}");
    }

    // A UI element scaled to nothing (e.g. the screenshot preview before it opens) can't be seen or tapped.
    private static bool Visible(Component component)
    {
        var scale = component.transform.lossyScale;
        return scale.x != 0f && scale.y != 0f;
    }

    private static string SpriteName(Sprite sprite)
    {
        return string.IsNullOrEmpty(sprite.name) ? $"({sprite.texture.width}x{sprite.texture.height} image)" : sprite.name;
    }

    // The buttons and toggles a player could tap, keyed by name; clones by their item or challenge, then #n if needed.
    // As Unity's raycast stops at the topmost graphic, a full-screen image hides from taps what is drawn below it.
    private static List<KeyValuePair<string, Selectable>> Tappables()
    {
        var drawOrder = new List<Transform>();
        foreach (var canvas in Object.FindObjectsOfType<Canvas>())
        {
            AddInDrawOrder(canvas.transform, drawOrder);
        }

        var cover = drawOrder.FindLastIndex(node => node.GetComponent<Image>() is Image image && image.isActiveAndEnabled
            && Visible(image) && FullScreen(node));
        var found = Object.FindObjectsOfType<Selectable>()
            .Where(selectable => selectable.isActiveAndEnabled && Visible(selectable) && selectable.interactable
                && (selectable is Button || selectable is Toggle) && drawOrder.IndexOf(selectable.transform) >= cover)
            .Select(selectable => new KeyValuePair<string, Selectable>(Key(selectable), selectable))
            .ToList();
        var result = new List<KeyValuePair<string, Selectable>>();
        foreach (var pair in found)
        {
            var same = found.Where(other => other.Key == pair.Key).ToList();
            result.Add(same.Count == 1 ? pair
                : new KeyValuePair<string, Selectable>(pair.Key + "#" + (same.IndexOf(pair) + 1), pair.Value));
        }

        return result;
    }

    private static void AddInDrawOrder(Transform node, List<Transform> order)
    {
        if (!node.gameObject.activeInHierarchy)
        {
            return;
        }

        order.Add(node);
        for (var i = 0; i < node.childCount; i++)
        {
            AddInDrawOrder(node.GetChild(i), order);
        }
    }

    // Stretched to its parent's edges all the way up to the canvas.
    private static bool FullScreen(Transform node)
    {
        for (; node != null && node.GetComponent<Canvas>() == null; node = node.parent)
        {
            if (!(node is RectTransform rect) || rect.anchorMin != Vector2.zero || rect.anchorMax != Vector2.one)
            {
                return false;
            }
        }

        return node != null;
    }

    // "ShipItem:Dart" for what lies in a shop item, null elsewhere.
    private static string ItemKey(Component component)
    {
        var item = component.GetComponentInParent<BaseCustomizationItem>();
        return item != null && item._data != null ? item.name.Replace("(Clone)", "") + ":" + item._data.name : null;
    }

    private static string Label(Component component)
    {
        var item = ItemKey(component);
        return item != null ? item + "/" + component.name : component.name;
    }

    private static string Key(Selectable selectable)
    {
        var item = ItemKey(selectable);
        if (item != null)
        {
            return selectable.name == "ItemButton" ? item : item + "/" + selectable.name;
        }

        var challenge = selectable.GetComponentInParent<ChallengeButton>();
        if (challenge != null)
        {
            var mode = challenge.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(field => field.FieldType == typeof(GameMode));
            return "Challenge:" + mode?.GetValue(challenge);
        }

        return selectable.name;
    }
}
