using UnityEngine;
using System.Collections;
using JSON;

/// <summary>
/// Talks to the game's web service at ConfigManager.Configuration.webServiceUrl: account creation,
/// connection, saves per slot and points. Each request is a form posted to the service's action
/// URL, answered by a JSON object whose "status" is "ok" or "error"; a request that gets no answer
/// carries "interneterror". Every coroutine ends by broadcasting its result as a game event, the
/// one the callers' handlers wait for.
/// </summary>
public class WebServiceManager : MonoBehaviour
{
    public const string StatusOk = "ok";
    public const string StatusInternetError = "interneterror";

    #region Params and results

    public class AccountCreationParam
    {
        public string email;
        public string password;
        public string nickname;
        public string civility;
        public string lastname;
        public string firstname;
        public string birthday;     // "dd/MM/yyyy"
        public string zip;
        public string city;
        public string sponsoremail;
    }

    public class SavePointsParam
    {
        public int global_points;
        public int casualgames_points;
        public int seriousgames_points;
    }

    /// <summary>
    /// A reply of the service; stays "interneterror" when there was none.
    /// </summary>
    public class Result
    {
        [JSONItem("status", typeof(string))]
        public string status = StatusInternetError;
        [JSONItem("message", typeof(string))]
        public string message = string.Empty;
    }

    public class ConnectResult : Result
    {
        [JSONItem("token", typeof(string))]
        public string token = string.Empty;
    }

    /// <summary>
    /// A saved slot; an empty slot has playtime "0".
    /// </summary>
    public class GameInfos
    {
        [JSONItem("playtime", typeof(string))]
        public string playtime = "0";
        [JSONItem("cartes", typeof(string))]
        public string cartes = "0";
        [JSONItem("lastlevel", typeof(string))]
        public string lastlevel = string.Empty;
        [JSONItem("datas", typeof(string))]
        public string datas = string.Empty;
    }

    /// <summary>
    /// game is null unless the status is "ok".
    /// </summary>
    public class LoadGameResult : Result
    {
        public GameInfos game;
    }

    public class PointsInfos
    {
        [JSONItem("global", typeof(int))]
        public int global;
        [JSONItem("casualgames", typeof(int))]
        public int casualgames;
        [JSONItem("seriousgames", typeof(int))]
        public int seriousgames;
    }

    /// <summary>
    /// points holds zeros unless the status is "ok".
    /// </summary>
    public class LoadPointsResult : Result
    {
        public PointsInfos points = new PointsInfos();
    }

    #endregion

    #region Events

    public class WebServiceEvent<T> : GameEvent where T : Result
    {
        public T result;

        public WebServiceEvent(string name, T result) : base(name)
        {
            this.result = result;
        }
    }

    /// <summary>"PlayerConnected" or "ConnectPlayerError".</summary>
    public class ConnectPlayerEvent : WebServiceEvent<ConnectResult>
    {
        public ConnectPlayerEvent(string name, ConnectResult result) : base(name, result) { }
    }

    /// <summary>"PlayerDisconnected" or "DisconnectPlayerError".</summary>
    public class DisconnectPlayerEvent : WebServiceEvent<Result>
    {
        public DisconnectPlayerEvent(string name, Result result) : base(name, result) { }
    }

    /// <summary>"GameLoaded" or "LoadGameError".</summary>
    public class LoadGameEvent : WebServiceEvent<LoadGameResult>
    {
        public LoadGameEvent(string name, LoadGameResult result) : base(name, result) { }
    }

    /// <summary>"GameSaved" or "SaveGameError".</summary>
    public class SaveGameEvent : WebServiceEvent<Result>
    {
        public SaveGameEvent(string name, Result result) : base(name, result) { }
    }

    /// <summary>"PointsLoaded" or "LoadPointsError".</summary>
    public class LoadPointsEvent : WebServiceEvent<LoadPointsResult>
    {
        public LoadPointsEvent(string name, LoadPointsResult result) : base(name, result) { }
    }

    /// <summary>"PointsSaved" or "SavePointsError".</summary>
    public class SavePointsEvent : WebServiceEvent<Result>
    {
        public SavePointsEvent(string name, Result result) : base(name, result) { }
    }

    #endregion

    private string _token = string.Empty;    // Session given by the service on connection.

    /// <summary>
    /// True between a successful connection and a successful disconnection.
    /// </summary>
    public bool IsConnected
    {
        get { return !string.IsNullOrEmpty(_token); }
    }

