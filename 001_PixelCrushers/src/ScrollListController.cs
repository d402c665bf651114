/*
 * Scrolls a UI list inside its parent viewport by one line per call, tweening its local y over 0.2
 * s with DOTween. The scroll range runs from anchored y 0 to the list height minus the parent
 * height. A step is shortened so that it stops exactly at either end.
 */
using UnityEngine;
using DG.Tweening;

public class ScrollListController : MonoBehaviour 
{
    // Attributes
    public float ListLineHeight = 20f;

    public void ScrollListDown(Transform targetedList)
    {
        if(targetedList.GetComponent<RectTransform>().anchoredPosition.y 
           < targetedList.GetComponent<RectTransform>().rect.height - targetedList.parent.GetComponent<RectTransform>().rect.height)
        {
            // Example: with a list 300 high, a viewport 100 high, the list at y 190 and a line
            // height of 20, the step is cut to 200 - 190 = 10.
            float scrollValue = ListLineHeight;
            if(targetedList.GetComponent<RectTransform>().anchoredPosition.y + scrollValue 
               > targetedList.GetComponent<RectTransform>().rect.height - targetedList.parent.GetComponent<RectTransform>().rect.height)
            {
                scrollValue = targetedList.GetComponent<RectTransform>().rect.height - targetedList.parent.GetComponent<RectTransform>().rect.height
                    - targetedList.GetComponent<RectTransform>().anchoredPosition.y;
            }

            float nextPosition = targetedList.localPosition.y + scrollValue;
            targetedList.DOLocalMoveY(nextPosition, 0.2f);
        }
    }

    public void ScrollListUp(Transform targetedList)
    {   
        if(targetedList.GetComponent<RectTransform>().anchoredPosition.y > 0f)
        {
            float scrollValue = ListLineHeight;
            if(targetedList.GetComponent<RectTransform>().anchoredPosition.y - scrollValue < 0f)
            {
                // This works out to scrollValue = anchored y, so the list lands exactly on 0; at y
                // 12 with a step of 20, it moves 12.
                scrollValue += targetedList.GetComponent<RectTransform>().anchoredPosition.y - scrollValue;
            }

            float nextPosition = targetedList.localPosition.y - scrollValue;
            targetedList.DOLocalMoveY(nextPosition, 0.2f);
        }
    }
}
