using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Defeat window; its Continue button also calls FightManager.OnValidDefeat (wired by the scene).
/// </summary>
public class DefeatWindowUI : MonoBehaviour {

    #region My Methods

    public void Init()
    {
        //Only texts, as it is localized texts
        gameObject.transform.Find("Background/BackgroundTitle/Title").GetComponent<Text>().text = "FIGHT_DEFEAT";
        gameObject.transform.Find("Background/ContinueButton/Text").GetComponent<Text>().text = "FIGHT_CONTINUE";

        // Starts transparent so DoJob can fade it in.
        transform.Find("Background").GetComponent<CanvasGroup>().alpha = 0;
        StartCoroutine(DoJob());
    }

    /// <summary>
    /// Do the animation and open the window
    /// </summary>
    private IEnumerator DoJob()
    {
        transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(1f, .5f);
        yield return new WaitForSeconds(.5f);
    }

    #region UI Buttons

    public void OnClickContinue()
    {
        StartCoroutine(Quit());
    }

    private IEnumerator Quit()
    {
        //Close the window
        Tween t = transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(0, .5f);
        yield return t.WaitForCompletion();
        gameObject.SetActive(false);
    }
    #endregion

    #endregion
}
