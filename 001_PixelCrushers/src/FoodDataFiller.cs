using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;


/// <summary>
/// Fills the food lists by rarity and the detail panel for one selected food.
/// </summary>
public class FoodDataFiller : AbstractDataFiller
{
    [Header("Foods list elements")]
    public Transform _classicFoodsListRoot;
    public Transform _epicFoodsListRoot;
    public Transform _mythicFoodsListRoot;

    public GameObject _listElementPrefab;

    //Elements
    [Header("Food data fields")]
    public Text     _foodName;
    public Text     _subtitle;
    public Text[]   _valeursNutritionnelles;
    public Text     _description;
    public Transform _cardRoot;

    public SelectableListElement FillClassicFoodsList(string[] foods)
    {
        return FillList(foods, _classicFoodsListRoot, _listElementPrefab, "food");
    }

    public SelectableListElement FillEpicFoodsList(string[] foods)
    {
        return FillList(foods, _epicFoodsListRoot, _listElementPrefab, "food");
    }

    public SelectableListElement FillMythicFoodsList(string[] foods)
    {
        return FillList(foods, _mythicFoodsListRoot, _listElementPrefab, "food");
    }

    /// <summary>
    /// Each call replaces the card clone under _cardRoot with one of the selected food.
    /// </summary>
    public void FillFood(string name, string subtitle, string[] valeursNutritionnelles, string description)
    {
        //On va chercher les datas de la carte, et donc indirectement les informations de post interpretation
        CardDatas datas = Singleton<DatasManager>.Instance.GetCardDatas(name);

        //On peut alors avoir la GameObject qu'il faut a l'UI
        GameObject cardGO = Singleton<DatasManager>.Instance.GetCardGameObject(datas);

        //On l'injecte dans l'UI
        InjectCardGO(cardGO);

        //Update les donnees textuelles de l'aliment selectionne
        _foodName.text      = name.Replace(" ", "  "); // Et oui on veut avoir 2 sauts de ligne mais on utilise déjà ton à la ligne pour afficher en majuscule
        _subtitle.text      = subtitle;
        _description.text   = description;
        // _valeursNutritionnelles must hold at least as many Text fields as values passed in.
        for(int i = 0; i < valeursNutritionnelles.Length; i++)
        {
            _valeursNutritionnelles[i].text = valeursNutritionnelles[i];
        }
        

    }

    private void InjectCardGO(GameObject toClone)
    {
        // The copy of the food selected before is removed.
        foreach (Transform shown in _cardRoot)
            Destroy(shown.gameObject);
        // A copy is shown, so the card template from DatasManager stays unchanged.
        GameObject go = Instantiate(toClone, Vector3.zero, Quaternion.identity) as GameObject;
        go.transform.SetParent(_cardRoot, false);
        // The copy ignores raycasts so it cannot catch clicks meant for the panel.
        go.GetComponent<Image>().raycastTarget = false;
        go.GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
        go.SetActive(true);

    }

}
