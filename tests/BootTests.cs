/*
 * Boots the game into a new temporary directory and advances the engine clock, then checks three
 * things: the order of scenes loaded, the single expansion file under obb, and the configuration
 * that was read. A second test points the streaming assets at an empty config.json and expects the
 * loader to stay on its own scene and show its error. The second test puts the streaming assets
 * path back in finally, so later tests see the usual one.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BootTests
{
    [Fact]
    public void LoaderFetchesTheExpansionFileReadsTheConfigAndGoesOnToMainScreen()
    {
        var loads = new List<string>();
        string dir = Path.Combine(Path.GetTempPath(), "boot-" + System.Guid.NewGuid().ToString("N"));
        Program.Boot(dir);
        // The handler is attached only after Boot returns, so the list holds the scenes loaded
        // while Run advances the engine.
        Engine.SceneLoaded += loads.Add;
        Engine.Run(8);
        Assert.Equal(new[] { "WelcomeScreen", "MainScreen" }, loads);
        Assert.Single(Directory.GetFiles(Path.Combine(dir, "obb"), "main.*.obb"));
        Assert.False(ConfigManager.Configuration.debugMode); // config.json's value, not the default
        Assert.DoesNotContain(Engine.Logs, l => l.StartsWith("Error")); // no Reset is sent while the game plays
    }

    [Fact]
    public void AnEmptyConfigStopsTheLoaderWithItsError()
    {
        string saved = Engine.StreamingAssetsPath;
        string dir = Path.Combine(Path.GetTempPath(), "empty-config-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "config.json"), "");
        try
        {
            // The path is swapped before Boot, so the loader reads the empty file written above.
            Engine.StreamingAssetsPath = dir;
            Program.Boot(dir);
            Engine.Run(5);
            Assert.Equal("Loader", Application.loadedLevelName);
            Assert.Equal("Erreur lors du chargement de la configuration...", GameObject.Find("Canvas/InfoMessage").GetComponent<Text>().text);
            Assert.False(GameObject.Find("Canvas/LoadingIcon"));
        }
        finally
        {
            Engine.StreamingAssetsPath = saved;
        }
    }
}
