using UnityEngine;

/// <summary>
/// Keeps a life gauge in step with the enemy's current health, as PlayerFightUI does for the player.
/// </summary>
public class EnemyFightUI : MonoBehaviour {

    public Enemy enemy;
    private GaugeFightUI _gaugeUI;

    void Start()
    {
        _gaugeUI = transform.Find("LifeGauge").gameObject.AddComponent<GaugeFightUI>();
        _gaugeUI.minValue = 0;
        _gaugeUI.maxValue = enemy.datas.vie;
        _gaugeUI.currentValue = enemy.curHealth;
    }

    void Update()
    {
        if (_gaugeUI.currentValue != enemy.curHealth)
        {
            _gaugeUI.ChangeValue(enemy.curHealth);
        }
    }
}
