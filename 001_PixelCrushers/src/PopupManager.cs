/*
 * Creates popups from two prefabs. Each method instantiates one prefab under the given parent,
 * copies the content and message receiver into its component, and returns that component. The
 * popup applies these fields in its own Start, so a caller can still change the returned component
 * before that runs.
 */
using UnityEngine;
using UnityEngine.UI;
 
 
public class PopupManager : MonoBehaviour
{
    public GameObject popupTwoButtons;
    public GameObject popupOneButton;
 
 
    public PopupTwoButtons DisplayPopupTwoButtons(GameObject parent, Sprite logo, string title, string text, string button1Text, string button2Text, GameObject messageReceiver)
    {
        GameObject popup = Instantiate(popupTwoButtons, Vector3.zero, Quaternion.identity);
        // Passing false keeps the prefab's local layout instead of its world position, which suits
        // UI placed under a Canvas.
        popup.transform.SetParent(parent.transform, false);
        PopupTwoButtons component = popup.GetComponent<PopupTwoButtons>();
        component.logo = logo;
        component.title = title;
        component.text = text;
        component.button1Text = button1Text;
        component.button2Text = button2Text;
        component.messageReceiver = messageReceiver;

        return component;
    }

    public PopupOneButton DisplayPopupOneButton(GameObject parent, Sprite logo, string title, string text, string buttonText, GameObject messageReceiver)
    {
        GameObject popup = Instantiate(popupOneButton, Vector3.zero, Quaternion.identity);
        popup.transform.SetParent(parent.transform, false);
        PopupOneButton component = popup.GetComponent<PopupOneButton>();
        component.logo = logo;
        component.title = title;
        component.text = text;
        component.buttonText = buttonText;
        component.messageReceiver = messageReceiver;

        return component;
    }
}
