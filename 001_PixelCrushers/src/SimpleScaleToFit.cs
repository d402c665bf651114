using UnityEngine;

/// <summary>
/// Scales a card uniformly so that its rect fits inside the rect of the object that holds it.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class SimpleScaleToFit : MonoBehaviour
{
    public void CalculateAndApplyScaling()
    {
        transform.localScale = CalculateScaling(transform.parent.gameObject);
    }

    /// <summary>
    /// The scale that fits this rect in the destination's rect, keeping the card's proportions.
    /// </summary>
    public Vector3 CalculateScaling(GameObject destination)
    {
        Rect size = ((RectTransform)transform).rect;
        Rect box = ((RectTransform)destination.transform).rect;
        float scale = Mathf.Min(box.width / size.width, box.height / size.height);

        return new Vector3(scale, scale, 1f);
    }
}
