/*
 * Base for grimoire pages that swap a placeholder for real content. InitContent shows the
 * placeholder. SwitchContent fades the placeholder out, then activates the content and fades it
 * in. Once the placeholder is invisible, further calls do nothing.
 */
using DG.Tweening;
using UnityEngine;


public class GrimoireView : MonoBehaviour {

    public CanvasGroup EmptyContent;
    public CanvasGroup NormalContent;

    public void InitContent()
    {
        EmptyContent.alpha = 1f;
        NormalContent.alpha = 0f;
        NormalContent.gameObject.SetActive(false);
    }

    public void SwitchContent()
    {
        if(EmptyContent.alpha > 0f)
        {
            EmptyContent.DOFadeExtended(0f, 0.2f).
                OnComplete(()=> {
                    EmptyContent.gameObject.SetActive(false);
                    NormalContent.gameObject.SetActive(true);
                    NormalContent.DOFadeExtended(1f, 0.2f);
                });
        }
    }
}
