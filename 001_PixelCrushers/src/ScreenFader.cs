/*
 * Drives a full-screen black image and a loading logo, and keeps its GameObject alive across scene
 * loads. FadeOut shows the black image and tweens it to opaque, while FadeIn tweens it to
 * transparent and then hides it. Each runs its optional callback when the tween completes.
 * ShowLoadingLogo starts a coroutine that either fades the logo's CanvasGroup in, or waits and
 * then fades it out and hides it.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;

public class ScreenFader : MonoBehaviour 
{
    #region Public Attributes

    public Image FullBlack;
    public Image LoadingLogo;

    #endregion

    void Awake()
    {
        DontDestroyOnLoad(gameObject);    
    }

    public void FadeIn(float duration, TweenCallback onCompleteCB = null)
    {
        FullBlack.DOFade(0f, duration)
            .OnComplete(()=>
                {
                    FullBlack.gameObject.SetActive(false);
                    if (onCompleteCB != null) 
                    {
                        onCompleteCB();
                    }
                });
    }

    public void FadeOut(float duration, bool isLoading, TweenCallback onCompleteCB = null)
    {
        // The image is activated before the tween so that the fade is visible from its current
        // alpha.
        FullBlack.gameObject.SetActive(true);
        FullBlack.DOFade(1f, duration)
            .OnComplete(()=>
          {
                if (onCompleteCB != null) 
                {
                    onCompleteCB();
                }
          });
    }

    IEnumerator ShowLoadingLogoCoroutine(bool active)
    {
        if (active) 
        {
            LoadingLogo.gameObject.SetActive(true);
            LoadingLogo.GetComponent<CanvasGroup>().alpha = 0f;
            LoadingLogo.GetComponent<CanvasGroup>().DOFadeExtended(1f, 0.5f);
            yield return new WaitForSeconds(1.5f);
        }
        else 
        {
            // Hiding waits 1.5 s and then fades over 0.5 s, so the logo disappears about 2 s after
            // the call.
            yield return new WaitForSeconds(1.5f);
            LoadingLogo.GetComponent<CanvasGroup>().DOFadeExtended(0f, 0.5f).OnComplete(()=>
                {
                    LoadingLogo.gameObject.SetActive(false);
                });
        }
    }

    public void ShowLoadingLogo(bool active)
    {
        StartCoroutine(ShowLoadingLogoCoroutine(active));
    }

}
