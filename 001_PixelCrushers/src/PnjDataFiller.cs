/*
 * Fills the grimoire's ally or enemy list and its detail panel. FillPnjList passes the side as the
 * category string to the shared FillList, always with separators between entries, and returns the
 * first created entry or null for an empty list; FillPnj then copies one character's details, text
 * and illustration, into the assigned panel fields.
 */
using UnityEngine;
using UnityEngine.UI;

public class PnjDataFiller : AbstractDataFiller
{
    /// <summary>
    /// Serializable, so Unity can store it and show it in the Inspector; each field maps to the
    /// panel field of the same name.
    /// </summary>
    [System.Serializable]
    public struct PnjDetails
    {
        public string   _name;
        public string   _description;
        public string   _breed;
        public string   _age;
        public string   _situation;
        public string   _biography;
        public string   _keywords;
        public Sprite   _illustration;
    }

    public enum PnjSide { ALLY, ENEMY }

    [Header("Pnjs list elements")]
    public Transform    _PnjListRoot;
    public GameObject   _listElementPrefab;
    //Elements
    [Header("Pnj data fields")]
    public Text         _name;
    public Text         _description;
    public Text         _breed;
    public Text         _age;
    public Text         _situation;
    public Text         _biography;
    public Text         _keywords;
    public Image   _illustration;



    public SelectableListElement FillPnjList(string[] pnjs, PnjSide side)
    {
        
        if (side == PnjSide.ALLY)
        {
            return FillList(pnjs, _PnjListRoot, _listElementPrefab, "ally", true);
        }
        else
        {
            return FillList(pnjs, _PnjListRoot, _listElementPrefab, "enemy", true);
        }

    }

    /// <summary>
    /// Every panel field must be assigned; a name like "Le Chef" becomes "Le  Chef".
    /// </summary>
    public void FillPnj(PnjDetails pnj)
    {
        
        _name.text          = pnj._name.Replace(" ", "  "); //ajoute des espaces pour eviter que le shader inline ne clique sur les mots du nom
        _description.text   = pnj._description;
        _breed.text         = pnj._breed;
        _age.text           = pnj._age;
        _situation.text     = pnj._situation;
        _biography.text     = pnj._biography;
        _keywords.text      = pnj._keywords;
        _illustration.sprite = pnj._illustration;
    }
}
