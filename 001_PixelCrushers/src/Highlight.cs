/*
 * Swaps a toggle's button sprite, and an optional gem image on its child named Image, between on
 * and off sprites according to the Toggle on the same object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Highlight : MonoBehaviour
{
    public Sprite spriteOn;
    public Sprite spriteOff;

    public Sprite buttonOn;
    public Sprite buttonOff;

    private Toggle _toggle;
    private Image _gem;
    private Image _button;

    // Use this for initialization
    void Start()
    {
        _toggle = GetComponent<Toggle>();

        if (transform.Find("Image"))
        {
            _gem = transform.Find("Image").GetComponent<Image>();
        }
        _button = GetComponent<Image>();

    }

    /// <summary>
    /// Does nothing without a Toggle; the gem is only swapped when it currently shows the opposite
    /// sprite, so any other sprite on it is left as is.
    /// </summary>
    public void StatusChanged()
    {
        if (_toggle != null && _toggle.isOn)
        {
            if (_gem != null && _gem.sprite == spriteOff)
            {
                _gem.sprite = spriteOn;
            }
            _button.sprite = buttonOn;
        }
        else if (_toggle != null)
        {
            if (_gem != null && _gem.sprite == spriteOn)
            {
                _gem.sprite = spriteOff;
            }
            _button.sprite = buttonOff;
        }
    }
}
