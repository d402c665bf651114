using UnityEngine;

/// <summary>
/// Context cards have their own prefab, whose CardCFiller also shows the mandatory and forbidden
/// groups and types.
/// </summary>
public class ContextCard : Card
{
    public const string PrefabPath = "Prefabs/Cards/ContextCard";

    public static GameObject Instantiate(CardDatas cardDatas)
    {
        return MakeCard<ContextCard>(cardDatas, PrefabPath);
    }
}
