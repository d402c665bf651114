/*
 * Shows a value against a maximum as text and as a slider animated with DOTween.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class GaugeFightUI : MonoBehaviour
{
    public float minValue;
    public float maxValue;
    public float currentValue;
    private Text _text;
    private Slider _gauge;

    // Use this for initialization
    void Start()
    {
        _gauge = transform.Find("Slider").GetComponent<Slider>();
        _text = transform.Find("Label").GetComponent<Text>();
        _gauge.minValue = minValue;
        _gauge.maxValue = maxValue;
        // Starting from 0 makes the first ChangeValue animate the bar up to currentValue over two
        // seconds.
        _gauge.value = 0;
        ChangeValue(currentValue);
    }


    /// <summary>
    /// Needs Start to have run, since _text and _gauge are looked up there; e.g. 40 with a maximum
    /// of 100 shows "40 / 100".
    /// </summary>
    public void ChangeValue(float value)
    {
        currentValue = value;
        _text.text = value.ToString() + " / " + _gauge.maxValue;
        _gauge.DOValue(value, 2);
    }
}
