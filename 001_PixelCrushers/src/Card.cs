using UnityEngine;

/// <summary>
/// The card component on every card object: its datas and whether the player owns it and can see
/// it in the kitchen. The subclasses make card objects from their prefab.
/// </summary>
public abstract class Card : MonoBehaviour
{
    public CardDatas datas;
    public bool ownByPlayer;
    public bool availableInKitchen;

    /// <summary>
    /// Makes a card object from the prefab at the Resources path, adds the card component T and
    /// fills the prefab's CardFiller (or CardCFiller) with the datas.
    /// </summary>
    protected static GameObject MakeCard<T>(CardDatas cardDatas, string prefabPath) where T : Card
    {
        GameObject go = Object.Instantiate(Resources.Load(prefabPath, typeof(GameObject))) as GameObject;
        go.name = cardDatas.nom;

        T card = go.AddComponent<T>();
        card.datas = cardDatas;
        card.ownByPlayer = cardDatas.possedeeParJoueur;
        card.availableInKitchen = cardDatas.isAvailableInKitchen();

        CardFiller filler = go.GetComponent<CardFiller>();
        filler.card = cardDatas;
        filler.Init();

        return go;
    }
}
