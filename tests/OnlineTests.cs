/*
 * Runs the game with localSave off against a local WebServer.Server. Requests pass through an
 * HttpListener that records each action and parsed form, then forwards the body to whichever
 * server _target names and relays the reply. The constructor creates the account directly on the
 * server, so every test can log in. DropSession points forwarding at a newly started server that
 * does not know the session. Count and Sent read the records under a lock because the relay loop
 * appends from a worker thread. Post and Token call the first server directly, bypassing the
 * record.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading.Tasks;
using System.Web;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Online mode (localSave false) against the web service stand-in, through a proxy that keeps each form posted.</summary>
public class OnlineTests : IDisposable
{
    const string Form = "LoginScreen/ScreenGroup/LoginWindow/LoginForm/";
    const string Creation = "LoginScreen/ScreenGroup/AccountCreationWindow/CreationForm/";

    /// <summary>
    /// Start returns the server itself, so it is created and started in one field initializer; each
    /// FreePort call picks its own port.
    /// </summary>
    readonly WebServer.Server _server = new WebServer.Server(FreePort()).Start();
    readonly HttpListener _proxy = new HttpListener();
    readonly List<(string action, NameValueCollection form)> _sent = new List<(string, NameValueCollection)>();
    readonly string _url = "http://127.0.0.1:" + FreePort() + "/";
    /// <summary>
    /// Written by DropSession on the test thread and read by the relay loop on another, hence
    /// volatile.
    /// </summary>
    volatile string _target;
    /// <summary>
    /// Only set by DropSession; Dispose stops it when present.
    /// </summary>
    WebServer.Server _fresh;
    static readonly HttpClient Http = new HttpClient();

    public OnlineTests()
    {
        _target = _server.Url;
        // Sent before the listener starts and straight to the server, so account creation never
        // appears in _sent.
        Post("createaccount", ("email", "ana@x.fr"), ("password", "pw"));
        _proxy.Prefixes.Add(_url);
        _proxy.Start();
        Task.Run(() =>
        {
            while (_proxy.IsListening)
            {
                HttpListenerContext c;
                // GetContext blocks until a request arrives; once Dispose closes the listener it
                // throws, which ends the loop.
                try { c = _proxy.GetContext(); } catch (Exception) { return; }
                string body = new StreamReader(c.Request.InputStream).ReadToEnd();
                // The action is the URL path without slashes, and the form is the urlencoded body,
                // parsed before forwarding.
                lock (_sent) _sent.Add((c.Request.Url.AbsolutePath.Trim('/'), HttpUtility.ParseQueryString(body)));
                var content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                // Forwarding is synchronous and relays only the reply body, so the game's request
                // stays pending until the target server answers.
                byte[] reply = Http.PostAsync(_target + c.Request.Url.AbsolutePath.Trim('/'), content).Result.Content.ReadAsByteArrayAsync().Result;
                c.Response.OutputStream.Write(reply, 0, reply.Length);
                c.Response.Close();
            }
        });
    }

    public void Dispose()
    {
        _proxy.Close();
        _server.Stop();
        _fresh?.Stop();
    }

    /// <summary>Sends the game's requests to a server that has just started, where its session is unknown.</summary>
    void DropSession()
    {
        _fresh = new WebServer.Server(FreePort()).Start();
        _target = _fresh.Url;
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS choose a free port; it is read and released for the server or
        // listener to bind again.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    void Boot(Action<ConfigManager.Config> configure = null)
    {
        // configure runs after the defaults, so a test can override any field, including the URL.
        // Online mode opens on LoginScreen rather than the main menu.
        Play.Boot(c => { c.localSave = false; c.webServiceUrl = _url; configure?.Invoke(c); });
        Assert.Equal("LoginScreen", Application.loadedLevelName);
        Engine.Run(1);
    }

    /// <summary>A request made straight to the server, as another device of the player would.</summary>
    string Post(string action, params (string key, string value)[] fields) =>
        Http.PostAsync(_server.Url + action, new FormUrlEncodedContent(fields.ToDictionary(f => f.key, f => f.value))).Result.Content.ReadAsStringAsync().Result;

    /// <summary>
    /// Logs in directly and reads the token property of the JSON reply, for direct calls that need
    /// a session.
    /// </summary>
    string Token() => JsonDocument.Parse(Post("connect", ("login", "ana@x.fr"), ("password", "pw"))).RootElement.GetProperty("token").GetString();

    void ToLoadScreen()
    {
        Boot();
        LogIn("ana@x.fr", "pw");
        Play.Click("MainScreen/ScreenGroup/Play");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == "LoadScreen", 10), "load screen");
        Engine.Run(1);
    }

    /// <summary>Logs in and starts a new game from the first slot, in the centre level.</summary>
    void NewGame()
    {
        ToLoadScreen();
        Play.Click("LoadScreen/ScreenGroup/Slot1/Info");
        // The first recorded savegame marks the new game as started, since a new game saves as it
        // begins.
        Play.Assert(Engine.RunUntil(() => Count("savegame") > 0, 10), "world");
    }

    int Count(string action)
    {
        // Both readers lock _sent, as the relay loop appends to it concurrently; Last throws when
        // nothing with that action was recorded.
        lock (_sent) return _sent.Count(s => s.action == action);
    }

    NameValueCollection Sent(string action)
    {
        lock (_sent) return _sent.Last(s => s.action == action).form;
    }

    /// <summary>Logs in; otherEvent is a game event broadcast while the request is pending.</summary>
    static void LogIn(string email, string password, string otherEvent = null)
    {
        Input(Form + "Login").text = email;
        Input(Form + "Password").text = password;
        Play.Click(Form + "Connect");
        // Waiting for LoadingConnection to reach full alpha ensures the request is in flight
        // before the extra event is broadcast.
        if (otherEvent != null)
        {
            Play.Assert(Engine.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoginScreenController>().LoadingConnection.alpha == 1f, 2), "request");
            GameManager.BroadcastGameEvent(new GameEvent(otherEvent), null);
        }
        // Stops at whichever comes first, a popup or MainScreen, within 5 seconds; the extra 1.5
        // seconds lets fades finish.
        Engine.RunUntil(() => Popup() != null || Application.loadedLevelName == "MainScreen", 5);
        Engine.Run(1.5f);
    }

    static InputField Input(string path) => GameObject.Find(path).GetComponent<InputField>();

    /// <summary>
    /// The cast to Component gives both operands of ?? a common type; a one-button popup is
    /// preferred when both exist.
    /// </summary>
    static Component Popup() =>
        (Component)UnityEngine.Object.FindObjectOfType<PopupOneButton>() ?? UnityEngine.Object.FindObjectOfType<PopupTwoButtons>();

    /// <summary>The shown popup's title, after clicking its button (the last one: "yes" on a two-button popup).</summary>
    static string ClickPopup()
    {
        Engine.Run(0.1f);
        Component popup = Popup();
        Play.Assert(popup != null, "popup");
        string title = popup.transform.Find("Background/Title").GetComponent<Text>().text;
        // Takes the last button, which confirms on a two-button popup.
        popup.GetComponentsInChildren<Button>().Last().onClick.Invoke();
        Engine.Run(1);
        return title;
    }

    [Fact]
    public void AWrongPasswordShowsItsPopupAndTheRightOneOpensMainScreenWithDisconnect()
    {
        // The HUDEnabled broadcast during the pending login does not change the outcome: a wrong
        // password still shows the authentication popup, and the login form is back at full alpha.
        // The right password opens MainScreen with an enabled Disconnect button.
        Boot();
        LogIn("ana@x.fr", "bad", "HUDEnabled");
        Assert.Equal("Problème d'authentification", ClickPopup());
        Assert.Equal("LoginScreen", Application.loadedLevelName);
        Assert.Equal(1f, GameObject.Find(Form.TrimEnd('/')).GetComponent<CanvasGroup>().alpha);

        LogIn("ana@x.fr", "pw");
        Assert.Equal("MainScreen", Application.loadedLevelName);
        Assert.True(UnityEngine.Object.FindObjectOfType<MainScreenController>().disconnectButton.interactable);
    }

    [Fact]
    public void AccountCreationChecksTheFieldsSendsTheFormAndTheAccountCanLogIn()
    {
        Boot();
        Play.Click(Form + "AccountCreation");
        Engine.Run(1);
        // Submitting the empty form shows the required-fields popup and the creation window stays
        // open.
        Play.Click(Creation + "Create");
        Assert.Equal("Champs Obligatoire", ClickPopup());
        Assert.True(GameObject.Find(Creation.TrimEnd('/')).activeSelf);

        foreach (InputField input in GameObject.Find(Creation.TrimEnd('/')).GetComponentsInChildren<InputField>())
            input.text = input.name == "Mail_InputField" ? "bob@x.fr" : input.name == "Pass_InputField" ? "pw2" : input.name;
        // The sent birthday shows the day and month indices are zero-based, so 4 becomes 05 and 2
        // becomes 03. The year index is the current year minus the expected year, so the year list
        // starts at the current year and counts down.
        GameObject.Find(Creation + "FormLayout/Birthday/Dropdowns/DropdownDay").GetComponent<Dropdown>().value = 4;
        GameObject.Find(Creation + "FormLayout/Birthday/Dropdowns/DropdownMonth").GetComponent<Dropdown>().value = 2;
        GameObject.Find(Creation + "FormLayout/Birthday/Dropdowns/DropdownYears").GetComponent<Dropdown>().value = DateTime.Now.Year - 2010;
        Play.Click(Creation + "Create");
        GameManager.BroadcastGameEvent(new GameEvent("HUDEnabled"), null); // before the result
        Engine.Run(1);
        Assert.Equal("Compte créé", ClickPopup());
        NameValueCollection sent = Sent("createaccount");
        Assert.Equal("05/03/2010", sent["birthday"]);
        // Civility is sent as M. even though no choice was made.
        Assert.Equal(("M.", "LastName_InputField", "Zipcode_InputField"), (sent["civility"], sent["lastname"], sent["zip"]));

        Play.Click(Form + "AccountCreation");
        Engine.Run(1);
        Assert.Equal(1f, GameObject.Find(Creation.TrimEnd('/')).GetComponent<CanvasGroup>().alpha);
        Play.Click(Creation + "Cancel");
        Engine.Run(1);
        LogIn("bob@x.fr", "pw2");
        Assert.Equal("MainScreen", Application.loadedLevelName);
    }

    [Fact]
    public void AccountCreationByUrlAsksFirstThenOpensThePageAndQuits()
    {
        // With useAccountCreationURL on, the button first asks through a two-button popup.
        // Confirming opens the configured URL once and quits the game.
        Boot(c => { c.useAccountCreationURL = true; c.accountCreationUrl = "http://127.0.0.1/signup"; });
        Play.Click(Form + "AccountCreation");
        Engine.Run(1);
        Assert.IsType<PopupTwoButtons>(Popup());
        ClickPopup();
        Assert.Equal(new[] { "http://127.0.0.1/signup" }, Engine.OpenedUrls);
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void DisconnectGoesBackToLoginAndARefusedOneShowsItsPopupAndTheMenu()
    {
        // A disconnect goes back to LoginScreen. After DropSession the server refuses it: the
        // error popup appears, MainScreen stays with its group at full alpha and Disconnect still
        // enabled, and the title sits at its intro rest position.
        Boot();
        LogIn("ana@x.fr", "pw");
        Play.Click("MainScreen/ScreenGroup/Disconnect");
        Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "LoginScreen", 5));
        Engine.Run(1);

        LogIn("ana@x.fr", "pw");
        DropSession();
        Play.Click("MainScreen/ScreenGroup/Disconnect");
        Engine.Run(2);
        Assert.Equal("Problème lors de la déconnexion", ClickPopup());
        Engine.Run(2);
        Assert.Equal("MainScreen", Application.loadedLevelName);
        MainScreenController main = UnityEngine.Object.FindObjectOfType<MainScreenController>();
        Assert.Equal(1f, main.ScreenGroup.alpha);
        Assert.True(main.disconnectButton.interactable);
        Assert.Equal(-134f, GameObject.Find("TitleGroup").GetComponent<RectTransform>().anchoredPosition.y, 2); // one intro
    }

    [Fact]
    public void SavingSendsThePointsThenTheSaveAndAFailedSaveShowsItsPopup()
    {
        NewGame();   // a new game saves as it starts
        // Within one save, the points request is recorded before the game save.
        lock (_sent) Assert.True(_sent.FindIndex(s => s.action == "savepoints") < _sent.FindIndex(s => s.action == "savegame"));
        NameValueCollection save = Sent("savegame");
        Assert.Equal(("0", LevelManager.CENTERLEVELSCENENAME), (save["slot"], save["lastlevel"]));
        // cartes carries the number of owned cards as text, and datas must not be empty.
        Assert.Equal(Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber().ToString(), save["cartes"]);
        Assert.False(string.IsNullOrEmpty(save["datas"]));

        // With the session unknown to the new server, both requests fail and each shows its own
        // popup.
        DropSession();
        Lua.Run("SaveGameNow()");
        Engine.Run(1);
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<PopupOneButton>().Length); // the points' and the game's, once each
        Assert.Equal("Problème lors de la sauvegarde", ClickPopup());
    }

    [Fact]
    public void UpdatePointsSetsOrAddsTheRatioOfTheGainAroundALoadAndASaveWhenRealtime()
    {
        NewGame();
        // The server first holds 7, 3 and 100. With pointModeAdd on, seriousgames becomes 10 * 1.5
        // = 15 and the other two keep their loaded values. With it off and the server at 20, the
        // gain is added: 20 + 15 = 35. With realtime off, 3 * 1.5 = 4.5 is truncated to 4 and kept
        // locally as 35 + 4 = 39, with no request sent.
        Post("savepoints", ("token", Token()), ("global", "7"), ("casualgames", "3"), ("seriousgames", "100"));
        ConfigManager.Configuration.updatePointsRealtime = true;
        ConfigManager.Configuration.pointModeAdd = true;
        ConfigManager.Configuration.ratioPointsNXP = 1.5f;
        Lua.Run("AddNutrixperience(10)");   // pointModeAdd: set to 10 * 1.5
        Engine.Run(1);
        NameValueCollection points = Sent("savepoints");
        Assert.Equal(("7", "3", "15"), (points["global"], points["casualgames"], points["seriousgames"]));

        ConfigManager.Configuration.pointModeAdd = false;
        Post("savepoints", ("token", Token()), ("global", "7"), ("casualgames", "3"), ("seriousgames", "20"));
        Lua.Run("AddNutrixperience(10)");   // added to the 20 loaded
        Engine.Run(1);
        Assert.Equal("35", Sent("savepoints")["seriousgames"]);

        ConfigManager.Configuration.updatePointsRealtime = false;
        // Counting all records shows that no request of any kind went out.
        int requests = _sent.Count;
        Lua.Run("AddNutrixperience(3)");   // 4.5 truncated, kept for the next save
        Engine.Run(1);
        Assert.Equal(requests, _sent.Count);
        Assert.Equal(39, Singleton<DatasManager>.Instance.Points.seriousgames_points);
    }

    [Fact]
    public void LoadScreenReadsTheServerSlotsAndLoadRestoresTheSave()
    {
        NewGame();
        // A Lua variable and an extra hour of play time mark this save. Moving the player onto
        // Warp loads the north level, which saves a second time.
        DialogueLua.SetVariable("OnlineMark", 42);
        Singleton<GameManager>.Instance.PlayTime += 3600;   // an hour played
        Transform player = GameObject.FindWithTag("Player").transform;
        player.position = GameObject.Find("Warp").transform.position;   // the warp saves in the next level
        Play.Assert(Engine.RunUntil(() => Count("savegame") > 1, 10), "north");
        NameValueCollection save = Sent("savegame");
        Assert.Equal(LevelManager.NORTHLEVELSCENENAME, save["lastlevel"]);

        // Booting again reads the slot back from the server: the card count and the playtime, cut
        // to whole seconds and formatted as hours, minutes and seconds. Slot 2 is empty.
        ToLoadScreen();   // the game started again
        Transform slot = GameObject.Find("LoadScreen/ScreenGroup/Slot1").transform;
        Assert.True(slot.Find("Info/Icons/ActiveSave").gameObject.activeSelf);
        Assert.StartsWith(save["cartes"] + " / ", slot.Find("Info/StatsCards/NumberCards").GetComponent<Text>().text);
        Assert.Equal(TimeSpan.FromSeconds((int)float.Parse(save["playtime"])).ToString(@"hh\hmm\mss\s"), slot.Find("Info/StatsCards/NumberCards/StatsTime/NumberTime").GetComponent<Text>().text);
        Assert.True(GameObject.Find("LoadScreen/ScreenGroup/Slot2/Info/EmptyMessage").activeSelf);

        Play.Click("LoadScreen/ScreenGroup/Slot1/Info");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == LevelManager.NORTHLEVELSCENENAME, 10), "loaded");
        Engine.Run(0.5f);
        Assert.Equal(42, DialogueLua.GetVariable("OnlineMark").AsInt);
        // Play time keeps running after the load, so up to 4 extra seconds are allowed.
        Assert.InRange(Singleton<GameManager>.Instance.PlayTime, float.Parse(save["playtime"]), float.Parse(save["playtime"]) + 4);
    }

    [Fact]
    public void DeleteEmptiesAServerSlotAndNoConnectionShowsItsPopup()
    {
        // Server slot numbers are zero-based, so slot 2 is the third slot on screen; 3725.5
        // seconds shows as 01h02m05s. After the confirmed delete, the server reports a playtime of
        // 0 for that slot.
        Post("savegame", ("token", Token()), ("slot", "2"), ("cartes", "3"), ("playtime", "3725.5"), ("lastlevel", "x"), ("datas", "x"));
        ToLoadScreen();
        Transform slot = GameObject.Find("LoadScreen/ScreenGroup/Slot3").transform;
        Assert.Equal("01h02m05s", slot.Find("Info/StatsCards/NumberCards/StatsTime/NumberTime").GetComponent<Text>().text);
        Play.Click("LoadScreen/ScreenGroup/Slot3/Delete_Button_1");
        ClickPopup();
        Assert.True(slot.Find("Info/EmptyMessage").gameObject.activeSelf);
        Assert.Contains("\"playtime\":\"0\"", Post("loadgame", ("token", Token()), ("slot", "2")));

        // Points the game at an unused port, skipping the proxy, so the next slot request fails
        // and shows the connection popup.
        ConfigManager.Configuration.webServiceUrl = "http://127.0.0.1:" + FreePort() + "/";
        Play.Click("LoadScreen/ScreenGroup/Back");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == "MainScreen", 5), "main");
        Engine.Run(2);
        Play.Click("MainScreen/ScreenGroup/Play");
        Play.Assert(Engine.RunUntil(() => Application.loadedLevelName == "LoadScreen", 5), "load");
        Engine.Run(1);
        Assert.Equal("Problème de connexion internet", ClickPopup());
    }
}
