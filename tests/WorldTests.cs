/*
 * Plays the host's world levels from a new game started by Play.NewGame, driving the player with
 * mouse clicks on world points that the main camera turns into screen points. Find, Said, Shown
 * and Tooltip read objects by name or path, inactive ones included, and Near compares positions
 * within 0.05. Cases chain walks, Lua calls, warps between the centre and north levels and
 * LoadGame calls. They then assert on positions, owned cards, Dialogue System variables, the saved
 * slot 0 string and GameManager flags.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 8: the world levels of the host, played from a new game.</summary>
public class WorldTests
{
    static GameManager Game => Singleton<GameManager>.Instance;
    static DatasManager Datas => Singleton<DatasManager>.Instance;
    static Transform Player => GameObject.FindWithTag("Player").transform;

    /// <summary>An object by name (inactive too), or by a path from such an object.</summary>
    static Transform Find(string path) => path.Contains('/')
        ? Find(path.Split('/')[0]).Find(path.Substring(path.IndexOf('/') + 1)) : Tools.GameObjectHardFind(path).transform;

    /// <summary>A left click (held one frame) where the main camera sees a world point.</summary>
    static void Click(Vector3 world)
    {
        Engine.MousePosition = Camera.main.WorldToScreenPoint(world);
        Engine.SetMouseButton(0, true);
        Engine.Frame();
        Engine.SetMouseButton(0, false);
        Engine.Frame();
    }

    /// <summary>Walks into the warp and waits in the level it leads to for the fade-in.</summary>
    static void Warp(string level)
    {
        // In both levels used here, the warp is reached by clicking (0, 0, -10). The 3 s run after
        // the level loads lets the fade-in end.
        Click(new Vector3(0f, 0f, -10f));
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == level, 10), level);
        Engine.Run(3f);
    }

    /// <summary>
    /// The failure message shows both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 0.05f, expected + " != " + actual);

    static bool Owned(string card) => Datas.isCardOwnedByPlayer(Datas.GetCardDatas(card));

    static string Tooltip => Find("DeckTooltip").GetComponentInChildren<Text>().text;
    static string Said(string path) => Find(path).GetComponent<Text>().text;
    static bool Shown(string path) => Find(path).gameObject.activeSelf;
    const string Bubble = "Gaspard/Bubble/Subtitle", Panel = "Dialogue UI/Dialogue Panel/", Pickup = "CardTrigger_Croissant";
    /// <summary>
    /// As the cases below assert, Place is where GaspardPlace puts Gaspard, and AtKitchen is where
    /// the player stops for the kitchen.
    /// </summary>
    static readonly Vector3 Place = new Vector3(3f, 0f, -3f), AtKitchen = new Vector3(8f, 0f, 7f);

    class UseCounter : MonoBehaviour
    {
        public int uses;
        /// <summary>
        /// OnUse arrives by SendMessage, so uses counts how many times the kitchen was used.
        /// </summary>
        void OnUse(Transform user) => uses++;
    }

    [Fact]
    public void AClickOnTheGroundWalksThereAndAClickOnGaspardStopsInFrontFacesHimAndTalks()
    {
        Play.NewGame();
        GameObject indicator = Player.GetComponent<TargetFinder>()._destinationIndicator;
        // The destination indicator appears on the click and must be hidden again once the player
        // has reached (-3, 0, -3) within 2 s.
        Click(new Vector3(-3f, 0f, -3f));
        Assert.True(indicator.activeSelf);
        Engine.Run(2f);
        Near(new Vector3(-3f, 0f, -3f), Player.position);
        Assert.False(indicator.activeSelf);

        Click(Find("Gaspard").position + Vector3.up);
        // Clicking Gaspard sends the player to a stop point, not to his centre: the move marker
        // sits at (4, 0.1, 0), and the player stops at (4, 0, 0) facing +x before the conversation
        // starts.
        Near(new Vector3(4f, 0.1f, 0f), GameObject.Find("MoveToFx(Clone)").transform.position); // just above the stop point's ground
        Assert.True(Engine.RunUntil(() => DialogueManager.IsConversationActive, 8));
        Near(new Vector3(4f, 0f, 0f), Player.position); // DistFromClickable 2 in front of Gaspard
        Assert.True(Vector3.Dot(Player.forward, Vector3.right) > 0.99f);
        Assert.Equal("Rencontre Gaspard", DialogueManager.LastConversationStarted);
    }

    [Fact]
    public void NoMoveInAConversationOrFrozenACancelOrAWallStopsAMoveAndAClickableStopsOneInFrontByDefault()
    {
        Play.NewGame();
        UseCounter kitchen = Find("Cuisine").gameObject.AddComponent<UseCounter>();
        Click(Find("Cuisine").position + Vector3.up * 0.5f);
        // Waiting for the RotationController makes sure the turn has begun before the next click
        // interrupts it. uses must still end at 1, from the second approach alone.
        Assert.True(Engine.RunUntil(() => Player.GetComponent<RotationController>() != null, 4));
        Click(new Vector3(5f, 0f, 7f)); // a new move drops the turn to the kitchen and its use
        Engine.Run(1.5f);
        Click(Find("Cuisine").position + Vector3.up * 0.5f);
        Engine.Run(4f);
        Near(AtKitchen, Player.position);
        Assert.Equal(1, kitchen.uses);

        // Neither a frozen player nor a running conversation may move: each click toward (8, 0, 3)
        // leaves the player at AtKitchen.
        Lua.Run("FreezePlayer(true)");
        Click(new Vector3(8f, 0f, 3f));
        Engine.Run(1f);
        Near(AtKitchen, Player.position);
        Lua.Run("FreezePlayer(false)");
        DialogueManager.StartConversation("Rencontre Gaspard");
        Click(new Vector3(8f, 0f, 3f));
        Engine.Run(1f);
        Near(AtKitchen, Player.position);
        DialogueManager.StopConversation();

        Click(new Vector3(8f, 0f, 0f));
        Engine.Run(0.5f);
        // The cancel comes 0.5 s into the walk from z 7 toward z 0, so the player stops between z
        // 3 and 6.5, stays there for the next second, and the indicator is hidden.
        GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), null);
        Vector3 stopped = Player.position;
        Engine.Run(1f);
        Near(stopped, Player.position);
        Assert.InRange(stopped.z, 3f, 6.5f);
        Assert.False(Player.GetComponent<TargetFinder>()._destinationIndicator.activeSelf);

        BoxCollider wall = Build.Add<BoxCollider>(Build.Path("Wall", false)); // lower than the player, across the way south
        (wall.center, wall.size) = (new Vector3(8f, 0.75f, 0f), new Vector3(4f, 1.5f, 0.2f));
        Click(new Vector3(8f, 0f, -4f));
        Engine.Run(3f);
        Assert.InRange(Player.position.z, 1f, 1.2f); // one unit before the wall
    }

    [Fact]
    public void LuaWalksGaspardWhoStaysThereAfterALevelChangeAndALoad()
    {
        Play.NewGame();
        // MoveTo takes a Lua string that runs on arrival. Arrive is still false 0.5 s in and turns
        // true once Gaspard stands at Place.
        Lua.Run("MoveTo('Gaspard', 'GaspardPlace', 'Variable[\"Arrive\"] = true')");
        Click(new Vector3(1f, 0f, 0f)); // the player arrives first
        Engine.Run(0.5f);
        Assert.False(DialogueLua.GetVariable("Arrive").AsBool);
        Assert.True(Engine.RunUntil(() => DialogueLua.GetVariable("Arrive").AsBool, 5));
        Near(Place, Find("Gaspard").position);
        Lua.Run("MoveToImmediate('Gaspard', 'FightZone')");
        Lua.Run("MoveToRotate('Gaspard', 'GaspardPlace', 'Variable[\"Tourne\"] = true')");
        new GameObject("Other").AddComponent<RotationController>().Target = Find(Pickup); // another turn, ended at once
        Engine.Run(0.5f);
        // Even with the other controller made and ended, Tourne stays false at 0.5 s and turns
        // true only once Gaspard is back at Place facing +z.
        Assert.False(DialogueLua.GetVariable("Tourne").AsBool);
        Assert.True(Engine.RunUntil(() => DialogueLua.GetVariable("Tourne").AsBool, 8));
        Near(Place, Find("Gaspard").position);
        Assert.True(Vector3.Dot(Find("Gaspard").forward, Vector3.forward) > 0.99f); // GaspardPlace's forward

        Warp(LevelManager.NORTHLEVELSCENENAME);
        // The player arrives at the origin of the north level; back in the centre, Gaspard is
        // still at Place.
        Near(Vector3.zero, Player.position);
        Warp(LevelManager.CENTERLEVELSCENENAME);
        Near(Place, Find("Gaspard").position);

        // The return was auto-saved: moves made since are undone by a load.
        Lua.Run("MoveToImmediate('Gaspard', 'Rocher')");
        Click(new Vector3(2f, 0f, 2f));
        Engine.Run(2f);
        // The return to the centre autosaved, so LoadGame moves Gaspard back from Rocher to Place
        // and the player back from (2, 0, 2) to the origin.
        Game.SaveManager.LoadGame();
        Assert.True(Engine.RunUntil(() => !Game.SaveManager.isLoading, 6));
        Near(Place, Find("Gaspard").position);
        Near(Vector3.zero, Player.position);
    }

    [Fact]
    public void WalkingIntoThePickupGivesItsCardOnceAndItStaysTakenAfterALevelChangeAndALoad()
    {
        Play.NewGame();
        Assert.False(Owned("Croissant"));
        Click(new Vector3(0f, 0f, 6f));
        Engine.Run(2.5f);
        Assert.True(Owned("Croissant"));
        Assert.Equal(string.Format(DialogueManager.GetLocalizedText("HUD_WIN_CARD"), "Croissant"), Tooltip);
        Assert.False(Shown(Pickup + "/Canvas"));

        // Clearing ownByPlayer on the card object, then walking off the pickup and back onto it,
        // checks that the pickup gives its card only once: the card stays unowned.
        Datas.GetCardGameObject(Datas.GetCardDatas("Croissant")).GetComponent<Card>().ownByPlayer = false;
        Click(new Vector3(0f, 0f, 2f));
        Engine.Run(1.5f);
        Click(new Vector3(0f, 0f, 6f));
        Engine.Run(1.5f);
        Assert.False(Owned("Croissant"));

        Warp(LevelManager.NORTHLEVELSCENENAME);
        Warp(LevelManager.CENTERLEVELSCENENAME);
        Assert.False(Shown(Pickup + "/Canvas"));
        Game.SaveManager.LoadGame();
        Assert.True(Engine.RunUntil(() => !Game.SaveManager.isLoading, 6));
        Assert.False(Shown(Pickup + "/Canvas"));
        // After a warp there and back and a LoadGame, the pickup's canvas stays hidden and its
        // BoxCollider stays disabled.
        Assert.False(Find(Pickup).GetComponent<BoxCollider>().enabled);
    }

    [Fact]
    public void UnlockCardWithSpawnCardsDropsPickupsAtTheDropSlotsThatComeBackAfterALevelChange()
    {
        Play.NewGame();
        Game.spawnCards = true;
        // The drop positions are read once, from the player's Drop0 to Drop4 children, while the
        // player still stands at the start.
        Vector3[] drops = Enumerable.Range(0, 5).Select(i => Player.Find("Drop" + i).position).ToArray();
        Lua.Run("UnlockCard('Chocolat')");
        Lua.Run("UnlockCard('Natation')");
        Engine.Run(1.5f);
        Lua.Run("UnlockCard('Gratin dauphinois')");
        // The first two unlocks fill Drop0 and Drop1. After 1.5 s the third starts again at Drop0,
        // so Chocolat and Gratin dauphinois share a position.
        Near(drops[0], Find("ChocolatCardTrigger").position);
        Near(drops[1], Find("NatationCardTrigger").position);
        Near(drops[0], Find("Gratin dauphinoisCardTrigger").position); // a later drop starts again at Drop0
        Assert.False(Owned("Natation"));

        // Clicking Drop1 picks up only Natation; Chocolat at Drop0 is left untouched.
        Click(drops[1]);
        Engine.Run(2f);
        Assert.True(Owned("Natation"));
        Assert.False(Owned("Chocolat"));

        Click(new Vector3(3f, 0f, 3f)); // around the other drops to the warp
        Engine.Run(2f);
        Warp(LevelManager.NORTHLEVELSCENENAME);
        // Leaving the level removes the drop triggers. On return, the untaken ones are rebuilt at
        // their old slots with their canvas shown.
        Assert.Null(GameObject.Find("ChocolatCardTrigger"));
        Warp(LevelManager.CENTERLEVELSCENENAME);
        Near(drops[0], Find("ChocolatCardTrigger").position);
        Near(drops[0], Find("Gratin dauphinoisCardTrigger").position);
        Assert.True(Shown("ChocolatCardTrigger/Canvas"));
        Assert.Null(GameObject.Find("NatationCardTrigger")); // a taken drop is struck off the saved list
    }

    [Fact]
    public void TheFightZoneRollsOnlyWhileThePlayerStaysInsideWithTheHudShown()
    {
        Play.NewGame();
        // Entering the zone (x below -7) and leaving before a fight starts must leave inArena
        // false after 10 s.
        Click(new Vector3(-9f, 0f, 0f));
        Assert.True(Engine.RunUntil(() => Player.position.x < -7f, 4));
        Click(Vector3.zero);
        Engine.Run(10f);
        Assert.False(Game.inArena);

        Click(new Vector3(-9f, 0f, 0f));
        Engine.Run(0.5f);
        Lua.Run("FreezePlayer(true)"); // the HUD hides
        Engine.Run(10f);
        Assert.False(Game.inArena);
        Lua.Run("FreezePlayer(false)");
        // Time is taken at the unfreeze; the fight, against Mully Mystique, must start at least 2
        // s after it.
        float shown = Time.time;
        Assert.True(Engine.RunUntil(() => Game.inArena, 10));
        Assert.True(Time.time - shown >= 2f); // the cool-down counts only while the HUD is shown
        Assert.Equal("Mully Mystique", Datas.fightEnemy.datas.nom);
    }

    static readonly string[] LuaFunctions =
    {
        "SetActive", "ForceCheckConditionalEnabler", "UnlockCard", "AddNutrixperience", "AddManakeo", "UnlockNutrisheet", "Fight",
        "MoveTo", "MoveToRotate", "MoveToImmediate", "MoveToRotateImmediate", "ShowTooltip", "HideTooltip", "HideTooltipExec",
        "SaveGameNow", "FreezePlayer", "PlayerOwnGrimoire", "Snow", "PlaySFX", "SetButtonInteraction", "SetSelectableInteraction",
    };

    /// <summary>
    /// Each name gets a Lua "~= nil" test that must match the flag, so one call checks that all 21
    /// functions are registered, or that none are.
    /// </summary>
    static bool AllRegistered(bool registered) => LuaFunctions.All(f => Lua.Run("return " + f + " ~= nil").AsBool == registered);

    [Fact]
    public void EveryLuaToolsFunctionRunsUntilDisabledAndAListenerRunsItsLuaOnItsEvent()
    {
        Play.NewGame();
        Assert.True(AllRegistered(true));
        // SetActive returns whether an object of that name was found: true for the croissant
        // trigger, which then hides, and false for "Nobody".
        Assert.True(Lua.Run("return SetActive('CardTrigger_Croissant', false)").AsBool);
        Assert.False(Shown(Pickup));
        Assert.False(Lua.Run("return SetActive('Nobody', true)").AsBool);
        Lua.Run("Variable['MullyCombattu'] = true; ForceCheckConditionalEnabler('Rocher')");
        Assert.False(Shown("Rocher"));

        CanvasGroup tooltip = Find("DeckTooltip").GetComponent<CanvasGroup>();
        // Shown again after a plain hide, not after an executed one.
        foreach (string lua in new[] { "ShowTooltip 1", "HideTooltip 0", "ShowTooltip 1", "HideTooltipExec 0", "ShowTooltip 0" })
        {
            // Each entry is a function name and the CanvasGroup alpha expected 0.5 s after calling
            // it on DeckTooltip. The final ShowTooltip leaves alpha at 0 because the hide before
            // it was HideTooltipExec.
            Lua.Run(lua.Split(' ')[0] + "('DeckTooltip')");
            Engine.Run(0.5f);
            Assert.Equal(float.Parse(lua.Split(' ')[1]), tooltip.alpha);
        }

        Lua.Run("UnlockCard('Chocolat')");
        Assert.True(Owned("Chocolat"));
        int xp = Datas.player.curXP, manakeo = Datas.player.curManakeo;
        Lua.Run("AddNutrixperience(2.7); AddManakeo(3.9)");
        // Fractions are dropped: 2.7 Nutrixperience adds 2 XP and 3.9 Manakeo adds 3, and the
        // tooltip reports 2.
        Assert.Equal(xp + 2, Datas.player.curXP);
        Assert.Equal(manakeo + 3, Datas.player.curManakeo);
        Assert.Equal(string.Format(DialogueManager.GetLocalizedText("HUD_WIN_NUTRIXPERIENCE"), 2), Tooltip);
        Lua.Run("UnlockNutrisheet('Les sept familles')");
        // The nutrisheet "Les sept familles" must set the Lua variable sheet_groupes.
        Assert.True(DialogueLua.GetVariable("sheet_groupes").AsBool);

        Lua.Run("MoveToImmediate('Gaspard', 'GaspardPlace')");
        Near(Place, Find("Gaspard").position);
        Lua.Run("MoveToRotateImmediate('Gaspard', 'Cuisine')");
        Near(Find("Cuisine").position, Find("Gaspard").position);
        // With rotation, Gaspard moves onto Cuisine and ends facing -z.
        Assert.True(Vector3.Dot(Find("Gaspard").forward, Vector3.back) > 0.99f);

        Lua.Run("Variable['Marqueur'] = 42; SaveGameNow()");
        Engine.Run(0.1f);
        // SaveGameNow must write slot 0 within 0.1 s, and the saved string holds the variable set
        // just before.
        Assert.Contains("Marqueur", PlayerPrefs.GetString("SavedSlot0"));
        Lua.Run("FreezePlayer(true)");
        Assert.False(Game.movementEnabled);
        Lua.Run("FreezePlayer(false); PlayerOwnGrimoire(true); Snow(true); PlaySFX('Victoire')");
        Engine.Frame();
        Assert.True(Shown("Player/Grimoire"));
        Assert.NotNull(Player.Find("Snow"));
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.clip.name == "Victoire" && s.isPlaying);
        Lua.Run("Snow(false)");
        Engine.Frame();
        Assert.Null(Player.Find("Snow"));
        // SetButtonInteraction gets a bare name and SetSelectableInteraction a rooted path; both
        // must reach buttons under HUD.
        Lua.Run("SetButtonInteraction(false, 'Deck'); SetSelectableInteraction(false, '/HUD/MiniMap/Map')");
        Assert.False(Find("HUD/Deck").GetComponent<Button>().interactable);
        Assert.False(Find("HUD/MiniMap/Map").GetComponent<Button>().interactable);

        GameManager.BroadcastGameEvent(new GameEvent("OpenMap"), null);
        GameManager.BroadcastGameEvent(new GameEvent("EndConversation"), null);
        // Across the two broadcast events the listener's Lua runs once, leaving
        // ConversationsFinies at 1.
        Assert.Equal(1, DialogueLua.GetVariable("ConversationsFinies").AsInt);

        Lua.Run("Fight('Mully Mystique')");
        Assert.True(Game.inArena);
        // Disabling the LuaTools component must unregister every function, which
        // AllRegistered(false) checks.
        Find("LuaTools").GetComponent<LuaTools>().enabled = false;
        Assert.True(AllRegistered(false));
    }

    [Fact]
    public void GaspardsLinesAreTypedInTheGameDialogueUiAndTheFightEntryEntersTheArena()
    {
        Play.NewGame();
        GameObject bubble = Find(Bubble).gameObject;
        Assert.False(bubble.activeSelf); // the override controls are hidden at start
        Click(Find("Gaspard").position + Vector3.up);
        Assert.True(Engine.RunUntil(() => bubble.activeSelf, 8));
        Text line = Find(Bubble + "/Continue/Line").GetComponent<Text>();
        string said = "Bonjour ! Je suis le professeur Gaspard. Attention, le Mully Mystique rôde par ici...";
        // The line is still being typed: its text must be a strict prefix of the full sentence.
        Assert.NotEqual(said, line.text);
        Assert.StartsWith(line.text, said);
        Assert.True(DialogueLua.GetVariable("ConnaitGaspard").AsBool);

        // The first Continue completes the typing and keeps the bubble. The second closes it and
        // hands over to the panel, where the player's line is named "Toi".
        Play.Click(Bubble + "/Continue");
        Engine.Frame();
        Assert.Equal(said, line.text);
        Assert.True(bubble.activeSelf);
        Play.Click(Bubble + "/Continue");
        Engine.Frame();
        Assert.False(bubble.activeSelf);
        Assert.Equal("Toi", Said(Panel + "PC Subtitle/Name"));

        Engine.Run(1f);
        Play.Click(Panel + "PC Subtitle/Continue");
        Engine.Frame();
        Assert.Equal("Mully Mystique", Said(Panel + "NPC Subtitle/Name"));
        // Continuing the player's line reaches Mully Mystique's line; its fight entry must end the
        // conversation, enter the arena within 1 s and set ConnaitMully Mystique.
        Assert.True(Engine.RunUntil(() => Game.inArena, 1));
        Assert.Equal("Mully Mystique", Datas.fightEnemy.datas.nom);
        Assert.False(DialogueManager.IsConversationActive);
        Assert.True(DialogueLua.GetVariable("ConnaitMully Mystique").AsBool);
    }

    [Fact]
    public void QuestGoalsOfALaterGroupAreCheckedOnlyOnceTheEarlierGroupIsComplete()
    {
        Play.NewGame();
        // "Premiers pas": goal 0 (group 0) now waits for Mully to be known; goal 1 (group 1) has no variable.
        DialogueLua.SetQuestField("Premiers pas", "Goal0VarName", "ConnaitMully Mystique");
        // Goal 1 gets an empty variable name, so checking it logs "No varname available"; that log
        // shows whether group 1 was checked at all.
        DialogueLua.SetQuestField("Premiers pas", "Goal1VarName", "");
        // Clearing the logs first keeps earlier messages from matching.
        Engine.Logs.Clear();
        Find("Gaspard").SendMessage("OnUse", Player);
        Engine.Frame();
        // One frame after OnUse the goal 1 message is absent, because group 0 waits for
        // ConnaitMully Mystique. It appears only once the conversation reaches Mully and sets that
        // variable.
        Assert.DoesNotContain(Engine.Logs, l => l.Contains("No varname available for goal 1 of Premiers pas"));
        Engine.Run(2f);
        Play.Click(Bubble + "/Continue");
        Engine.Run(2f);
        Play.Click(Panel + "PC Subtitle/Continue");
        Engine.Run(0.1f);
        Assert.Contains(Engine.Logs, l => l.Contains("No varname available for goal 1 of Premiers pas"));
    }

    [Fact]
    public void TheKitchenAndSavePointTriggersSendTheirMessagesToTheGameManager()
    {
        Play.NewGame();
        Lua.Run("Variable['Marqueur'] = 42");
        // Walking to (-8, 0, 8) reaches the save point trigger, which must save slot 0 with the
        // Marqueur variable set just before.
        Click(new Vector3(-8f, 0f, 8f));
        Engine.Run(4f);
        Assert.Contains("Marqueur", PlayerPrefs.GetString("SavedSlot0"));

        Lua.Run("PlayerOwnGrimoire(true)");
        Click(Find("Cuisine").position + Vector3.up * 0.5f);
        Assert.True(Engine.RunUntil(() => Game.inKitchen, 8));
        // With the grimoire owned, the kitchen trigger must set inKitchen and leave DeckOnly
        // false.
        Assert.False(Game.DeckOnly);
    }
}
