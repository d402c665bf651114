/*
 * Shows a one-button popup. Start fades it in, can scale it from 0.01 to full size with an
 * overshooting ease, and writes the fields into child objects found by path under Background. A
 * click sends OnClickPopupOneButton to messageReceiver with this popup as argument, then fades out
 * and destroys it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
 
 
public class PopupOneButton : MonoBehaviour
{
    public Sprite logo;
    public string title;
    public string text;
    public string buttonText;
    public GameObject messageReceiver;

    public bool bounce;

    void Start()
    {
        GetComponent<CanvasGroup>().DOFadeExtended(1, 0.5f);

        if(bounce)
        {
            RectTransform rec = GetComponent<RectTransform>();
            rec.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            rec.DOScale(new Vector3(1, 1, 1), 0.5f).SetEase(Ease.OutBack);
        }
        

        transform.Find("Background/Logo").GetComponent<Image>().sprite = logo;

        transform.Find("Background/Title").GetComponent<Text>().text = title;
        transform.Find("Background/Text").GetComponent<Text>().text = text;
        transform.Find("Background/Button1/Text").GetComponent<Text>().text = buttonText;
    }

    public void onClickButton()
    {
        // The message is sent before the fade, so the receiver can still read the popup's fields.
        messageReceiver.SendMessage("OnClickPopupOneButton", this);
        GetComponent<CanvasGroup>().DOFadeExtended(0, 0.5f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }

}
