// Stand-in for the Dialogue System's manager and database: DialogueManager, DialogueSystemController,
// the database read from StreamingAssets/DialogueDatabase.json (actors, quests, variables,
// conversations, localized texts), conversations shown in the dialogue UI, and sequences whose
// commands are the SequencerCommand<Name> classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public class Actor
    {
        public int id;
        internal Dictionary<string, object> fields = new Dictionary<string, object>();

        public string Name => LookupValue("Name");
        public string LocalizedName => string.IsNullOrEmpty(LookupValue("Display Name")) ? Name : LookupValue("Display Name");

        public string LookupValue(string title) =>
            !fields.TryGetValue(title, out object v) ? string.Empty : v is bool b ? (b ? "true" : "false")
            : Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);
        public bool LookupBool(string title) => fields.TryGetValue(title, out object v) && (v is bool b ? b : LookupValue(title) == "true");
        /// <summary>The game has one language, so a localized field is the field itself.</summary>
        public string LookupLocalizedValue(string title) => LookupValue(title);

        /// <summary>Portrait 1 is the resource named by the Portrait field (a texture or a sprite's).</summary>
        public Texture2D GetPortraitTexture(int i)
        {
            string path = LookupValue("Portrait");
            // Any number other than 1 gives null here, unlike the Dialogue System, which returns
            // the actor's alternate portraits for higher numbers.
            if (i != 1 || path.Length == 0) return null;
            UnityEngine.Object o = Resources.Load(path);
            return o is Sprite s ? s.texture : o as Texture2D;
        }
    }

    public class DialogueEntry
    {
        public int id;
        public string Title, actor, DialogueText, Sequence, userScript, conditionsString;
        public List<int> outgoingLinks = new List<int>();
    }

    public class Conversation
    {
        public string Title, actor, conversant;
        public List<DialogueEntry> dialogueEntries = new List<DialogueEntry>();
    }

    public class DialogueDatabase
    {
        public List<Actor> actors = new List<Actor>();
        public List<Conversation> conversations = new List<Conversation>();
        internal List<Dictionary<string, object>> quests = new List<Dictionary<string, object>>();
        internal Dictionary<string, object> variables = new Dictionary<string, object>();
        internal Dictionary<string, string> texts = new Dictionary<string, string>();

        internal Actor GetActor(string name) => actors.FirstOrDefault(a => a.Name == name);

        /// <summary>
        /// This stub reads the database from a JSON file, unlike the Dialogue System, which keeps
        /// it as a database asset assigned to the Dialogue Manager.
        /// </summary>
        internal static DialogueDatabase Load(string file)
        {
            var db = new DialogueDatabase();
            if (!File.Exists(file)) { Debug.LogError("Dialogue System: no dialogue database at " + file); return db; }
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file));
            JsonElement r = doc.RootElement;
            db.actors = r.GetProperty("actors").EnumerateArray().Select((a, i) => new Actor { id = i + 1, fields = Fields(a) }).ToList();
            db.quests = r.GetProperty("quests").EnumerateArray().Select(Fields).ToList();
            db.variables = Fields(r.GetProperty("variables"));
            db.texts = r.GetProperty("texts").EnumerateObject().ToDictionary(p => p.Name, p => p.Value.GetString());
            foreach (JsonElement c in r.GetProperty("conversations").EnumerateArray())
            {
                var conv = new Conversation { Title = Str(c, "title"), actor = Str(c, "actor"), conversant = Str(c, "conversant") };
                JsonElement[] entries = c.GetProperty("entries").EnumerateArray().ToArray();
                for (int i = 0; i < entries.Length; i++)
                {
                    JsonElement e = entries[i];
                    conv.dialogueEntries.Add(new DialogueEntry
                    {
                        id = i, Title = Str(e, "title"), actor = Str(e, "speaker") ?? conv.actor, DialogueText = Str(e, "text") ?? string.Empty,
                        Sequence = Str(e, "sequence"), userScript = Str(e, "script"), conditionsString = Str(e, "conditions"),
                        // Without "links" an entry leads to the next one.
                        outgoingLinks = e.TryGetProperty("links", out JsonElement l) ? l.EnumerateArray().Select(x => x.GetInt32()).ToList()
                            : i + 1 < entries.Length ? new List<int> { i + 1 } : new List<int>()
                    });
                }
                db.conversations.Add(conv);
            }
            return db;
        }

        static string Str(JsonElement e, string name) => e.TryGetProperty(name, out JsonElement v) ? v.GetString() : null;

        static Dictionary<string, object> Fields(JsonElement o) => o.EnumerateObject().ToDictionary(p => p.Name, p =>
            p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
            : p.Value.ValueKind == JsonValueKind.Number ? (object)p.Value.GetDouble() : p.Value.ValueKind == JsonValueKind.True);
    }

    public class DatabaseManager
    {
        public DialogueDatabase MasterDatabase { get; }
        internal DatabaseManager(DialogueDatabase db) { MasterDatabase = db; }
    }

    public class CharacterInfo
    {
        public string nameInDatabase;
        public string Name;
        public bool isPlayer;
        public Transform transform;
    }

    public class FormattedText
    {
        public string text;
    }

    public class Subtitle
    {
        public CharacterInfo speakerInfo;
        public FormattedText formattedText;
        public DialogueEntry dialogueEntry;
    }

    public class CameraSettings
    {
        public Camera sequencerCamera;
    }

    public class DisplaySettings
    {
        public CameraSettings cameraSettings = new CameraSettings();
    }

    public static class DialogueManager
    {
        public const string DatabaseFile = "DialogueDatabase.json";
        static DialogueSystemController _instance;
        static DatabaseManager _databaseManager;

        static DialogueManager()
        {
            Engine.OnReset += () => { _instance = null; _databaseManager = null; LastConversationStarted = null; };
        }

        /// <summary>The scene's Dialogue Manager, made when there is none.</summary>
        public static DialogueSystemController Instance
        {
            get
            {
                if (_instance == null)
                    _instance = UnityEngine.Object.FindObjectOfType<DialogueSystemController>() ?? new GameObject("Dialogue Manager").AddComponent<DialogueSystemController>();
                return _instance;
            }
        }

        /// <summary>The database, read from StreamingAssets on first use.</summary>
        public static DatabaseManager DatabaseManager =>
            _databaseManager ??= new DatabaseManager(DialogueDatabase.Load(Path.Combine(Application.streamingAssetsPath, DatabaseFile)));

        public static DialogueDatabase MasterDatabase => DatabaseManager.MasterDatabase;
        public static DisplaySettings DisplaySettings => Instance.displaySettings;
        public static bool IsConversationActive => _instance != null && _instance._active;
        public static string LastConversationStarted { get; internal set; }

        /// <summary>Puts the Lua tables Variable, Item and Actor back to the database's start values.</summary>
        public static void ResetDatabase()
        {
            DialogueDatabase db = MasterDatabase;
            Script env = Lua.Env;
            env.Globals["Variable"] = Lua.FieldsTable(db.variables);
            var items = new Table(env);
            foreach (Dictionary<string, object> q in db.quests) items[(string)q["Name"]] = Lua.FieldsTable(q);
            env.Globals["Item"] = items;
            var actors = new Table(env);
            foreach (Actor a in db.actors) actors[a.Name] = Lua.FieldsTable(a.fields);
            env.Globals["Actor"] = actors;
        }

        /// <summary>The database's text for the key; a key with no text comes back as given.</summary>
        public static string GetLocalizedText(string s) => s != null && MasterDatabase.texts.TryGetValue(s, out string t) ? t : s;

        public static void StartConversation(string title, Transform actor = null, Transform conversant = null) => Instance.StartConversation(title, actor, conversant);

        public static void StopConversation()
        {
            if (_instance != null) _instance.StopConversation();
        }

        internal static void Continue()
        {
            if (_instance != null) _instance._continue = true;
        }
    }

    /// <summary>The Dialogue Manager component: plays one conversation at a time.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public UnityUIDialogueUI dialogueUI;
        public DisplaySettings displaySettings = new DisplaySettings();

        internal bool _active, _continue;
        UnityEngine.Coroutine _running;
        Conversation _conversation;
        Transform _actor, _conversant;
        UnityUIDialogueUI _ui;

        public DialogueDatabase MasterDatabase => DialogueManager.MasterDatabase;
        public string GetLocalizedText(string s) => DialogueManager.GetLocalizedText(s);

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
            _ = Lua.Env;
        }

        internal void StartConversation(string title, Transform actor, Transform conversant)
        {
            Conversation c = MasterDatabase.conversations.FirstOrDefault(x => x.Title == title);
            if (c == null) { Debug.LogWarning("Dialogue System: Conversation '" + title + "' not found in database."); return; }
            if (_active) { Debug.LogWarning("Dialogue System: Another conversation is already active. Not starting '" + title + "'."); return; }
            _conversation = c;
            _actor = actor != null ? actor : Find(c.actor);
            _conversant = conversant != null ? conversant : Find(c.conversant);
            _active = true;
            DialogueManager.LastConversationStarted = title;
            _running = StartCoroutine(Play());
        }

        internal void StopConversation()
        {
            if (!_active) return;
            StopCoroutine(_running);
            End("OnConversationCancelled");
        }

        IEnumerator Play()
        {
            _ui = dialogueUI != null ? dialogueUI : FindObjectOfType<UnityUIDialogueUI>();
            Send("OnConversationStart", _actor);
            if (_ui != null) _ui.Open();
            DialogueEntry entry = _conversation.dialogueEntries.FirstOrDefault();
            while (entry != null && _active)
            {
                Lua.Run(entry.userScript);
                if (!_active) yield break;
                var subtitle = new Subtitle { speakerInfo = Info(entry.actor), formattedText = new FormattedText { text = entry.DialogueText }, dialogueEntry = entry };
                Send("OnConversationLine", subtitle);
                PlaySequence(entry.Sequence);
                if (_ui != null && subtitle.formattedText.text.Length > 0)
                {
                    _continue = false;
                    _ui.ShowSubtitle(subtitle);
                    while (!_continue) yield return null;
                    if (_ui != null) _ui.HideSubtitle(subtitle);
                }
                else yield return null;
                // Only the first linked entry whose condition holds is taken, so no response menu
                // is ever offered, unlike the Dialogue System, which shows a menu when player
                // responses are linked.
                entry = entry.outgoingLinks.Select(id => _conversation.dialogueEntries.FirstOrDefault(e => e.id == id))
                    .FirstOrDefault(e => e != null && Lua.IsTrue(e.conditionsString));
            }
            if (_active) End("OnConversationEnd");
        }

        void End(string message)
        {
            _active = false;
            if (_ui != null) _ui.Close();
            Send(message, _actor);
        }

        /// <summary>The message goes to the Dialogue Manager's object and to both participants.</summary>
        void Send(string message, object arg)
        {
            foreach (GameObject go in new[] { gameObject, _actor?.gameObject, _conversant?.gameObject }.Where(g => g != null).Distinct())
                go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        CharacterInfo Info(string name)
        {
            Actor a = MasterDatabase.GetActor(name);
            Transform t = name == _conversation.actor ? _actor : name == _conversation.conversant ? _conversant : Find(name);
            return new CharacterInfo { nameInDatabase = name, Name = a != null ? a.LocalizedName : name, isPlayer = a != null && a.LookupBool("IsPlayer"), transform = t };
        }

        /// <summary>An actor's object: the one tagged Player for the player actor, else the object of its name.</summary>
        Transform Find(string actorName)
        {
            Actor a = MasterDatabase.GetActor(actorName);
            GameObject go = a != null && a.LookupBool("IsPlayer") ? GameObject.FindWithTag("Player") : GameObject.Find(actorName ?? string.Empty);
            return go != null ? go.transform : null;
        }

        /// <summary>Starts each command "Name(param, ...)" of a sequence as a SequencerCommandName component.</summary>
        void PlaySequence(string sequence)
        {
            if (string.IsNullOrEmpty(sequence)) return;
            foreach (string command in sequence.Split(';'))
            {
                // A command with a timing suffix such as @2 fails this match and is skipped
                // without a warning, unlike the Dialogue System's sequencer, which schedules it
                // for that time.
                Match m = Regex.Match(command, @"^\s*(\w+)\s*\((.*)\)\s*$");
                if (!m.Success) continue;
                Type type = Engine.FindType("SequencerCommand" + m.Groups[1].Value);
                if (type == null || !typeof(SequencerCommand).IsAssignableFrom(type))
                {
                    Debug.LogWarning("Dialogue System: Can't find any sequencer command named " + m.Groups[1].Value + "()");
                    continue;
                }
                string args = m.Groups[2].Value.Trim();
                var c = (SequencerCommand)gameObject.AddComponent(type);
                c.parameters = args.Length == 0 ? new string[0] : args.Split(',').Select(p => p.Trim()).ToArray();
            }
        }
    }
}
