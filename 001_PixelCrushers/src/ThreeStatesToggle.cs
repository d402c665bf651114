using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A kitchen filter with three states: a click goes from neutral to needed, to notNeeded, and back
/// to neutral. onValueChanged (wired by the scene to KitchenManager.OnToggleChanged) tells whether
/// the filter is now set.
/// </summary>
[RequireComponent(typeof(Image))]
public class ThreeStatesToggle : MonoBehaviour, IPointerClickHandler
{
    public enum States
    {
        neutral,
        needed,
        notNeeded
    }

    public States currentState = States.neutral;
    public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

    void Start()
    {
        ShowState();
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        currentState = (States)(((int)currentState + 1) % 3);
        ShowState();
        onValueChanged.Invoke(currentState != States.neutral);
    }

    /// <summary>
    /// White when neutral, green when needed, red when not needed.
    /// </summary>
    private void ShowState()
    {
        Image image = GetComponent<Image>();
        if (currentState == States.needed)
            image.color = Color.green;
        else if (currentState == States.notNeeded)
            image.color = Color.red;
        else
            image.color = Color.white;
    }
}
