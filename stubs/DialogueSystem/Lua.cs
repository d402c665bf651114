// Stand-in for the Dialogue System's Lua layer (Lua, DialogueLua, QuestLog, QuestState), running on
// MoonSharp. The tables Variable, Item (quests) and Actor hold the game state; Engine.Reset drops it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public static class Lua
    {
        /// <summary>The value a Lua call gave back, read as the caller needs it.</summary>
        public struct Result
        {
            readonly DynValue _value;
            internal Result(DynValue value) { _value = value; }

            public bool HasReturnValue => _value != null && !_value.IsNil();
            public string AsString => HasReturnValue ? _value.CastToString() ?? _value.ToPrintString() : string.Empty;
            public bool AsBool => HasReturnValue && (_value.Type == DataType.Boolean ? _value.Boolean
                : _value.Type == DataType.String ? string.Equals(_value.String, "true", StringComparison.OrdinalIgnoreCase)
                : _value.Type == DataType.Number && _value.Number != 0);
            public float AsFloat => (float)AsDouble;
            public int AsInt => (int)AsDouble;
            double AsDouble => !HasReturnValue ? 0 : _value.Type == DataType.Boolean ? (_value.Boolean ? 1 : 0)
                : double.TryParse(AsString, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;
            internal DynValue Value => _value ?? DynValue.Nil;
        }

        static Script _env;

        static Lua()
        {
            // MoonSharp takes the stand-in's UnityEngine types for a Unity player and then fails to
            // read Unity's assets: its platform detection is marked done, so it runs as on plain .NET.
            typeof(Script).Assembly.GetType("MoonSharp.Interpreter.Platforms.PlatformAutoDetector")?
                .GetField("m_AutoDetectionsDone", BindingFlags.Static | BindingFlags.NonPublic)?.SetValue(null, true);
            Engine.OnReset += () => _env = null;
        }

        /// <summary>The Lua environment, made on first use with the database's tables.</summary>
        internal static Script Env
        {
            get
            {
                if (_env == null)
                {
                    _env = new Script(CoreModules.Preset_Complete);
                    DialogueManager.ResetDatabase();
                }
                return _env;
            }
        }

        /// <summary>Runs Lua code; a value comes back only from code that returns one ("return x").</summary>
        public static Result Run(string luaCode)
        {
            if (string.IsNullOrEmpty(luaCode)) return new Result(DynValue.Nil);
            try { return new Result(Env.DoString(luaCode)); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogError("Dialogue System: Lua code '" + luaCode + "' threw exception '" + (e is InterpreterException ie ? ie.DecoratedMessage ?? ie.Message : e.ToString()) + "'");
                return new Result(DynValue.Nil);
            }
        }

        /// <summary>A Lua condition; an empty one holds.</summary>
        internal static bool IsTrue(string condition) => string.IsNullOrEmpty(condition) || Run("return " + condition).AsBool;

        /// <summary>Makes a C# method callable from Lua; Lua values are converted to its parameter types.</summary>
        public static void RegisterFunction(string functionName, object target, MethodInfo method)
        {
            ParameterInfo[] ps = method.GetParameters();
            Env.Globals[functionName] = DynValue.NewCallback((ctx, args) =>
            {
                var a = new object[ps.Length];
                for (int i = 0; i < ps.Length; i++) a[i] = ToClr(i < args.Count ? args[i] : DynValue.Nil, ps[i].ParameterType);
                object r;
                try { r = method.Invoke(target, a); }
                catch (TargetInvocationException e) { throw new ScriptRuntimeException(e.InnerException.ToString()); }
                return method.ReturnType == typeof(void) ? DynValue.Nil : DynValue.FromObject(ctx.GetScript(), r);
            }, functionName);
        }

        public static void UnregisterFunction(string functionName)
        {
            if (_env != null) _env.Globals[functionName] = DynValue.Nil;
        }

        static object ToClr(DynValue v, Type t)
        {
            if (t == typeof(string)) return v.IsNil() ? null : v.CastToString() ?? v.ToPrintString();
            if (t == typeof(bool)) return new Result(v).AsBool;
            if (t.IsPrimitive) return Convert.ChangeType(v.CastToNumber() ?? 0, t, CultureInfo.InvariantCulture);
            return v.ToObject();
        }

        internal static Table Table(string name)
        {
            DynValue t = Env.Globals.Get(name);
            if (t.Type == DataType.Table) return t.Table;
            var n = new Table(Env);
            Env.Globals[name] = n;
            return n;
        }

        internal static DynValue ToLua(object value) => value == null ? DynValue.Nil : DynValue.FromObject(Env, value);

        /// <summary>A table of fields as Lua, from a JSON-like dictionary (string, double, bool values).</summary>
        internal static Table FieldsTable(Dictionary<string, object> fields)
        {
            var t = new Table(Env);
            foreach (var f in fields) t[f.Key] = ToLua(f.Value);
            return t;
        }
    }

    public static class DialogueLua
    {
        static Lua.Result Field(string table, string element, string field)
        {
            DynValue e = Lua.Table(table).Get(element);
            return new Lua.Result(e.Type == DataType.Table ? e.Table.Get(field) : DynValue.Nil);
        }

        static void SetField(string table, string element, string field, object value)
        {
            Table t = Lua.Table(table);
            DynValue e = t.Get(element);
            if (e.Type != DataType.Table) { e = DynValue.NewTable(Lua.Env); t[element] = e; }
            e.Table[field] = Lua.ToLua(value);
        }

        public static Lua.Result GetVariable(string variable) => new Lua.Result(Lua.Table("Variable").Get(variable));
        public static void SetVariable(string variable, object value) => Lua.Table("Variable")[variable] = Lua.ToLua(value);
        public static bool DoesVariableExist(string variable) => !Lua.Table("Variable").Get(variable).IsNil();

        public static Lua.Result GetQuestField(string questName, string fieldName) => Field("Item", questName, fieldName);
        public static void SetQuestField(string questName, string fieldName, object value) => SetField("Item", questName, fieldName, value);
        /// <summary>The game has one language, so a localized field is the field itself.</summary>
        public static Lua.Result GetLocalizedQuestField(string questName, string fieldName) => GetQuestField(questName, fieldName);

        public static Lua.Result GetActorField(string actorName, string fieldName) => Field("Actor", actorName, fieldName);
    }

    [Flags]
    public enum QuestState { Unassigned = 1, Active = 2, Success = 4, Failure = 8, Abandoned = 16 }

    public static class QuestLog
    {
        /// <summary>A quest's State field as a QuestState; "done" is a success.</summary>
        public static QuestState StringToState(string s)
        {
            switch (s)
            {
                case "active": return QuestState.Active;
                case "success": case "done": return QuestState.Success;
                case "failure": return QuestState.Failure;
                case "abandoned": return QuestState.Abandoned;
                default: return QuestState.Unassigned;
            }
        }

        /// <summary>The names of the quests in any of the given states, in database order or by name.</summary>
        public static string[] GetAllQuests(QuestState flags, bool sortByName = true)
        {
            var names = new List<string>();
            foreach (TablePair p in Lua.Table("Item").Pairs)
                if (p.Key.Type == DataType.String && p.Value.Type == DataType.Table
                    && (StringToState(p.Value.Table.Get("State").CastToString()) & flags) != 0)
                    names.Add(p.Key.String);
            if (sortByName) names.Sort(StringComparer.Ordinal);
            return names.ToArray();
        }

        public static int GetQuestEntryCount(string questName) => DialogueLua.GetQuestField(questName, "Entry Count").AsInt;
        /// <summary>Entries are numbered from 1.</summary>
        public static string GetQuestEntry(string questName, int entryNumber) => DialogueLua.GetQuestField(questName, "Entry " + entryNumber).AsString;
    }
}
