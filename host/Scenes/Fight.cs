/*
 * Builds the fight scene's objects and the prefabs the fight instantiates. RegisterFight maps the
 * name "Fight" to the Fight method and registers each prefab as a builder under its Resources
 * path. Fight then lays out the camera, its places, the maps and the spawn points as plain 3D
 * objects. It also builds the UI canvas with its card slots, gauges, buttons and windows, setting
 * FightManager's fields and tying each button to a handler of FightManager or of a window script.
 * Helpers make the repeated shapes: positioned points, hidden windows, continue buttons and life
 * gauges. Build finds an object by its path before making one, so naming a path twice gives the
 * same object.
 */
using UnityEngine;
using UnityEngine.UI;
using FightSlot = CardSlotType.SlotTypes;

public static partial class Scenes
{
    static void RegisterFight()
    {
        // The scene is stored as a builder method under its name; the prefab builders below are
        // only registered here, keyed by their Resources paths.
        Engine.Scenes["Fight"] = Fight;
        // The models the player's and enemies' data name, which only the fight instantiates; the player's is
        // the world player's (tagged Player, with its agent, grimoire in hand and click finder, which the fight turns off).
        Build.Prefab("Prefabs/Characters/Koam", go =>
        {
            go.tag = "Player";
            Build.Add<UnityEngine.AI.NavMeshAgent>(go);
            FightModel(go);
            Build.Add<CharacterManager>(go).inHandObject = Build.Child(go, "Grimoire", false);
            Build.Add<TargetFinder>(go);
        });
        Build.Prefab("Prefabs/Characters/Mully Mystique", FightModel);
        // Thirteen transformation models, Xform0 to Xform12, each with only an Animator.
        for (int i = 0; i < 13; i++)
            Build.Prefab("Prefabs/Fight/Xform/Xform" + i, go => Build.Add<Animator>(go));
        Build.Prefab("Prefabs/Fight/XFormFX", go => Build.Add<ParticleSystem>(go));
        Build.Prefab("Prefabs/Fight/Explosion", go => Build.Add<ParticleSystem>(go));
        Build.Prefab("Prefabs/Fight/AddNutriment", go => Build.Add<AddNutriment>(go));
        // The hit-number popup is a world-space canvas, so it can sit among the 3D models; it has
        // a fading group and the Points text the Hitpoints script uses.
        Build.Prefab("Prefabs/Fight/Hitpoints", go =>
        {
            Build.Add<Canvas>(go).renderMode = RenderMode.WorldSpace;
            Build.Add<CanvasGroup>(go);
            Build.Text(go, "Points");
            Build.Add<Hitpoints>(go);
        });
    }

    /// <summary>A character model: its animator, and the capsule the hit numbers rise above.</summary>
    static void FightModel(GameObject go)
    {
        Build.Add<Animator>(go);
        // The capsule's center is one unit above the model's origin.
        Build.Add<CapsuleCollider>(go).center = new Vector3(0f, 1f, 0f);
    }

    static GameObject FightAt(string path, Vector3 position)
    {
        // With ui false, Path makes plain Transforms rather than RectTransforms; if an object
        // already exists at the path, it is reused and moved to the new position.
        GameObject go = Build.Path(path, false);
        go.transform.position = position;
        return go;
    }

