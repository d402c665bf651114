/*
 * Drives the kitchen scene end to end through the engine's simulated frame loop. Each test starts
 * a new game and reaches the Kitchen level, either through the HUD deck button or through
 * LevelManager.EnterKitchen. It then acts on the UI by finding objects by hierarchy path and
 * calling their handlers directly. Every helper follows the same order: act, then advance time
 * with Engine.Run so fades and reparenting finish before anything is asserted. Card names resolve
 * through DatasManager to single GameObjects that move between the content views. Assertions read
 * the player's owned flags, decks and nutrixperience, and the event names gathered by Events.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 11: the kitchen, entered from the HUD's deck button in a new game.</summary>
public class KitchenTests
{
    /// <summary>
    /// Hierarchy prefix shared by the tab panels, the filters and the deck ribbon; the tab name is
    /// appended to it, as in SelectTab.
    /// </summary>
    const string Background = "Canvas/Panel/background/";
    const string KitchenView = Background + "Kitchen/KitchenPanel/Scroll View/Viewport/Content";

    /// <summary>
    /// Each of these is re-read on every access, so after a level load they return the new scene's
    /// objects; Kitchen is null whenever no KitchenManager is loaded.
    /// </summary>
    static GameManager Game => Singleton<GameManager>.Instance;
    static Player Player => Singleton<DatasManager>.Instance.player;
    static KitchenManager Kitchen => Object.FindObjectOfType<KitchenManager>();

    /// <summary>The game events broadcast from now on.</summary>
    static List<string> Events()
    {
        // The lambda stays subscribed to the static handler, so the list only grows and holds
        // events from this call onward, in broadcast order; the exact-sequence asserts depend on
        // calling this after Enter.
        var names = new List<string>();
        GameManager.gameEventHandler += (e, o) => names.Add(e.eventName);
        return names;
    }

    /// <summary>A new game, the grimoire given, then the HUD's deck button: waits in the kitchen for the fade-in to end.</summary>
    static void Enter()
    {
        // The grimoire must be owned first: the first test shows the deck button has no effect
        // without it.
        Play.NewGame();
        Lua.Run("PlayerOwnGrimoire(true)");
        Play.Click("HUD/Deck");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == "Kitchen", 10), "kitchen");
        Engine.Run(3);
    }

    /// <summary>
    /// Goes from the name to the card data and then to its GameObject, so repeated calls for one
    /// name return the object the tests see being reparented.
    /// </summary>
    static GameObject Card(string nom) => Singleton<DatasManager>.Instance.GetCardGameObject(Singleton<DatasManager>.Instance.GetCardDatas(nom));

    /// <summary>
    /// GetComponentsInChildren skips inactive objects by default, so cards hidden by a filter drop
    /// out. Sorting makes the comparison ignore the layout order.
    /// </summary>
    static string[] Shown(string content) =>
        GameObject.Find(content).GetComponentsInChildren<Card>().Select(c => c.datas.nom).OrderBy(n => n).ToArray();

    /// <summary>
    /// Sorts the same way Shown does, so expected and shown arrays compare as sets of names.
    /// </summary>
    static string[] Sorted(params string[] names) => names.OrderBy(n => n).ToArray();

    static void ClickCard(string nom)
    {
        // A PointerEventData built on a null EventSystem is enough here, since CardCtrl is called
        // directly and no raycast takes place.
        Card(nom).GetComponent<CardCtrl>().OnPointerClick(new PointerEventData(null));
        Engine.Run(1);
    }

    static void ClickFilter(string name)
    {
        // Each click moves the ThreeStatesToggle one step. The second test shows the cycle: first
        // click requires the property, second excludes it, third turns the filter off.
        GameObject.Find(Background + "Filters/" + name).GetComponent<ThreeStatesToggle>().OnPointerClick(new PointerEventData(null));
        Engine.Run(0.5f);
    }

    static void SelectTab(string tab)
    {
        // Setting isOn fires the toggle group's change event, which is what switches
        // KitchenManager.CurrentTab; clicking is not needed.
        GameObject.Find(Background + tab + "/Button").GetComponent<Toggle>().isOn = true;
        Engine.Run(0.5f);
    }

    /// <summary>Drags a card and drops it on the target, as the event system would.</summary>
    static void Drag(string nom, GameObject target)
    {
        // The drop target comes only from pointerCurrentRaycast; the position is arbitrary. One
        // event object passes through begin, drag and end in that order, as a real drag would.
        var e = new PointerEventData(null) { position = new Vector2(10f, 10f), pointerCurrentRaycast = new RaycastResult { gameObject = target } };
        DragHandler drag = Card(nom).GetComponent<DragHandler>();
        drag.OnBeginDrag(e);
        drag.OnDrag(e);
        drag.OnEndDrag(e);
        Engine.Run(0.2f);
    }

    [Fact]
    public void TheDeckButtonOpensTheKitchenOnceAndOnlyWithTheGrimoireAndQuittingGoesBackWithTheCardsPutAway()
    {
        Play.NewGame();
        Play.Click("HUD/Deck");
        Engine.Run(3);
        Assert.False(Game.inKitchen);
        Assert.Equal(LevelManager.CENTERLEVELSCENENAME, Application.loadedLevelName);

        List<string> events = Events();
        Lua.Run("PlayerOwnGrimoire(true)");
        Play.Click("HUD/Deck");
        Play.Click("HUD/Deck");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Kitchen", 10));
        Engine.Run(3);
        Assert.True(Game.inKitchen);
        Assert.Single(events, "EnteredKitchen");
        Assert.Equal(KitchenManager.Tab.Kitchen, Kitchen.CurrentTab);

        Play.Click("Canvas/Panel/Quit");
        Engine.Run(1);
        PopupTwoButtons confirm = Object.FindObjectOfType<PopupTwoButtons>();
        Assert.Equal(DialogueManager.GetLocalizedText("KITCHEN_QUIT_CONFIRM"), confirm.text);
        // Button2 is the confirming button of the two-button popup; onClick is invoked directly,
        // so the popup's fade-in does not have to finish first.
        confirm.transform.Find("Background/Button2").GetComponent<Button>().onClick.Invoke();
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.CENTERLEVELSCENENAME, 10));
        Engine.Run(3);
        Assert.False(Game.inKitchen);
        Assert.Contains("LeavedKitchen", events);
        Assert.All(Singleton<DatasManager>.Instance.cards, c =>
        {
            Assert.False(c.activeSelf);
            Assert.Equal(Game.transform, c.transform.parent);
            Assert.Equal(1f, c.GetComponent<CanvasGroup>().alpha);
        });
    }

    [Fact]
    public void TheKitchenTabListsTheCardsAndTheFiltersCycleThroughThreeStates()
    {
        Enter();
        string[] all = Sorted("Beurre", "Carotte", "Chocolat", "Croissant", "Gratin dauphinois", "Oeuf", "Pain", "Pomme",
            "Salade composée", "Yaourt", "Marche", "Natation");
        string[] owned = Sorted("Beurre", "Carotte", "Oeuf", "Pain", "Salade composée", "Yaourt", "Marche");
        Assert.Equal(all, Shown(KitchenView));
        Assert.All(all, n => Assert.Equal(owned.Contains(n) ? 0.5f : 1f, Card(n).GetComponent<CanvasGroup>().alpha));

        List<string> events = Events();
        ClickFilter("owned");
        Assert.Equal(owned, Shown(KitchenView));
        Assert.Equal(Color.green, GameObject.Find(Background + "Filters/owned").GetComponent<Image>().color);
        Assert.Equal(new[] { "FilterChanged" }, events);
        ClickFilter("owned");
        Assert.Equal(all.Except(owned).ToArray(), Shown(KitchenView));
        Assert.False(Card("Beurre").activeSelf);
        Assert.Equal(new[] { "FilterChanged", "FilterChanged", "KitchenAllFiltersDisabled" }, events);
        ClickFilter("owned");
        Assert.Equal(all, Shown(KitchenView));

        ClickFilter("t1"); // epique: needed does not filter a type
        Assert.Equal(all, Shown(KitchenView));
        ClickFilter("t1"); // not needed
        Assert.DoesNotContain("Salade composée", Shown(KitchenView));
        // The third click returns t1 to its neutral state before the nutrient filters are
        // combined.
        ClickFilter("t1");
        ClickFilter("n0"); // fruits and vegetables needed; activity cards have no food group to check
        Assert.Equal(Sorted("Carotte", "Pomme", "Salade composée", "Marche", "Natation"), Shown(KitchenView));
        // Two clicks bring n5 to its excluding state; the shown set stays the same because none of
        // the five remaining cards is filtered out by it.
        ClickFilter("n5"); ClickFilter("n5"); // and no sugar
        Assert.Equal(Sorted("Carotte", "Pomme", "Salade composée", "Marche", "Natation"), Shown(KitchenView));
        // Excluding n4 as well removes Salade composée, leaving two foods and the two activity
        // cards.
        ClickFilter("n4"); ClickFilter("n4"); // and no fat
        Assert.Equal(Sorted("Carotte", "Pomme", "Marche", "Natation"), Shown(KitchenView));
    }

    [Fact]
    public void ACardNotOwnedIsBoughtWithEnoughNutrixperienceAnOwnedOneIsShownAndClosingGivesTheCardsBack()
    {
        Enter();
        GameObject buyer = GameObject.Find("Canvas/Panel/Windows/CardBuyerWindow");
        GameObject shower = GameObject.Find("Canvas/Panel/Windows/CardShowerWindow");
        Button buy = buyer.transform.Find("Background/BuyButton").GetComponent<Button>();

        ClickCard("Pomme");
        Assert.True(buyer.activeSelf);
        Assert.Equal("10", buyer.transform.Find("Background/Cost").GetComponent<Text>().text);
        Assert.False(buy.interactable);
        Assert.Equal(buyer.transform.Find("Card"), Card("Pomme").transform.parent);
        ClickCard("Beurre"); // card input is off while a window is open
        // Beurre staying under its own slot shows the click was ignored: the buyer window never
        // took it.
        Assert.Equal("Beurre", Card("Beurre").transform.parent.name);
        Play.Click("Canvas/Panel/Windows/CardBuyerWindow/Background/Close");
        Engine.Run(1);
        Assert.False(buyer.activeSelf);
        Assert.False(Card("Pomme").GetComponent<Card>().ownByPlayer);
        Assert.Equal("Pomme", Card("Pomme").transform.parent.name);

        // An owned card opens the shower window instead of the buyer.
        ClickCard("Beurre");
        Assert.True(shower.activeSelf);
        Play.Click("Canvas/Panel/Windows/CardShowerWindow/Background/Continue");
        Engine.Run(1);
        Assert.False(shower.activeSelf);

        List<string> events = Events();
        // Events are collected only from here on, so BoughtCard comes from the purchase below.
        Player.UpdateNutrixperience(25);
        ClickCard("Pomme");
        Assert.True(buy.interactable);
        buy.onClick.Invoke();
        Engine.Run(1);
        Assert.Equal(15, Player.curXP);
        Assert.Equal("15", GameObject.Find("Canvas/Panel/Nutrixperience/Value").GetComponent<Text>().text);
        Assert.True(Card("Pomme").GetComponent<Card>().ownByPlayer);
        // A bought card drops to the owned dimming of 0.5 straight away.
        Assert.Equal(0.5f, Card("Pomme").GetComponent<CanvasGroup>().alpha);
        Assert.Contains("BoughtCard", events);
        Assert.True(DialogueLua.GetVariable("ChasseCarteAchetee").AsBool);
        Assert.False(buyer.activeSelf);

        ClickCard("Croissant"); // 15: exactly enough
        buy.onClick.Invoke();
        Engine.Run(1);
        Assert.Equal(0, Player.curXP);
        Assert.True(Card("Croissant").GetComponent<Card>().ownByPlayer);
    }

    [Fact]
    public void OnADeckTabOwnedCardsAreDraggedInOnceAndOut()
    {
        Enter();
        // On the kitchen tab UseDeck is disabled and labelled with deck 1. Selecting Deck2 raises
        // ConsultDeck, swaps the two panels' alphas and enables UseDeck. Deck 2 starts empty, and
        // its other view lists the owned cards at full alpha. _decks is zero-based, so Deck2 is
        // _decks[1].
        Button useDeck = GameObject.Find("Canvas/Panel/UseDeck").GetComponent<Button>();
        Assert.False(useDeck.interactable);
        Assert.Equal("Deck Combat\n1", useDeck.GetComponentInChildren<Text>().text);

        List<string> events = Events();
        SelectTab("Deck2");
        Assert.Equal(KitchenManager.Tab.Deck2, Kitchen.CurrentTab);
        Assert.Equal(new[] { "ConsultDeck" }, events);
        Assert.Equal(1f, GameObject.Find(Background + "Deck2/KitchenDeckPanel").GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0f, GameObject.Find(Background + "Kitchen/KitchenPanel").GetComponent<CanvasGroup>().alpha);
        Assert.True(useDeck.interactable);
        string deck = Background + "Deck2/KitchenDeckPanel/Scroll View2/Viewport/Content";
        string others = Background + "Deck2/KitchenDeckPanel/Scroll View/Viewport/Content";
        string[] owned = Sorted("Beurre", "Carotte", "Oeuf", "Pain", "Salade composée", "Yaourt", "Marche");
        Assert.Empty(Shown(deck));
        Assert.Equal(owned, Shown(others));
        Assert.All(owned, n => Assert.Equal(1f, Card(n).GetComponent<CanvasGroup>().alpha));

        GameObject deckView = GameObject.Find(Background + "Deck2/KitchenDeckPanel/Scroll View2");
        Drag("Beurre", deckView);
        // Dropping Beurre a second time leaves one copy in the deck. Dropping Pain on the other
        // view leaves it there.
        Drag("Beurre", deckView);
        Drag("Pain", GameObject.Find(others)); // not in the deck, dropped beside it: back in place
        Assert.Equal(new[] { "Beurre" }, Player._decks[1].Select(c => c.nom));
        Assert.Equal(new[] { "Beurre" }, Shown(deck));
        Assert.Equal(owned.Except(new[] { "Beurre" }), Shown(others));

        // Beurre plus these four makes five cards, so SixCardInDeck has not fired yet.
        foreach (string n in new[] { "Carotte", "Oeuf", "Pain", "Salade composée" }) Drag(n, deckView);
        Assert.DoesNotContain("SixCardInDeck", events);
        // Yaourt is the sixth card and fires SixCardInDeck once; Marche, the seventh, does not
        // fire it again.
        Drag("Yaourt", deckView);
        Assert.Single(events, "SixCardInDeck");
        Drag("Marche", deckView);
        Assert.Single(events, "SixCardInDeck");
        Assert.Equal(7, Player._decks[1].Count);

        // Dragging onto the other view removes the card from the deck; deck one's 7 cards are
        // untouched by edits to deck two.
        Drag("Oeuf", GameObject.Find(others));
        Assert.DoesNotContain("Oeuf", Player._decks[1].Select(c => c.nom));
        Assert.Contains("Oeuf", Shown(others));
        Assert.Equal(7, Player._decks[0].Count);

        // After switching back to the kitchen tab, a drop onto the deck view has no effect and all
        // 12 cards are still listed.
        SelectTab("Kitchen"); // no drag from the kitchen tab
        Drag("Pain", deckView);
        Assert.Equal(12, Shown(KitchenView).Length);
    }

    [Fact]
    public void InDeckOnlyModeTheKitchenTabIsGoneAndTheCurrentDeckOpens()
    {
        Play.NewGame();
        Player._ownGrimoire = true;
        Player.CurrentDeckId = 2;
        Game.LevelManager.EnterKitchen(true);
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Kitchen", 10));
        Engine.Run(3);
        Assert.Null(GameObject.Find(Background + "Kitchen"));
        Assert.Equal(KitchenManager.Tab.Deck3, Kitchen.CurrentTab);
        Assert.True(GameObject.Find(Background + "Deck3/Button").GetComponent<Toggle>().isOn);
        Assert.Equal("Deck Combat\n3", GameObject.Find("Canvas/Panel/UseDeck/Text").GetComponent<Text>().text);
        CanvasGroup ribbon = GameObject.Find(Background + "DeckRibbon").GetComponent<CanvasGroup>();
        Assert.True(ribbon.alpha == 1f && ribbon.blocksRaycasts);
    }

    [Fact]
    public void QuittingWithoutADeckOf6To15ShowsTheFirstBadDecksPopupAndTab()
    {
        Enter();
        SelectTab("Deck3");
        List<CardDatas> cards = Player._decks[0];
        Player._decks[0] = cards.Take(5).ToList();
        Quit();
        Assert.Equal(DialogueManager.GetLocalizedText("KITCHEN_DECK_MIN6"), Object.FindObjectOfType<PopupOneButton>().text);
        Assert.Equal(KitchenManager.Tab.Deck1, Kitchen.CurrentTab);
        Assert.Null(Object.FindObjectOfType<PopupTwoButtons>());

        // The one-button popup has to be dismissed so the next FindObjectOfType does not pick up
        // the old one.
        Object.FindObjectOfType<PopupOneButton>().transform.Find("Background/Button1").GetComponent<Button>().onClick.Invoke();
        Engine.Run(1);
        Player._decks[0] = cards.Concat(cards).Concat(cards).ToList(); // 21
        Quit();
        Assert.Equal(DialogueManager.GetLocalizedText("KITCHEN_DECK_MAX15"), Object.FindObjectOfType<PopupOneButton>().text);

        Object.FindObjectOfType<PopupOneButton>().transform.Find("Background/Button1").GetComponent<Button>().onClick.Invoke();
        Engine.Run(1);
        Player._decks[4] = cards.Concat(cards).Take(15).ToList();
        Quit();
        Assert.Null(Object.FindObjectOfType<PopupOneButton>());
        Assert.NotNull(Object.FindObjectOfType<PopupTwoButtons>());
        Assert.Equal("Kitchen", Application.loadedLevelName);
    }

    /// <summary>
    /// Only asks to quit: a valid state shows the confirmation popup, which is left unanswered.
    /// </summary>
    static void Quit()
    {
        Play.Click("Canvas/Panel/Quit");
        Engine.Run(1);
    }
}
