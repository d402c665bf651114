/*
 * Copies a card's name, description and image into named children under rig/Front; card must be
 * assigned before Init.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardFiller : MonoBehaviour
{
    //set datas into card prefabs

    public CardDatas card;

    virtual public void Init()
    {
        transform.Find("rig/Front/desc/bgtitle/Title").GetComponent<Text>().text = card.nom;
        transform.Find("rig/Front/desc/Desc").GetComponent<Text>().text = card.description;
        transform.Find("rig/Front/Picture").GetComponent<Image>().sprite = card.image;
    }
}
