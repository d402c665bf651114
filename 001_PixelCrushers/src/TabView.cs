using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Look of a grimoire tab button: its active view while its tab is shown, the inactive one
/// otherwise. The tab can be opened only while its button is interactable.
/// </summary>
public class TabView : MonoBehaviour
{
    public GameObject _activeView;
    public GameObject _inactiveView;

    public void SetActive(bool active)
    {
        _activeView.SetActive(active);
        _inactiveView.SetActive(!active);
    }

    public bool IsInteractable()
    {
        return GetComponentInParent<Button>().interactable;
    }
}
