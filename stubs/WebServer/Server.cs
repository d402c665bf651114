// Stand-in for the game's web service: answers WebServiceManager's requests on 127.0.0.1 only,
// with accounts, saves per account and slot, and points per account kept in memory.
// Each request is a form posted to /<action>; each reply a JSON object whose "status" is "ok" or "error".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace WebServer
{
    public class Server
    {
        class Account
        {
            public string password;
            public readonly Dictionary<string, Dictionary<string, object>> saves = new Dictionary<string, Dictionary<string, object>>();
            public readonly Dictionary<string, object> points = new Dictionary<string, object> { ["global"] = 0, ["casualgames"] = 0, ["seriousgames"] = 0 };
        }

        readonly HttpListener _listener = new HttpListener();
        readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();   // by e-mail
        readonly Dictionary<string, Account> _sessions = new Dictionary<string, Account>();   // by token
        readonly object _lock = new object();

        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        public Server(int port)
        {
            Port = port;
            _listener.Prefixes.Add(Url);
        }

        public Server Start()
        {
            _listener.Start();
            Task.Run(Loop);
            return this;
        }

        public void Stop()
        {
            _listener.Close();
        }

        async Task Loop()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }   // closed
                Answer(context);
            }
        }

        void Answer(HttpListenerContext context)
        {
            NameValueCollection form = new NameValueCollection(context.Request.QueryString);
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
            }
            string action = context.Request.Url.AbsolutePath.Trim('/');
            Dictionary<string, object> reply;
            lock (_lock)
            {
                reply = Handle(action, form);
            }
            HttpListenerResponse response = context.Response;
            if (reply == null)
            {
                response.StatusCode = 404;
                reply = Error("unknown action " + action);
            }
            Console.WriteLine(action + " -> " + reply["status"]);
            byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply));
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>The reply to a request, or null for an unknown action.</summary>
        Dictionary<string, object> Handle(string action, NameValueCollection form)
        {
            Account account;
            _sessions.TryGetValue(form["token"] ?? string.Empty, out account);
            switch (action)
            {
                case "createaccount":
                    string email = form["email"];
                    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(form["password"])) return Error("email and password are needed");
                    if (_accounts.ContainsKey(email)) return Error("account exists");
                    _accounts[email] = new Account { password = form["password"] };
                    return Ok();
                case "connect":
                    if (!_accounts.TryGetValue(form["login"] ?? string.Empty, out account) || account.password != form["password"]) return Error("wrong login or password");
                    string token = Guid.NewGuid().ToString("N");
                    _sessions[token] = account;
                    Dictionary<string, object> connected = Ok();
                    connected["token"] = token;
                    return connected;
                case "disconnect":
                    if (account == null) return Error("not connected");
                    _sessions.Remove(form["token"]);
                    return Ok();
                case "loadgame":
                    if (account == null) return Error("not connected");
                    Dictionary<string, object> game = Ok();
                    Dictionary<string, object> save;
                    if (!account.saves.TryGetValue(form["slot"] ?? string.Empty, out save))
                    {
                        save = new Dictionary<string, object> { ["playtime"] = "0", ["cartes"] = "0", ["lastlevel"] = "", ["datas"] = "" };
                    }
                    foreach (var field in save) game[field.Key] = field.Value;
                    return game;
                case "savegame":
                    if (account == null) return Error("not connected");
                    account.saves[form["slot"] ?? string.Empty] = new Dictionary<string, object>
                    {
                        ["playtime"] = form["playtime"] ?? "0", ["cartes"] = form["cartes"] ?? "0",
                        ["lastlevel"] = form["lastlevel"] ?? "", ["datas"] = form["datas"] ?? ""
                    };
                    return Ok();
                case "loadpoints":
                    if (account == null) return Error("not connected");
                    Dictionary<string, object> points = Ok();
                    foreach (var field in account.points) points[field.Key] = field.Value;
                    return points;
                case "savepoints":
                    if (account == null) return Error("not connected");
                    foreach (string key in new[] { "global", "casualgames", "seriousgames" })
                    {
                        int value;
                        if (!int.TryParse(form[key], out value)) return Error(key + " is not a number");
                        account.points[key] = value;
                    }
                    return Ok();
            }
            return null;
        }

        static Dictionary<string, object> Ok()
        {
            return new Dictionary<string, object> { ["status"] = "ok" };
        }

        static Dictionary<string, object> Error(string message)
        {
            return new Dictionary<string, object> { ["status"] = "error", ["message"] = message };
        }
    }

    public static class Program
    {
        /// <summary>Serves on 127.0.0.1 at the port given (8085 by default, config.json's) until Ctrl+C.</summary>
        public static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8085).Start();
            Console.WriteLine("Web service stand-in on " + server.Url + " - Ctrl+C to stop.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
            server.Stop();
        }
    }
}
