using UnityEngine;
using DG.Tweening;
using System.Collections;

/// <summary>
/// Shows a clicked card large: the card flies into the window's "Card" slot and, when the window is
/// closed, back to where it was; then messageReceiver gets OnEndCardClicked.
/// </summary>
public class CardShowerUI : MonoBehaviour
{
    public GameObject card;
    public GameObject messageReceiver;

    private GameObject _source;

    #region My Methods

    public virtual void Init()
    {
        // The card's current parent is remembered so Quit can move it back there.
        _source = card.transform.parent.gameObject;

        transform.Find("Background").GetComponent<CanvasGroup>().alpha = 0;
        StartCoroutine(DoJob());
    }

    /// <summary>
    /// Do the animation and open the window
    /// </summary>
    private IEnumerator DoJob()
    {
        // A negative alpha keeps the card's own transparency (the kitchen dims owned cards).
        yield return StartCoroutine(card.GetComponent<MoveCtrl>().Move(transform.Find("Card").gameObject, MoveCtrl.Rotation.noChange, true, -1, transform.root.gameObject, 0.25f));
        transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(1f, .5f);
    }

    #region UI Buttons

    public void OnClickClose()
    {
        StartCoroutine(Quit());
    }

    protected IEnumerator Quit()
    {
        //Move back the card, close the window
        Coroutine move = StartCoroutine(card.GetComponent<MoveCtrl>().Move(_source, MoveCtrl.Rotation.noChange, true, -1, transform.root.gameObject, 0.25f));
        Tween t = transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(0, .5f);
        yield return move;
        yield return t.WaitForCompletion();
        gameObject.SetActive(false);

        if (messageReceiver)
            messageReceiver.SendMessage("OnEndCardClicked");
    }
    #endregion

    #endregion
}