    /// <summary>
    /// The arena: the five maps, the spawn points, the camera's places, and the canvas whose slots
    /// (each with its CardSlotType, the canvas itself being the air) and windows FightManager looks up.
    /// </summary>
    static void Fight()
    {
        GameObject cam = FightAt("Main Camera", new Vector3(0f, 2f, -8f));
        // The MainCamera tag is what Camera.main looks for.
        cam.tag = "MainCamera";
        Build.Add<Camera>(cam);
        // Zoom shares the camera's own starting position, (0, 2, -8).
        FightAt("Zoom", new Vector3(0f, 2f, -8f));
        FightAt("ZoomEnemy", new Vector3(2f, 1.5f, -3f));
        FightAt("DeZoom", new Vector3(0f, 3f, -7f));
        FightAt("EscapePoint", new Vector3(-10f, 0f, 0f));
        Build.Add<LuaTools>(Build.Path("LuaTools", false));

        FightManager fight = Build.Add<FightManager>(Build.Path("FightManager", false));
        fight.centerMap = Build.Path("Landscape/CenterMap", false);
        fight.northMap = Build.Path("Landscape/NorthMap", false);
        fight.eastMap = Build.Path("Landscape/EastMap", false);
        fight.southMap = Build.Path("Landscape/SouthMap", false);
        fight.westMap = Build.Path("Landscape/WestMap", false);
        // The player's point is at x = -2 and the enemy's at x = 2, two units either side of the
        // origin; the enemy's point is then turned 180 degrees about the vertical axis.
        fight.playerSpawnPoint = FightAt("Landscape/Characters/PlayerSpawnPoint", new Vector3(-2f, 0f, 0f)).transform;
        fight.enemySpawnPoint = FightAt("Landscape/Characters/EnemySpawnPoint", new Vector3(2f, 0f, 0f)).transform;
        fight.enemySpawnPoint.rotation = Quaternion.Euler(0f, 180f, 0f);
        // ExplosionPoint gets no position, so it stays where its new parents put it, at the
        // origin.
        Build.Path("Landscape/Characters/ExplosionPoint", false);

        // This path is built with ui true, so the canvas and everything under it get
        // RectTransforms.
        GameObject canvas = fight.fightCanvas = Build.Path("Canvas");
        Build.Add<Canvas>(canvas);
        Build.Add<CardSlotType>(canvas).slotType = FightSlot.inAir;
        fight.infos = Build.Child(canvas, "Infos");
        Build.Add<CanvasGroup>(fight.infos);
        Build.Text(fight.infos, "Text");
        // Infos is deactivated only after its text exists, so the object and its child can be
        // found by path but start hidden.
        fight.infos.SetActive(false);
        // The enemy's gauge hangs straight on the canvas, so it does not move with FightUI.
        FightGauge(Build.Add<CanvasGroup>(canvas, "Enemy").gameObject);

        GameObject ui = Build.Child(canvas, "FightUI");
        ui.transform.localPosition = new Vector3(0f, -800f, 0f); // ShowInterface brings it in
        FightGauge(Build.Child(ui, "Player"));
        Build.Add<Image>(ui, "DropZone");
        // The three DropZone buttons call FightManager directly: one escapes, and the two cheats
        // end the fight as a win or as a loss.
        Build.Button(ui, "DropZone/Escape", fight.Escape);
        Build.Button(ui, "DropZone/Victory", fight.CheatKillEnemy);
        Build.Button(ui, "DropZone/Defeat", fight.CheatKillKoam);

        GameObject cursor = Build.Child(ui, "Context/HorizontalList/OffscreenCursorSupport/RoundCursor");
        Build.Add<MoveCtrl>(cursor);
        Build.Add<CanvasGroup>(cursor);
        Build.Text(cursor, "Text");
        // Each of the four times of day gets a Context card slot and a CursorSupport point next to
        // it.
        foreach (string time in new[] { "Morning", "Noon", "Afternoon", "Evening" })
        {
            Build.Add<CardSlotType>(ui, "Context/HorizontalList/" + time + "/Card/Background").slotType = FightSlot.Context;
            Build.Child(ui, "Context/HorizontalList/" + time + "/CursorSupport");
        }

        Build.Add<CardSlotType>(ui, "PlayerCards/Deck/Background").slotType = FightSlot.Deck;
        Build.Add<Image>(ui, "PlayerCards/Deck/Background/Image"); // the deck's final child, never dealt
        Build.Text(ui, "PlayerCards/Deck/Counter/Text");
        Build.Add<CardSlotType>(ui, "PlayerCards/DiscardPile/Picto").slotType = FightSlot.Discard;
        // Three hand slots, Card1 to Card3.
        for (int i = 1; i <= 3; i++)
            Build.Add<CardSlotType>(ui, "PlayerCards/Hand/Card" + i + "/Background").slotType = FightSlot.PlayerHand;
        Build.Button(ui, "PlayerCards/FinishRound", fight.RoundFinish);

        GameObject meters = Build.Child(ui, "Nutrimeters");
        // One meter for each entry of FightManager's _nutrimeters array, named by its index
        // through CardDatas.GroupToText.
        for (int i = 0; i < fight._nutrimeters.Length; i++)
        {
            GameObject meter = Build.Child(meters, CardDatas.GroupToText(i));
            Build.Add<Image>(meter, "Image");
            Build.Text(meter, "Image/Text");
            Build.Text(meter, "Background/Text");
        }
        Build.Add<NutrimetersUI>(meters).fightManager = fight;

        GameObject windows = Build.Child(ui, "Windows");
        // The round window is built with a card place, so it gets an inAir slot of its own.
        GameObject round = FightWindow(windows, "RoundWindow", true);
        Build.Add<Image>(round);
        TurnWindowUI turn = Build.Add<TurnWindowUI>(round);
        Build.Text(round, "Background/Title");
        Build.Button(round, "Background/Start", turn.OnClickStart);

        GameObject victory = FightWindow(windows, "VictoryWindow");
        VictoryWindowUI victoryUI = Build.Add<VictoryWindowUI>(victory);
        Build.Text(victory, "Background/Description");
        // The continue button first runs the window's close handler, then tells FightManager about
        // the victory, in the order the listeners were added.
        FightContinue(victory, victoryUI.OnClickContinue, fight.OnValidVictory);
        GameObject defeat = FightWindow(windows, "DefeatWindow");
        FightContinue(defeat, Build.Add<DefeatWindowUI>(defeat).OnClickContinue, fight.OnValidDefeat);

        GameObject shower = FightWindow(windows, "CardShowerWindow", true);
        Build.Button(shower, "Background/Close", Build.Add<CardShowerUI>(shower).OnClickClose);

        // The deck choice window hangs straight on the canvas, not under FightUI/Windows.
        GameObject decks = FightWindow(canvas, "DeckChooseWindow");
        Build.Add<DeckChooseWindowUI>(decks);
        // One button per deck, Deck1 to Deck{Player.DeckCount}, each with its own label.
        for (int i = 1; i <= Player.DeckCount; i++)
            Build.Text(Build.Add<Button>(decks, "Background/Decks/Deck" + i).gameObject, "Text");
    }

