/*
 * First menu screen. When not returning from a game, it fades in, shows the title, and after about
 * 3 s moves on by itself. It goes to the login screen, or straight to the main menu when saves are
 * local.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class WelcomeScreenController : BaseController
{
    public CanvasGroup Title;
    public Text Instruction;

    /// <summary>
    /// Set when the title fade finishes. Together with hasAlreadyBeCalled, it makes Update call
    /// OnClickAnywhere only once.
    /// </summary>
    bool isInit = false;
    private bool hasAlreadyBeCalled = false;


    void Start () {
        Singleton<GameManager>.Instance.inMenu = true;
        if (Singleton<GameManager>.Instance.backFromGame)
        {
            // Clearing the flag means the next visit plays the welcome sequence again.
            Singleton<GameManager>.Instance.backFromGame = false;
            GoToNextScreen("MainScreen");
        }
        else
        {
            Singleton<GameManager>.Instance.FadeManager.FadeIn(1f, InitSequence);
        }
    }

    public void InitSequence()
    {
        Sequence seq = DOTween.Sequence();        
        seq.AppendInterval(1f).
            Append(Title.DOFadeExtended(1f, 2f)).
            AppendCallback(()=>isInit = true);
    }

    void Update()
    {
        if(isInit && !hasAlreadyBeCalled)
        {
            OnClickAnywhere();
            hasAlreadyBeCalled = true;
        }
    }

    public void OnClickAnywhere()
    {
        if (!ConfigManager.Configuration.localSave)
        {
            GoToNextScreen("LoginScreen");
        }
        else
        {
            GoToNextScreen("MainScreen");
        }
    }
}
