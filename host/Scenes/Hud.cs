/*
 * Registers the map art and HUD-related prefabs, and builds the HUD canvas that each world level
 * adds. RegisterHud passes the five map paths to Build.Art, defines three prefabs through
 * callbacks and stores a vertex-lit material factory under a shader key. Hud then builds the debug
 * buttons, the deck tooltip, the minimap and the grimoire on one canvas, and adds HUDController
 * last.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] MapArt = { "Host/Maps/Coeur", "Host/Maps/Grotte", "Host/Maps/Foret", "Host/Maps/Montagne", "Host/Maps/Archipel" };

    static void RegisterHud()
    {
        Build.Art(MapArt);
        Build.Prefab("prefabs/Engine/ActionIndicator", go =>
        {
            Build.Add<Canvas>(go).renderMode = RenderMode.WorldSpace;
            Build.Add<Image>(go, "Button");
            Build.Add<Image>(go, "Button/Image");
        });
        Build.Prefab("Prefabs/Engine/MoveToFx", go => Build.Add<ParticleSystem>(go));
        Build.Prefab("Prefabs/Engine/Snow", go => Build.Add<ParticleSystem>(go));
        // The entry is a factory, so each call creates a new Material rather than sharing one.
        Engine.Resources["Shaders/DoubleSidedVertexLit"] = () => new Material(Shader.Find("Legacy Shaders/Transparent/VertexLit"));
    }

    /// <summary>The in-game HUD canvas each world level carries: buttons, minimap, tooltips, debug tools, grimoire.</summary>
    static void Hud()
    {
        GameObject hud = Build.Path("HUD");
        Build.Add<Canvas>(hud);
        Build.Add<PixelCrushers.DialogueSystem.LuaConsole>(hud);
        // The debug tools: HUDController wires Save, Load and Quit, and hides them with Fps and the Lua console.
        Build.Button(hud, "Save", null);
        Build.Button(hud, "Load", null);
        Build.Add<CanvasGroup>(Build.Button(hud, "Quit", null).gameObject);
        Build.Text(hud, "Fps");
        Build.Add<CanvasGroup>(Build.Button(hud, "GrimoireButton", null).gameObject);
        Build.Add<CanvasGroup>(Build.Button(hud, "Deck", null).gameObject);
        Build.Add<Image>(hud, "Deck/Image");

        // The tooltips TooltipManager finds by name: a CanvasGroup faded in and out, and a child Text.
        GameObject tooltip = Build.Child(hud, "DeckTooltip");
        Build.Add<CanvasGroup>(tooltip).alpha = 0f;
        Build.Text(tooltip, "Text");

        // The minimap starts at alpha 0, and its big-map container starts both at alpha 0 and
        // inactive; the Map and Close buttons call the MiniMap's OpenMap and CloseMap.
        GameObject mini = Build.Child(hud, "MiniMap");
        Build.Add<CanvasGroup>(mini).alpha = 0f;
        MiniMap map = Build.Add<MiniMap>(mini);
        map.map = Build.Add<Image>(mini, "Map");
        map.mapName = Build.Text(mini, "MapName");
        Build.Button(mini, "Map", map.OpenMap);
        map.mapContainer = Build.Add<CanvasGroup>(mini, "MapContainer");
        map.mapContainer.alpha = 0f;
        map.bigMap = Build.Add<Image>(map.mapContainer.gameObject, "BigMap");
        map.bigMapName = Build.Text(map.mapContainer.gameObject, "BigMapName");
        Build.Button(map.mapContainer.gameObject, "Close", map.CloseMap);
        map.mapContainer.gameObject.SetActive(false);
        // Sprites are assigned by index, so MapArt's order must match the tuple that follows:
        // index 0 goes to coeur and 4 to archipel. A path that does not load as a Sprite leaves
        // its field null.
        Sprite[] sprites = System.Array.ConvertAll(MapArt, p => Resources.Load(p) as Sprite);
        (map.coeur, map.grotte, map.forest, map.montagne, map.archipel) = (sprites[0], sprites[1], sprites[2], sprites[3], sprites[4]);

        // GrimoireV2 must come first, because the next line looks up its Grimoire_V2 child to hand
        // the controller's Open to the GrimoireButton path.
        GrimoireV2(hud);
        Build.Button(hud, "GrimoireButton", hud.transform.Find("Grimoire_V2").GetComponent<GrimoireControllerV2>().Open);
        Build.Add<HUDController>(hud);
    }
}
