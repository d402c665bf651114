/*
 * Builds the login scene as a menu screen whose controller receives a reference to each widget it
 * drives. The login window holds a form at alpha 0 with login and password fields, plus a
 * LoadingConnection group. The larger account-creation window holds seven inputs, a civility
 * dropdown, three birthday dropdowns and a LoadingCreating group at alpha 0. Buttons call the
 * controller's Connect, GoToAccountCreation, CreateAccount and CancelAccountCreation.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void RegisterLogin()
    {
        Engine.Scenes["LoginScreen"] = LoginScreen;
    }

    /// <summary>The login window and the account-creation window that slides in over it.</summary>
    static void LoginScreen()
    {
        // Screen creates the canvas, the controller and its ScreenGroup at alpha 0, and both
        // windows are then built inside that group.
        LoginScreenController login = Screen<LoginScreenController>("LoginScreen");
        GameObject group = login.ScreenGroup.gameObject;

        login.LoginWindow = Build.Child(group, "LoginWindow");
        login.LoginWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 300);
        login.LoginForm = Build.Add<CanvasGroup>(login.LoginWindow, "LoginForm");
        login.LoginForm.alpha = 0f;
        GameObject form = login.LoginForm.gameObject;
        login.Login = Build.Add<InputField>(form, "Login");
        login.Password = Build.Add<InputField>(form, "Password");
        login.LoginFirstSelection = login.Login.gameObject;
        Build.Text(Build.Button(form, "Connect", login.Connect).gameObject, "Text", "Connexion");
        login.AccountCreationButton = Build.Button(form, "AccountCreation", login.GoToAccountCreation).gameObject;
        Build.Text(login.AccountCreationButton, "Text", "Créer un compte");
        login.LoadingConnection = Build.Add<CanvasGroup>(login.LoginWindow, "LoadingConnection");

        login.AccountCreationWindow = Build.Child(group, "AccountCreationWindow");
        login.AccountCreationWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 500);
        login.CreationForm = Build.Child(login.AccountCreationWindow, "CreationForm");
        Build.Add<CanvasGroup>(login.CreationForm);
        GameObject layout = Build.Child(login.CreationForm, "FormLayout");
        // Each input is named with an _InputField suffix; the two Name/ entries share the Name
        // path with the civility dropdown.
        foreach (string field in new[] { "Mail", "Pass", "Login", "Name/LastName", "Name/FirstName", "Zipcode", "City" })
            Build.Add<InputField>(layout, field + "_InputField");
        // This names the Mail field that the loop built, which becomes the first selection of the
        // creation form.
        login.AccountCreationFirstSelection = Build.Child(layout, "Mail_InputField");
        Dropdown(layout, "Name/CivilityDropdown", "M.", "Mme");
        // The birthday dropdowns are passed no options, so params gives an empty list and they
        // start with none.
        foreach (string d in new[] { "DropdownDay", "DropdownMonth", "DropdownYears" })
            Dropdown(layout, "Birthday/Dropdowns/" + d);
        Build.Text(Build.Button(login.CreationForm, "Create", login.CreateAccount).gameObject, "Text", "Valider");
        Build.Text(Build.Button(login.CreationForm, "Cancel", login.CancelAccountCreation).gameObject, "Text", "Annuler");
        login.LoadingCreating = Build.Child(login.AccountCreationWindow, "LoadingCreating");
        Build.Add<CanvasGroup>(login.LoadingCreating).alpha = 0f;
    }

    /// <summary>A dropdown showing its chosen option in its Label.</summary>
    static void Dropdown(GameObject parent, string path, params string[] options)
    {
        Dropdown dropdown = Build.Add<Dropdown>(parent, path);
        // The Label text becomes captionText, where Dropdown shows the chosen option. AddOptions
        // appends, so passing M. and Mme gives a list of two entries.
        dropdown.captionText = Build.Text(dropdown.gameObject, "Label");
        dropdown.AddOptions(new List<string>(options));
    }
}
