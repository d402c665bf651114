/*
 * Announces a new turn: Init remembers where the card sits, hides the background, then moves the
 * card into the window's Card slot before fading the window in with a localized title.
 * OnClickStart sends the card back to its original parent, fades the window out, disables it, then
 * tells messageReceiver "RoundStarted" and broadcasts BeginTurn to GameEventListener instances.
 * Init must run before OnClickStart, since Quit relies on _source.
 */
using UnityEngine;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;
using DG.Tweening;

using System.Collections;

public class TurnWindowUI : MonoBehaviour
{
    public string turnName;
    public GameObject card;
    public GameObject messageReceiver;

    private GameObject _source;

    #region My Methods

    public void Init()
    {
        // Kept so Quit can return the card to where it came from.
        _source = card.transform.parent.gameObject;

		transform.Find("Background").GetComponent<CanvasGroup>().alpha = 0;
        StartCoroutine(DoJob());
    }

    /// <summary>
    /// Do the animation and open the window
    /// </summary>
    private IEnumerator DoJob()
    {                                                           // Move the card to alert the player
        yield return StartCoroutine(card.GetComponent<MoveCtrl>().Move(transform.Find("Card").gameObject, MoveCtrl.Rotation.forceFront, true, 1, gameObject.transform.GetComponent<Image>().canvas.gameObject, 0.25f));
		// Open the window
		transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(1f, .5f);
		transform.Find("Background/Title").GetComponent<Text>().text = DialogueManager.GetLocalizedText(turnName);
        yield return new WaitForSeconds(2);        
    }

    #region UI Buttons

    public void OnClickStart()
    {
        StartCoroutine(Quit());
    }


    private IEnumerator Quit()
    {
        //Move back the card
		StartCoroutine(card.GetComponent<MoveCtrl>().Move(_source, MoveCtrl.Rotation.forceFront, true, 1, gameObject.transform.GetComponent<Image>().canvas.gameObject, 0.25f));
		//Close the window
		Tween t = transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(0, .5f);
		// The card move back is not awaited; only the fade-out gates disabling the window.
		yield return t.WaitForCompletion();
        gameObject.SetActive(false);
        if (messageReceiver)
            messageReceiver.SendMessage("RoundStarted");

        GameManager.BroadcastGameEvent(new GameEvent(GameEventListener.stringEvents.BeginTurn.ToString()), gameObject);
    }
    #endregion

    #endregion
}
