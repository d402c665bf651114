using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

/// <summary>
/// An entry of a grimoire list (a quest, sheet, food, ally or enemy): shows its localized name; a
/// click on its Button selects it in the grimoire, which fills the right page from its category
/// and name.
/// </summary>
public class SelectableListElement : MonoBehaviour
{
    public Text _label;             // Shows the name.
    public GameObject _selection;   // Shown while the element is selected.

    private string _name;
    private string _category;

    void Awake()
    {
        GetComponent<Button>().onClick.AddListener(Click);
    }

    /// <summary>
    /// Fills the element, the index-th of its list, and shows it unselected.
    /// </summary>
    public void Init(int index, string name, string category)
    {
        _name = name;
        _category = category;
        _label.text = DialogueManager.GetLocalizedText(name);
        SetActive(false);
    }

    /// <summary>
    /// Shows the element as selected or not.
    /// </summary>
    public void SetActive(bool active)
    {
        _selection.SetActive(active);
    }

    public string GetCategory()
    {
        return _category;
    }

    public string GetName()
    {
        return _name;
    }

    private void Click()
    {
        FindObjectOfType<GrimoireControllerV2>().ClickOnElement(this);
    }
}
