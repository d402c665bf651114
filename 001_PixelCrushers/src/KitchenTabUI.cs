/*
 * Sets the kitchen tab button's label from the localized KITCHEN_KITCHEN_BUTTON text; the label is
 * found once in Start and rewritten every frame in Update.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;


  using UnityEngine.UI;

public class KitchenTabUI: MonoBehaviour
{
    private Text _buttonText;
    
    void Start()
    {
        _buttonText = gameObject.transform.Find("Button/Text").GetComponent<Text>();
    }

    // Update is called once per frame
    void Update()
    {
        _buttonText.text = DialogueManager.GetLocalizedText("KITCHEN_KITCHEN_BUTTON");
    }
}
