using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Drags a card from the player's hand. In a fight, a card dropped on the DropZone is played:
/// refused without enough action points or against the round's context card, else the points are
/// spent, the food groups go to the nutrimeters, the card goes to the discard pile and the hand is
/// refilled. In a kitchen deck tab, a card dropped in the deck view ("Scroll View2") is added to the
/// deck, and a deck card dropped elsewhere is removed from it. Any other drop puts the card back.
/// </summary>
public class DragHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private bool _globalInteraction = true;
    private bool _dragging;
    private Transform _source;
    private Vector3 _startPosition;

    /// <summary>
    /// Sent to every card by the fight and the kitchen when cards may (not) be used.
    /// </summary>
    public void GlobalInteraction(bool enabled)
    {
        _globalInteraction = enabled;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _dragging = false;
        if (!enabled || !_globalInteraction || !GetComponent<CardCtrl>().isInteractable())
            return;

        // Only the cards in the hand (the kitchen's holders are hand slots too) can be dragged.
        CardSlotType slot = transform.parent.GetComponent<CardSlotType>();
        if (slot == null || slot.slotType != CardSlotType.SlotTypes.PlayerHand)
            return;

        if (Fight() == null && (Kitchen() == null || Kitchen().CurrentDeck == null))
            return;

        _dragging = true;
        _source = transform.parent;
        _startPosition = transform.position;
        // In the air above everything; the canvas root is an inAir slot, as for the cards the
        // fight moves, so the card stops catching the pointer while it is carried.
        transform.SetParent(transform.root, true);

        GameManager.BroadcastGameEvent(new GameEvent("BeginDragCard"), gameObject);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_dragging)
        {
            transform.position = eventData.position;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!_dragging)
            return;
        _dragging = false;

        GameObject target = eventData.pointerCurrentRaycast.gameObject;
        FightManager fight = Fight();
        KitchenManager kitchen = Kitchen();

        if (fight != null)
        {
            if (IsUnder(target, "DropZone"))
                Play(fight, eventData.position);
            else
                BackToSource();
        }
        else if (IsUnder(target, "Scroll View2"))
        {
            kitchen.AddCardToDeck(gameObject);
        }
        else if (IsUnder(_source.gameObject, "Scroll View2"))
        {
            kitchen.RemoveCardFromDeck(gameObject);
        }
        else
        {
            BackToSource();
        }
    }

    /// <summary>
    /// Whether a card can be played during the given context: its type must not be forbidden, and a
    /// food card must hold every mandatory group and no forbidden one. No context allows all.
    /// </summary>
    public static bool CanBePlayed(ContextCardDatas context, CardDatas card)
    {
        if (context == null)
            return true;

        if (context.typesInterdits[(int)card.Type()])
            return false;

        FoodCardDatas food = card as FoodCardDatas;
        if (food != null)
        {
            for (int group = 0; group < food.valeurNutritionnelle.Length; group++)
            {
                bool present = food.valeurNutritionnelle[group] > 0;
                if ((context.groupesInterdits[group] && present) || (context.groupesNecessaires[group] && !present))
                    return false;
            }
        }

        return true;
    }

    private void Play(FightManager fight, Vector2 position)
    {
        CardDatas datas = GetComponent<Card>().datas;

        if (fight.player.curAP < datas.ActionPoints())
        {
            fight.FeedbackNotEnoughtAP(position);
            BackToSource();
            return;
        }

        if (!CanBePlayed(fight.CurrentContextCard(), datas))
        {
            fight.FeedbackCantBePlayed(position);
            BackToSource();
            return;
        }

        fight.player.curAP -= datas.ActionPoints();
        fight.FeedbackActionPointConsumed(position);
        fight.FeedBackCardPlayed(position);

        FoodCardDatas food = datas as FoodCardDatas;
        if (food != null)
        {
            for (int group = 0; group < food.valeurNutritionnelle.Length; group++)
            {
                fight.FeedBackAddNutriment(position, group, food.valeurNutritionnelle[group]);
            }
        }

        // The card fades into the discard pile, in a move run by the fight, which outlives it. The
        // hand is refilled at once, while the round still runs: the refill unlocks the fight, which
        // must not happen once Finish Round has been pressed.
        fight.StartCoroutine(GetComponent<MoveCtrl>().Move(fight.DiscardPile, MoveCtrl.Rotation.forceBack, true, 0, fight.fightCanvas, 0.25f));
        fight.RefillEmptySlots();
    }

    private void BackToSource()
    {
        transform.SetParent(_source, true);
        transform.position = _startPosition;
    }

    /// <summary>
    /// The fight or kitchen this card reports to (CardCtrl.messageReceiver), if any.
    /// </summary>
    private FightManager Fight()
    {
        GameObject receiver = GetComponent<CardCtrl>().messageReceiver;
        return receiver != null ? receiver.GetComponent<FightManager>() : null;
    }

    private KitchenManager Kitchen()
    {
        GameObject receiver = GetComponent<CardCtrl>().messageReceiver;
        return receiver != null ? receiver.GetComponent<KitchenManager>() : null;
    }

    /// <summary>
    /// Whether the object is the named one or lies under it.
    /// </summary>
    private static bool IsUnder(GameObject go, string name)
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            if (t.name == name)
                return true;
        }

        return false;
    }
}
