/*
 * Shows a two-button popup. Start fades it in, can scale it from 0.01 to full size with an
 * overshooting ease, and writes logo, title, text and both labels into child objects found by path
 * under Background. Each button sends its own message to messageReceiver with this popup as
 * argument, then fades out and destroys it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
 
 
public class PopupTwoButtons : MonoBehaviour
{
    public Sprite logo;
    public string title;
    public string text;
    public string button1Text;
    public string button2Text;
    public GameObject messageReceiver;

    public bool bounce;

    void Start()
    {
        GetComponent<CanvasGroup>().DOFadeExtended(1, 0.5f);

        if (bounce)
        {
            RectTransform rec = GetComponent<RectTransform>();
            rec.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            rec.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBack);
        }

        // These child paths must exist exactly as written in the prefab; Button2/Text receives the
        // second label.
        transform.Find("Background/Logo").GetComponent<Image>().sprite = logo;

        transform.Find("Background/Title").GetComponent<Text>().text = title;
        transform.Find("Background/Text").GetComponent<Text>().text = text;
        transform.Find("Background/Button1/Text").GetComponent<Text>().text = button1Text;
        transform.Find("Background/Button2/Text").GetComponent<Text>().text = button2Text;
    }

    /// <summary>
    /// The button-specific message name tells the receiver which choice was made. The popup is
    /// destroyed only when the 0.5-second fade completes.
    /// </summary>
    public void onClickButton1()
    {
        messageReceiver.SendMessage("OnClickPopupTwoButtonsButton1", this);
        GetComponent<CanvasGroup>().DOFadeExtended(0, 0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

    public void onClickButton2()
    {
        messageReceiver.SendMessage("OnClickPopupTwoButtonsButton2", this);
        GetComponent<CanvasGroup>().DOFadeExtended(0, 0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
