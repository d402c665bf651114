/*
 * Boots the game into temporary data directories and walks the menu scenes (welcome, main,
 * options, load and popups). Each step advances simulated time with Engine.Run or RunUntil before
 * asserting fade alphas, tweened positions and sizes, and PlayerPrefs values. The GameManager
 * singleton carries state between scenes through inMenu and backFromGame. Play.Boot returns its
 * data directory, so a second Program.Boot on it restarts against the same saved preferences.
 * Hierarchy paths such as PopupTwoButtons(Clone) under UI_ScreenTransition locate the popups that
 * PopupManager instantiates.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static GameManager Game => Singleton<GameManager>.Instance;
    /// <summary>
    /// Compares against Application.loadedLevelName, the name of the most recently loaded level.
    /// </summary>
    static bool At(string level) => Application.loadedLevelName == level;

    [Fact]
    public void WelcomeScreenFadesItsTitleInThenOpensMainScreenAndSkipsTheTitleWhenBackFromGame()
    {
        // A fresh directory per run keeps saves and preferences from leaking between tests.
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Program.Boot(dir);
        Assert.True(Engine.RunUntil(() => At("WelcomeScreen"), 10));
        WelcomeScreenController welcome = GameObject.FindObjectOfType<WelcomeScreenController>();
        // The title fades to full alpha within 6 seconds, then MainScreen loads within 2 more.
        // With backFromGame set, the title stays at alpha 0, MainScreen follows within a second,
        // and the flag is cleared.
        Assert.True(Engine.RunUntil(() => welcome.Title.alpha >= 1f, 6));
        Assert.Equal("WelcomeScreen", Application.loadedLevelName);
        Assert.True(Engine.RunUntil(() => At("MainScreen"), 2));
        Assert.True(Game.inMenu);

        Game.backFromGame = true;
        Application.LoadLevel("WelcomeScreen");
        // One frame lets the level load before the new controller is looked up; the earlier
        // reference belongs to the unloaded scene.
        Engine.Frame();
        welcome = GameObject.FindObjectOfType<WelcomeScreenController>();
        Assert.True(Engine.RunUntil(() => At("MainScreen"), 1));
        Assert.Equal(0f, welcome.Title.alpha);
        Assert.False(Game.backFromGame);
    }

    [Fact]
    public void MainScreenPlaysItsIntroAndItsOutroBeforeEachButtonsScreen()
    {
        // After 2.5 seconds the intro rests with the title at y -134 and the parchment 511 high;
        // this boot has no Disconnect button. Clicking Play runs an outro over 1.6 seconds that
        // brings both to 0 and hides the group, and only then does LoadScreen load. Quit works
        // even 0.1 seconds into the intro.
        Play.Boot();
        RectTransform title = GameObject.Find("TitleGroup").GetComponent<RectTransform>();
        RectTransform parchment = GameObject.Find("Parchemin").GetComponent<RectTransform>();
        CanvasGroup group = GameObject.FindObjectOfType<MainScreenController>().ScreenGroup;
        Engine.Run(2.5f);
        Assert.Null(GameObject.Find("MainScreen/ScreenGroup/Disconnect"));
        Assert.Equal(-134f, title.anchoredPosition.y, 2);
        Assert.Equal(511f, parchment.sizeDelta.y, 2);
        Assert.Equal(1f, group.alpha);

        Play.Click("MainScreen/ScreenGroup/Play");
        Engine.Run(1.6f);
        Assert.Equal("MainScreen", Application.loadedLevelName);
        Assert.Equal(0f, group.alpha);
        Assert.Equal(0f, parchment.sizeDelta.y, 2);
        Assert.Equal(0f, title.anchoredPosition.y, 2);
        Assert.True(Engine.RunUntil(() => At("LoadScreen"), 1));

        Application.LoadLevel("MainScreen");
        Engine.Run(2.5f);
        Play.Click("MainScreen/ScreenGroup/Options");
        Assert.True(Engine.RunUntil(() => At("OptionScreen"), 3));

        Application.LoadLevel("MainScreen");
        Engine.Run(0.1f);
        Play.Click("MainScreen/ScreenGroup/Quit");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void OptionSlidersSetAndSaveTheVolumesWhichTheNextStartReapplies()
    {
        string dir = Play.Boot();
        // 0.7 is the volume a boot on an empty directory starts with.
        Assert.Equal(0.7f, SoundManager.GetVolumeMusic());
        Assert.Equal(0.7f, SoundManager.GetVolumeSFX());
        Engine.Run(2.5f);
        Play.Click("MainScreen/ScreenGroup/Options");
        Assert.True(Engine.RunUntil(() => At("OptionScreen"), 3));
        Engine.Run(0.6f);
        OptionScreenController options = GameObject.FindObjectOfType<OptionScreenController>();
        Assert.Equal(0.7f, options.SliderMusicVolume.value);
        Assert.Equal(1f, options.ScreenGroup.alpha);

        // Moving a slider applies the volume at once and writes it to PlayerPrefs under
        // MusicVolume, with no confirm step; the reboot on the same directory reads it back before
        // the menu appears.
        options.SliderMusicVolume.value = 0.25f;
        options.SliderSfxVolume.value = 0.4f;
        Assert.Equal(0.25f, SoundManager.GetVolumeMusic());
        Assert.Equal(0.4f, SoundManager.GetVolumeSFX());
        Assert.Equal(0.25f, PlayerPrefs.GetFloat("MusicVolume"));
        Play.Click("OptionScreen/ScreenGroup/Back");
        Assert.True(Engine.RunUntil(() => At("MainScreen"), 2));

        Program.Boot(dir);
        Engine.Run(0.1f);
        Assert.Equal(0.25f, SoundManager.GetVolumeMusic());
        Assert.Equal(0.4f, SoundManager.GetVolumeSFX());
    }

    /// <summary>
    /// Reads activeSelf, the object's own flag, not whether its parents are active.
    /// </summary>
    static bool Shown(GameObject slot, string path) => slot.transform.Find(path).gameObject.activeSelf;

    [Fact]
    public void LoadScreenShowsItsSlotsDeletesOnlyOnYesAndAnEmptySlotStartsANewGame()
    {
        Play.Boot();
        // PlayerPrefs slot keys are zero-based, so suffix 1 fills the second slot on screen. The
        // stored 3725.9 seconds shows as 01h02m05s: 3600 + 120 + 5, with the fraction dropped. The
        // card count is shown against a total of 12.
        PlayerPrefs.SetString("SavedSlot1", "saved");
        PlayerPrefs.SetInt("SavedSlotInfoCard1", 5);
        PlayerPrefs.SetFloat("SavedSlotPlayTime1", 3725.9f);
        Play.Click("MainScreen/ScreenGroup/Play");
        Assert.True(Engine.RunUntil(() => At("LoadScreen"), 3));
        Engine.Run(1);
        GameObject empty = GameObject.Find("LoadScreen/ScreenGroup/Slot1"), used = GameObject.Find("LoadScreen/ScreenGroup/Slot2");
        Assert.True(Shown(empty, "Info/EmptyMessage") && Shown(empty, "Info/Icons/InactiveSave") && !Shown(empty, "Delete_Button_1"));
        Assert.True(Shown(used, "Info/Icons/ActiveSave") && !Shown(used, "Info/EmptyMessage") && Shown(used, "Delete_Button_1"));
        Assert.Equal("5 / 12", used.transform.Find("Info/StatsCards/NumberCards").GetComponent<Text>().text);
        Assert.Equal("01h02m05s", used.transform.Find("Info/StatsCards/NumberCards/StatsTime/NumberTime").GetComponent<Text>().text);

        Play.Click("LoadScreen/ScreenGroup/Slot2/Delete_Button_1");
        Engine.Run(0.6f);
        Assert.Equal("Effacer cette sauvegarde ?", GameObject.Find("UI_ScreenTransition/PopupTwoButtons(Clone)/Background/Title").GetComponent<Text>().text);
        Assert.Equal("Oui", GameObject.Find("UI_ScreenTransition/PopupTwoButtons(Clone)/Background/Button2/Text").GetComponent<Text>().text);
        // Button1 declines and leaves the save; Button2, labelled Oui, confirms and clears
        // SavedSlot1 to an empty string, and the slot then shows as empty.
        Play.Click("UI_ScreenTransition/PopupTwoButtons(Clone)/Background/Button1");
        Engine.Run(0.6f);
        Assert.Null(GameObject.Find("UI_ScreenTransition/PopupTwoButtons(Clone)"));
        Assert.Equal("saved", PlayerPrefs.GetString("SavedSlot1"));
        Play.Click("LoadScreen/ScreenGroup/Slot2/Delete_Button_1");
        Engine.Run(0.6f);
        Play.Click("UI_ScreenTransition/PopupTwoButtons(Clone)/Background/Button2");
        Engine.Run(0.6f);
        Assert.Equal("", PlayerPrefs.GetString("SavedSlot1"));
        Assert.True(Shown(used, "Info/EmptyMessage") && !Shown(used, "Delete_Button_1"));

        // An empty slot starts a new game: the player stands at the spawn point and slot 0 records
        // the centre level as its last level.
        Play.Click("LoadScreen/ScreenGroup/Slot1/Info");
        Assert.True(Engine.RunUntil(() => At(LevelManager.CENTERLEVELSCENENAME), 4));
        Engine.Run(3);
        Assert.False(Game.inMenu);
        Assert.Equal(GameObject.Find(Scenes.SpawnPoint).transform.position, GameObject.FindWithTag("Player").transform.position);
        Assert.Equal(LevelManager.CENTERLEVELSCENENAME, PlayerPrefs.GetString("SavedSlotLastLevel0"));
    }

    [Fact]
    public void PopupsFillTheirTextsTellTheirReceiverFadeAndGoAndOnlyTheSystemPopupReplaysTheMenu()
    {
        // A popup shown through PopupManager with the main screen as receiver leaves the title at
        // its -134 rest position once closed. PopupErrorOneButton starts at alpha 0, fades in
        // within 0.6 seconds, fills title, text, button and logo, then fades out after the click
        // and is destroyed. popup == null uses Unity's overloaded equality for destroyed objects.
        // The title then ends at -268, not -134.
        Play.Boot();
        Engine.Run(2.5f);
        MainScreenController main = GameObject.FindObjectOfType<MainScreenController>();
        RectTransform title = GameObject.Find("TitleGroup").GetComponent<RectTransform>();
        Game.PopupManager.DisplayPopupOneButton(GameObject.Find("UI_ScreenTransition"), null, "T", "M", "OK", main.gameObject);
        Engine.Run(0.6f);
        Play.Click("UI_ScreenTransition/PopupOneButton(Clone)/Background/Button1");
        Engine.Run(2.5f);
        Assert.Equal(-134f, title.anchoredPosition.y, 2);
        Assert.Null(GameObject.Find("UI_ScreenTransition/PopupOneButton(Clone)"));

        Game.PopupErrorOneButton("Erreur", "Message", "OK", main.gameObject);
        Engine.Frame();
        GameObject popup = GameObject.Find("UI_ScreenTransition/PopupOneButton(Clone)");
        Assert.Equal(0f, popup.GetComponent<CanvasGroup>().alpha);
        Engine.Run(0.6f);
        Assert.Equal(1f, popup.GetComponent<CanvasGroup>().alpha);
        Assert.Equal("Erreur", popup.transform.Find("Background/Title").GetComponent<Text>().text);
        Assert.Equal("Message", popup.transform.Find("Background/Text").GetComponent<Text>().text);
        Assert.Equal("OK", popup.transform.Find("Background/Button1/Text").GetComponent<Text>().text);
        Assert.NotNull(popup.transform.Find("Background/Logo").GetComponent<Image>().sprite);
        Play.Click("UI_ScreenTransition/PopupOneButton(Clone)/Background/Button1");
        Engine.Run(0.3f);
        Assert.True(popup.GetComponent<CanvasGroup>().alpha < 1f);
        Engine.Run(2.5f);
        Assert.True(popup == null);
        Assert.Equal(-268f, title.anchoredPosition.y, 2);
    }
}
