using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>Starts the game from the host's loader scene, as a player would, in a fresh save folder.</summary>
public static class Play
{
    /// <summary>Boots to MainScreen (local saves unless the config says otherwise) and returns the save folder.</summary>
    public static string Boot(Action<ConfigManager.Config> configure = null)
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Program.Boot(dir);
        if (configure != null)
        {
            Engine.RunUntil(() => Application.loadedLevelName == ConfigManager.Configuration.rootLevel, 10);
            configure(ConfigManager.Configuration);
        }
        Assert(Engine.RunUntil(() => Application.loadedLevelName == "MainScreen" || Application.loadedLevelName == "LoginScreen", 20), "boot");
        return dir;
    }

    /// <summary>Boots, starts a new game on the first slot and waits in the centre level until the fade-in is over.</summary>
    public static void NewGame()
    {
        Boot();
        Click("MainScreen/ScreenGroup/Play");
        Assert(Engine.RunUntil(() => Application.loadedLevelName == "LoadScreen", 10), "load screen");
        Engine.Run(1);
        Click("LoadScreen/ScreenGroup/Slot1/Info");
        Assert(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.CENTERLEVELSCENENAME, 10), "world");
        Engine.Run(3);
    }

    public static void Click(string path) => GameObject.Find(path).GetComponent<Button>().onClick.Invoke();

    public static void Assert(bool condition, string what)
    {
        if (!condition) throw new Xunit.Sdk.XunitException("not reached: " + what);
    }
}
