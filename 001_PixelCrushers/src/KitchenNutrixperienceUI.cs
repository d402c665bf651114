/*
 * Shows the player's current XP next to a localized title: Start finds the Title and Value child
 * texts and sets the title once, and Update rewrites the value every frame.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;


  using UnityEngine.UI;

public class KitchenNutrixperienceUI: MonoBehaviour
{
    private Text value;
    private Text title;


    void Start()
    {
        value = transform.Find("Value").GetComponent<Text>();
        title = transform.Find("Title").GetComponent<Text>();
        title.text = DialogueManager.GetLocalizedText("KITCHEN_NUTRIXPERIENCE");
    }

    // Update is called once per frame
    void Update()
    {
        value.text = Singleton<DatasManager>.Instance.player.curXP.ToString();
    }
}
