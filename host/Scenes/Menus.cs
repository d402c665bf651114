/*
 * Builds the four menu scenes on one pattern. Screen makes a named canvas, adds the BaseController
 * subtype, gives it a ScreenGroup at alpha 0 and adds an EventSystem; each scene then fills the
 * group or the canvas. The welcome screen shows a hidden title and an instruction, and the main
 * screen wires Play, Options, Quit and Disconnect to its controller. The options screen binds two
 * volume sliders, and the load screen builds three save slots whose Info and delete buttons call
 * Load and Delete with the slot index.
 */
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterMenus()
    {
        Engine.Scenes["WelcomeScreen"] = WelcomeScreen;
        Engine.Scenes["MainScreen"] = MainScreen;
        Engine.Scenes["OptionScreen"] = OptionScreen;
        Engine.Scenes["LoadScreen"] = LoadScreen;
    }

    /// <summary>A menu screen: its controller on the canvas, with the screen group faded in by the controller.</summary>
    static T Screen<T>(string name) where T : BaseController
    {
        GameObject canvas = Build.Path(name);
        T controller = Build.Add<T>(canvas);
        controller.ScreenGroup = Build.Add<CanvasGroup>(canvas, "ScreenGroup");
        controller.ScreenGroup.alpha = 0f;
        // Each menu scene gets its own EventSystem, which Unity UI needs before buttons and
        // sliders receive input.
        Build.Add<UnityEngine.EventSystems.EventSystem>("EventSystem");
        return controller;
    }

    static void WelcomeScreen()
    {
        WelcomeScreenController welcome = Screen<WelcomeScreenController>("WelcomeScreen");
        // The title starts at alpha 0. Instruction is built on the canvas itself, outside
        // ScreenGroup.
        welcome.Title = Build.Add<CanvasGroup>(welcome.gameObject, "Title");
        welcome.Title.alpha = 0f;
        Build.Text(welcome.Title.gameObject, "Text", "Nutriland");
        welcome.Instruction = Build.Text(welcome.gameObject, "Instruction", "Touche l'écran pour commencer");
    }

    static void MainScreen()
    {
        MainScreenController main = Screen<MainScreenController>("MainScreen");
        GameObject group = main.ScreenGroup.gameObject;
        Build.Text(Build.Path("TitleGroup"), "Text", "Nutriland");
        Build.Path("Parchemin").GetComponent<RectTransform>().sizeDelta = new Vector2(400, 0);
        Build.Text(Build.Button(group, "Play", main.Play).gameObject, "Text", "Jouer");
        Build.Text(Build.Button(group, "Options", main.Options).gameObject, "Text", "Options");
        main.quitButton = Build.Button(group, "Quit", main.QuitApplication);
        Build.Text(main.quitButton.gameObject, "Text", "Quitter");
        main.disconnectButton = Build.Button(group, "Disconnect", main.Disconnect);
        Build.Text(main.disconnectButton.gameObject, "Text", "Déconnexion");
    }

    static void OptionScreen()
    {
        OptionScreenController options = Screen<OptionScreenController>("OptionScreen");
        GameObject group = options.ScreenGroup.gameObject;
        options.SliderMusicVolume = Build.Add<Slider>(group, "Music");
        // Slider.onValueChanged passes the new float value, so SetMusicVolume runs on each change
        // of the slider.
        options.SliderMusicVolume.onValueChanged.AddListener(options.SetMusicVolume);
        options.SliderSfxVolume = Build.Add<Slider>(group, "Sfx");
        options.SliderSfxVolume.onValueChanged.AddListener(options.SetSfxVolume);
        Build.Button(group, "Back", options.Back);
    }

    static void LoadScreen()
    {
        LoadScreenController load = Screen<LoadScreenController>("LoadScreen");
        GameObject group = load.ScreenGroup.gameObject;
        load.slots = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            // A for loop shares one variable across iterations, so without this copy every lambda
            // would see 3. With it, Slot1's buttons call Load(0) and Delete(0).
            int slot = i;
            GameObject s = load.slots[i] = Build.Child(group, "Slot" + (i + 1));
            Build.Button(s, "Info", () => load.Load(slot));
            Build.Add<Image>(s, "Info/Icons/ActiveSave");
            Build.Add<Image>(s, "Info/Icons/InactiveSave");
            Build.Text(s, "Info/EmptyMessage", "Vide");
            Build.Text(s, "Info/StatsCards/NumberCards");
            Build.Text(s, "Info/StatsCards/NumberCards/StatsTime/NumberTime");
            Build.Button(s, "Delete_Button_1", () => load.Delete(slot));
        }
        Build.Button(group, "Back", load.Back);
        Build.Path("BackgroundMenu_Scene", false);
    }
}
