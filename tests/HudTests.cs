/*
 * Checks the world HUD by starting a new game or loading each level, then clicking HUD buttons and
 * running Lua functions while the engine clock runs. NewGame subscribes a lambda to the static
 * game event handler, which adds each event name to this instance's _events list. Tests clear or
 * filter that list before checking it. Alpha reads a CanvasGroup to tell whether a HUD part is
 * shown or faded out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The HUD of the world levels: its buttons, the minimap and the tooltips, as a player meets them.</summary>
public class HudTests
{
    readonly List<string> _events = new List<string>();

    /// <summary>A new game from the first slot, in the centre level after its fade-in; returns the HUD.</summary>
    Transform NewGame()
    {
        Play.NewGame();
        // xUnit makes a new instance of the class for each test, so each subscription fills that
        // test's own list.
        GameManager.gameEventHandler += (e, s) => _events.Add(e.eventName);
        return GameObject.Find("HUD").transform;
    }

    static void Click(Transform hud, string path) => hud.Find(path).GetComponent<Button>().onClick.Invoke();
    static float Alpha(Transform hud, string path) => hud.Find(path).GetComponent<CanvasGroup>().alpha;
    static string Tip(Transform hud) => hud.Find("DeckTooltip/Text").GetComponent<Text>().text;

    [Fact]
    public void HudHidesWhileConversationFrozenMapOrGrimoireThenComesBackAndDebugToolsStayHidden()
    {
        Transform hud = NewGame();
        // In a new game the save, load and fps tools are inactive and the Lua console is hidden,
        // while Quit shows.
        Assert.All(new[] { "Save", "Load", "Fps" }, tool => Assert.False(hud.Find(tool).gameObject.activeSelf));
        Assert.True(hud.Find("Quit").gameObject.activeSelf);
        Assert.False(hud.GetComponent<LuaConsole>().visible);
        Lua.Run("PlayerOwnGrimoire(false)");
        Engine.Frame();
        Assert.False(hud.Find("GrimoireButton").gameObject.activeSelf);
        Lua.Run("PlayerOwnGrimoire(true)");
        Engine.Frame();
        Assert.True(hud.Find("GrimoireButton").gameObject.activeSelf);

        // Each pair hides the HUD and then brings it back: a conversation, a frozen player, the
        // full map and the grimoire.
        var hiders = new (Action on, Action off)[]
        {
            (() => DialogueManager.StartConversation("Rencontre Gaspard"), DialogueManager.StopConversation),
            (() => Lua.Run("FreezePlayer(true)"), () => Lua.Run("FreezePlayer(false)")),
            (() => Click(hud, "MiniMap/Map"), () => Click(hud, "MiniMap/MapContainer/Close")),
            (() => Click(hud, "GrimoireButton"), () => Click(hud, "Grimoire_V2/Book/Close")),
        };
        // These parts fade to alpha 0 while the HUD is hidden and back to 1 afterwards.
        string[] faded = { "GrimoireButton", "Deck", "Quit", "MiniMap" };
        foreach (var (on, off) in hiders)
        {
            _events.Clear();
            on();
            Engine.Run(0.5f);
            // Filtering on the HUD prefix keeps only the hide and show events, exactly one of each
            // for every pair.
            Assert.Equal(new[] { "HUDDisabled" }, _events.Where(e => e.StartsWith("HUD")));
            Assert.All(faded, p => Assert.Equal(0f, Alpha(hud, p)));
            off();
            Engine.Run(0.5f);
            Assert.Equal(new[] { "HUDDisabled", "HUDEnabled" }, _events.Where(e => e.StartsWith("HUD")));
            Assert.All(faded, p => Assert.Equal(1f, Alpha(hud, p)));
        }
    }

    [Fact]
    public void DeckNeedsSixCardsAndEntersTheKitchenAndANewCardShowsTheTooltipForTwoSeconds()
    {
        Transform hud = NewGame();
        Lua.Run("PlayerOwnGrimoire(true)");
        List<GameObject> owned = DatasManager.Instance.GetAllCardsOwnedByPlayer();
        string sixth = owned[5].GetComponent<Card>().datas.nom;
        // Cards from the sixth on are marked as not owned, leaving five, so the deck button is
        // disabled and grey.
        foreach (GameObject card in owned.Skip(5)) card.GetComponent<Card>().ownByPlayer = false;
        Engine.Frame();
        Button deck = hud.Find("Deck").GetComponent<Button>();
        Assert.True(!deck.interactable && hud.Find("Deck/Image").GetComponent<Image>().color == Color.grey);

        // Unlocking the sixth card brings the count back to six and shows the new-card tip.
        Lua.Run("UnlockCard(\"" + sixth + "\")");
        Engine.Run(0.3f);
        Assert.True(deck.interactable && hud.Find("Deck/Image").GetComponent<Image>().color == Color.white);
        Assert.Equal("Nouvelle carte : " + sixth + " !", Tip(hud));
        Assert.Equal(1f, Alpha(hud, "DeckTooltip"));
        // At 1.9 seconds the tip is still shown; by 2.3 seconds it is hidden.
        Engine.Run(1.6f);
        Assert.Equal(1f, Alpha(hud, "DeckTooltip"));
        Engine.Run(0.4f);
        Assert.Equal(0f, Alpha(hud, "DeckTooltip"));

        deck.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Kitchen", 3));
    }

    [Fact]
    public void TooltipFollowedStaysHiddenUntilResetWhichHidesAllAndANewDisplayRestartsItsTime()
    {
        Transform hud = NewGame();
        // A hint hidden as followed (HideTooltipExec) is not shown again.
        foreach (var (call, alpha) in new[] { ("ShowTooltip", 1f), ("HideTooltip", 0f), ("ShowTooltip", 1f), ("HideTooltipExec", 0f), ("ShowTooltip", 0f) })
        {
            Lua.Run(call + "(\"DeckTooltip\")");
            Engine.Run(0.3f);
            Assert.Equal(alpha, Alpha(hud, "DeckTooltip"));
        }
        // ResetGame lifts the followed state, so the tooltip shows again; a second reset hides
        // every tooltip.
        GameManager.Instance.ResetGame();
        Lua.Run("ShowTooltip(\"DeckTooltip\")");
        Engine.Run(0.3f);
        Assert.Equal(1f, Alpha(hud, "DeckTooltip"));
        GameManager.Instance.ResetGame();
        Engine.Run(0.3f);
        Assert.Equal(0f, Alpha(hud, "DeckTooltip"));

        // The second gain, 1.5 seconds later, replaces the text and restarts the display time. The
        // tip is still up 1.5 seconds after it and gone by 2.3 seconds.
        Lua.Run("AddNutrixperience(5)");
        Engine.Run(1.5f);
        Lua.Run("AddNutrixperience(3)");
        Engine.Run(1.5f);
        Assert.True(Alpha(hud, "DeckTooltip") == 1f && Tip(hud) == "+3 points de Nutrixpérience !");
        Engine.Run(0.8f);
        Assert.Equal(0f, Alpha(hud, "DeckTooltip"));
    }

    [Fact]
    public void QuitConfirmAutosavesAndReturnsToTheMainMenuOnlyOnYes()
    {
        Transform hud = NewGame();
        // Emptied first, so the final check shows that the yes answer wrote the level.
        PlayerPrefs.SetString("SavedSlotLastLevel0", "");
        foreach (string answer in new[] { "Button1", "Button2" })
        {
            Click(hud, "Quit");
            Engine.Run(0.5f);
            Transform popup = hud.GetComponentInChildren<PopupTwoButtons>().transform;
            Assert.Equal("Veux-tu vraiment quitter la partie ?", popup.Find("Background/Text").GetComponent<Text>().text);
            Click(popup, "Background/" + answer);
            // Button1 must not leave the level within 3 seconds, while Button2 must reach the
            // WelcomeScreen.
            Assert.Equal(answer == "Button2", Engine.RunUntil(() => Application.loadedLevelName == "WelcomeScreen", 3));
        }
        Assert.Equal(LevelManager.CENTERLEVELSCENENAME, PlayerPrefs.GetString("SavedSlotLastLevel0"));
    }

    [Fact]
    public void MiniMapShowsEachLevelsNameAndMapAndOpensAndClosesTheFullMap()
    {
        Play.Boot();
        string[] names = { "Le village", "La grotte du chasseur", "La montagne blanche", "La forêt des couleurs", "L'archipel d'abondance" };
        MiniMap map = null;
        // Scenes.Levels is walked in step with the expected names and with the minimap's five
        // sprites.
        for (int i = 0; i < Scenes.Levels.Length; i++)
        {
            Application.LoadLevel(Scenes.Levels[i]);
            Engine.Run(0.1f);
            map = UnityEngine.Object.FindObjectOfType<MiniMap>();
            Sprite expected = new[] { map.coeur, map.grotte, map.montagne, map.forest, map.archipel }[i];
            Assert.True(map.mapName.text == names[i] && map.bigMapName.text == names[i]);
            Assert.True(map.map.sprite == expected && map.bigMap.sprite == expected);
        }
        // The five sprites all differ, so each level's match above tells them apart.
        Assert.Equal(5, new[] { map.coeur, map.grotte, map.montagne, map.forest, map.archipel }.Distinct().Count());

        GameManager.gameEventHandler += (e, s) => _events.Add(e.eventName);
        Click(map.transform, "Map");
        Engine.Run(0.3f);
        // Opening the map first cancels the player's move.
        Assert.Equal(new[] { "CancelMoveEvent", "OpenMap" }, _events.Take(2));
        Assert.True(map.fullscreenMapIsOpen && map.mapContainer.alpha == 1f);
        Click(map.transform, "MapContainer/Close");
        Engine.Run(0.1f);
        // 0.1 seconds after Close the map still counts as open and stays active; by 0.3 seconds it
        // is closed and inactive.
        Assert.True(map.fullscreenMapIsOpen && map.mapContainer.gameObject.activeSelf);
        Engine.Run(0.2f);
        Assert.False(map.fullscreenMapIsOpen || map.mapContainer.gameObject.activeSelf);
    }
}
