using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The world levels; the centre's WarpTrigger leads to the north, the others' back to the centre.</summary>
    public static readonly string[] Levels =
    {
        LevelManager.CENTERLEVELSCENENAME, LevelManager.NORTHLEVELSCENENAME, LevelManager.EASTLEVELSCENENAME,
        LevelManager.SOUTHLEVELSCENENAME, LevelManager.WESTLEVELSCENENAME,
    };

    public const string SpawnPoint = "SpawnPoint";

    static void RegisterWorld()
    {
        Engine.Layers["Ground"] = 8;
        Engine.Layers["Clickable"] = 9;
        foreach (string level in Levels)
            Engine.Scenes[level] = () => Level(level == Levels[0] ? Levels[1] : Levels[0]);
        Build.Prefab("Prefabs/Engine/CardTrigger", go => Pickup(go, null));
        Build.Prefab("Host/CardGetFx", go => Build.Add<ParticleSystem>(go));
    }

    /// <summary>
    /// A world level (seen from above, z forward): the player at the spawn point, the ally Gaspard to the east, a
    /// card pickup to the north, a fight zone to the west, the kitchen, a save point, a rock that stays until Mully
    /// is fought, a warp to the south; the camera rig, the event system, LuaTools, the dialogue UI and the HUD.
    /// </summary>
    static void Level(string warpTo)
    {
        GameObject ground = Build.Path("Ground", false);
        ground.layer = LayerMask.NameToLayer("Ground");
        BoxCollider floor = Build.Add<BoxCollider>(ground);
        floor.center = new Vector3(0f, -0.5f, 0f);
        floor.size = new Vector3(200f, 1f, 200f);

        Build.Path(SpawnPoint, false);
        Place("GaspardPlace", new Vector3(3f, 0f, -3f), 0f);

        GameObject indicator = Build.Path("DestinationIndicator", false);
        indicator.SetActive(false);
        PlayerObject(indicator);

        GameObject rig = Build.Path("CameraRig", false);
        Build.Add<CameraSystem>(rig);
        GameObject cam = Build.Child(rig, "Main Camera", false);
        cam.tag = "MainCamera";
        Build.Add<Camera>(cam);
        cam.transform.localRotation = Quaternion.Euler(45f, 0f, 0f);

        Build.Add<EventSystem>("EventSystem");
        Build.Add<LuaTools>(Build.Path("LuaTools", false));
        GameEventListener listener = Build.Add<GameEventListener>(Build.Path("Listeners", false));
        listener.gameEvent = GameEventListener.stringEvents.EndConversation;
        listener.luaCode = "Variable[\"ConversationsFinies\"] = (Variable[\"ConversationsFinies\"] or 0) + 1";

        Ally();
        Build.Add<ConditionalEnabler>(Place("Rocher", new Vector3(-3f, 0f, 3f), 0f)).condition = "Variable[\"MullyCombattu\"] ~= true";
        Pickup(Build.Path("CardTrigger_Croissant", false), Resources.Load("ContentData/Cards/Food/Croissant") as CardDatas).transform.position = new Vector3(0f, 0f, 6f);

        GameObject zone = Zone("FightZone", new Vector3(-9f, 0f, 0f), 4f);
        FightZoneTrigger fight = Build.Add<FightZoneTrigger>(zone);
        fight.timeCheck = 0.5f;
        fight.chanceEachCheck = 0.5f;
        fight.enemies = new[] { Resources.Load("ContentData/Enemies/Mully Mystique") as EnemyDatas };
        fight.weights = new[] { 1 };

        WarpTrigger warp = Build.Add<WarpTrigger>(Zone("Warp", new Vector3(0f, 0f, -10f), 2f));
        warp.destinationLevel = warpTo;
        warp.destinationSpawnpoint = SpawnPoint;
        warp.stopMove = true;

        GameObject kitchen = Build.Path("Cuisine", false);
        kitchen.layer = LayerMask.NameToLayer("Clickable");
        kitchen.transform.position = new Vector3(8f, 0f, 8f);
        kitchen.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        Build.Add<BoxCollider>(kitchen).size = new Vector3(1f, 2f, 1f);
        Build.Add<KitchenTrigger>(kitchen);
        Build.Add<SaveGameTrigger>(Zone("SavePoint", new Vector3(-8f, 0f, 8f), 2f)).GetComponent<DialogueSystemTrigger>().trigger = DialogueSystemTriggerEvent.OnTriggerEnter;

        DialogueUI();
        Hud();
    }

    static GameObject Place(string name, Vector3 position, float yaw)
    {
        GameObject go = Build.Path(name, false);
        go.transform.position = position;
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        return go;
    }

    /// <summary>An invisible trigger box standing on the ground.</summary>
    static GameObject Zone(string name, Vector3 position, float size)
    {
        GameObject go = Place(name, position, 0f);
        BoxCollider box = Build.Add<BoxCollider>(go);
        box.isTrigger = true;
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(size, 2f, size);
        return go;
    }

    /// <summary>A walking character: agent, animator, capsule and CharacterManager (with its Tooltip).</summary>
    static CharacterManager Character(GameObject go)
    {
        Build.Add<NavMeshAgent>(go);
        Build.Add<Animator>(go);
        Build.Add<CapsuleCollider>(go).center = new Vector3(0f, 1f, 0f);
        return Build.Add<CharacterManager>(go);
    }

    /// <summary>The player, tagged Player, with the grimoire in hand, the five card drop slots and the click-to-move finder.</summary>
    static void PlayerObject(GameObject indicator)
    {
        GameObject player = Build.Path("Player", false);
        player.tag = "Player";
        CharacterManager character = Character(player);
        character.inHandObject = Build.Child(player, "Grimoire", false);
        character.inHandObject.SetActive(false);
        for (int i = 0; i < 5; i++)
            Build.Child(player, "Drop" + i, false).transform.localPosition = Quaternion.Euler(0f, -90f + 45f * i, 0f) * new Vector3(0f, 0f, 3f);
        TargetFinder finder = Build.Add<TargetFinder>(player);
        finder.mask = LayerMask.GetMask("Ground", "Clickable");
        finder._destinationIndicator = indicator;
    }

    /// <summary>Gaspard: a clickable character (stop 2 in front) whose use starts his conversation, shown in his own bubble.</summary>
    static void Ally()
    {
        GameObject gaspard = Place("Gaspard", new Vector3(6f, 0f, 0f), -90f);
        gaspard.layer = LayerMask.NameToLayer("Clickable");
        CharacterManager character = Character(gaspard);
        character.conversation = "Rencontre Gaspard";
        Build.Add<DistFromClickable>(gaspard).distance = 2f;
        Build.Add<DialogueSystemTrigger>(gaspard).conversation = character.conversation;

        GameObject bubble = Build.Child(gaspard, "Bubble");
        Build.Add<Canvas>(bubble).renderMode = RenderMode.WorldSpace;
        NutrikeoOverrideUnityUIDialogueControls overrides = Build.Add<NutrikeoOverrideUnityUIDialogueControls>(gaspard);
        overrides.subtitle = SubtitlePanel(Build.Child(bubble, "Subtitle"));
        overrides.subtitleReminder = new NutrikeoUnityUISubtitleControls();
        overrides.responseMenu = new NutrikeoUnityUIResponseMenuControls { panel = Build.Child(bubble, "Responses") };
    }

    /// <summary>A subtitle panel: the speaker's name and portrait, and the line typed inside its continue button.</summary>
    static NutrikeoUnityUISubtitleControls SubtitlePanel(GameObject panel)
    {
        Build.Add<Image>(panel);
        NutrikeoUnityUIContinueButtonFastForward forward = Build.Add<NutrikeoUnityUIContinueButtonFastForward>(panel, "Continue");
        Build.Button(panel, "Continue", forward.OnFastForward);
        Text line = Build.Text(panel, "Continue/Line");
        Build.Add<UnityUITypewriterEffect>(line.gameObject);
        forward.typewriterEffect = line.GetComponent<UnityUITypewriterEffect>();
        return new NutrikeoUnityUISubtitleControls
        {
            panel = panel, portraitName = Build.Text(panel, "Name"), portraitImage = Build.Add<Image>(panel, "Portrait"), line = line,
        };
    }

    /// <summary>The game's dialogue UI: the other speakers' and the player's subtitle panels and the response menu.</summary>
    static void DialogueUI()
    {
        GameObject canvas = Build.Path("Dialogue UI");
        Build.Add<Canvas>(canvas);
        NutrikeoUnityUIDialogueUI ui = Build.Add<NutrikeoUnityUIDialogueUI>(canvas);
        ui.dialoguePanel = Build.Child(canvas, "Dialogue Panel");
        ui.npcSubtitle = SubtitlePanel(Build.Child(ui.dialoguePanel, "NPC Subtitle"));
        ui.pcSubtitle = SubtitlePanel(Build.Child(ui.dialoguePanel, "PC Subtitle"));
        ui.responseMenu = new NutrikeoUnityUIResponseMenuControls { panel = Build.Child(ui.dialoguePanel, "Response Menu") };
        ui.Close();
    }

    /// <summary>A card pickup: both colliders, a rigidbody, the holder of the card shown and the effect played on taking.</summary>
    static CardTrigger Pickup(GameObject go, CardDatas card)
    {
        Build.Add<BoxCollider>(go).isTrigger = true;
        SphereCollider sphere = Build.Add<SphereCollider>(go);
        sphere.isTrigger = true;
        sphere.center = new Vector3(0f, 1f, 0f);
        Build.Add<Rigidbody>(go);
        Build.Add<Canvas>(go, "Canvas").renderMode = RenderMode.WorldSpace;
        Build.Child(go, "Canvas/cardHolder").GetComponent<RectTransform>().sizeDelta = new Vector2(70f, 100f);
        CardTrigger trigger = Build.Add<CardTrigger>(go);
        trigger.card = card;
        trigger.getFX = Resources.Load("Host/CardGetFx") as GameObject;
        return trigger;
    }
}
