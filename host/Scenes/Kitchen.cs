using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterKitchen()
    {
        Engine.Scenes["Kitchen"] = Kitchen;
    }

    /// <summary>
    /// The kitchen: the kitchen tab and five deck tabs (toggles of one group calling the manager when
    /// switched on), the filters, the ribbons, the card shower and buyer windows (active, their
    /// background hidden, as KitchenManager finds them at start), the deck and nutrixperience labels
    /// and the quit button.
    /// </summary>
    static void Kitchen()
    {
        KitchenManager kitchen = Build.Add<KitchenManager>(Build.Path("KitchenManager", false));
        GameObject canvas = Build.Path("Canvas");
        Build.Add<Canvas>(canvas);
        GameObject panel = Build.Child(canvas, "Panel");
        GameObject background = Build.Child(panel, "background");
        ToggleGroup tabs = Build.Add<ToggleGroup>(background);

        Build.Add<CanvasGroup>(background, "KitchenRibbon");
        Build.Add<CanvasGroup>(background, "DeckRibbon");

        GameObject kitchenTab = Build.Child(background, "Kitchen");
        Tab(kitchenTab, "KitchenPanel", tabs, kitchen.OnClickTabKitchen);
        Build.Text(kitchenTab, "Button/Text");
        Build.Add<KitchenTabUI>(kitchenTab);
        UnityEngine.Events.UnityAction[] decks = { kitchen.OnClickTabDeck1, kitchen.OnClickTabDeck2, kitchen.OnClickTabDeck3, kitchen.OnClickTabDeck4, kitchen.OnClickTabDeck5 };
        for (int i = 0; i < decks.Length; i++)
        {
            GameObject deck = Build.Child(background, "Deck" + (i + 1));
            GameObject deckPanel = Tab(deck, "KitchenDeckPanel", tabs, decks[i]);
            CardView(deckPanel, "Scroll View2");
            Build.Text(deck, "Button/Text", "Deck " + (i + 1));
        }

        foreach (string filter in new[] { "owned", "t0", "t1", "t2", "t3", "n0", "n1", "n2", "n3", "n4", "n5" })
            Build.Add<ThreeStatesToggle>(background, "Filters/" + filter).onValueChanged.AddListener(kitchen.OnToggleChanged);

        GameObject windows = Build.Child(panel, "Windows");
        CardShowerUI shower = Build.Add<CardShowerUI>(windows, "CardShowerWindow");
        Window(shower);
        Build.Button(shower.gameObject, "Background/Continue", shower.OnClickClose);
        CardBuyerUI buyer = Build.Add<CardBuyerUI>(windows, "CardBuyerWindow");
        Window(buyer);
        Build.Text(buyer.gameObject, "Background/Cost");
        Build.Button(buyer.gameObject, "Background/BuyButton", buyer.OnClickBuy);
        Build.Button(buyer.gameObject, "Background/Close", buyer.OnClickClose);

        Button useDeck = Build.Add<Button>(panel, "UseDeck");
        Build.Text(useDeck.gameObject, "Text");
        Build.Add<UseDeckUI>(useDeck.gameObject).kitchen = kitchen;
        Build.Text(panel, "Nutrixperience/Title");
        Build.Text(panel, "Nutrixperience/Value");
        Build.Add<KitchenNutrixperienceUI>(panel, "Nutrixperience");
        Build.Text(Build.Button(panel, "Quit", kitchen.OnQuitClicked).gameObject, "Text", "Quitter");
    }

    /// <summary>A tab: its toggle in the group and its panel (faded by the manager) with the view of the cards it lists.</summary>
    static GameObject Tab(GameObject tab, string panelName, ToggleGroup group, UnityEngine.Events.UnityAction onSelected)
    {
        Toggle toggle = Build.Add<Toggle>(tab, "Button");
        toggle.group = group;
        toggle.onValueChanged.AddListener(on => { if (on) onSelected(); });
        GameObject panel = Build.Child(tab, panelName);
        Build.Add<CanvasGroup>(panel);
        CardView(panel, "Scroll View");
        return panel;
    }

    static void CardView(GameObject parent, string name)
    {
        GameObject view = Build.Child(parent, name);
        Build.Add<ScrollRect>(view).verticalScrollbar = Build.Add<Scrollbar>(view, "Scrollbar Vertical");
        Build.Add<Image>(view);
        Build.Child(view, "Viewport/Content");
    }

    /// <summary>A card window: its background (hidden until a card is shown) and the slot the card flies to.</summary>
    static void Window(CardShowerUI window)
    {
        Build.Add<CanvasGroup>(window.gameObject, "Background").alpha = 0f;
        Build.Child(window.gameObject, "Card").GetComponent<RectTransform>().sizeDelta = new Vector2(300f, 420f);
    }
}
