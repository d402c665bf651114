using UnityEngine;

//playerdatas is a scriptable object used to hold and transmit informations about the player

public class PlayerDatas : ScriptableObject {
    /// <summary>
    /// Inspector data only; nothing here changes these values at runtime.
    /// </summary>
    public int vie;
    public int force;
    public int pointsAction;
    public GameObject prefab;
}
