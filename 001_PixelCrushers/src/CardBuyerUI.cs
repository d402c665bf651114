using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The kitchen's window for a card not owned yet: shows its cost in nutrixperience ("Background/Cost")
/// and buys it with "Background/BuyButton" when the player has enough.
/// </summary>
public class CardBuyerUI : CardShowerUI
{
    public override void Init()
    {
        int cost = Cost();
        transform.Find("Background/Cost").GetComponent<Text>().text = cost.ToString();
        transform.Find("Background/BuyButton").GetComponent<Button>().interactable = Singleton<DatasManager>.Instance.player.curXP >= cost;

        base.Init();
    }

    /// <summary>
    /// The price: the cout of a food or activity card.
    /// </summary>
    public int Cost()
    {
        CardDatas cd = card.GetComponent<Card>().datas;

        if (cd is FoodCardDatas)
        {
            return ((FoodCardDatas)cd).cout;
        }

        return ((PhysicalActivityCardDatas)cd).cout;
    }

    public void OnClickBuy()
    {
        Player player = Singleton<DatasManager>.Instance.player;
        Card bought = card.GetComponent<Card>();
        int cost = Cost();

        if (bought.ownByPlayer || player.curXP < cost)
        {
            return;
        }

        // Spent nutrixperience is not taken from the points, which count what was gained.
        player.curXP -= cost;
        bought.ownByPlayer = true;
        // Owned cards are dimmed in the kitchen.
        card.GetComponent<CanvasGroup>().alpha = 0.5f;

        Singleton<GameManager>.Instance.QuestManager.NotifyQuestsOfPurchase(bought.datas.nom);
        GameManager.BroadcastGameEvent(new GameEvent("BoughtCard"), gameObject);

        StartCoroutine(Quit());
    }
}
