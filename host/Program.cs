using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: plays the Unity player's part. Registers the scenes and Resources the game loads, loads
/// the loader scene, runs the loop and prints each scene load, each log line and, at the end, the
/// texts on screen.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        Console.WriteLine("[scene] Loader");
        Boot(null);
        Engine.SceneLoaded += name => Console.WriteLine("[scene] " + name);
        Engine.RunUntil(() => Engine.HasQuit, seconds);
        foreach (string line in ScreenTexts()) Console.WriteLine("[screen] " + line);
        return 0;
    }

    /// <summary>Empties the world, registers every scene and resource, and loads the loader scene.</summary>
    public static void Boot(string persistentDataPath)
    {
        Engine.Reset();
        if (persistentDataPath != null) Engine.PersistentDataPath = persistentDataPath;
        Scenes.Register();
        Application.LoadLevel("Loader");
        Engine.Frame();
    }

    /// <summary>The non-empty texts of the active UI, each with its object's path.</summary>
    public static string[] ScreenTexts() =>
        (UnityEngine.Object.FindObjectsOfType(typeof(Text)) as Text[])
            .Where(t => !string.IsNullOrEmpty(t.text))
            .Select(t => GameManager.GetGameObjectPath(t.gameObject) + ": " + t.text)
            .ToArray();
}
