using UnityEngine;
using DG.Tweening;

/// <summary>
/// Base of the menu screens: each screen is a scene whose content sits under ScreenGroup, faded in
/// by the screen itself and out when it moves on to the next one.
/// </summary>
public class BaseController : MonoBehaviour
{
    public CanvasGroup ScreenGroup;

    /// <summary>
    /// Fades the screen out, then loads the next screen.
    /// </summary>
    public void GoToNextScreen(string screenName)
    {
        ScreenGroup.DOFadeExtended(0f, 0.5f).OnComplete(() => SwitchToNextScreen(screenName));
    }

    /// <summary>
    /// Loads the next screen at once, for a screen that has already faded out.
    /// </summary>
    public void SwitchToNextScreen(string screenName)
    {
        Application.LoadLevel(screenName);
    }
}
