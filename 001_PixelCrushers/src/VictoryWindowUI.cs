/*
 * Shows the fight victory window: Init fills the title, button and nutrixperience description,
 * then fades the background in; OnClickContinue fades it out and disables the object.
 * nutrixperience must be set before Init, as it is read only there.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using DG.Tweening;
using System.Collections;

public class VictoryWindowUI : MonoBehaviour {

	[HideInInspector]
	public int nutrixperience;

    #region My Methods

    public void Init()
    {
        //Only texts, as it is localized textss
        gameObject.transform.Find("Background/BackgroundTitle/Title").GetComponent<Text>().text = "FIGHT_VICTORY";
        gameObject.transform.Find("Background/ContinueButton/Text").GetComponent<Text>().text = "FIGHT_CONTINUE";

		Text text = gameObject.transform.Find("Background/Description").GetComponent<Text>();
		// The localized template receives nutrixperience as argument {0}, so 150 is inserted
		// wherever the template places {0}.
		string format = string.Format(DialogueManager.GetLocalizedText("FIGHT_FORMAT_NUTRIXPERIENCE"), nutrixperience);
		gameObject.transform.Find("Background/Description").GetComponent<Text>().text = format;
		text.text = format;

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
        // The object is deactivated only after the fade-out tween completes, so the fade stays
        // visible.
        yield return t.WaitForCompletion();
        gameObject.SetActive(false);
    }
    #endregion
    
    #endregion
}
