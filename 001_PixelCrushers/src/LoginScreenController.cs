/*
 * Drives the login screen. It places and fades the login and account-creation windows, sends
 * credentials or new-account details through WebServiceManager coroutines, and reacts to the
 * results that arrive as GameManager events. Each request subscribes a handler just before its
 * coroutine starts, and that handler unsubscribes on the first matching result. Popups report back
 * through OnClickPopupOneButton, which either restores the creation form or reruns Start to reset
 * the whole screen. When the configuration asks for an external creation URL, a two-button popup
 * offers to open it instead of the form.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static WebServiceManager;

public class LoginScreenController : BaseController {

    public InputField Login;
    public InputField Password;
    public CanvasGroup LoginForm;
    public CanvasGroup LoadingConnection;
    public GameObject AccountCreationButton;

    public GameObject AccountCreationWindow;
    public GameObject LoginWindow;
    public GameObject CreationForm;
    public GameObject LoadingCreating;

    public GameObject LoginFirstSelection;
    public GameObject AccountCreationFirstSelection;

    private void Start () {

        // Parks the creation window just past the right edge. With a 1920-pixel screen and an
        // 800-wide window, its centre x is 1920 + 400 = 2320. GoToAccountCreation slides it in
        // from here, and CancelAccountCreation sends it back to the same spot.
        AccountCreationWindow.GetComponent<RectTransform>().position = new Vector3(Screen.width
            + AccountCreationWindow.GetComponent<RectTransform>().sizeDelta.x / 2,
            Screen.height / 2f - 55,
            0f);

        // Start is also rerun from popups, so this re-centres a login window that
        // GoToAccountCreation had moved off to the left.
        LoginWindow.GetComponent<RectTransform>().position = new Vector3(Screen.width / 2f, Screen.height / 2f - 25, 0f);


        // Connect left the loading indicator visible, so a rerun must hide it again.
        LoadingConnection.alpha = 0;
        LoadingConnection.gameObject.SetActive(false);

        LoginForm.DOFadeExtended(1f, 0.5f);
        LoginForm.gameObject.SetActive(true);

        ScreenGroup.DOFadeExtended(1f, 0.5f);


        AccountCreationWindow.SetActive(false);
        LoginWindow.SetActive(true);

        // Setting both the default and the current selection moves keyboard and gamepad focus to
        // the login's first field right away.
        GameObject.Find("EventSystem").GetComponent<EventSystem>().firstSelectedGameObject = LoginFirstSelection;
        GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(LoginFirstSelection);

        // The creation button is hidden only when no creation URL is set and URL mode is off.
        // Either a URL or URL mode keeps it visible.
        if(string.IsNullOrEmpty(ConfigManager.Configuration.accountCreationUrl) && !ConfigManager.Configuration.useAccountCreationURL)
        {
            AccountCreationButton.SetActive(false);
        }
    }

    public void Connect()
    {
        // The form fades out and the loading indicator fades in before CheckInput starts the
        // request, so the 1 s transition always runs before the credentials are sent.
        Sequence seq = DOTween.Sequence();
        seq.Append(LoginForm.DOFadeExtended(0f, 0.5f)).
            AppendCallback(() => LoginForm.gameObject.SetActive(false)).
            AppendCallback(() => LoadingConnection.gameObject.SetActive(true)).
            Append(LoadingConnection.DOFadeExtended(1f, 0.5f)).
            AppendCallback(CheckInput);
    }

    void CheckInput()
    {
        // A coroutine is needed because Authentification waits both on the web request and on the
        // fade.
        StartCoroutine(Authentification());
    }


    /// <summary>
    /// Unsubscribes on the first connection result it receives, so it handles exactly one
    /// connection attempt per subscription.
    /// </summary>
    void ConnexionEventHandler(GameEvent evt, System.Object sender)
    {
        // Events of other types that reach this shared handler are ignored and keep the
        // subscription alive.
        ConnectPlayerEvent connectEvent = evt as ConnectPlayerEvent;
        if (connectEvent == null)
            return;
        GameManager.gameEventHandler -= ConnexionEventHandler;
        if (connectEvent.eventName == "PlayerConnected")
        {
        }
        else if (connectEvent.eventName == "ConnectPlayerError")
        {
            // Pressing OK on this popup lands in the else branch of OnClickPopupOneButton, which
            // reruns Start and brings the login form back.
            Singleton<GameManager>.Instance.PopupErrorOneButton("Problème d'authentification", "Impossible de se connecter au compte utilisateur. Veuillez vérifier vos paramètres ainsi que la connexion à internet", "OK", this.gameObject);
        }
    }

    System.Collections.IEnumerator Authentification()
    {
        // Subscribing before the request starts means a result raised during ConnectCoroutine is
        // not missed.
        GameManager.gameEventHandler += ConnexionEventHandler;
        yield return StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.ConnectCoroutine(Login.text, Password.text));

        // The screen fades out whether or not the login worked. On failure, Start fades it back in
        // once the error popup is acknowledged.
        ScreenGroup.DOFadeExtended(0f, 0.5f);
        yield return new WaitForSeconds(0.5f);

        // IsConnected is read after the 0.5 s wait, and only a successful connection leads to
        // MainScreen.
        if (Singleton<GameManager>.Instance.WebServiceManager.IsConnected)
        {
            SwitchToNextScreen("MainScreen");
        }
    }


    public void GoToAccountCreation()
    {
        if(ConfigManager.Configuration.useAccountCreationURL)
        {
            // The ALL_NO text is on button 1, which does nothing. The ALL_YES text is on button 2,
            // which opens the URL and quits.
            Singleton<GameManager>.Instance.PopupErrorTwoButtons(DialogueManager.GetLocalizedText("MENU_LOGIN_ACCOUNTCREATION"), DialogueManager.GetLocalizedText("MENU_LOGIN_ACCOUNTCREATION2"), DialogueManager.GetLocalizedText("ALL_NO"), DialogueManager.GetLocalizedText("ALL_YES"), gameObject);
            return;
        }
        // The options are rebuilt on every visit, and each dropdown is cleared first.
        InitBirthdayDropdowns();
        CreationForm.SetActive(true);
        // A creation that succeeded earlier left the form faded out.
        CreationForm.GetComponent<CanvasGroup>().alpha = 1f;
        LoadingCreating.SetActive(false);
        // Slides the login window until its centre is half its width left of zero, fully
        // off-screen. It is deactivated only when the move ends.
        LoginWindow.transform.DOMoveX(-LoginWindow.GetComponent<RectTransform>().sizeDelta.x / 2, 0.5f).OnComplete(() => 
        LoginWindow.SetActive(false)
        );

        AccountCreationWindow.SetActive(true);
        AccountCreationWindow.transform.DOMoveX(Screen.width / 2f, 0.5f);

        GameObject.Find("EventSystem").GetComponent<EventSystem>().firstSelectedGameObject = AccountCreationFirstSelection;
        GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(AccountCreationFirstSelection);
    }

    void InitBirthdayDropdowns()
    {
        Dropdown DayDropdwon = CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownDay").GetComponent<Dropdown>();
        List<string> day = new List<string>();
        for (int i = 1; i <= 31; i++)
        {
            // Gives the two-digit days 01 to 31, the same 31 entries for every month.
            day.Add(string.Format("{0:00}", i));
        }
        DayDropdwon.ClearOptions();
        DayDropdwon.AddOptions(day);


        Dropdown monthDropdwon = CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownMonth").GetComponent<Dropdown>();
        List<string> month = new List<string>();
        // MonthNames holds 13 entries, the last one empty, so removing it leaves the 12 French
        // month names.
        month.AddRange(new CultureInfo("fr-FR").DateTimeFormat.MonthNames);
        month.RemoveAt(month.Count-1);

        monthDropdwon.ClearOptions();
        monthDropdwon.AddOptions(month);


        Dropdown yearDropdwon = CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownYears").GetComponent<Dropdown>();
        List<string> year = new List<string>();
        // Years run from the current year back 100 years, 101 entries in all, newest first.
        for (int i = DateTime.Now.Year; i >= DateTime.Now.Year - 100; i--)
        {
            year.Add(i.ToString());
        }
        yearDropdwon.ClearOptions();
        yearDropdwon.AddOptions(year);
    }

    public void CancelAccountCreation()
    {
        // Mirrors GoToAccountCreation. The creation window returns to the off-screen right
        // position set in Start and is deactivated there, while the login window slides back to
        // the centre.
        AccountCreationWindow.transform.DOMoveX(Screen.width + AccountCreationWindow.GetComponent<RectTransform>().sizeDelta.x / 2, 0.5f).
            OnComplete(() => AccountCreationWindow.SetActive(false));

        LoginWindow.SetActive(true);
        LoginWindow.transform.DOMoveX(Screen.width / 2f, 0.5f);

        GameObject.Find("EventSystem").GetComponent<EventSystem>().firstSelectedGameObject = LoginFirstSelection;
        GameObject.Find("EventSystem").GetComponent<EventSystem>().SetSelectedGameObject(LoginFirstSelection);
    }

    public void CreateAccount()
    {
        // Nothing is sent unless every checked input field holds text.
        if (CheckAccountCreationInput())
        {
            AccountCreationParam parameters = new AccountCreationParam();
            FillAccountCreationParameters(ref parameters);

            // The form stays hidden and the loading panel stays shown until AccountCreated's popup
            // is acknowledged.
            CreationForm.GetComponent<CanvasGroup>().DOFade(0f, 0.2f).OnComplete(()=> CreationForm.SetActive(false));

            LoadingCreating.SetActive(true);
            LoadingCreating.GetComponent<CanvasGroup>().DOFade(1f, 0.2f);

            // AccountCreated unsubscribes itself on its first creation result, so one
            // subscription per request.
            GameManager.gameEventHandler += AccountCreated;
            StartCoroutine(Singleton<GameManager>.Instance.WebServiceManager.AccountCreationCoroutine(parameters));
        }
        else
        {
            // OnClickPopupOneButton matches this exact title to restore the form, so the two
            // strings must stay identical.
            Singleton<GameManager>.Instance.PopupErrorOneButton("Champs Obligatoire", "Veuillez remplir tout les champs afin de pouvoir créer votre compte", "Ok", gameObject);
        }
    }

    private void FillAccountCreationParameters(ref WebServiceManager.AccountCreationParam parameters)
    {
        // The birthday is built from the dropdown labels as day/month/year. Day "07", month "mars"
        // and year "1990" give "07/03/1990".
        Transform dropdownDay = CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownDay/Label");
        parameters.birthday = dropdownDay.GetComponent<Text>().text + "/";
        string monthString = (CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownMonth/Label").GetComponent<Text>()).text;
        // Parsing the French month name with the MMMM pattern in fr-FR turns it back into 1 to 12.
        // The names must therefore match those set in InitBirthdayDropdowns.
        parameters.birthday += string.Format("{0:00}", DateTime.ParseExact(monthString, "MMMM", new CultureInfo("fr-FR")).Month) + "/";
        parameters.birthday += (CreationForm.transform.Find("FormLayout/Birthday/Dropdowns/DropdownYears/Label").GetComponent<Text>()).text;

        Transform dropdownCivility = CreationForm.transform.Find("FormLayout/Name/CivilityDropdown/Label");
        parameters.civility = dropdownCivility.GetComponent<Text>().text;
        // The form has no sponsor field, so the sponsor email is always sent empty.
        parameters.sponsoremail = string.Empty;

        InputField[] inputFields = CreationForm.GetComponentsInChildren<InputField>();
        foreach (InputField input in inputFields)
        {
            // Fields are matched by GameObject name, so a renamed field leaves its parameter
            // unset.
            switch (input.name)
            {
                case "Mail_InputField":
                    parameters.email = input.text;
                    break;
                case "Pass_InputField":
                    parameters.password = input.text;
                    break;
                case "Login_InputField":
                    parameters.nickname = input.text;
                    break;
                case "LastName_InputField":
                    parameters.lastname = input.text;
                    break;
                case "FirstName_InputField":
                    parameters.firstname = input.text;
                    break;
                case "Zipcode_InputField":
                    parameters.zip = input.text;
                    break;
                case "City_InputField":
                    parameters.city = input.text;
                    break;
            }
        }

    }

    void AccountCreated(GameEvent evt, System.Object Sender)
    {
        // Any other event passes through and keeps the subscription.
        if (evt.eventName != "AccountCreated" && evt.eventName != "AccountCreationError")
            return;
        GameManager.gameEventHandler -= AccountCreated;
        if (evt.eventName == "AccountCreated")
        {
            // OnClickPopupOneButton does not match this title, so its OK reruns Start and returns
            // to the login window.
            Singleton<GameManager>.Instance.PopupErrorOneButton("Compte créé", "Votre compte à bien été créé. Vous pouvez maintenant vous connecter avec l'e-mail et le mot de passe que vous avez utilisé lors de l'inscription.", "Ok", gameObject);
        }
        else if (evt.eventName == "AccountCreationError")
        {
            Singleton<GameManager>.Instance.PopupErrorOneButton("Erreur lors de la creation du compte", "il y a eu une erreur lors de la création de votre compte. Verifiez les informations que vous avez fourni ainsi que votre connexion.", "Ok", gameObject);
        }
    }

    bool CheckAccountCreationInput()
    {
        // Without includeInactive, only fields on active objects are returned. Any one of them
        // left empty fails the check, whatever its name.
        InputField[] inputFields = CreationForm.GetComponentsInChildren<InputField>();
        foreach (InputField input in inputFields)
        {
            if(string.IsNullOrEmpty(input.text))
            {
                return false;
            }
        }
        return true;
    }

    public void OnClickPopupOneButton(PopupOneButton popup)
    {
        // Popups other than the shared system popup are ignored.
        if (popup == Singleton<GameManager>.Instance.SystemPopupOB)
        {
            if(popup.title == "Champs Obligatoire" || popup.title == "Erreur lors de la creation du compte")
            {
                // For the two form errors, the loading panel fades out and the form fades back in
                // with its entered values.
                LoadingCreating.GetComponent<CanvasGroup>().DOFade(0f, 0.2f).OnComplete(() => LoadingCreating.SetActive(false));
                CreationForm.SetActive(true);
                CreationForm.GetComponent<CanvasGroup>().DOFade(1f, 0.2f);
            }
            else
            {
                // Any other title resets the screen to its starting login layout, including the
                // authentication error and the creation confirmation.
                Start();
            }
        }
    }

    public void OnClickPopupTwoButtonsButton1(PopupTwoButtons popup)
    {
        // The first button only closes the offer to open the external creation page.
        if (popup == Singleton<GameManager>.Instance.SystemPopupTB)
        {
            
        }
    }

    public void OnClickPopupTwoButtonsButton2(PopupTwoButtons popup)
    {
        if (popup == Singleton<GameManager>.Instance.SystemPopupTB)
        {
            // Opens the configured creation page in the browser, then quits the application.
            Application.OpenURL(ConfigManager.Configuration.accountCreationUrl);
            Application.Quit();
        }
    }
}
