/*
 * List entry that shows its title in its Text component and stores the title and category; Click
 * passes the entry itself to the grimoire controller as the selected element.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListSelectableElement : MonoBehaviour 
{
    // Attributes
    public GrimoireController GrimoireCtrl;
    public string Category;
    public string Title;

    // Public methods
    public void Init(GrimoireController grimoireCtrl, string title, string category)
    {
        GrimoireCtrl = grimoireCtrl;
        GetComponent<Text>().text = title;
        this.Title = title;
        this.Category = category;
    }

    public void Click()
    {
        GrimoireCtrl.SetSelectedElement(this);
    }
}
