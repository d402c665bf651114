using UnityEngine;

/// <summary>
/// Activity cards use the food cards' prefab.
/// </summary>
public class PhysicalActivityCard : Card
{
    public static GameObject Instantiate(CardDatas cardDatas)
    {
        return MakeCard<PhysicalActivityCard>(cardDatas, FoodCard.PrefabPath);
    }
}
