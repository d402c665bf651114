/*
 * Runs the main menu. Intro drops the title and unrolls the parchment before fading the screen in.
 * Each menu action first plays Outro, the same steps reversed, before loading the next screen.
 * Disconnecting goes through WebServiceManager with a one-shot GameManager event handler. It
 * returns to the login screen only once the service reports it is no longer connected.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MainScreenController : BaseController {

    public Button disconnectButton;
    public Button quitButton;

    void Start()
    {
        // With local saves the disconnect button is hidden. Otherwise it is usable only while
        // connected.
        if (!ConfigManager.Configuration.localSave)
        {
            disconnectButton.interactable = Singleton<GameManager>.Instance.WebServiceManager.IsConnected;
        }
        else
        {
            disconnectButton.gameObject.SetActive(false);
        }

        StartCoroutine(Intro());
    }

    System.Collections.IEnumerator PlayCoroutine()
    {
        yield return StartCoroutine(Outro());
        GoToNextScreen("LoadScreen");
    }

    public void Play()
    {
        StartCoroutine(PlayCoroutine());
    }

    System.Collections.IEnumerator OptionsCoroutine()
    {
        yield return StartCoroutine(Outro());
        GoToNextScreen("OptionScreen");
    }

    public void Options()
    {
        StartCoroutine(OptionsCoroutine());
    }

    System.Collections.IEnumerator DisconnectCoroutine()
    {
        // The outro runs before the request so the menu is already hidden; if disconnection fails,
        // the error popup's OK replays the intro (OnClickPopupOneButton).
        yield return StartCoroutine(Outro());
        // Subscribing just before the request means its result event is caught.
        GameManager.gameEventHandler += DisconnexionEventHandler;
        yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.DisconnectCoroutine());
        if (!Singleton<GameManager>.Instance.WebServiceManager.IsConnected)
        {
            GoToNextScreen("LoginScreen");
        }
    }

    public void Disconnect()
    {
        StartCoroutine(DisconnectCoroutine());
    }

    void DisconnexionEventHandler(GameEvent evt, System.Object sender)
    {
        WebServiceManager.DisconnectPlayerEvent disconnectEvent = evt as WebServiceManager.DisconnectPlayerEvent;
        GameManager.gameEventHandler -= DisconnexionEventHandler;
        if (disconnectEvent.eventName == "PlayerDisconnected")
        {
        }
        else if (disconnectEvent.eventName == "DisconnectPlayerError")
        {
            Singleton<GameManager>.Instance.PopupErrorOneButton("Problème lors de la déconnexion", "La déconnexion a échouée. Vérifie ta connexion", "OK", gameObject);
        }
    }

    //INTRO
    System.Collections.IEnumerator Intro()
    {
        yield return new WaitForSeconds(0.5f);

        RectTransform rt = GameObject.Find("TitleGroup").GetComponent<RectTransform>();
        // Moves the title 134 units down from its current position, and Outro moves it 134 back
        // up. An Intro that does not follow an Outro or the first display would therefore shift
        // the title.
        rt.DOAnchorPos(new Vector2(0.0f, rt.anchoredPosition.y - 134), 0.5f).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(0.5f);

        rt = GameObject.Find("Parchemin").GetComponent<RectTransform>();
        // Grows the parchment to 511 units tall, and Outro shrinks it back to 0.
        rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 511.0f), 0.5f, true).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(0.5f);
        // The buttons fade in only after both 0.5 s animations, about 1.5 s after Start.
        ScreenGroup.DOFadeExtended(1f, 0.5f);
    }


    //OUTRO
    System.Collections.IEnumerator Outro()
    {
        //Fade everything
        ScreenGroup.DOFadeExtended(0f, 0.5f);
        // The waits match the tween lengths, so Outro takes 2 s. Callers that yield on it switch
        // screens only after the whole sequence.
        yield return new WaitForSeconds(0.5f);

        RectTransform rt = GameObject.Find("Parchemin").GetComponent<RectTransform>();
        rt.DOSizeDelta(new Vector2(rt.sizeDelta.x, 0.0f), 0.5f, true).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(0.5f);

        rt = GameObject.Find("TitleGroup").GetComponent<RectTransform>();
        rt.DOAnchorPos(new Vector2(0.0f, rt.anchoredPosition.y + 134), 0.5f).SetEase(Ease.OutBounce);

        yield return new WaitForSeconds(0.5f);
    }

    public void OnClickPopupOneButton(PopupOneButton popup)
    {
        if (popup == Singleton<GameManager>.Instance.SystemPopupOB)
        {
            // Rerunning Start refreshes the disconnect button and replays Intro after the Outro
            // played by the failed disconnection.
            Start();
        }
    }

    public void QuitApplication()
    {
        Application.Quit();
    }
}
