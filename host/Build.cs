using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// What the Unity editor would have saved in the scenes and prefabs: named paths of objects with
/// the components and field values the game's code looks up.
/// </summary>
public static class Build
{
    /// <summary>The object at a path of names from a scene root, made where missing (UI objects get a RectTransform).</summary>
    public static GameObject Path(string path, bool ui = true)
    {
        string[] names = path.Split('/');
        GameObject root = UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>()
            .Where(t => t.parent == null && t.name == names[0]).Select(t => t.gameObject).FirstOrDefault();
        root = root ?? New(names[0], null, ui);
        return names.Length == 1 ? root : Child(root, string.Join("/", names.Skip(1)), ui);
    }

    /// <summary>The object at a path under a parent, made where missing.</summary>
    public static GameObject Child(GameObject parent, string path, bool ui = true)
    {
        GameObject current = parent;
        foreach (string name in path.Split('/'))
        {
            Transform found = current.transform.Find(name);
            current = found != null ? found.gameObject : New(name, current, ui);
        }
        return current;
    }

    static GameObject New(string name, GameObject parent, bool ui)
    {
        GameObject go = new GameObject(name);
        if (ui) go.AddComponent<RectTransform>();
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static T Add<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();
    public static T Add<T>(string path) where T : Component => Add<T>(Path(path));
    public static T Add<T>(GameObject parent, string path) where T : Component => Add<T>(Child(parent, path));

    public static Text Text(GameObject parent, string path, string text = "")
    {
        Text t = Add<Text>(parent, path);
        t.text = text;
        return t;
    }

    public static Button Button(GameObject parent, string path, UnityAction onClick)
    {
        Button b = Add<Button>(parent, path);
        if (onClick != null) b.onClick.AddListener(onClick);
        return b;
    }

    /// <summary>A prefab: an asset object (not in the scene) made by the builder.</summary>
    public static void Prefab(string resourcePath, Action<GameObject> build)
    {
        Engine.Resources[resourcePath] = () =>
        {
            GameObject go = new GameObject(System.IO.Path.GetFileName(resourcePath));
            go.AddComponent<RectTransform>();
            build(go);
            return go;
        };
    }

    /// <summary>A blank placeholder for the art the game loads.</summary>
    public static void Art(params string[] spritePaths)
    {
        foreach (string p in spritePaths)
            Engine.Resources[p] = () => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
    }

    /// <summary>Every data asset of a type shipped under a Resources folder.</summary>
    public static T[] Assets<T>(string folder) where T : ScriptableObject =>
        Directory.GetFiles(System.IO.Path.Combine(Engine.ResourcesPath, folder), "*.json", SearchOption.AllDirectories)
            .OrderBy(f => f, StringComparer.Ordinal)
            .Select(f => Resources.Load(System.IO.Path.GetRelativePath(Engine.ResourcesPath, f)[..^5].Replace('\\', '/')) as T)
            .Where(a => a != null).ToArray();
}
