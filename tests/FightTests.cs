/*
 * Plays fights through the UI the way the player would. Helpers find objects under the Canvas by
 * path and press buttons through their onClick. Drop feeds a DragHandler the begin, drag and end
 * events, with a raycast onto the drop zone. Engine.RunUntil waits for a window or a condition.
 * NewGame and Enter make the path from the centre level into the arena and its first round;
 * NextRound, EndDay and ToEvening move on through rounds, and Wise picks the card a careful player
 * drops. State is shared through the static engine and the DatasManager player, so each test
 * starts with Play.NewGame or Play.Boot.
 */
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>Issue 10: the fight, from entering the arena to victory, defeat or escape, played as the player would.</summary>
public class FightTests
{
    const string Windows = "FightUI/Windows/";
    const string Hand = "FightUI/PlayerCards/Hand/Card";
    /// <summary>
    /// Looked up again on each access, so it follows the FightManager of whichever arena scene is
    /// loaded now.
    /// </summary>
    static FightManager Fight => Object.FindObjectOfType<FightManager>();
    static Player Koam => Singleton<DatasManager>.Instance.player;
    /// <summary>
    /// Transform.Find also reaches inactive children, unlike GameObject.Find, so closed windows can
    /// still be read; only the Canvas itself must be active.
    /// </summary>
    static GameObject Ui(string path) => GameObject.Find("Canvas").transform.Find(path).gameObject;
    /// <summary>
    /// Calls the listeners directly, whether or not the button is interactable, so a test can press
    /// a disabled button to show that nothing happens.
    /// </summary>
    static void Click(string path) => Ui(path).GetComponent<Button>().onClick.Invoke();
    static int Count(string slot) => Ui("FightUI/PlayerCards/" + slot).transform.childCount;
    static string Info => Ui("Infos/Text").GetComponent<Text>().text;
    /// <summary>
    /// Each of the three hand slots keeps its card as the first child of its Background. Empty
    /// slots are skipped, so the array is shorter than three while a card is away from the hand.
    /// </summary>
    static GameObject[] Cards => Enumerable.Range(1, 3).Select(i => Ui(Hand + i + "/Background").transform)
        .Where(t => t.childCount > 0).Select(t => t.GetChild(0).gameObject).ToArray();
    static CardDatas Datas(GameObject card) => card.GetComponent<Card>().datas;
    /// <summary>
    /// A card is allowed when DragHandler accepts its data against the context card of the current
    /// round.
    /// </summary>
    static bool Allowed(GameObject card) => DragHandler.CanBePlayed(Fight.CurrentContextCard(), Datas(card));
    static bool Open(string window) => Ui(Windows + window).activeSelf;

    /// <summary>A new game in the centre level, the player moved off the spawn point; returns where.</summary>
    static Vector3 NewGame()
    {
        Play.NewGame();
        Vector3 left = new Vector3(2f, 0f, 3f);
        GameObject.FindWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().Warp(left);
        return left;
    }

