using UnityEngine;

/// <summary>
/// The enemy of the coming fight: its datas and its health during the fight.
/// </summary>
public class Enemy : MonoBehaviour
{
    public EnemyDatas datas;
    public int curHealth;
}
