/*
 * Drives the kitchen screen, where the player browses every game card, buys or inspects cards and
 * edits five decks. Tab buttons, filter toggles and deck edits only set _currentTab and
 * _needRefresh. The next Update consumes that flag once and starts RefreshCurrentTabCoroutine,
 * which fades out the tab last shown and rebuilds the view for the current one. Each visible card
 * sits inside a holder object recorded in _cardsHolder, and each refresh creates, moves or
 * destroys those holders according to CanFilterShow, then rescales the cards at the end of the
 * frame. _previousTab records the tab last rebuilt and decides which panels and ribbons fade, and
 * quitting needs at least one deck holding 6 to 15 cards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Start looks up the scene hierarchy under Canvas/Panel by path, so a missing path there makes
/// Start throw a NullReferenceException when a component is read from the null result.
/// </summary>
public class KitchenManager : MonoBehaviour
{
    /// <summary>
    /// Deck1 to Deck5 have the values 0 to 4 and are used directly as indices into player._decks;
    /// lenght equals the number of real tabs and also marks "no tab rebuilt yet" in _previousTab.
    /// </summary>
    public enum Tab
    {
        Deck1,
        Deck2,
        Deck3,
        Deck4,
        Deck5,
        Kitchen,
        lenght
    }

    /// <summary>
    /// Tab whose content should be shown; the click handlers change it and the next refresh reads
    /// it.
    /// </summary>
    private Tab _currentTab = Tab.Kitchen;

    private GameObject _kitchenViewContent;

    /// <summary>
    /// Tab last rebuilt, set at the end of each refresh coroutine; starting at lenght makes the
    /// first refresh count as a tab change, so the opening panel fades in.
    /// </summary>
    private Tab _previousTab = Tab.lenght;
    private GameObject _cardShowerWindow;
    private GameObject _cardBuyerWindow;

    private GameObject _kitchenRibbon;
    private GameObject _deckRibbon;

    /// <summary>
    /// Panel per tab; the Kitchen entry is only registered when the screen is not in deck-only
    /// mode.
    /// </summary>
    private Dictionary<Tab, GameObject> _tabs2GO = new Dictionary<Tab, GameObject>();
    /// <summary>
    /// Tab button per tab, with the same Kitchen rule; Update recolors these buttons every frame.
    /// </summary>
    private Dictionary<Tab, Toggle> _toggles = new Dictionary<Tab, Toggle>();

    /// <summary>
    /// Maps a card GameObject to the wrapper it sits in inside a scroll view; refreshes move the
    /// wrapper between views while the card stays its child.
    /// </summary>
    private Dictionary<GameObject, GameObject> _cardsHolder = new Dictionary<GameObject, GameObject>();

    private PopupTwoButtons _confirmQuit;
    private PopupOneButton _deckTooLow;
    private PopupOneButton _deckTooHigh;

    /// <summary>
    /// Filter toggles keyed by "Owned" and by the string names of the card types and food groups,
    /// the same keys CanFilterShow builds.
    /// </summary>
    private Dictionary<string, ThreeStatesToggle> _filters = new Dictionary<string, ThreeStatesToggle>();

    public Tab CurrentTab => _currentTab;

    /// <summary>
    /// Deck list for the current tab, or null on the kitchen tab or the lenght sentinel. Example:
    /// Deck3 has the value 2, so this returns player._decks[2].
    /// </summary>
    public List<CardDatas> CurrentDeck
    {
        get
        {
            if (_currentTab >= Tab.lenght)
                return null;

            if (_currentTab == Tab.Kitchen)
                return null;

            return Singleton<DatasManager>.Instance.player._decks[(int)_currentTab];
        }
    }

    /// <summary>
    /// Set by any handler that changes what should be shown; Update clears it after starting one
    /// refresh, so several changes within one frame cause a single rebuild.
    /// </summary>
    private bool _needRefresh = false;

    // Start is called before the first frame update
    void Start()
    {
        // Start caches the ribbons, panels, toggles, filters and windows by hierarchy path and
        // hides every panel, then leaves the first rebuild to Update through _needRefresh.
        _deckRibbon = GameObject.Find("DeckRibbon");
        _kitchenRibbon = GameObject.Find("KitchenRibbon");

        // In deck-only mode the kitchen tab is switched off and the screen opens on the player's
        // current deck, cast from CurrentDeckId to a deck tab.
        if (!Singleton<GameManager>.Instance.DeckOnly)
        {
            _currentTab = Tab.Kitchen;
            _tabs2GO[Tab.Kitchen] = GameObject.Find("Canvas/Panel/background/Kitchen/KitchenPanel");
            _toggles[Tab.Kitchen] = GameObject.Find("Canvas/Panel/background/Kitchen/Button").GetComponent<Toggle>();
            _kitchenViewContent = _tabs2GO[Tab.Kitchen].transform.Find("Scroll View/Viewport/Content").gameObject;
            // The kitchen panel fades without touching the kitchen ribbon, which stays visible for
            // the first kitchen view.
            FadeOut(Tab.Kitchen, 0.25f, false);
        }
        else
        {
            _currentTab = (Tab)Singleton<DatasManager>.Instance.player.CurrentDeckId;
            GameObject.Find("Canvas/Panel/background/Kitchen").SetActive(false);

        }


        // Filters
        _filters["Owned"] = GameObject.Find("Canvas/Panel/background/Filters/owned").GetComponent<ThreeStatesToggle>();

        // Keys are the ToString names of the enum values, matching what CanFilterShow builds from
        // a card's type and from each food-group index.
        _filters[CardDatas.TypesCarte.classique.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/t0").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.TypesCarte.epique.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/t1").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.TypesCarte.dynamique.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/t2").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.TypesCarte.mythique.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/t3").GetComponent<ThreeStatesToggle>();

        _filters[CardDatas.GroupesNourriture.fruitEtLegumes.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n0").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.GroupesNourriture.feculents.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n1").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.GroupesNourriture.produitsLaitiers.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n2").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.GroupesNourriture.viandePoissonOeuf.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n3").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.GroupesNourriture.matieresGrasses.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n4").GetComponent<ThreeStatesToggle>();
        _filters[CardDatas.GroupesNourriture.produitsSucres.ToString()] = GameObject.Find("Canvas/Panel/background/Filters/n5").GetComponent<ThreeStatesToggle>();

        _tabs2GO[Tab.Deck1] =  GameObject.Find("Canvas/Panel/background/Deck1/KitchenDeckPanel");
        // Every deck panel starts hidden. The ribbon flag is true for each deck other than the
        // current one, and at least four decks are never current, so the deck ribbon always fades
        // out here.
        FadeOut(Tab.Deck1, 0.25f, _currentTab != Tab.Deck1);

        _tabs2GO[Tab.Deck2] =  GameObject.Find("Canvas/Panel/background/Deck2/KitchenDeckPanel");
        FadeOut(Tab.Deck2, 0.25f,_currentTab != Tab.Deck2);

        _tabs2GO[Tab.Deck3] =  GameObject.Find("Canvas/Panel/background/Deck3/KitchenDeckPanel");
        FadeOut(Tab.Deck3, 0.25f, _currentTab != Tab.Deck3);

        _tabs2GO[Tab.Deck4] =  GameObject.Find("Canvas/Panel/background/Deck4/KitchenDeckPanel");
        FadeOut(Tab.Deck4, 0.25f, _currentTab != Tab.Deck4);

        _tabs2GO[Tab.Deck5] =  GameObject.Find("Canvas/Panel/background/Deck5/KitchenDeckPanel");
        FadeOut(Tab.Deck5, 0.25f, _currentTab != Tab.Deck5);


        _toggles[Tab.Deck1] =  GameObject.Find("Canvas/Panel/background/Deck1/Button").GetComponent<Toggle>();
        _toggles[Tab.Deck2] =  GameObject.Find("Canvas/Panel/background/Deck2/Button").GetComponent<Toggle>();
        _toggles[Tab.Deck3] =  GameObject.Find("Canvas/Panel/background/Deck3/Button").GetComponent<Toggle>();
        _toggles[Tab.Deck4] =  GameObject.Find("Canvas/Panel/background/Deck4/Button").GetComponent<Toggle>();
        _toggles[Tab.Deck5] =  GameObject.Find("Canvas/Panel/background/Deck5/Button").GetComponent<Toggle>();

        _cardShowerWindow = GameObject.Find("Canvas/Panel/Windows/CardShowerWindow").gameObject;
        _cardBuyerWindow = GameObject.Find("Canvas/Panel/Windows/CardBuyerWindow").gameObject;

        // Reset to the sentinel so the first refresh treats the current tab as newly entered and
        // fades its panel in.
        _previousTab = Tab.lenght;
        _needRefresh = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Refresh requests are handled here, at most one per frame; turning the current toggle on
        // keeps the tab buttons in step with _currentTab when the tab was set from code, as in
        // Start.
        if (_needRefresh)
        {
            _toggles[CurrentTab].isOn = true;
            StartCoroutine(RefreshCurrentTabCoroutine());
            _needRefresh = false;
        }

        // Every frame the active tab button is tinted green and the others white, for both the
        // normal and the highlighted state.
        foreach (var kv in _toggles)
        {
            ColorBlock cb;
            if (kv.Value.isOn)
            {
                cb = kv.Value.colors;
                cb.normalColor = Color.green;
                cb.highlightedColor = Color.green;
                kv.Value.colors = cb;
            }
            else
            {
                cb = kv.Value.colors;
                cb.normalColor = Color.white;
                cb.highlightedColor = Color.white;
                kv.Value.colors = cb;
            }
        }
    }

    #region Fade GameObjects
    /// <summary>
    /// Fire-and-forget wrapper: the fades are tweens started at once, and the coroutine's final
    /// wait holds back nothing else.
    /// </summary>
    private void FadeOut(Tab tab, float fadeTime = 1f, bool refreshRibbon = true)
    {
        StartCoroutine(FadeOutCoroutine(tab, fadeTime, refreshRibbon));
    }

    private IEnumerator FadeOutCoroutine(Tab tab, float fadeTime, bool refreshRibbon)
    {
        // The ribbon that fades matches the kind of tab: the kitchen ribbon for Kitchen, and the
        // deck ribbon for any other value, including lenght.
        if (refreshRibbon)
        {
            if (tab == Tab.Kitchen)
            {
                _kitchenRibbon.GetComponent<CanvasGroup>().DOFadeExtended(0f, fadeTime);
                _kitchenRibbon.GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
            else
            {
                _deckRibbon.GetComponent<CanvasGroup>().DOFadeExtended(0f, fadeTime);
                _deckRibbon.GetComponent<CanvasGroup>().blocksRaycasts = false;

            }
        }
        

        // lenght has no panel; it reaches this point on the first refresh, passed in as
        // _previousTab.
        if (tab != Tab.lenght)
        {
            _tabs2GO[tab].GetComponent<CanvasGroup>().DOFadeExtended(0f, fadeTime);
            _tabs2GO[tab].GetComponent<CanvasGroup>().blocksRaycasts = false;
        }

        yield return new WaitForSeconds(fadeTime);
    }

    private void FadeIn(Tab tab, float fadeTime = 1f, bool refreshRibbon = true)
    {        
        StartCoroutine(FadeInCoroutine(tab, fadeTime, refreshRibbon));
    }

    /// <summary>
    /// Mirror of FadeOutCoroutine that fades to full opacity and turns raycasts back on. It has no
    /// lenght guard, so tab must have a panel registered in _tabs2GO.
    /// </summary>
    private IEnumerator FadeInCoroutine(Tab tab, float fadeTime, bool refreshRibbon)
    {
        if (refreshRibbon)
        {
            if (tab == Tab.Kitchen)
            {
                _kitchenRibbon.GetComponent<CanvasGroup>().DOFadeExtended(1f, fadeTime);
                _kitchenRibbon.GetComponent<CanvasGroup>().blocksRaycasts = true;
            }
            else
            {
                _deckRibbon.GetComponent<CanvasGroup>().DOFadeExtended(1f, fadeTime);
                _deckRibbon.GetComponent<CanvasGroup>().blocksRaycasts = true;
            }
        }

        _tabs2GO[tab].GetComponent<CanvasGroup>().DOFadeExtended(1f, fadeTime);
        _tabs2GO[tab].GetComponent<CanvasGroup>().blocksRaycasts = true;


        yield return new WaitForSeconds(fadeTime);
    }
    #endregion

    #region Refresh
    private void RefreshCurrentTab()
    {
        StartCoroutine(RefreshCurrentTabCoroutine());
    }

    /// <summary>
    /// Starts the fade-out of the previous tab and the rebuild of the current one side by side. The
    /// rebuild coroutines update _previousTab only after their end-of-frame wait, so this
    /// comparison still sees the tab that was shown before.
    /// </summary>
    private IEnumerator RefreshCurrentTabCoroutine()
    {
        if (_previousTab != CurrentTab)
        {
            // The ribbon switches only when moving into or out of the kitchen. Example: Deck2 to
            // Deck4 fades only the Deck2 panel; Deck2 to Kitchen also fades the deck ribbon; the
            // first refresh into Kitchen passes lenght, which fades the deck ribbon once more.
            StartCoroutine(FadeOutCoroutine(_previousTab, 0.25f,  (_previousTab == Tab.Kitchen && CurrentTab != Tab.Kitchen) || (_previousTab != Tab.Kitchen && CurrentTab == Tab.Kitchen)));
            
        }

        // All five deck tabs share one rebuild routine, which takes the tab as its argument.
        switch (_currentTab)
        {
            case Tab.Kitchen:
                RefreshKitchenTab();
                break;
            case Tab.Deck1:
            case Tab.Deck2:
            case Tab.Deck3:
            case Tab.Deck4:
            case Tab.Deck5:
                RefreshDeckTab(_currentTab);
                break;
        }

        yield break;
    }

    private void RefreshKitchenTab()
    {
        StartCoroutine(RefreshKitchenTabCoroutine());
    }

    private IEnumerator RefreshKitchenTabCoroutine()
    {
        // Walks every game card except context cards, dims owned cards to half opacity, and places
        // the cards that are available in the kitchen and pass the filters into the kitchen scroll
        // view.
        foreach (CardDatas cd in Singleton<DatasManager>.Instance.gameCards)
        {
            if (cd is ContextCardDatas)
                continue;

            var go = Singleton<DatasManager>.Instance.GetCardGameObject(cd);

            if (go.GetComponent<Card>().ownByPlayer)
            {
                // The dimming runs before the availability check, so cards that are not shown in
                // the kitchen also get their opacity set.
                go.GetComponent<CanvasGroup>().alpha = 0.5f;
                
            }
            else
            {
                go.GetComponent<CanvasGroup>().alpha = 1f;
            }

            
            if (!go.GetComponent<Card>().availableInKitchen)
                continue;

           // A card rejected by the filters loses its holder: GameManager.HideCard is given the
           // card, then the holder is destroyed and its entry removed.
           if (!CanFilterShow(cd))
           {
               if (_cardsHolder.ContainsKey(go))
               {
                   Singleton<GameManager>.Instance.HideCard(go);
                   Destroy(_cardsHolder[go]);
                   _cardsHolder.Remove(go);
               }
               continue;
           }

           // The first time a card is shown, it gets a new holder with a RectTransform and a
           // PlayerHand slot type, parented to the kitchen content at unit scale and recorded in
           // _cardsHolder.
           if (!_cardsHolder.ContainsKey(go))
           {

               GameObject r = new GameObject();
               r.name = cd.name;
               RectTransform rt = r.AddComponent<RectTransform>();
               CardSlotType  cst = r.AddComponent<CardSlotType>();
               cst.slotType = CardSlotType.SlotTypes.PlayerHand;
               r.transform.SetParent(_kitchenViewContent.transform);
               rt.localScale = new Vector3(1f, 1f, 1f);
               _cardsHolder[go] = r;

               // Passing false keeps the card's local layout instead of its world position.
               go.transform.SetParent(r.transform, false);
               go.SetActive(true);
               go.transform.SetAsLastSibling();
               // Make room for the highlight canvas
               go.transform.SetSiblingIndex(go.transform.GetSiblingIndex() - 1);
               
               // The flip and the message receiver are set only when the holder is created; later
               // refreshes just move the holder.
               go.GetComponent<CardCtrl>().Flip(false);
               go.GetComponent<CardCtrl>().messageReceiver = gameObject;
               if (go.GetComponent<Card>().ownByPlayer)
               {
                   go.GetComponent<CanvasGroup>().alpha = 0.5f;
               }
               else
               {
                   go.GetComponent<CanvasGroup>().alpha = 1f;
               }

           }
           else
           {
               // An existing holder is moved back here, which also takes it out of any deck panel
               // it was placed in before.
               _cardsHolder[go].transform.SetParent(_kitchenViewContent.transform);
           }
        }

        // Waits until the end of the frame, after layout and rendering, before scaling the cards.
        yield return new WaitForEndOfFrame();

        // Rescales every holder in _cardsHolder, including those under deck panels, and relies on
        // each holder's first child being its card.
        foreach (var kv in _cardsHolder)
        {
            kv.Value.transform.GetChild(0).GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
        }

        // On a tab change the kitchen panel fades in, and the kitchen ribbon fades in too unless
        // the previous tab was already the kitchen.
        if (_previousTab != CurrentTab)
        {
            StartCoroutine(FadeInCoroutine(Tab.Kitchen, 0.25f, _previousTab != Tab.Kitchen));
        }

        // Marks this tab as rebuilt, so RefreshCurrentTabCoroutine fades this panel out once
        // another tab is chosen.
        _previousTab = CurrentTab;

    }

    private void RefreshDeckTab(Tab tab)
    {
        StartCoroutine(RefreshDeckTabCoroutine(tab));
    }

    /// <summary>
    /// Fills the two lists of a deck panel: owned cards in the deck go to Scroll View2, and owned
    /// cards outside the deck go to Scroll View, each subject to the filters.
    /// </summary>
    private IEnumerator RefreshDeckTabCoroutine(Tab tab)
    {
        foreach (CardDatas cd in Singleton<DatasManager>.Instance.player._decks[(int)tab])
        {
            if (cd is ContextCardDatas)
                continue;

            var go = Singleton<DatasManager>.Instance.GetCardGameObject(cd);

            // Unowned cards found in a deck list are skipped and their holders are left as they
            // are.
            if (!go.GetComponent<Card>().ownByPlayer)
                continue;

            if (!CanFilterShow(cd))
            {
                if (_cardsHolder.ContainsKey(go))
                {
                    Singleton<GameManager>.Instance.HideCard(go);
                    Destroy(_cardsHolder[go]);
                    _cardsHolder.Remove(go);
                }
                continue;
            }

            // Deck views show cards at full opacity, undoing the kitchen dimming.
            go.GetComponent<CanvasGroup>().alpha = 1f;

           if (!_cardsHolder.ContainsKey(go))
           {

               GameObject r = new GameObject();
               r.name = cd.name;
               RectTransform rt = r.AddComponent<RectTransform>();
               CardSlotType  cst = r.AddComponent<CardSlotType>();
               cst.slotType = CardSlotType.SlotTypes.PlayerHand;
               // Holders for deck members sit in Scroll View2 of this tab's panel.
               r.transform.SetParent(_tabs2GO[tab].transform.Find("Scroll View2/Viewport/Content").transform);
               rt.localScale = new Vector3(1f, 1f, 1f);
               _cardsHolder[go] = r;

               go.transform.SetParent(r.transform, false);
               go.SetActive(true);
               go.transform.SetAsLastSibling();
               // Make room for the highlight canvas
               go.transform.SetSiblingIndex(go.transform.GetSiblingIndex() - 1);
               
               go.GetComponent<CardCtrl>().Flip(false);
               go.GetComponent<CardCtrl>().messageReceiver = gameObject;
           }
           else
           {
               // Reused holders move here, whether they come from the kitchen view, another deck
               // or the other list of this panel.
               _cardsHolder[go].transform.SetParent(_tabs2GO[tab].transform.Find("Scroll View2/Viewport/Content").transform);
           }
        }

        // Show back the cards removed from the deck
        foreach (CardDatas cd in Singleton<DatasManager>.Instance.gameCards)
        {
            if (cd is ContextCardDatas)
                continue;

            var go = Singleton<DatasManager>.Instance.GetCardGameObject(cd);
            // Opacity is reset for every non-context card before the membership test, so cards
            // that are in the deck are set again here.
            go.GetComponent<CanvasGroup>().alpha = 1f;
            
            // Membership is decided by nom, so a card whose name matches a deck entry counts as in
            // the deck; the first loop has already handled it.
            if (Singleton<DatasManager>.Instance.player._decks[(int)tab].Find(c=> c.nom == cd.nom) != null)
                continue;

            if (!go.GetComponent<Card>().ownByPlayer)
                continue;

            // Same filter rule as the first loop: rejected cards lose their holder, and accepted
            // ones get a holder in Scroll View, the list of owned cards outside the deck.
            if (!CanFilterShow(cd))
            {
                if (_cardsHolder.ContainsKey(go))
                {
                    Singleton<GameManager>.Instance.HideCard(go);
                    Destroy(_cardsHolder[go]);
                    _cardsHolder.Remove(go);
                }
            }
            else if (!_cardsHolder.ContainsKey(go))
            {

                GameObject r = new GameObject();
                r.name = cd.name;
                RectTransform rt = r.AddComponent<RectTransform>();
                CardSlotType  cst = r.AddComponent<CardSlotType>();
                cst.slotType = CardSlotType.SlotTypes.PlayerHand;
                r.transform.SetParent(_tabs2GO[tab].transform.Find("Scroll View/Viewport/Content").transform);
                rt.localScale = new Vector3(1f, 1f, 1f);
                _cardsHolder[go] = r;

                go.transform.SetParent(r.transform, false);
                go.SetActive(true);
                go.transform.SetAsLastSibling();
                // Make room for the highlight canvas
                go.transform.SetSiblingIndex(go.transform.GetSiblingIndex() -1);
                
                go.GetComponent<CardCtrl>().Flip(false);
                go.GetComponent<CardCtrl>().messageReceiver = gameObject;

            }
            else
            {
                _cardsHolder[go].transform.SetParent(_tabs2GO[tab].transform.Find("Scroll View/Viewport/Content").transform);
            }
        }

        // Same end-of-frame wait and rescale as the kitchen rebuild.
        yield return new WaitForEndOfFrame();

        foreach (var kv in _cardsHolder)
        {
            kv.Value.transform.GetChild(0).GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
        }

        if (_previousTab != CurrentTab)
        {
            // Fades the deck ribbon in when arriving from the kitchen or on the first refresh,
            // after Start faded it out. Between decks the ribbon never faded out.
            StartCoroutine(FadeInCoroutine(tab, 0.25f, _previousTab == Tab.Kitchen || _previousTab == Tab.lenght));
        }

        _previousTab = CurrentTab;

    }

    /// <summary>
    /// Sends GlobalInteraction with the flag to every object tagged Card; OnCardClicked and
    /// OnEndCardClicked use it to freeze and restore card input around a card window.
    /// </summary>
    private void EnableInteraction(bool enable)
    {
        var gos = GameObject.FindGameObjectsWithTag("Card");

        foreach (var go in gos)
        {
            go.SendMessage("GlobalInteraction", enable);
        }
    }
    #endregion

    #region Messages

    // Tabs
    public void OnClickTabKitchen()
    {
        // Tab handlers only record the choice; the rebuild waits for the next Update.
        _currentTab = Tab.Kitchen;
        _needRefresh = true;
    }

    public void OnClickTabDeck1()
    {

        _currentTab = Tab.Deck1;
        _needRefresh = true;
        
        // Each deck tab announces ConsultDeck, passing that deck's panel with the event.
        GameManager.BroadcastGameEvent(new GameEvent("ConsultDeck"), _tabs2GO[_currentTab]);
    }

    public void OnClickTabDeck2()
    {
        _currentTab = Tab.Deck2;
        _needRefresh = true;
        GameManager.BroadcastGameEvent(new GameEvent("ConsultDeck"), _tabs2GO[_currentTab]);

    }

    public void OnClickTabDeck3()
    {
        _currentTab = Tab.Deck3;
        _needRefresh = true;
        GameManager.BroadcastGameEvent(new GameEvent("ConsultDeck"), _tabs2GO[_currentTab]);
    }

    public void OnClickTabDeck4()
    {
        _currentTab = Tab.Deck4;
        _needRefresh = true;
        GameManager.BroadcastGameEvent(new GameEvent("ConsultDeck"), _tabs2GO[_currentTab]);
    }

    public void OnClickTabDeck5()
    {
        _currentTab = Tab.Deck5;
        _needRefresh = true;
        GameManager.BroadcastGameEvent(new GameEvent("ConsultDeck"), _tabs2GO[_currentTab]);
    }

    /// <summary>
    /// Card interaction is switched off for as long as the window is open, and OnEndCardClicked
    /// switches it back on. Unowned cards open the buyer window and owned cards the shower window;
    /// each window gets the card and this object as message receiver before Init.
    /// </summary>
    public void OnCardClicked(GameObject card)
    {
        EnableInteraction(false) ;
        if (!card.GetComponent<Card>().ownByPlayer)
        {
            _cardBuyerWindow.SetActive(true);
            GameManager.BroadcastGameEvent(new GameEvent("ClickToBuyCard"), gameObject);
            CardBuyerUI cbui = _cardBuyerWindow.GetComponent<CardBuyerUI>();
            cbui.card = card;
            cbui.messageReceiver = gameObject;
            cbui.Init();
        }
        else
        {
            _cardShowerWindow.SetActive(true);
            GameManager.BroadcastGameEvent(new GameEvent("ClickOwnedCard"), gameObject);
            CardShowerUI csui = _cardShowerWindow.GetComponent<CardShowerUI>();
            csui.card = card;
            csui.messageReceiver = gameObject;
            csui.Init();
        }
    }

    public void OnEndCardClicked()
    {
        EnableInteraction(true);
    }

    /// <summary>
    /// Any filter change schedules a rebuild and announces FilterChanged. KitchenAllFiltersDisabled
    /// is also sent when no filter is in the needed state. Example: while Owned is needed, only
    /// FilterChanged is sent; once every filter is notNeeded or in its remaining state, both events
    /// go out.
    /// </summary>
    public void OnToggleChanged(bool newState)
    {
        _needRefresh = true;
        GameManager.BroadcastGameEvent(new GameEvent("FilterChanged"), null);
        bool allFiledsAreNotNeeded = true;
        foreach (var kv in _filters)
        {
            if (kv.Value.currentState == ThreeStatesToggle.States.needed)
            {
                allFiledsAreNotNeeded = false;
                break;
            }
        }

        if (allFiledsAreNotNeeded)
        {
            GameManager.BroadcastGameEvent(new GameEvent("KitchenAllFiltersDisabled"), null);
        }
    }

    /// <summary>
    /// Quitting is blocked only when none of the five decks holds 6 to 15 cards; otherwise the
    /// confirm popup opens, even if some decks are out of range. Example: counts 3, 20, 8, 0, 0
    /// give deckOk 1, so the confirmation appears.
    /// </summary>
    public void OnQuitClicked()
    {
        bool quit = true;

        int deckAlMax = 0;
        int deckOk = 0;

        // We can quit only if at least one deck has 6 to 15 cards
        for (int i = 0; i < 5; i++)
        {
            // count number of problem deck
            if (Singleton<DatasManager>.Instance.player._decks[(int)i].Count < 6 || Singleton<DatasManager>.Instance.player._decks[(int)i].Count > 15)
            {

                deckAlMax++;
            }

            if (Singleton<DatasManager>.Instance.player._decks[(int)i].Count >= 6 && Singleton<DatasManager>.Instance.player._decks[(int)i].Count <= 15)
            {
                deckOk++;
            }
        }

        // No valid deck: show the first problem found
        if (deckAlMax > 0 && deckOk == 0)
        {
            // At this point every deck is out of range, so the first deck, index 0, always raises
            // a warning and the loop stops there; (Tab)i turns index 0 into Deck1 to select its
            // button.
            for (int i = 0; i < 5; i++)
            {
                if (Singleton<DatasManager>.Instance.player._decks[(int)i].Count < 6)
                {
                    quit = false;

                    _deckTooLow = Singleton<GameManager>.Instance.PopupManager.DisplayPopupOneButton(GameObject.Find("Canvas/Panel/Windows"),
                    Resources.Load("Sprites/Icon-attention", typeof(Sprite)) as Sprite,
                    PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_ATTENTION"),
                    PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_DECK_MIN6"),
                    PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("ALL_YES"),
                    gameObject);

                    _toggles[(Tab)i].isOn = true;
                    break;
                }

                if (Singleton<DatasManager>.Instance.player._decks[(int)i].Count > 15)
                {
                    quit = false;
                
                    _deckTooHigh = Singleton<GameManager>.Instance.PopupManager.DisplayPopupOneButton(GameObject.Find("Canvas/Panel/Windows"),
                        Resources.Load("Sprites/Icon-attention", typeof(Sprite)) as Sprite,
                        PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_ATTENTION"),
                        PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_DECK_MAX15"),
                        PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("ALL_YES"),
                        gameObject);

                    _toggles[(Tab)i].isOn = true;
                    break;
                }
            }
        }

        if (quit)
        {
            _confirmQuit = Singleton<GameManager>.Instance.PopupManager.DisplayPopupTwoButtons(GameObject.Find("Canvas/Panel/Windows"),
            Resources.Load("Sprites/Icon-question", typeof(Sprite)) as Sprite,
            PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_AREYOUSURE"),
            PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("KITCHEN_QUIT_CONFIRM"),
            PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("ALL_NO"),
            PixelCrushers.DialogueSystem.DialogueManager.GetLocalizedText("ALL_YES"),
            gameObject);
        }

    }

    /// <summary>
    /// The confirm popup was built with ALL_YES as the second button label. This handler restores
    /// full opacity on every object tagged Card, undoing the kitchen dimming, then leaves through
    /// LevelManager.ExitKitchen.
    /// </summary>
    public void OnClickPopupTwoButtonsButton2(PopupTwoButtons popup)
    {
        if (popup == _confirmQuit)
        {

            var gos = GameObject.FindGameObjectsWithTag("Card");

            foreach (var go in gos)
            {
                go.GetComponent<CanvasGroup>().alpha = 1f;
            }
            
            Singleton<GameManager>.Instance.LevelManager.ExitKitchen();
        }
    }

    public void OnClickPopupTwoButtonsButton1(PopupTwoButtons popup)
    {

    }

    public void OnClickPopupOneButton(PopupOneButton popup)
    {
        if (popup == _deckTooLow)
        {

        }
        else if (popup == _deckTooHigh)
        {

        }
    }

    /// <summary>
    /// _currentTab serves as the deck index, so it must be a deck tab, and the card must already
    /// have a holder in _cardsHolder, or the lookup throws. Cards are matched by nom, so adding a
    /// card already in the deck only reparents it. SixCardInDeck fires whenever the deck count
    /// equals 6 after the call, including when nothing was added.
    /// </summary>
    public void AddCardToDeck(GameObject card)
    {
        if (Singleton<DatasManager>.Instance.player._decks[(int) _currentTab].Find(c=> c.nom == card.GetComponent<Card>().datas.nom) ==null)
            Singleton<DatasManager>.Instance.player._decks[(int) _currentTab].Add(card.GetComponent<Card>().datas);

        // The card goes back under its holder; the following refresh moves the holder into the
        // right list.
        card.transform.SetParent(_cardsHolder[card].transform, false);

        if (Singleton<DatasManager>.Instance.player._decks[(int) _currentTab].Count == 6)
        {
            GameManager.BroadcastGameEvent(new GameEvent("SixCardInDeck"), null);

        }
        _needRefresh = true;
    }

    /// <summary>
    /// Uses the same nom matching and holder rule as AddCardToDeck; removing a card that is not in
    /// the deck only reparents it.
    /// </summary>
    public void RemoveCardFromDeck(GameObject card)
    {
        var cd = Singleton<DatasManager>.Instance.player._decks[(int) _currentTab].Find(c=> c.nom == card.GetComponent<Card>().datas.nom);
        if (cd != null) Singleton<DatasManager>.Instance.player._decks[(int) _currentTab].Remove(cd);

        card.transform.SetParent(_cardsHolder[card].transform, false);
        _needRefresh = true;
    }

    /// <summary>
    /// Filters are checked in order. Owned notNeeded hides owned cards, Owned needed hides unowned
    /// cards, and a type whose filter is notNeeded is hidden. Any other filter state lets the card
    /// through.
    /// </summary>
    private bool CanFilterShow(CardDatas cd)
    {
        if (_filters["Owned"].currentState == ThreeStatesToggle.States.notNeeded &&
            Singleton<DatasManager>.Instance.GetCardGameObject(cd).GetComponent<Card>().ownByPlayer)
            return false;

        if (_filters["Owned"].currentState == ThreeStatesToggle.States.needed &&
            !Singleton<DatasManager>.Instance.GetCardGameObject(cd).GetComponent<Card>().ownByPlayer)
            return false;

        if (_filters[cd.Type().ToString()].currentState == ThreeStatesToggle.States.notNeeded)
            return false;

        // Cards other than dynamique are read as FoodCardDatas with six nutritional values, where
        // index i is food group i. A group the card lacks (value 0 or less) hides it when that
        // group is needed, and a group it has hides it when that group is notNeeded. Example:
        // values 2,0,0,1,0,0 fail if group 1 is needed or group 0 is notNeeded.
        if (cd.Type() != CardDatas.TypesCarte.dynamique)
        {
            FoodCardDatas fcd = cd as FoodCardDatas;
            for (int i = 0; i < 6; i++)
            {
                if (fcd.valeurNutritionnelle[i] <= 0)
                {
                    if (_filters[((CardDatas.GroupesNourriture)i).ToString()].currentState == ThreeStatesToggle.States.needed)
                        return false;

                }
                if (fcd.valeurNutritionnelle[i] > 0)
                {
                    if (_filters[((CardDatas.GroupesNourriture)i).ToString()].currentState == ThreeStatesToggle.States.notNeeded)
                        return false;
                }
            }
        }



        // Reached only when no filter has rejected the card.
        return true;
    }

    #endregion

}