    /// <summary>A hidden window: a fading background and, for a window that shows a card, the place it flies to.</summary>
    static GameObject FightWindow(GameObject parent, string name, bool card = false)
    {
        GameObject window = Build.Child(parent, name);
        Build.Add<CanvasGroup>(window, "Background");
        // The window's Card slot is of type inAir, like the canvas, which gives a shown card a
        // place inside the window.
        if (card) Build.Add<CardSlotType>(window, "Card").slotType = FightSlot.inAir;
        // Hidden only after its children exist; callers then add their components to the already
        // inactive window.
        window.SetActive(false);
        return window;
    }

    static void FightContinue(GameObject window, UnityEngine.Events.UnityAction close, UnityEngine.Events.UnityAction fight)
    {
        Build.Add<PixelCrushers.DialogueSystem.LocalizeUIText>(Build.Text(window, "Background/BackgroundTitle/Title").gameObject);
        Build.Add<PixelCrushers.DialogueSystem.LocalizeUIText>(Build.Text(window, "Background/ContinueButton/Text").gameObject);
        // Build.Button registers close, and the fight handler is added as a second listener on the
        // same button.
        Build.Button(window, "Background/ContinueButton", close).onClick.AddListener(fight);
    }

    /// <summary>A life gauge as PlayerFightUI and EnemyFightUI fill it.</summary>
    static void FightGauge(GameObject owner)
    {
        // A Slider and a Label, both under LifeGauge.
        Build.Add<Slider>(owner, "LifeGauge/Slider");
        Build.Text(owner, "LifeGauge/Label");
    }
}
