// The start: does the engine's part. It builds the scene (SceneBuilder), steps frames at a fixed simulated rate and
// reads commands from standard input, one a line: wait SECONDS, click NAME, drag DX DY, show, quit.
// Arguments (or environment): the persistent data path [GAME_DATA_PATH, default ./unity-data] and the seed of
// UnityEngine.Random [GAME_SEED, default 1]; CONTENT_URL overrides the content server's address.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Selbevex.Scripts.Controllers;
using Selbevex.Scripts.Views;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    private const float FrameTime = 1f / 60f;

    public static void Main(string[] args)
    {
        var dataPath = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_PATH") ?? "unity-data";
        var seed = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("GAME_SEED") ?? "1";
        Application.SetPersistentDataPath(Path.GetFullPath(dataPath));
        UnityEngine.Random.InitState(int.Parse(seed));
        var scene = SceneBuilder.Build(Environment.GetEnvironmentVariable("CONTENT_URL") ?? SceneBuilder.DefaultContentUrl);
        EngineLoop.Step(FrameTime);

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

    private static void Wait(float seconds)
    {
        for (var i = 0; i < Mathf.RoundToInt(seconds / FrameTime); i++)
        {
            EngineLoop.Step(FrameTime);
        }
    }

    // Clicks the tappable Button (or flips the Toggle) so named: exact name, then NAME + "Button", then a unique prefix.
    private static void Click(string name)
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
            return;
        }

        if (match[0].Value is Toggle toggle)
        {
            toggle.isOn = !toggle.isOn;
        }
        else
        {
            ((Button) match[0].Value).onClick.Invoke();
        }
    }

    private static bool Same(string a, string b)
    {
        return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }

    // A finger down at the screen's centre, moved by (DX, DY) pixels over 0.3 s, then lifted (touch and mouse alike).
    private static void Drag(Vector2 delta)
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
        EngineLoop.Step(FrameTime);
    }

    // What a screen would show: the view, the texts, the sprites (blank art left out), the buttons and the plane.
    private static void Show(Scene scene)
    {
        Console.WriteLine($"view: {scene.UIController.CurrentView}   (time {Time.time:F2} s)");
        Console.WriteLine("texts:");
        foreach (var text in Object.FindObjectsOfType<Text>())
        {
            if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
            {
                var value = text.text.Replace("\n", " / ");
                Console.WriteLine($"  {text.name}: {(value.Length > 90 ? value.Substring(0, 87) + "..." : value)}");
            }
        }

        var sprites = new List<string>();
        foreach (var image in Object.FindObjectsOfType<Image>())
        {
            if (image.isActiveAndEnabled && image.sprite != null && image.sprite.name != "blank")
            {
                sprites.Add(image.name + ": " + SpriteName(image.sprite));
            }
        }

        foreach (var renderer in Object.FindObjectsOfType<SpriteRenderer>())
        {
            if (renderer.enabled && renderer.sprite != null && renderer.sprite.name != "blank")
            {
                sprites.Add(renderer.name + ": " + SpriteName(renderer.sprite));
            }
        }

        Console.WriteLine("sprites: " + string.Join(", ", sprites));
        Console.WriteLine("buttons: " + string.Join(", ", Tappables().Select(pair => pair.Key)));
        var carrier = scene.PlayerCarrier;
        var avatar = carrier.gameObject.activeInHierarchy ? carrier.Avatar : null;
        Console.WriteLine($"plane: {(avatar != null ? avatar.name : "-")}   trail: {(avatar != null && avatar.Trail != null ? avatar.Trail.name : "-")}");
    }

    private static string SpriteName(Sprite sprite)
    {
        return string.IsNullOrEmpty(sprite.name) ? $"({sprite.texture.width}x{sprite.texture.height} image)" : sprite.name;
    }

    // The buttons and toggles a player could tap, keyed by name; clones by their item or challenge, then #n if needed.
    private static List<KeyValuePair<string, Selectable>> Tappables()
    {
        var found = Object.FindObjectsOfType<Selectable>()
            .Where(selectable => selectable.isActiveAndEnabled && selectable.interactable && (selectable is Button || selectable is Toggle))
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

    private static string Key(Selectable selectable)
    {
        var item = selectable.GetComponentInParent<BaseCustomizationItem>();
        if (item != null && item._data != null)
        {
            return item.name.Replace("(Clone)", "") + ":" + item._data.name + (selectable.name == "ItemButton" ? "" : "/" + selectable.name);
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
