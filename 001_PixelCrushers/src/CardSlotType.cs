using UnityEngine;

/// <summary>
/// Tells what kind of place holds the cards parented to this object; the fight reads it every frame
/// to decide whether a card can be clicked or dragged.
/// </summary>
public class CardSlotType : MonoBehaviour
{
    public enum SlotTypes
    {
        Context,
        Deck,
        Discard,
        PlayerHand,
        inAir
    }

    public SlotTypes slotType;
}
