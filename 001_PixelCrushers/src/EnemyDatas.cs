using System.Collections.Generic;
using UnityEngine;

//enemydatas is a scriptable object that hold informations about each enemy types

public class EnemyDatas : ScriptableObject
{

    /// <summary>
    /// Inspector data only; nothing here checks the values or the lengths of the lists.
    /// </summary>
    public string nom;
    public int vie;
    public int force;

    public List<ContextCardDatas> contextes;
    public List<int> poidsContextes;

    public StealthDatas furtivite;
    public float agilite;

    public int experience;

    public GameObject prefab;
    public Sprite illustration;
    public string biographie;

    public string fightZoomName;
    public bool toRetransform;

}
