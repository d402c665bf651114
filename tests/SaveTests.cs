/*
 * Drives save slots through the real menus. Each case boots into a fresh folder with Play.Boot,
 * loads a slot through the Play and LoadScreen buttons, changes player data or position, then
 * checks the PlayerPrefs keys the save wrote and what a later load brings back. The first two
 * cases share LoadSlot and Arrived and follow the order boot, load, act, leave, load again. The
 * pause case loads no slot; it only drives pause against the GameManager flags and the autoSave
 * setting.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class SaveTests
{
    static GameManager Game => Singleton<GameManager>.Instance;
    static DatasManager Datas => Singleton<DatasManager>.Instance;
    static bool At(string level) => Application.loadedLevelName == level;
    static Transform Player => GameObject.FindWithTag("Player").transform;

    /// <summary>From MainScreen: Play, then Load on a slot, and waits in its level until the fade-in ends.</summary>
    static void LoadSlot(int slot, string level)
    {
        Engine.Run(2);
        Play.Click("MainScreen/ScreenGroup/Play");
        Play.Assert(Engine.RunUntil(() => At("LoadScreen"), 3), "load screen");
        Engine.Run(1);
        // Slots are 0-based here but the button names count from 1, so slot 1 clicks "Slot2" and
        // slot 0 clicks "Slot1".
        Play.Click("LoadScreen/ScreenGroup/Slot" + (slot + 1) + "/Info");
        Play.Assert(Engine.RunUntil(() => At(level), 4), level);
        Play.Assert(Engine.RunUntil(Arrived, 4), "fade-in");
        Engine.Run(0.2f); // the level change ends 0.1 s after its fade-in
    }

    /// <summary>
    /// Both must hold: the full-black fade image is inactive and the save manager no longer reports
    /// loading.
    /// </summary>
    static bool Arrived() => !Game.FadeManager.FullBlack.gameObject.activeSelf && !Game.SaveManager.isLoading;

    [Fact]
    public void ASaveInALevelComesBackAfterResetWithTheCardsDecksXpGrimoirePositionAndQuests()
    {
        Play.Boot();
        LoadSlot(1, LevelManager.CENTERLEVELSCENENAME);
        Datas.UnlockCard("Croissant");
        CardDatas croissant = Datas.GetCardDatas("Croissant");
        Datas.player._decks[2].Add(croissant);
        Datas.player.CurrentDeckId = 2;
        Datas.player.curXP = 42;
        Datas.player._ownGrimoire = true;
        DialogueLua.SetQuestField("Premiers pas", "State", "success");
        // Warping onto the SavePoint object produces the save checked below; the case writes no
        // save itself.
        Player.GetComponent<CharacterManager>().Warp(GameObject.Find("SavePoint").transform.position, Quaternion.identity);
        Engine.Run(0.1f);
        int owned = Datas.GetCardsOwnedByPlayerNumber();
        Assert.Equal(owned, PlayerPrefs.GetInt("SavedSlotInfoCard1"));
        // The stored play time must lie within the 0.2 s before the current play time, so it was
        // written during the 0.1 s run after the warp.
        Assert.InRange(PlayerPrefs.GetFloat("SavedSlotPlayTime1"), Game.PlayTime - 0.2f, Game.PlayTime);
        Assert.Equal(LevelManager.CENTERLEVELSCENENAME, PlayerPrefs.GetString("SavedSlotLastLevel1"));
        Vector3 saved = Player.position;

        // Moving away before going to the menu means the final position check can only pass if the
        // load put the player back at the save point.
        Player.GetComponent<CharacterManager>().Warp(new Vector3(3f, 0f, 3f), Quaternion.identity);
        Game.LevelManager.EnterMainMenu();
        Play.Assert(Engine.RunUntil(() => At("MainScreen"), 5), "main screen");
        LoadSlot(1, LevelManager.CENTERLEVELSCENENAME);
        Assert.Equal(owned, Datas.GetCardsOwnedByPlayerNumber());
        Assert.True(Datas.isCardOwnedByPlayer(croissant));
        Assert.Equal(2, Datas.player.CurrentDeckId);
        Assert.Equal(new[] { croissant }, Datas.player._decks[2]);
        Assert.Equal(42, Datas.player.curXP);
        Assert.True(Datas.player._ownGrimoire);
        Assert.Equal(QuestState.Success, QuestLog.StringToState(DialogueLua.GetQuestField("Premiers pas", "State").AsString));
        Assert.Equal(saved, Player.position);
    }

    [Fact]
    public void AWarpMidConversationTravelsAndAutosavesTheNextStartsLoadRestartsTheTalkAndTheMenuConfirmSaves()
    {
        string dir = Play.Boot();
        LoadSlot(0, LevelManager.CENTERLEVELSCENENAME);
        DialogueManager.StartConversation("Rencontre Gaspard", Player, GameObject.Find("Gaspard").transform);
        Player.GetComponent<CharacterManager>().Warp(GameObject.Find("Warp").transform.position, Quaternion.identity);
        Assert.True(Engine.RunUntil(() => At(LevelManager.NORTHLEVELSCENENAME), 2));
        Assert.False(DialogueManager.IsConversationActive);
        Assert.Equal(1f, Game.FadeManager.FullBlack.color.a);
        Assert.True(Engine.RunUntil(Arrived, 3));
        Transform spawn = GameObject.Find(Scenes.SpawnPoint).transform;
        Assert.Equal(spawn.position, Player.position);
        Assert.Equal(spawn.position + new Vector3(0f, 8f, -8f), Camera.main.transform.position);
        Assert.Equal(LevelManager.NORTHLEVELSCENENAME, PlayerPrefs.GetString("SavedSlotLastLevel0"));
        Assert.True(Engine.RunUntil(() => DialogueManager.IsConversationActive, 2)); // started again after the fade-in
        DialogueManager.StopConversation();

        // The second boot reuses the same folder; loading slot 0 is then expected to open the
        // north level, where the warp autosaved, with the same conversation running again.
        Program.Boot(dir);
        Play.Assert(Engine.RunUntil(() => At("MainScreen"), 10), "main screen");
        LoadSlot(0, LevelManager.NORTHLEVELSCENENAME);
        Assert.True(DialogueManager.IsConversationActive);
        Assert.Equal("Rencontre Gaspard", DialogueManager.LastConversationStarted);

        DialogueManager.StopConversation();
        Datas.player._ownGrimoire = true;
        Engine.Run(0.3f);
        Play.Click("HUD/GrimoireButton");
        Engine.Run(0.3f);
        Play.Click("HUD/Grimoire_V2/Book/MainMenu");
        // The runs between clicks give each panel time to appear, since Play.Click finds its
        // button with GameObject.Find, which skips inactive objects.
        Engine.Run(0.6f);
        // Play time is read just before the confirm button with no engine run in between, so a
        // larger value afterwards shows that the confirm itself saved.
        float saved = PlayerPrefs.GetFloat("SavedSlotPlayTime0");
        Play.Click("HUD/PopupTwoButtons(Clone)/Background/Button2");
        Assert.True(PlayerPrefs.GetFloat("SavedSlotPlayTime0") > saved);
        Assert.True(Engine.RunUntil(() => At("WelcomeScreen"), 2));
        Assert.True(Engine.RunUntil(() => At("MainScreen"), 1));
    }

    [Fact]
    public void PausingAutosavesOnlyOutsideMenusWithAutoSaveOnAndNothingIsSavedInTheArenaOrKitchen()
    {
        Play.Boot();
        // Trace: pause on MainScreen with inMenu as booted, then with autoSave off, then an
        // unpause, then in the arena, then in the kitchen; none of these may write SavedSlot0.
        // Only the last pause, with every flag cleared and autoSave on, saves, and it records
        // MainScreen as the last level.
        Engine.Pause(true);
        Game.inMenu = false;
        ConfigManager.Configuration.autoSave = false;
        Engine.Pause(true);
        ConfigManager.Configuration.autoSave = true;
        Engine.Pause(false);
        Game.inArena = true;
        Engine.Pause(true);
        Game.inArena = false;
        Game.inKitchen = true;
        Engine.Pause(true);
        Assert.False(PlayerPrefs.HasKey("SavedSlot0"));
        Game.inKitchen = false;
        Engine.Pause(true);
        Assert.Equal("MainScreen", PlayerPrefs.GetString("SavedSlotLastLevel0"));
    }
}
