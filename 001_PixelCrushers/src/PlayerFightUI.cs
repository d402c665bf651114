/*
 * Attaches a life gauge at runtime and pushes the player's current health into it whenever it
 * changes; the maximum is fixed from datas.vie at Start.
 */
using UnityEngine;

public class PlayerFightUI : MonoBehaviour {
    
    public Player player;
    private GaugeFightUI _gaugeUI;

    void Start()
    {
        _gaugeUI = transform.Find("LifeGauge").gameObject.AddComponent<GaugeFightUI>();
        _gaugeUI.minValue = 0;
        _gaugeUI.maxValue = player.datas.vie;
        _gaugeUI.currentValue = player.curHealth;
    }

    void Update()
    {
        if (_gaugeUI.currentValue != player.curHealth)
        {
            _gaugeUI.ChangeValue(player.curHealth);
        }
    }
}
