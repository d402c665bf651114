/*
 * Drives both grimoires through their buttons and the engine clock. The first test starts a new
 * game and records a purchase and a kill. It gives the grimoire, sets the player walking, and
 * records game events other than HUDDisabled. It then opens the book, goes through each tab's list
 * and details, closes it, reopens it after Lua marks two characters as known, and leaves through
 * the main menu popup. The V1 tests boot the game, set Lua variables, load the GrimoireV1 scene
 * and open it with its button. They then read the controller's lists and views after clicks paced
 * by the clock.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 12: the HUD's grimoire (V2) in a new game, and the first grimoire (V1) in its host scene.</summary>
public class GrimoireTests
{
    const string Book = "HUD/Grimoire_V2/Book/";

    /// <summary>
    /// Path of a tab's left-hand list content, with an optional sub-list such as /Primary.
    /// </summary>
    static string List(string tab, string list = "") => Book + tab + "/Left/Scroll/Viewport/Content" + list;

    static string Text(string path) => GameObject.Find(path).GetComponent<Text>().text;

    /// <summary>The texts under an object, all of them or those of objects with the given name.</summary>
    static string[] Texts(string path, string name = null) =>
        GameObject.Find(path).GetComponentsInChildren<Text>().Where(t => name == null || t.name == name).Select(t => t.text).ToArray();

    /// <summary>
    /// GameObject.Find only finds active objects, so the list must be showing.
    /// </summary>
    static Transform Element(string list, int index) => GameObject.Find(list).transform.GetChild(index);

    static void Tab(string name)
    {
        Play.Click(Book + "Tabs/" + name);
        Engine.Frame();
    }

    [Fact]
    public void GrimoireV2ShowsTheIntroTheTabsListsAndDetailsClosesAndGoesBackToTheMainMenu()
    {
        Play.NewGame();
        QuestManager quests = GameManager.Instance.QuestManager;
        // Progress is recorded before the grimoire opens, so the lists show it; the kill gives the
        // 1/2 count read below.
        quests.NotifyQuestsOfPurchase("Carotte");
        quests.NotifyQuestsOfKillMonster("Mully Mystique");
        Lua.Run("PlayerOwnGrimoire(true)");
        GameObject player = GameObject.FindWithTag("Player");
        // The player is set walking so that opening the grimoire can be seen to cancel the move.
        player.GetComponent<CharacterManager>().MoveTo(GameObject.Find("FightZone").transform);
        var events = new List<string>();
        // HUDDisabled is left out so the list holds only the grimoire's own events.
        GameManager.GameEventHandler record = (e, o) => { if (e.eventName != "HUDDisabled") events.Add(e.eventName); };
        GameManager.gameEventHandler += record;
        try
        {
            Engine.Frame();
            Play.Click("HUD/GrimoireButton");
            Engine.Run(0.3f);
            Assert.False(player.GetComponent<NavMeshAgent>().hasPath);
            Assert.Equal(new[] { "CancelMoveEvent", "OpenGrimoire" }, events);
            DatasManager datas = DatasManager.Instance;
            // The intro shows, in order: the owned card count, the creatable total after a slash,
            // the experience and the strength, each read from DatasManager.
            Assert.Equal(new[] { datas.GetCardsOwnedByPlayerNumber() + "", "/" + datas.GetCreatableCardNumber(), datas.player.curXP + "", datas.player.Force() + "" },
                Texts(Book + "Intro"));
            // The quests page is not found before its tab is chosen.
            Assert.Null(GameObject.Find(Book + "Quests/Left"));

            // Quests: active ones not done, then done ones; one goal line each (kill counts, buy without target, "@" talk).
            string goals = Book + "Quests/Right/Scroll/Viewport/Content/Goals";
            events.Clear();
            Tab("Quests");
            Assert.Equal(new[] { "ConsultQuests", "ResetGrimoireScrollRects" }, events);
            Assert.Equal(new[] { "Premiers pas", "La chasse aux Mullys" }, Texts(List("Quests", "/Primary"), "Label"));
            Assert.Equal(new[] { "Le Mully Mystique" }, Texts(List("Quests", "/Secondary"), "Label"));
            // The first primary quest is selected at once, and its details fill the right side.
            Assert.True(Element(List("Quests", "/Primary"), 0).Find("Selection").gameObject.activeSelf);
            Assert.Equal(new[] { "Premiers pas", "Parler à Gaspard", "Acheter la carte Pomme" }, new[] { Text(Book + "Quests/Right/Name") }.Concat(Texts(goals, "Description")));
            Element(List("Quests", "/Primary"), 1).GetComponent<Button>().onClick.Invoke();
            Engine.Frame();
            // Selecting another quest clears the first one's Selection mark.
            Assert.False(Element(List("Quests", "/Primary"), 0).Find("Selection").gameObject.activeSelf);
            Assert.Equal(new[] { "Acheter une carte", "Vaincre des Mullys Mystiques (1/2)", "Raconter la chasse à Gaspard" }, Texts(goals, "Description"));
            // Goal values line up with the goal descriptions, one per goal.
            Assert.Equal(new[] { "100", "50", "0" }, Texts(goals, "Value"));
            Element(List("Quests", "/Secondary"), 0).GetComponent<Button>().onClick.Invoke();
            Engine.Frame();
            Assert.Equal(new[] { "Vaincre le Mully Mystique (1/1)" }, Texts(goals, "Description"));

            // Sheets: a click on the tab puts its scroll views back to the top.
            Tab("Sheets");
            Engine.Run(0.3f);
            // Assert.False on a GameObject uses its implicit bool, which is false for null, so the
            // quests page is gone after the switch.
            Assert.False(GameObject.Find(Book + "Quests/Left"));
            Assert.Equal(new[] { "Les sept familles", "Fruits et légumes" }, Texts(List("Sheets"), "Label"));
            // The page's title keeps doubled spaces where the list label has single ones.
            Assert.Equal(new[] { "Les  sept  familles", "1", "Les aliments se rangent en groupes selon ce qu'ils apportent au corps." }, Texts(Book + "Sheets/Right"));
            Scrollbar bar = GameObject.Find(Book + "Sheets/Left/Scroll/Scrollbar").GetComponent<Scrollbar>();
            bar.value = 0.2f;
            Tab("Sheets");
            Assert.Equal(1f, bar.value);

            // Foods: the owned cards by rarity, with a card copy and the values of the one selected.
            Tab("Foods");
            // Texts follow the hierarchy across the rarity sub-lists: Salade composée comes after
            // the other foods, and a filler line comes last.
            Assert.Equal(new[] { "Beurre", "Carotte", "Oeuf", "Pain", "Yaourt", "Salade composée", "Rien pour le moment." }, Texts(List("Foods")));
            Assert.Equal("Beurre", Text(Book + "Foods/Right/Card/Beurre(Clone)/rig/Front/desc/bgtitle/Title"));
            Element(List("Foods", "/Epic"), 0).GetComponent<Button>().onClick.Invoke();
            // The name changes as soon as the element is clicked; the card copy is checked only
            // after one more frame.
            Assert.Equal("Salade  composée", Text(Book + "Foods/Right/Name"));
            Engine.Frame();
            // A single clone is left under the card holder, so the copy of the previous card has
            // been removed.
            Assert.Equal(new[] { "Salade composée(Clone)" }, GameObject.Find(Book + "Foods/Right/Card").transform.Cast<Transform>().Select(t => t.name));
            Assert.Equal(new[] { "2", "1", "0", "1", "0.5", "0" }, Texts(Book + "Foods/Right/Values"));

            // No enemy met yet: the enemies' filler has its own message key.
            Tab("Enemies");
            Assert.Equal(new[] { "Aucun ennemi rencontré." }, Texts(List("Enemies")));

            Play.Click(Book + "Close");
            Engine.Run(0.3f);
            Assert.Null(GameObject.Find("HUD/Grimoire_V2/Book"));
            // IsOpen is false once the book object is gone.
            Assert.False(GameObject.Find("HUD/Grimoire_V2").GetComponent<GrimoireControllerV2>().IsOpen());

            // Characters met are listed at the next opening, with their details (lower-case fields too).
            Lua.Run("Variable['ConnaitGaspard'] = true; Variable['ConnaitMully Mystique'] = true");
            Play.Click("HUD/GrimoireButton");
            Tab("Allies");
            Assert.Equal(new[] { "Gaspard" }, Texts(List("Allies"), "Label"));
            Assert.Equal(new[] { "Professeur  Gaspard", "Un vieux lutin bienveillant qui enseigne l'art de bien manger.", "Lutin des vergers", "312 ans" },
                Texts(Book + "Allies/Right").Take(4));
            Tab("Enemies");
            Assert.Equal(("Mully  Mystique", "Sucre, fatigue, grignotage"), (Text(Book + "Enemies/Right/Name"), Text(Book + "Enemies/Right/Keywords")));

            // The main menu button asks first; yes saves the game and goes back to the main menu.
            Play.Click(Book + "MainMenu");
            Engine.Frame();
            Assert.Equal("Es-tu sûr ?", Text("HUD/PopupTwoButtons(Clone)/Background/Title"));
            Play.Click("HUD/PopupTwoButtons(Clone)/Background/Button2");
            Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "MainScreen", 10));
            // The yes answer saved the game: the Lua variable set above appears in the slot 0
            // save.
            Assert.Contains("[\"ConnaitGaspard\"]=true", PlayerPrefs.GetString("SavedSlot0"));
        }
        finally
        {
            // Removed so the static handler records nothing during later tests.
            GameManager.gameEventHandler -= record;
        }
    }

    const string Window = "Canvas/Grimoire/MainWindow/";

    /// <summary>
    /// Each list child carries its label as a Text on the child itself.
    /// </summary>
    static string[] Items(Transform list) => list.Cast<Transform>().Select(t => t.GetComponent<Text>().text).ToArray();

    /// <summary>
    /// Presses a list element and waits, half a second by default, for the view to update.
    /// </summary>
    static void Click(Transform list, int index, float seconds = 0.5f)
    {
        list.GetChild(index).GetComponent<Button>().onClick.Invoke();
        Engine.Run(seconds);
    }

    static GrimoireController OpenV1()
    {
        Play.Boot();
        // Set before the scene loads so the lists built on opening include the Mully boss and the
        // hunt count.
        Lua.Run("Variable['MullysChasses'] = 5; Variable['ConnaitMully Mystique'] = true");
        Application.LoadLevel("GrimoireV1");
        Engine.Run(0.5f);
        Play.Click("Canvas/Grimoire/OpenButton");
        Engine.Run(0.5f);
        return Object.FindObjectOfType<GrimoireController>();
    }

    static void Open(string path)
    {
        Play.Click(Window + path);
        Engine.Run(1);
    }

    [Fact]
    public void GrimoireV1FillsItsListsOnOpeningSelectsAnElementIntoItsViewAndClosesToTheHomePage()
    {
        GrimoireController g = OpenV1();
        Assert.False(g.OpenButton.activeSelf);
        Assert.Equal(new[] { "Premiers pas" }, Items(g.PrimaryQuestList));
        Assert.Equal(new[] { "Le Mully Mystique", "La chasse aux Mullys" }, Items(g.SecondaryQuestList));
        Assert.Equal(new[] { "Les groupes d'aliments", "Les sept familles" }, Items(g.TeachingFileList));
        Assert.Equal(new[] { "Vide", "Mully Mystique" }, Items(g.AllyList).Concat(Items(g.BossList)));
        // The test does not rely on the order of the food list, so the labels are sorted before
        // comparing.
        Assert.Equal(new[] { "Beurre", "Carotte", "Oeuf", "Pain", "Salade composée", "Yaourt" }, Items(g.FoodFileList).OrderBy(n => n));

        Open("HomePage/Quests");
        Assert.False(g.HomePage.gameObject.activeSelf);
        Assert.True(g.TabsTitleGroup.gameObject.activeSelf && g.PrimaryQuestList.gameObject.activeInHierarchy);
        Click(g.SecondaryQuestList, 1);
        // V1 puts every goal in one string, one dash line each. The talk goal keeps its @ marker,
        // and with MullysChasses at 5 the kill goal reads 2/2.
        Assert.Equal("- Acheter une carte \n- Vaincre 2 Mullys Mystiques(2/2)\n- Parler à @Raconter la chasse à Gaspard\n", g.questView.Goals.text);
        Assert.True(g.questView.NormalContent.gameObject.activeSelf);

        Open("TabsTitle/Sheets");
        Click(g.TeachingFileList, 1);
        // The selection cursor is a clone placed under the clicked element.
        Assert.Equal(g.TeachingFileList.GetChild(1), GameObject.Find("Cursor(Clone)").transform.parent);
        Assert.Equal(new[] { "Chapitre 1", "Sous Chapitre 1", "Les sept familles" }, new[] { g.nutrisheetView.Chapter.text, g.nutrisheetView.SubChapter.text, g.nutrisheetView.Title.text });
        // Opening another page hides the quest view's content.
        Assert.False(g.questView.NormalContent.gameObject.activeSelf);

        Open("TabsTitle/Characters");
        Open("Pages/Characters/Selection/Bosses");
        Click(g.BossList, 0);
        PnjView pnj = g.pnjView;
        Assert.Equal(new[] { "Mully Mystique", "<size=22>Vie :</size> 20", "<size=22>Force :</size> 2", "<size=22>Agilité :</size> 1" },
            new[] { pnj.NameBoss.text, pnj.VieBoss.text, pnj.ForceBoss.text, pnj.agiliteBoss.text });
        Assert.Equal(1f, pnj.BossView.alpha);

        Open("TabsTitle/Foods");
        // The element is found by its label, since the test assumes no order for the list.
        Click(g.FoodFileList, Items(g.FoodFileList).ToList().IndexOf("Salade composée"));
        Assert.Equal("Fruit et légumes : 2\nFéculents : 1\nProduits laitiers : 0\nViande, poisson et oeuf : 1\nMatière grasses : 0.5\nProduits Sucrés : 0\n", g.foodsheetView.Coeff.text);

        Open("Close");
        // Closing brings back the open button and a fully visible home page, and hides the window
        // and the tab titles.
        Assert.True(g.OpenButton.activeSelf && !g.MainWindow.activeSelf && !g.TabsTitleGroup.gameObject.activeSelf);
        Assert.True(g.HomePage.gameObject.activeSelf && g.HomePage.alpha == 1f);
        Assert.False(g.FoodFileList.gameObject.activeInHierarchy);
    }

    [Fact]
    public void GrimoireV1TabTitlesSwitchPagesOnceAndScrollButtonsMoveOneLineWithinTheList()
    {
        GrimoireController g = OpenV1();
        Open("HomePage/Foods");
        Image foods = GameObject.Find(Window + "TabsTitle/Foods").GetComponent<Image>(), quests = GameObject.Find(Window + "TabsTitle/Quests").GetComponent<Image>();
        // The shown tab's title is white and the others are grey.
        Assert.Equal((Color.white, Color.grey), (foods.color, quests.color));
        CanvasGroup page = g.FoodFileList.GetComponentInParent<CanvasGroup>();
        // A press on the tab already shown leaves its page at full alpha; the page changes only
        // for another tab.
        Play.Click(Window + "TabsTitle/Foods");
        Engine.Run(0.1f);
        Assert.Equal(1f, page.alpha);
        Play.Click(Window + "TabsTitle/Quests");
        Engine.Run(0.1f);
        // After 0.1 seconds the old page is fading but still active; after one more second it is
        // deactivated.
        Assert.True(page.alpha < 1f && page.gameObject.activeSelf);
        Engine.Run(1);
        Assert.False(page.gameObject.activeSelf);
        Assert.Equal((Color.grey, Color.white), (foods.color, quests.color));
        Assert.Equal(1f, g.PrimaryQuestList.GetComponentInParent<CanvasGroup>().alpha);

        // A list of 200 in a viewport of 120 scrolls by lines of 20 between 0 and 80.
        RectTransform list = (RectTransform)g.PrimaryQuestList;
        list.sizeDelta = new Vector2(100, 200);
        ((RectTransform)list.parent).sizeDelta = new Vector2(100, 120);
        // Sets the list's start offset, presses Up (child 1) or Down (child 2) of the list's
        // grandparent twice, and returns the offset after each press.
        float[] Scroll(string button, float from)
        {
            list.anchoredPosition = new Vector2(0, from);
            Click(list.parent.parent, button == "Up" ? 1 : 2, 0.3f);
            float first = list.anchoredPosition.y;
            Click(list.parent.parent, button == "Up" ? 1 : 2, 0.3f);
            return new[] { first, list.anchoredPosition.y };
        }
        // From 0, Down goes to 20 and then 40. From 70, a line would reach 90, past the limit 200
        // - 120 = 80, so it stops at 80 and stays there. From 8, Up stops at 0.
        Assert.Equal(new[] { 20f, 40f }, Scroll("Down", 0));
        Assert.Equal(new[] { 80f, 80f }, Scroll("Down", 70));
        Assert.Equal(new[] { 0f, 0f }, Scroll("Up", 8));
    }
}
