/*
 * Coroutine mover for card-like objects: reparents to a start parent, optionally jumps to a start
 * point, then tweens position and optionally rig rotation, scale and CanvasGroup alpha toward a
 * destination. Any DragHandler is paused meanwhile. Unlike CardCtrl.MoveFrom it can fade, takes a
 * duration, and does not rescale on arrival.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;


public class MoveCtrl : MonoBehaviour
{
    // Rotation spécifie here _____________
    public enum Rotation
    {
        noChange,
        forceFront,
        forceBack
    }


    public IEnumerator MoveFrom(GameObject destination, Rotation destinationRotation, bool scaleDest, float finalAlpha, GameObject fromParent, Vector3 fromPosition, float duration = 0.25f)
    {
        bool saveState = false;

        if (this.GetComponent<DragHandler>() != null)
        {
            saveState = GetComponent<DragHandler>().enabled;
            GetComponent<DragHandler>().enabled = false;
        }

        transform.SetParent(fromParent.transform, true);

        if (fromPosition != Vector3.zero)
        {
            transform.position = fromPosition;
        }

        SoundManager.PlaySFX(SoundManager.Load("deal_cards_" + Random.Range(1, 15).ToString()));
        Tween t = transform.DOMove(destination.transform.position, duration).OnComplete(() =>
      transform.SetParent(destination.transform, true));

        if (destinationRotation == Rotation.forceFront)
        {
            t = transform.Find("rig").DOLocalRotate(new Vector3(0, 0, 0), duration);
        }
        else if (destinationRotation == Rotation.forceBack)
        {
            t = transform.Find("rig").DOLocalRotate(new Vector3(0, 180, 0), duration);
        }

        if (scaleDest)
        {
            t = transform.DOScale(transform.GetComponent<SimpleScaleToFit>().CalculateScaling(destination), duration);
        }

        // A negative finalAlpha skips the fade; 0 or more starts a CanvasGroup alpha tween, which
        // becomes the one awaited.
        if (finalAlpha >= 0)
        {
            t = gameObject.GetComponent<CanvasGroup>().DOFadeExtended(finalAlpha, duration);
        }

        // Waits only on the last tween assigned to t; all start together with the same duration.
        yield return t.WaitForCompletion();

        transform.position = destination.transform.position;


        if (this.GetComponent<DragHandler>() != null)
        {
            this.GetComponent<DragHandler>().enabled = saveState;
        }
    }

    /// <summary>
    /// Passes Vector3.zero, so the object starts from where it already is.
    /// </summary>
    public IEnumerator Move(GameObject destination, Rotation destinationRotation, bool scale, float finalAlpha, GameObject fromParent, float duration = 0.25f)
    {
        yield return StartCoroutine(MoveFrom(destination, destinationRotation, scale, finalAlpha, fromParent, Vector3.zero, duration));
    }
}
