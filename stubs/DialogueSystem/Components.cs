// Stand-in for the Dialogue System's save system (PersistentDataManager, PersistentActiveData) and its
// scene components: DialogueSystemTrigger, SequencerCommand, ConditionalEnabler, LuaConsole, Tools.
using System;
using System.Globalization;
using System.Linq;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate string GetCustomSaveDataDelegate();

    public enum DatabaseResetOptions { RevertToDefault }

    public static class PersistentDataManager
    {
        /// <summary>Extra Lua code appended to the save data.</summary>
        public static GetCustomSaveDataDelegate GetCustomSaveData;

        static PersistentDataManager() { Engine.OnReset += () => GetCustomSaveData = null; }

        /// <summary>Every object writes its state into Lua.</summary>
        public static void Record() => Engine.BroadcastAll("OnRecordPersistentData", null);
        /// <summary>Every object reads its state back from Lua.</summary>
        public static void Apply() => Engine.BroadcastAll("OnApplyPersistentData", null);
        public static void LevelWillBeUnloaded() => Engine.BroadcastAll("OnLevelWillBeUnloaded", null);

        /// <summary>Records, then returns the Lua state (tables Variable, Item, Actor) as Lua code.</summary>
        public static string GetSaveData()
        {
            Record();
            string data = string.Join(" ", new[] { "Variable", "Item", "Actor" }.Select(t => t + "=" + ToLua(DynValue.NewTable(Lua.Table(t))) + ";"));
            return GetCustomSaveData == null ? data : data + " " + GetCustomSaveData();
        }

        /// <summary>Resets the database, runs the saved Lua code and lets every object apply it.</summary>
        public static void ApplySaveData(string saveData, DatabaseResetOptions databaseResetOptions = DatabaseResetOptions.RevertToDefault)
        {
            DialogueManager.ResetDatabase();
            Lua.Run(saveData);
            Apply();
        }

        static string ToLua(DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Boolean: return v.Boolean ? "true" : "false";
                case DataType.Number: return v.Number.ToString("R", CultureInfo.InvariantCulture);
                case DataType.String:
                    return "\"" + v.String.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r") + "\"";
                case DataType.Table:
                    return "{" + string.Join(", ", v.Table.Pairs.Where(p => ToLua(p.Value) != null)
                        .Select(p => "[" + ToLua(p.Key) + "]=" + ToLua(p.Value))) + "}";
                default: return null;
            }
        }
    }

    /// <summary>Sets its target active when its Lua condition holds, as the saved state says.</summary>
    public class PersistentActiveData : MonoBehaviour
    {
        public GameObject target;
        public string condition;

        public void OnApplyPersistentData()
        {
            if (target != null) target.SetActive(Lua.IsTrue(condition));
        }
    }

    /// <summary>Keeps its object active only while its Lua condition holds; checked at start and on demand.</summary>
    public class ConditionalEnabler : MonoBehaviour
    {
        public string condition;

        void Start() => ForceCheckEnableState();

        public void ForceCheckEnableState() => gameObject.SetActive(Lua.IsTrue(condition));
    }

    public enum DialogueSystemTriggerEvent { OnUse, OnTriggerEnter }

    /// <summary>On its event, sends its messages, then starts its conversation if it has one.</summary>
    public class DialogueSystemTrigger : MonoBehaviour
    {
        [Serializable]
        public class SendMessageAction
        {
            public GameObject gameObject;
            public string message;
            public string parameter;
        }

        public DialogueSystemTriggerEvent trigger;
        public string conversation;
        public SendMessageAction[] sendMessages = new SendMessageAction[0];

        void OnUse(Transform actor)
        {
            if (trigger == DialogueSystemTriggerEvent.OnUse) Fire();
        }

        /// <summary>Fires for the player (an object tagged Player, or under one).</summary>
        void OnTriggerEnter(Collider other)
        {
            if (trigger == DialogueSystemTriggerEvent.OnTriggerEnter && (other.CompareTag("Player") || other.transform.root.CompareTag("Player"))) Fire();
        }

        public void Fire()
        {
            foreach (SendMessageAction a in sendMessages)
                if (a != null && a.gameObject != null && !string.IsNullOrEmpty(a.message))
                    a.gameObject.SendMessage(a.message, string.IsNullOrEmpty(a.parameter) ? null : a.parameter, SendMessageOptions.DontRequireReceiver);
            if (!string.IsNullOrEmpty(conversation)) DialogueManager.StartConversation(conversation, null, transform);
        }
    }

    /// <summary>A sequence command: the component SequencerCommand&lt;Name&gt; added for "Name(params)".</summary>
    public class SequencerCommand : MonoBehaviour
    {
        internal string[] parameters = new string[0];

        public string GetParameter(int i, string defaultValue = null) => i < parameters.Length ? parameters[i] : defaultValue;

        /// <summary>Ends the command.</summary>
        public void Stop() => Destroy(this);
    }

    /// <summary>The developer's Lua console; shown while visible.</summary>
    public class LuaConsole : MonoBehaviour
    {
        public bool visible;
    }

    public static class Tools
    {
        /// <summary>An object of the scene by name, inactive ones too.</summary>
        public static GameObject GameObjectHardFind(string name) => Engine.SceneObjects().FirstOrDefault(g => g.name == name);

        /// <summary>The component on the object, its children or parents, else anywhere in the scene.</summary>
        public static T GetComponentAnywhere<T>(GameObject gameObject) where T : Component
        {
            T c = gameObject.GetComponentInChildren<T>(true);
            if (c == null) c = gameObject.GetComponentInParent<T>();
            return c != null ? c : UnityEngine.Object.FindObjectOfType<T>();
        }
    }
}
