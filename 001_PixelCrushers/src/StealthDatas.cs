using UnityEngine;

//stealthdata is a scriptable objet that holds ennemy stealth datas to help determining their detection change on the overworld.

public class StealthDatas : ScriptableObject {

    /// <summary>
    /// Values only; no range is enforced on probabilite or maximum.
    /// </summary>
    public float probabilite;
    public int maximum;


}