    /// <summary>Enters the arena (through Lua from a level), picks the first deck and starts the first round.</summary>
    static void Enter(bool fromLevel = true)
    {
        // The two ways in: the Lua Fight function, or LevelManager.EnterArena called directly.
        if (fromLevel) Lua.Run("Fight('Mully Mystique')");
        else Singleton<GameManager>.Instance.LevelManager.EnterArena("Mully Mystique");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == "Fight", 5), "arena");
        Play.Assert(Engine.RunUntil(() => Ui("DeckChooseWindow").activeSelf, 5), "deck window");
        Engine.Run(0.6f);
        Click("DeckChooseWindow/Background/Decks/Deck1");
        StartRound();
    }

    /// <summary>Waits for the round window, then presses its start button.</summary>
    static void StartRound()
    {
        Play.Assert(Engine.RunUntil(() => Open("RoundWindow"), 20), "round window");
        Engine.Run(0.5f);
        Click(Windows + "RoundWindow/Background/Start");
        // The window must close within 2 seconds of the press, so a start that does not take fails
        // here and not in a later step.
        Play.Assert(Engine.RunUntil(() => !Open("RoundWindow"), 2), "round start");
        Engine.Frame();
    }

    static void NextRound()
    {
        Click("FightUI/PlayerCards/FinishRound");
        // The next state is a new round or one of the two end windows. Only a new round is started
        // here, so callers check VictoryWindow and DefeatWindow themselves.
        Play.Assert(Engine.RunUntil(() => Open("RoundWindow") || Open("VictoryWindow") || Open("DefeatWindow"), 20), "next round");
        if (Open("RoundWindow")) StartRound();
    }

    /// <summary>Drags a card from the hand onto the drop zone, as the event system does, and lets the moves end.</summary>
    static void Drop(GameObject card, bool settle = true)
    {
        DragHandler drag = card.GetComponent<DragHandler>();
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(640f, 400f) };
        drag.OnBeginDrag(data);
        drag.OnDrag(data);
        // OnEndDrag gets a raycast result on the drop zone, as the event system gives when the
        // pointer is released over it.
        data.pointerCurrentRaycast = new RaycastResult { gameObject = Ui("FightUI/DropZone") };
        drag.OnEndDrag(data);
        // With settle false the caller steps the frames itself, as when Finish Round is pressed
        // while the card is still moving.
        if (!settle) return;
        // Settled means three cards in hand again and no AddNutriment object left in the scene. A
        // refused card returns to its slot, so the hand is full in that case too.
        Play.Assert(Engine.RunUntil(() => Cards.Length == 3 && Object.FindObjectsOfType<AddNutriment>().Length == 0, 5), "hand refilled");
        Engine.Run(0.1f);
    }

    /// <summary>Ends the rounds up to the evening, sets the day's meters and ends the day.</summary>
    static void EndDay(params float[] meters)
    {
        ToEvening();
        // Overwrites the first meters.Length entries of the fight's meter array, so the day is
        // scored from these values and not from what was played.
        meters.CopyTo(Fight._nutrimeters, 0);
        Engine.Frame();
        NextRound();
    }

    static void ToEvening()
    {
        // Card data is compared by reference. Finish Round is pressed until the current round's
        // context is the card shown in the Evening slot.
        while (Fight.CurrentContextCard() != Datas(Ui("FightUI/Context/HorizontalList/Evening/Card/Background").transform.GetChild(0).gameObject))
            NextRound();
    }

    // The top of each meter's range against Mully (agilite 1).
    static readonly float[] High = { 8f, 6f, 5f, 2.5f, 4f, 1.5f };

    /// <summary>A card the player would play: allowed, affordable, and keeping every meter within its range.</summary>
    static bool Wise(GameObject card)
    {
        // Null for a card that is not food; such a card is judged on action points and context
        // alone.
        FoodCardDatas food = Datas(card) as FoodCardDatas;
        // For food, each of the six meters plus the card's value must stay at or below High. For
        // example, meter 0 at 6 with a card giving 2 reaches 8 and is kept, while a card giving
        // 2.5 would be skipped.
        return Datas(card).ActionPoints() <= Koam.curAP && Allowed(card)
            && (food == null || Enumerable.Range(0, 6).All(g => Fight._nutrimeters[g] + food.valeurNutritionnelle[g] <= High[g]));
    }

    [Fact]
    public void AFightEnteredFromTheWorldIsWonByPlayingCardsAndLeadsBackWithTheExperience()
    {
        Vector3 left = NewGame();
        Enter();
        // Entering the arena records the level to come back to.
        Assert.Equal(LevelManager.CENTERLEVELSCENENAME, Singleton<DatasManager>.Instance.returningLevel);
        Assert.True(Fight.centerMap.activeSelf && !Fight.northMap.activeSelf && !Fight.eastMap.activeSelf);
        Assert.Equal(1f, Ui("Enemy").GetComponent<CanvasGroup>().alpha);
        Assert.Equal("20 / 20", Ui("Enemy/LifeGauge/Label").GetComponent<Text>().text);
        Assert.Equal(3, Cards.Length);
        Assert.Equal(4 + 1, Count("Deck/Background")); // and the deck's final child, not a card
        // Distinct over the card data shows that the four periods of the day each have a different
        // context card.
        Assert.Equal(4, new[] { "Morning", "Noon", "Afternoon", "Evening" }
            .Select(r => Datas(Ui("FightUI/Context/HorizontalList/" + r + "/Card/Background").transform.GetChild(0).gameObject)).Distinct().Count());
        Assert.Equal("Matin", Ui(Windows + "RoundWindow/Background/Title").GetComponent<Text>().text);

        // Each pass drops wise cards until none is left and then ends the round. The hand is read
        // again after every drop, because a drop refills it. The loop stops when either end window
        // opens.
        while (!Open("VictoryWindow") && !Open("DefeatWindow"))
        {
            GameObject card;
            while ((card = Cards.FirstOrDefault(Wise)) != null)
                Drop(card);
            NextRound();
        }
        Assert.True(Open("VictoryWindow"));
        Engine.Frame();
        Assert.Equal("Victoire !", Ui(Windows + "VictoryWindow/Background/BackgroundTitle/Title").GetComponent<Text>().text);
        Assert.Equal("Continuer", Ui(Windows + "VictoryWindow/Background/ContinueButton/Text").GetComponent<Text>().text);
        Assert.Equal(0, Fight.enemy.curHealth);
        Assert.Equal("Tu gagnes 50 points de Nutrixpérience.", Ui(Windows + "VictoryWindow/Background/Description").GetComponent<Text>().text);
        Assert.Equal(1, DialogueLua.GetVariable("MullyVaincus").AsInt);
        // The experience is not granted while the victory window shows; it arrives after Continue,
        // back in the level.
        Assert.Equal(0, Koam.curXP);

        Click(Windows + "VictoryWindow/Background/ContinueButton");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.CENTERLEVELSCENENAME, 5), "back");
        Assert.True(Engine.RunUntil(() => !Singleton<GameManager>.Instance.inArena, 5));
        Engine.Run(1f);
        Assert.Equal(50, Koam.curXP);
        // Within 5 cm of the warp point: the player comes back where they stood before the fight,
        // not at the level's spawn.
        Assert.True(Vector3.Distance(left, GameObject.FindWithTag("Player").transform.position) < 0.05f);
        // The save in slot 0 holds the experience as a Lua table entry.
        Assert.Contains("[\"player_xp\"]=50", PlayerPrefs.GetString("SavedSlot0"));
    }

    [Fact]
    public void CardsAreRefusedWithoutActionPointsOrAgainstTheContextElsePlayedAndInDebugTheCheatsEndTheFight()
    {
        // Debug mode shows the cheat buttons in the drop zone; this time the arena is entered
        // through LevelManager.
        Play.Boot(c => c.debugMode = true);
        Enter(false);
        GameObject victory = Ui("FightUI/DropZone/Victory");
        Assert.True(victory.activeSelf);

        GameObject shown = Cards[0];
        Transform slot = shown.transform.parent;
        // A click on a card moves it into the card shower window. While it is shown, the Victory
        // cheat is hidden and a press on Defeat has no effect.
        shown.GetComponent<CardCtrl>().OnPointerClick(null);
        Engine.Run(1f);
        Assert.Same(Ui(Windows + "CardShowerWindow/Card").transform, shown.transform.parent);
        Assert.False(victory.activeSelf);
        Click("FightUI/DropZone/Defeat"); // no cheating while the fight waits
        Click(Windows + "CardShowerWindow/Background/Close");
        Engine.Run(1f);
        Assert.Same(slot, shown.transform.parent);
        Assert.False(Open("CardShowerWindow") || Open("DefeatWindow"));
        Assert.True(victory.activeSelf);

        // Rounds move on until the hand holds a card the current context refuses.
        while (Cards.All(Allowed))
            NextRound();
        GameObject refused = Cards.First(c => !Allowed(c));
        slot = refused.transform.parent;
        Drop(refused);
        // A refused card goes back to its slot, costs no action points and is not put on the
        // discard pile.
        Assert.Same(slot, refused.transform.parent);
        Assert.Equal(3, Koam.curAP);
        Assert.Equal("Cette carte ne peut pas être jouée maintenant !", Info);
        Assert.Equal(0, Count("DiscardPile/Picto"));

        // Every card seen in hand so far. When the deck is down to its one extra child, this set
        // must already hold the whole current deck.
        var dealt = new System.Collections.Generic.HashSet<GameObject>(Cards);
        bool refilled = false;
        // Runs at least five plays, and then on until the action points are spent. A round is
        // ended whenever no card in hand is both allowed and affordable.
        for (int plays = 0; plays < 5 || Koam.curAP > 0;)
        {
            GameObject card = Cards.FirstOrDefault(c => Allowed(c) && Datas(c).ActionPoints() <= Koam.curAP);
            if (card == null)
            {
                NextRound();
                continue;
            }
            int ap = Koam.curAP, deck = Count("Deck/Background"), discard = Count("DiscardPile/Picto");
            float[] meters = Fight._nutrimeters.ToArray();
            if (deck == 1) // every card of the deck has been dealt before the discard pile comes back
            {
                Assert.Equal(Koam.CurrentDeck.Count, dealt.Count);
                refilled = true;
            }
            Drop(card);
            dealt.UnionWith(Cards);
            plays++;
            Assert.Equal(ap - Datas(card).ActionPoints(), Koam.curAP);
            // A card without food values counts as adding zero to each of the six meters.
            float[] values = (Datas(card) as FoodCardDatas)?.valeurNutritionnelle ?? new float[6];
            // Meters grow by exactly the card's values; for example, a meter at 1 and a card
            // giving 0.5 gives 1.5.
            Assert.Equal(meters.Zip(values, (m, v) => m + v), Fight._nutrimeters);
            // After a play from the deck's last card, leaving only its extra child, the discard
            // pile is expected empty, its cards having gone back to the deck. Otherwise the pile
            // grows by one.
            Assert.Equal(deck > 1 ? discard + 1 : 0, Count("DiscardPile/Picto"));
            // After each play, deck and discard together hold the four cards not in hand plus the
            // deck's one extra child.
            Assert.Equal(4 + 1, Count("Deck/Background") + Count("DiscardPile/Picto"));
        }
        // The loop must have reached an empty deck at least once.
        Assert.True(refilled);
        slot = Cards[0].transform.parent;
        Drop(Cards[0]);
        // The loop ended with no action points left, so the dropped card stays put and the slot
        // still holds just that one child.
        Assert.Equal(1, slot.childCount);
        Assert.Equal("Pas assez de points d'action !", Info);

        // With toRetransform set, the beaten enemy is replaced: its object is destroyed and a new
        // last child, named with the Xform prefix, appears under the spawn point.
        Fight.enemy.datas.toRetransform = true;
        GameObject mully = Fight.enemySpawnPoint.Find("Mully Mystique").gameObject;
        Click("FightUI/DropZone/Victory");
        Assert.True(Engine.RunUntil(() => Open("VictoryWindow"), 10));
        // Unity's overloaded equality makes a destroyed object compare equal to null.
        Assert.True(mully == null);
        Assert.Matches("^Xform", Fight.enemySpawnPoint.GetChild(Fight.enemySpawnPoint.childCount - 1).name);
    }

    [Fact]
    public void EachDayEndsWithDamageFromTheMetersUntilTheEnemyWinsAndTheDefeatLeadsBack()
    {
        Vector3 left = NewGame();
        Enter();
        Assert.False(Ui("FightUI/DropZone/Victory").activeSelf);
        Click("FightUI/DropZone/Victory"); // outside debug mode the cheat does nothing

        EndDay(2f, 6f, 5.5f, 0.5f, 1.5f, 0f); // in range, bounds included: 0, 1, 3 and 5
        // Expected after this day: the enemy drops from 20 to 8 and the player from 30 to 26, and
        // the meters are set back to zero.
        Assert.Equal(20 - 3 * 4, Fight.enemy.curHealth);
        Assert.Equal(30 - 2 * 2, Koam.curHealth);
        Assert.All(Fight._nutrimeters, m => Assert.Equal(0f, m));
        Assert.Equal("8 / 20", Ui("Enemy/LifeGauge/Label").GetComponent<Text>().text);
        Assert.Equal("26 / 30", Ui("FightUI/Player/LifeGauge/Label").GetComponent<Text>().text);

        // Finish Round pressed while the played card and its nutriments still fly: the day is resolved
        // once, with the nutriments counted, and the hand is full at the next round.
        ToEvening();
        // A food card that can be played now, so its drop is accepted.
        GameObject food = Cards.First(c => Datas(c) is FoodCardDatas && Allowed(c) && Datas(c).ActionPoints() <= Koam.curAP);
        float[] values = ((FoodCardDatas)Datas(food)).valeurNutritionnelle;
        for (int g = 0; g < 6; g++)
            Fight._nutrimeters[g] = High[g] + (values[g] > 0 ? 0f : 1f); // in range only where the card pushes out
        Engine.Frame();
        // Not settled: the card and its nutriments are still moving when Finish Round is pressed
        // two frames later.
        Drop(food, false);
        Engine.Frame();
        Engine.Frame();
        Click("FightUI/PlayerCards/FinishRound");
        Engine.Run(0.5f);
        Assert.False(Ui("FightUI/PlayerCards/FinishRound").GetComponent<Button>().interactable);
        Play.Assert(Engine.RunUntil(() => Open("RoundWindow"), 20), "next day");
        // With the meters set as above and the card's values added, the enemy stays at 8 while the
        // player drops from 26 to 14.
        Assert.Equal(8, Fight.enemy.curHealth);
        Assert.Equal(26 - 2 * 6, Koam.curHealth);
        StartRound();
        // The hand is full at the next day even though the played card never settled before the
        // press.
        Assert.Equal(3, Cards.Length);

        // Two days with no meter in range take the player from 14 to 0, a defeat with the enemy
        // still at 8.
        for (int day = 0; day < 2; day++)
            EndDay(8.5f, 1.5f, 0f, 3f, 4.5f, 2f); // none in range
        Assert.True(Open("DefeatWindow"));
        Engine.Frame();
        Assert.Equal("Défaite...", Ui(Windows + "DefeatWindow/Background/BackgroundTitle/Title").GetComponent<Text>().text);
        Assert.Equal("Continuer", Ui(Windows + "DefeatWindow/Background/ContinueButton/Text").GetComponent<Text>().text);
        Assert.Equal(0, Koam.curHealth);
        Assert.Equal(8, Fight.enemy.curHealth);

        Click(Windows + "DefeatWindow/Background/ContinueButton");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.CENTERLEVELSCENENAME, 5), "back");
        Assert.True(Engine.RunUntil(() => !Singleton<GameManager>.Instance.inArena, 5));
        Assert.True(Vector3.Distance(left, GameObject.FindWithTag("Player").transform.position) < 0.05f);
        Assert.Equal(0, Koam.curXP);
        // A defeat grants no experience and leaves the Mully counter at zero.
        Assert.Equal(0, DialogueLua.GetVariable("MullyVaincus").AsInt);
    }

    [Fact]
    public void TheFightStartsWithFullHealthAndEscapeWalksThePlayerOutBackToTheLevel()
    {
        Vector3 left = NewGame();
        // Both values are lowered before entering, to show that the arena restores full health and
        // three action points.
        Koam.curHealth = 1;
        Koam.curAP = 0;
        Enter();
        Assert.Equal(30, Koam.curHealth);
        Assert.Equal(3, Koam.curAP);

        // Escape sets the player walking toward the EscapePoint before the level is loaded again.
        Click("FightUI/DropZone/Escape");
        Engine.Run(0.5f);
        Assert.Equal("EscapePoint", GameObject.Find("PlayerGO").GetComponent<MoveTo>().destination.name);
        Assert.True(GameObject.Find("PlayerGO").transform.position.x < -2.1f);
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.CENTERLEVELSCENENAME, 5), "back");
        Assert.True(Engine.RunUntil(() => !Singleton<GameManager>.Instance.inArena, 5));
        Assert.True(Vector3.Distance(left, GameObject.FindWithTag("Player").transform.position) < 0.05f);
    }
}
