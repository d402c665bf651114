// Stand-in for the expansion-file (OBB) downloader plugin: the expansion folder is under
// Application.persistentDataPath and the store's download writes the main file there.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>The folder that holds the expansion files.</summary>
    public static string GetExpansionFilePath() => Path.Combine(Application.persistentDataPath, "obb");

    /// <summary>The path of the main expansion file (main.*.obb) in that folder, or null when it is missing.</summary>
    public static string GetMainOBBPath(string expansionFilePath) =>
        Directory.Exists(expansionFilePath) ? Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault() : null;

    /// <summary>Downloads the main expansion file from the store into the expansion folder.</summary>
    public static void FetchOBB()
    {
        string dir = GetExpansionFilePath();
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "main.1.obb"), new byte[0]);
    }
}
