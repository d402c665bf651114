/*
 * Makes food card objects on the card prefab, which activity cards also use.
 */
using UnityEngine;

public class FoodCard : Card
{
    public const string PrefabPath = "Prefabs/Cards/Card";

    public static GameObject Instantiate(CardDatas cardDatas)
    {
        return MakeCard<FoodCard>(cardDatas, PrefabPath);
    }
}
