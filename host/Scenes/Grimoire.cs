/*
 * Builds both grimoire UIs: the second one inside a HUD object the caller passes in, and the first
 * as a scene of its own. RegisterGrimoire registers the prefabs the lists clone, plus placeholder
 * portraits. GrimoireV2 builds the book, its intro page and five tabs, then puts a data filler on
 * each tab's left page and points it at the list roots, texts and images of both pages. GrimoireV1
 * builds the home page, the tab pages, the scrolling lists and the views of GrimoireController.
 * Because Build reuses any object it finds at a path, the helpers can be called on the same path
 * again and return the same object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The grimoires' list elements, empty-list messages, separators and quest goal lines; the actors' portraits.</summary>
    static void RegisterGrimoire()
    {
        // The V2 list element is a button whose SelectableListElement holds its Label text and its
        // Selection child.
        Build.Prefab("Host/Grimoire/ListElement", go =>
        {
            Build.Add<Button>(go);
            SelectableListElement e = Build.Add<SelectableListElement>(go);
            e._label = Build.Text(go, "Label");
            e._selection = Build.Child(go, "Selection");
        });
        // GrFiller gives this to every filler for an empty list: a bare Message text.
        Build.Prefab("Host/Grimoire/EmptyList", go => Build.Text(go, "Message"));
        Build.Prefab("Host/Grimoire/Separator", go => Build.Add<Image>(go));
        // One goal line: its description, a percentage text and a slider.
        Build.Prefab("Host/Grimoire/Goal", go =>
        {
            Build.Text(go, "Description");
            Build.Text(go, "Advancement/Percentage/Value");
            Build.Add<Slider>(go, "Advancement/LabelAndSlider/Slider");
        });

        // Blank 1x1 sprites are registered under the portrait paths, so loading a portrait always
        // returns a sprite.
        Build.Art("Portraits/Gaspard", "Portraits/Mully Mystique");

        // The first grimoire, which no scene of the game holds any more: a scene of its own.
        Engine.Scenes["GrimoireV1"] = GrimoireV1;
        // The V1 list item's button calls its ListSelectableElement directly, which sits on the
        // same object.
        Build.Prefab("Host/GrimoireV1/ListItem", go =>
        {
            Build.Add<Text>(go);
            Build.Add<Button>(go).onClick.AddListener(Build.Add<ListSelectableElement>(go).Click);
        });
        Build.Prefab("Host/GrimoireV1/SectionTitle", go => Build.Add<Text>(go));
        // The item for an empty V1 list, with its text fixed when it is built.
        Build.Prefab("Host/GrimoireV1/Empty", go => Build.Add<Text>(go).text = "Vide");
        Build.Prefab("Host/GrimoireV1/Cursor", go => Build.Add<Image>(go));
    }

    /// <summary>The HUD's grimoire: an intro page, five tabs whose left page lists and right page details are filled by their data filler.</summary>
    static void GrimoireV2(GameObject hud)
    {
        GameObject root = Build.Child(hud, "Grimoire_V2");
        GrimoireControllerV2 g = Build.Add<GrimoireControllerV2>(root);
        GameObject book = Build.Child(root, "Book");
        g._rootCanvasGroup = Build.Add<CanvasGroup>(book);
        // The book starts fully transparent because its CanvasGroup alpha is 0.
        g._rootCanvasGroup.alpha = 0f;
        Build.Button(book, "Close", g.Close);
        g._mainMenuButton = Build.Button(book, "MainMenu", g.GoToMainMenu);
        // The intro page opens through the same TabClick as the five tabs, under the name "Intro".
        g._introButton = GrTab(book, "IntroButton", () => g.TabClick("Intro"));

        g._introContent = Build.Child(book, "Intro");
        Build.Add<CanvasGroup>(g._introContent);
        IntroDataFiller intro = Build.Add<IntroDataFiller>(g._introContent);
        intro._nbCardOwnedByPlayer = Build.Text(g._introContent, "Cards");
        intro._nbCardMax = Build.Text(g._introContent, "CardsMax");
        intro._playerNutrixperience = Build.Text(g._introContent, "Nutrixperience");
        intro._playerStrength = Build.Text(g._introContent, "Strength");
        intro._nbCardSlider = Build.Add<Slider>(g._introContent, "CardsSlider");

        // Loaded once and handed to every list filler below, so all five tabs clone the same
        // element.
        GameObject element = Resources.Load("Host/Grimoire/ListElement") as GameObject;
        string[] names = { "Quests", "Sheets", "Foods", "Allies", "Enemies" };
        g._tabList = new GrimoireControllerV2.Tab[names.Length];
        // Entry i of _tabList is tab names[i]; the code below reaches the tabs by these indices,
        // from 0 for Quests to 4 for Enemies.
        for (int i = 0; i < names.Length; i++)
        {
            // The click lambda captures this per-pass copy; if it captured i instead, every button
            // would see the loop's final value, 5, which is past the end of the array.
            string name = names[i];
            GrimoireControllerV2.Tab tab = g._tabList[i] = new GrimoireControllerV2.Tab { _name = name };
            tab._tabButton = GrTab(book, "Tabs/" + name, () => g.TabClick(name));
            tab._tabLeftContent = Build.Child(book, name + "/Left");
            tab._tabRightContent = Build.Child(book, name + "/Right");
            Build.Add<CanvasGroup>(tab._tabLeftContent);
            Build.Add<CanvasGroup>(tab._tabRightContent);
        }

        GameObject left = g._tabList[0]._tabLeftContent, right = g._tabList[0]._tabRightContent;
        QuestDataFiller quests = GrFiller<QuestDataFiller>(left);
        quests._listElementPrefab = element;
        // GrScroll runs twice on the same path. The second call finds the ScrollRect already
        // there, adds nothing and returns the same content, so Primary and Secondary share one
        // scroll view.
        quests._primaryQuestsListRoot = Build.Child(GrScroll(left, "Scroll"), "Primary").transform;
        quests._secondaryQuestsListRoot = Build.Child(GrScroll(left, "Scroll"), "Secondary").transform;
        quests._questName = Build.Text(right, "Name");
        quests._description = Build.Text(right, "Description");
        quests._goalsRoot = Build.Child(GrScroll(right, "Scroll"), "Goals").transform;
        GameObject goal = Resources.Load("Host/Grimoire/Goal") as GameObject;
        // All three goal types use the single Goal prefab.
        quests._goalsPrefabs = new[]
        {
            new QuestDataFiller.PrefabForGoal { _type = QuestManager.QuestObjective.Type.Talk, _prefab = goal },
            new QuestDataFiller.PrefabForGoal { _type = QuestManager.QuestObjective.Type.Buy, _prefab = goal },
            new QuestDataFiller.PrefabForGoal { _type = QuestManager.QuestObjective.Type.Kill, _prefab = goal },
        };

        left = g._tabList[1]._tabLeftContent; right = g._tabList[1]._tabRightContent;
        SheetDataFiller sheets = GrFiller<SheetDataFiller>(left);
        sheets._listElementPrefab = element;
        sheets._sheetsListRoot = GrScroll(left, "Scroll").transform;
        sheets._sheetName = Build.Text(right, "Name");
        sheets._chapter = Build.Text(right, "Chapter");
        sheets._content = Build.Text(GrScroll(right, "Scroll"), "Text");
        sheets._illustration = Build.Add<Image>(right, "Illustration");

        left = g._tabList[2]._tabLeftContent; right = g._tabList[2]._tabRightContent;
        FoodDataFiller foods = GrFiller<FoodDataFiller>(left);
        foods._listElementPrefab = element;
        // The Classic, Epic and Mythic lists share one scroll view.
        GameObject foodLists = GrScroll(left, "Scroll");
        foods._classicFoodsListRoot = Build.Child(foodLists, "Classic").transform;
        foods._epicFoodsListRoot = Build.Child(foodLists, "Epic").transform;
        foods._mythicFoodsListRoot = Build.Child(foodLists, "Mythic").transform;
        foods._foodName = Build.Text(right, "Name");
        foods._subtitle = Build.Text(right, "Subtitle");
        foods._description = Build.Text(right, "Description");
        // One text per food group, sized by the enum's length member and named by index; with
        // three groups, for example, they would be Values/0 to Values/2.
        foods._valeursNutritionnelles = new Text[(int)CardDatas.GroupesNourriture.length];
        for (int i = 0; i < foods._valeursNutritionnelles.Length; i++)
            foods._valeursNutritionnelles[i] = Build.Text(right, "Values/" + i);
        foods._cardRoot = Build.Child(right, "Card").transform;

        // Allies and Enemies use the same GrPnj layout; only the enemy filler gets a key for its
        // empty-list message, set before the layout is built.
        GrPnj(GrFiller<AllyDataFiller>(g._tabList[3]._tabLeftContent), g._tabList[3]._tabRightContent, element);
        EnemyDataFiller enemies = GrFiller<EnemyDataFiller>(g._tabList[4]._tabLeftContent);
        enemies._emptyListMessage = "GRIMOIRE_EMPTY_ENEMIES";
        GrPnj(enemies, g._tabList[4]._tabRightContent, element);
    }

    /// <summary>A tab button: its TabView shows the Active child while the tab is shown, else the Inactive one.</summary>
    static GameObject GrTab(GameObject parent, string path, UnityAction onClick)
    {
        GameObject b = Build.Button(parent, path, onClick).gameObject;
        TabView view = Build.Add<TabView>(b);
        view._activeView = Build.Child(b, "Active");
        view._inactiveView = Build.Child(b, "Inactive");
        return b;
    }

    /// <summary>A scroll view (put back to the top by ResetScrollRects); returns its content object.</summary>
    static GameObject GrScroll(GameObject parent, string path)
    {
        GameObject scroll = Build.Child(parent, path);
        // Because of this check, a second call on the same path is harmless: the ScrollRect, its
        // Scrollbar and ResetScrollRects are each added only once.
        if (scroll.GetComponent<ScrollRect>() == null)
        {
            Build.Add<ScrollRect>(scroll).verticalScrollbar = Build.Add<Scrollbar>(scroll, "Scrollbar");
            Build.Add<ResetScrollRects>(scroll);
        }
        // Returns the scrolled content rather than the scroll view, so callers put their lists and
        // texts inside the part that scrolls.
        return Build.Child(scroll, "Viewport/Content");
    }

    static T GrFiller<T>(GameObject left) where T : AbstractDataFiller
    {
        // The filler sits on its tab's left page and gets the empty-list and separator prefabs
        // loaded here.
        T filler = Build.Add<T>(left);
        filler._prefabElementToAddInEmptyList = Resources.Load("Host/Grimoire/EmptyList") as GameObject;
        filler._prefabSeparateur = Resources.Load("Host/Grimoire/Separator") as GameObject;
        return filler;
    }

    static void GrPnj(PnjDataFiller filler, GameObject right, GameObject element)
    {
        filler._listElementPrefab = element;
        // The list scrolls under the filler's own object, the left page; the details go on the
        // right page that is passed in.
        filler._PnjListRoot = GrScroll(filler.gameObject, "Scroll").transform;
        filler._name = Build.Text(right, "Name");
        filler._description = Build.Text(right, "Description");
        filler._breed = Build.Text(right, "Breed");
        filler._age = Build.Text(right, "Age");
        filler._situation = Build.Text(right, "Situation");
        filler._biography = Build.Text(right, "Biography");
        filler._keywords = Build.Text(right, "Keywords");
        filler._illustration = Build.Add<Image>(right, "Illustration");
    }

    /// <summary>The first grimoire: a home page opening four tab pages of lists, each list item filling the page's view.</summary>
    static void GrimoireV1()
    {
        GameObject root = Build.Path("Canvas/Grimoire");
        // The root carries an Image that starts disabled.
        Build.Add<Image>(root).enabled = false;
        GrimoireController g = Build.Add<GrimoireController>(root);
        // The four V1 prefabs registered in RegisterGrimoire.
        g.ListItemPrefab = Resources.Load("Host/GrimoireV1/ListItem") as GameObject;
        g.ListSectionTitleItemPrefab = Resources.Load("Host/GrimoireV1/SectionTitle") as GameObject;
        g.EmptyListItemPrefab = Resources.Load("Host/GrimoireV1/Empty") as GameObject;
        g.SelectionIndicatorPrefab = Resources.Load("Host/GrimoireV1/Cursor") as GameObject;
        g.OpenButton = Build.Button(root, "OpenButton", g.Open).gameObject;
        Build.Add<CanvasGroup>(g.OpenButton);

        g.MainWindow = Build.Child(root, "MainWindow");
        // The main window and the tab titles start transparent, while HomePage keeps a
        // CanvasGroup's default alpha of 1.
        Build.Add<CanvasGroup>(g.MainWindow).alpha = 0f;
        Build.Button(g.MainWindow, "Close", g.Close);
        g.HomePage = Build.Add<CanvasGroup>(g.MainWindow, "HomePage");
        g.TabsTitleGroup = Build.Add<CanvasGroup>(g.MainWindow, "TabsTitle");
        g.TabsTitleGroup.alpha = 0f;
        GameObject pages = Build.Child(g.MainWindow, "Pages");
        // The pages sit under Pages and their titles under TabsTitle; showDefault is false here,
        // unlike the character tabs below.
        g.MainTabsCtrl = GrTabs(pages, g.TabsTitleGroup.gameObject, false, "Quests", "Sheets", "Characters", "Foods");
        foreach (string name in new[] { "Quests", "Sheets", "Characters", "Foods" })
        {
            string tab = name;
            // Each home page button opens the page of the same name through HomePageButtonClick.
            Build.Button(g.HomePage.gameObject, tab, () => g.HomePageButtonClick(tab));
        }

        // A single ScrollListController on Pages serves the Up and Down buttons of every list.
        ScrollListController scroll = Build.Add<ScrollListController>(pages);
        g.PrimaryQuestList = GrList(pages, "Quests/Primary", scroll);
        g.SecondaryQuestList = GrList(pages, "Quests/Secondary", scroll);
        g.TeachingFileList = GrList(pages, "Sheets/List", scroll);
        g.FoodFileList = GrList(pages, "Foods/List", scroll);

        // Characters is one of the main tab pages; inside it, a selection page leads to a sheet
        // page that holds the Allies and Bosses tabs.
        GameObject characters = Build.Child(pages, "Characters");
        g.CharacterListSelectionPage = Build.Add<CanvasGroup>(characters, "Selection");
        g.CharactersSheetPage = Build.Add<CanvasGroup>(characters, "Sheet");
        g.CharactersSheetPage.alpha = 0f;
        GameObject sheet = g.CharactersSheetPage.gameObject;
        // These tab titles sit under the sheet's own Titles child, and the first tab is shown by
        // default.
        g.CharactersListTabsCtrl = GrTabs(sheet, Build.Child(sheet, "Titles"), true, "Allies", "Bosses");
        foreach (string name in new[] { "Allies", "Bosses" })
        {
            string list = name;
            Build.Button(g.CharacterListSelectionPage.gameObject, list, () => g.CharacterSelectionButtonClick(list));
        }
        // Back sends the sheet page back to the character selection through
        // ReinitCharacterSheetPage.
        Build.Button(sheet, "Back", g.ReinitCharacterSheetPage);
        g.AllyList = GrList(sheet, "Allies/List", scroll);
        g.BossList = GrList(sheet, "Bosses/List", scroll);

        // GrView makes the Empty and Content groups; the view's fields then point at texts under
        // Content.
        QuestView quest = g.questView = GrView<QuestView>(pages, "Quests/View");
        GameObject content = quest.NormalContent.gameObject;
        (quest.Name, quest.Description) = (Build.Text(content, "Name"), Build.Text(content, "Description"));
        (quest.Goals, quest.Rewards) = (Build.Text(content, "Goals"), Build.Text(content, "Rewards"));

        NutriSheetView nutri = g.nutrisheetView = GrView<NutriSheetView>(pages, "Sheets/View");
        content = nutri.NormalContent.gameObject;
        (nutri.Chapter, nutri.SubChapter, nutri.Title) = (Build.Text(content, "Chapter"), Build.Text(content, "SubChapter"), Build.Text(content, "Title"));
        (nutri.Content, nutri.Illustration) = (Build.Text(content, "Content"), Build.Add<Image>(content, "Illustration"));

        FoodSheetView food = g.foodsheetView = GrView<FoodSheetView>(pages, "Foods/View");
        content = food.NormalContent.gameObject;
        (food.Name, food.Description) = (Build.Text(content, "Name"), Build.Text(content, "Description"));
        (food.Coeff, food.AdditionalText) = (Build.Text(content, "Coeff"), Build.Text(content, "AdditionalText"));

        PnjView pnj = g.pnjView = GrView<PnjView>(characters, "View");
        pnj.AllyView = Build.Add<CanvasGroup>(pnj.NormalContent.gameObject, "Ally");
        pnj.BossView = Build.Add<CanvasGroup>(pnj.NormalContent.gameObject, "Boss");
        // Both character views start transparent.
        pnj.AllyView.alpha = pnj.BossView.alpha = 0f;
        content = pnj.AllyView.gameObject;
        (pnj.NameAlly, pnj.RaceAlly, pnj.AgeAlly) = (Build.Text(content, "Name"), Build.Text(content, "Race"), Build.Text(content, "Age"));
        (pnj.RelationsAlly, pnj.BiographieAlly) = (Build.Text(content, "Relations"), Build.Text(content, "Biographie"));
        (pnj.KeywordsAlly, pnj.IllustrationAlly) = (Build.Text(content, "Keywords"), Build.Add<Image>(content, "Illustration"));
        content = pnj.BossView.gameObject;
        (pnj.NameBoss, pnj.VieBoss, pnj.ForceBoss) = (Build.Text(content, "Name"), Build.Text(content, "Vie"), Build.Text(content, "Force"));
        (pnj.FurtiviteBoss, pnj.agiliteBoss) = (Build.Text(content, "Furtivite"), Build.Text(content, "Agilite"));
        (pnj.BiographieBoss, pnj.IllustrationBoss) = (Build.Text(content, "Biographie"), Build.Add<Image>(content, "Illustration"));
    }

    /// <summary>A TabsController over named pages of a parent, with a TabTitle for each under the titles object.</summary>
    static TabsController GrTabs(GameObject parent, GameObject titles, bool showDefault, params string[] names)
    {
        // The controller sits on the same object that holds its pages.
        TabsController tabs = Build.Add<TabsController>(parent);
        tabs.ShowDefaultTab = showDefault;
        // The arrays are sized by names; if no names are given, reading TabsList[0] below throws.
        tabs.TabsList = new GameObject[names.Length];
        tabs.TabTitleList = new TabTitle[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            tabs.TabsList[i] = Build.Child(parent, names[i]);
            Build.Add<CanvasGroup>(tabs.TabsList[i]);
            GameObject t = Build.Child(titles, names[i]);
            Build.Add<Image>(t);
            // Each title knows its controller and its tab name, and is grey when inactive and
            // white when active.
            TabTitle title = tabs.TabTitleList[i] = Build.Add<TabTitle>(t);
            (title.myController, title.TabName, title.NormalColor, title.ActiveColor) = (tabs, names[i], Color.grey, Color.white);
            Build.Add<Button>(t).onClick.AddListener(title.Click);
        }
        (tabs.DefaultTab, tabs.DefaultTabTitle) = (tabs.TabsList[0], tabs.TabTitleList[0]);
        return tabs;
    }

    /// <summary>A list in its viewport, with Up and Down buttons scrolling it one line.</summary>
    static Transform GrList(GameObject parent, string path, ScrollListController scroll)
    {
        // The list lives at path/Viewport/List, and its Up and Down buttons are siblings of
        // Viewport under path.
        Transform list = Build.Child(parent, path + "/Viewport/List").transform;
        // The lambdas capture this list, so each pair of buttons scrolls only its own list.
        Build.Button(parent, path + "/Up", () => scroll.ScrollListUp(list));
        Build.Button(parent, path + "/Down", () => scroll.ScrollListDown(list));
        return list;
    }

    static T GrView<T>(GameObject parent, string path) where T : GrimoireView
    {
        T view = Build.Add<T>(parent, path);
        // Empty holds a fixed prompt text, and Content holds the fields the caller fills in.
        view.EmptyContent = Build.Add<CanvasGroup>(view.gameObject, "Empty");
        Build.Text(view.EmptyContent.gameObject, "Text", "Choisis un élément dans la liste.");
        view.NormalContent = Build.Add<CanvasGroup>(view.gameObject, "Content");
        return view;
    }
}
