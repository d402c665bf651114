/*
 * Registers every scene and shared asset, then builds the first scene. Register maps the Loader
 * scene, calls each group's register method and defines the two popup prefabs through Popup.
 * Loader builds the loading canvas, the screen fader and the GameManager object that carries the
 * managers. It gives SaveManager the centre level and spawn point, PopupManager the popup prefabs
 * registered here, and DatasManager the content assets.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>The scenes the game loads, as the editor saved them; one file a group.</summary>
public static partial class Scenes
{
    public static void Register()
    {
        Engine.Scenes["Loader"] = Loader;
        RegisterPrefabs();
        RegisterMenus();
        RegisterLogin();
        RegisterWorld();
        RegisterHud();
        RegisterGrimoire();
        RegisterFight();
        RegisterKitchen();
        Build.Art("Sprites/Icon-attention", "Sprites/Icon-question");
        // These two paths are the ones Loader loads into PopupManager; the flag picks the
        // two-button layout.
        Build.Prefab("Host/PopupOneButton", go => Popup(go, false));
        Build.Prefab("Host/PopupTwoButtons", go => Popup(go, true));
    }

    /// <summary>The first scene: ConfigManager's loading screen and the objects that persist.</summary>
    static void Loader()
    {
        Build.Text(Build.Path("Canvas"), "InfoMessage");
        Build.Add<Image>("Canvas/LoadingIcon");
        Build.Add<ConfigManager>(Build.Path("ConfigManager", false));

        GameObject transition = Build.Path("UI_ScreenTransition");
        ScreenFader fader = Build.Add<ScreenFader>(transition);
        // The fader gets an opaque black image and a loading logo that has its own CanvasGroup and
        // starts inactive.
        fader.FullBlack = Build.Add<Image>(transition, "FullBlack");
        fader.FullBlack.color = Color.black;
        fader.LoadingLogo = Build.Add<Image>(transition, "LoadingLogo");
        Build.Add<CanvasGroup>(fader.LoadingLogo.gameObject);
        fader.LoadingLogo.gameObject.SetActive(false);

        GameObject managers = Build.Path("GameManager", false);
        Build.Add<GameManager>(managers);
        Build.Add<QuestManager>(managers);
        Build.Add<TooltipManager>(managers);
        Build.Add<WebServiceManager>(managers);
        SaveManager save = Build.Add<SaveManager>(managers);
        // New games start in the centre level at the object named SpawnPoint, which every world
        // level creates.
        save.startGameLevelName = LevelManager.CENTERLEVELSCENENAME;
        save.startGameSpawnPoint = SpawnPoint;
        PopupManager popups = Build.Add<PopupManager>(managers);
        popups.popupOneButton = Resources.Load("Host/PopupOneButton") as GameObject;
        popups.popupTwoButtons = Resources.Load("Host/PopupTwoButtons") as GameObject;

        DatasManager datas = Build.Add<DatasManager>(managers);
        datas.playerDatas = Resources.Load("ContentData/Player") as PlayerDatas;
        datas.enemiesDatas = Build.Assets<EnemyDatas>("ContentData/Enemies");
        datas.gameCards = Build.Assets<CardDatas>("ContentData/Cards");
        datas.nutriSheets = Build.Assets<NutriSheet>("ContentData/NutriSheets");
        Build.Add<PixelCrushers.DialogueSystem.DialogueSystemController>(managers);
    }

    /// <summary>The popup prefabs: a logo, a title, a text and one or two buttons calling the popup.</summary>
    static void Popup(GameObject go, bool twoButtons)
    {
        // Popups start fully transparent. Button1's label is built for both kinds, while Button2
        // and its label are built only when twoButtons is true.
        Build.Add<CanvasGroup>(go).alpha = 0f;
        Build.Add<Image>(go, "Background/Logo");
        Build.Text(go, "Background/Title");
        Build.Text(go, "Background/Text");
        Build.Text(go, "Background/Button1/Text");
        if (twoButtons)
        {
            PopupTwoButtons popup = Build.Add<PopupTwoButtons>(go);
            Build.Button(go, "Background/Button1", popup.onClickButton1);
            Build.Button(go, "Background/Button2", popup.onClickButton2);
            Build.Text(go, "Background/Button2/Text");
        }
        else
        {
            PopupOneButton popup = Build.Add<PopupOneButton>(go);
            Build.Button(go, "Background/Button1", popup.onClickButton);
        }
    }
}