    public IEnumerator AccountCreationCoroutine(AccountCreationParam parameters)
    {
        WWWForm form = new WWWForm();
        form.AddField("email", parameters.email);
        form.AddField("password", parameters.password);
        form.AddField("nickname", parameters.nickname);
        form.AddField("civility", parameters.civility);
        form.AddField("lastname", parameters.lastname);
        form.AddField("firstname", parameters.firstname);
        form.AddField("birthday", parameters.birthday);
        form.AddField("zip", parameters.zip);
        form.AddField("city", parameters.city);
        form.AddField("sponsoremail", parameters.sponsoremail);
        WWW www = Post("createaccount", form);
        yield return www;
        Result result = Read<Result>(www);
        Broadcast(new WebServiceEvent<Result>(IsOk(result) ? "AccountCreated" : "AccountCreationError", result));
    }

    /// <summary>
    /// Logs in with the account's e-mail and password; IsConnected tells the outcome afterwards.
    /// </summary>
    public IEnumerator ConnectCoroutine(string login, string password)
    {
        WWWForm form = new WWWForm();
        form.AddField("login", login);
        form.AddField("password", password);
        WWW www = Post("connect", form);
        yield return www;
        ConnectResult result = Read<ConnectResult>(www);
        if (IsOk(result))
        {
            _token = result.token;
        }
        Broadcast(new ConnectPlayerEvent(IsOk(result) ? "PlayerConnected" : "ConnectPlayerError", result));
    }

    /// <summary>
    /// The session is dropped only when the service confirms, so a failed request leaves the
    /// player connected.
    /// </summary>
    public IEnumerator DisconnectCoroutine()
    {
        WWW www = Post("disconnect", new WWWForm());
        yield return www;
        Result result = Read<Result>(www);
        if (IsOk(result))
        {
            _token = string.Empty;
        }
        Broadcast(new DisconnectPlayerEvent(IsOk(result) ? "PlayerDisconnected" : "DisconnectPlayerError", result));
    }

    public IEnumerator LoadGameCoroutine(string slot)
    {
        WWWForm form = new WWWForm();
        form.AddField("slot", slot);
        WWW www = Post("loadgame", form);
        yield return www;
        LoadGameResult result = Read<LoadGameResult>(www);
        if (IsOk(result))
        {
            result.game = JSONSerialize.Deserialize<GameInfos>(www.text);
        }
        Broadcast(new LoadGameEvent(IsOk(result) ? "GameLoaded" : "LoadGameError", result));
    }

    /// <summary>
    /// Writes the slot; "0" cards, "0" playtime and empty strings empty it.
    /// </summary>
    public IEnumerator SaveGameCoroutine(string slot, string cards, string playtime, string lastlevel, string datas)
    {
        WWWForm form = new WWWForm();
        form.AddField("slot", slot);
        form.AddField("cartes", cards);
        form.AddField("playtime", playtime);
        form.AddField("lastlevel", lastlevel);
        form.AddField("datas", datas);
        WWW www = Post("savegame", form);
        yield return www;
        Result result = Read<Result>(www);
        Broadcast(new SaveGameEvent(IsOk(result) ? "GameSaved" : "SaveGameError", result));
    }

    public IEnumerator LoadPointsCoroutine()
    {
        WWW www = Post("loadpoints", new WWWForm());
        yield return www;
        LoadPointsResult result = Read<LoadPointsResult>(www);
        if (IsOk(result))
        {
            result.points = JSONSerialize.Deserialize<PointsInfos>(www.text);
        }
        Broadcast(new LoadPointsEvent(IsOk(result) ? "PointsLoaded" : "LoadPointsError", result));
    }

    public IEnumerator SavePointsCoroutine(SavePointsParam points)
    {
        WWWForm form = new WWWForm();
        form.AddField("global", points.global_points);
        form.AddField("casualgames", points.casualgames_points);
        form.AddField("seriousgames", points.seriousgames_points);
        WWW www = Post("savepoints", form);
        yield return www;
        Result result = Read<Result>(www);
        Broadcast(new SavePointsEvent(IsOk(result) ? "PointsSaved" : "SavePointsError", result));
    }

    /// <summary>
    /// Posts the form, with the session token, to the action's URL under the service's address.
    /// </summary>
    private WWW Post(string action, WWWForm form)
    {
        form.AddField("token", _token);
        return new WWW(ConfigManager.Configuration.webServiceUrl.TrimEnd('/') + "/" + action, form);
    }

    /// <summary>
    /// The reply's fields, or a result left at "interneterror" when the request failed.
    /// </summary>
    private static T Read<T>(WWW www) where T : Result, new()
    {
        return string.IsNullOrEmpty(www.error) ? JSONSerialize.Deserialize<T>(www.text) : new T();
    }

    private static bool IsOk(Result result)
    {
        return result.status.ToLower() == StatusOk;
    }

    private void Broadcast(GameEvent evt)
    {
        GameManager.BroadcastGameEvent(evt, this);
    }
}
