using UnityEngine;
using DG.Tweening;

/// <summary>
/// The game's tween shortcuts.
/// </summary>
public static class DOTweenExtended
{
    /// <summary>
    /// Fades the group's alpha from its current value to endValue over duration seconds.
    /// </summary>
    public static Tweener DOFadeExtended(this CanvasGroup target, float endValue, float duration)
    {
        return target.DOFade(endValue, duration);
    }
}
