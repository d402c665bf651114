/*
 * Tracks quest goals kept as Lua quest fields in the Dialogue System. Each quest has a GoalCount
 * and per-goal fields named Goal{i}Type, Goal{i}Target, Goal{i}VarName, Goal{i}Kill, Goal{i}Group
 * and optionally Goal{i}UpdateQuest. Conversation lines, purchases and monster kills enter through
 * the three public handlers, which walk each active quest's goals in index order, update the Lua
 * variable a matching goal names, and may change the quest's State field and start an autosave.
 * Completion is judged from Lua data by GoalIsComplete, and the handlers stop a walk at a higher
 * goal group once an earlier goal is incomplete. QuestObjective and QuestObjectives give an object
 * view of the same fields that can be read from Lua and written back.
 */
using UnityEngine;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

public class QuestManager : MonoBehaviour
{
    /// <summary>
    /// Object copy of one goal's Lua fields; it remembers the quest title and goal index it was
    /// read from, so ToLua and IsComplete can address the same Lua fields later.
    /// </summary>
    public class QuestObjective
    {
        public enum Type { Talk, Buy, Kill };
        /// <summary>
        /// Defaults to Talk, the first enum member, and stays Talk when FromLua reads a type string
        /// other than Buy, Talk or Kill.
        /// </summary>
        public Type type;
        public string targetName;
        public string varName;
        /// <summary>
        /// Kept as the raw Lua string; IsComplete and GoalIsComplete read the required count from
        /// Lua as an integer instead of using this field.
        /// </summary>
        public string nbKill;

        /// <summary>
        /// Set only by FromLua; an objective that was never read from Lua has a null title and
        /// index 0, which ToLua falls back to and IsComplete reads from.
        /// </summary>
        private string _fromTitle;
        private int _fromIdx;

        /// <summary>
        /// Set quest objective from lua datas
        /// </summary>
        /// <param name="title"></param>
        /// <param name="i"></param>
        public void FromLua(string title, int i)
        {
            _fromTitle = title;
            _fromIdx = i;
            // Field names are built from the goal index, e.g. i = 2 reads Goal2Type, Goal2Target,
            // Goal2VarName and Goal2Kill. The type comparison is exact, so a lowercase "buy" would
            // not match.
            var tmpType = DialogueLua.GetQuestField(title, "Goal" + i + "Type").AsString;
            if (tmpType == "Buy")
            {
                type = Type.Buy;
            }
            else if (tmpType == "Talk")
            {
                type = Type.Talk;
            }
            else if (tmpType == "Kill")
            {
                type = Type.Kill;
            }

            targetName = DialogueLua.GetQuestField(title, "Goal" + i + "Target").AsString;
            varName = DialogueLua.GetQuestField(title, "Goal" + i + "VarName").AsString;
            nbKill = DialogueLua.GetQuestField(title, "Goal" + i + "Kill").AsString;
        }

        /// <summary>
        /// Push quest objective to lua
        /// </summary>
        public void ToLua(string title, int i = -1)
        {
            // A null or empty title means write back to the quest this objective was read from,
            // and i = -1 reuses the remembered index, so ToLua(null) overwrites the original goal
            // slot.
            if (string.IsNullOrEmpty(title))
            {
                title = _fromTitle;
            }
            if (i == -1)
            {
                i = _fromIdx;
            }

            // Enum.ToString writes Talk, Buy or Kill, the same spellings FromLua and
            // GoalIsComplete compare against.
            DialogueLua.SetQuestField(title, "Goal" + i + "Type", type.ToString());
            DialogueLua.SetQuestField(title, "Goal" + i + "Target", targetName);
            DialogueLua.SetQuestField(title, "Goal" + i + "VarName", varName);
            DialogueLua.SetQuestField(title, "Goal" + i + "Kill", nbKill);
        }

        /// <summary>
        /// Is this objective complete
        /// </summary>
        public bool IsComplete
        {
            get
            {
                // Reads the current Lua fields at the remembered title and index rather than this
                // object's varName and nbKill, so edits to those fields that were not pushed with
                // ToLua do not affect the result; the rules match GoalIsComplete.
                switch (type)
                {
                    case Type.Talk:
                    {
                        var varName = DialogueLua.GetQuestField(_fromTitle, "Goal" + _fromIdx + "VarName").AsString;
                        if (string.IsNullOrEmpty(varName))
                        {
                            Debug.LogError("No varname available for goal " + (_fromIdx) + " of " + _fromTitle);
                            return false;
                        }
                        return DialogueLua.GetVariable(varName).AsBool;
                    }
                    case Type.Buy:
                    {
                        var varName = DialogueLua.GetQuestField(_fromTitle, "Goal" + _fromIdx + "VarName").AsString;
                        if (string.IsNullOrEmpty(varName))
                        {
                            Debug.LogError("No varname available for goal " + (_fromIdx) + " of " + _fromTitle);
                            return false;
                        }
                        return DialogueLua.GetVariable(varName).AsBool;
                    }
                    case Type.Kill:
                    {
                        var varName = DialogueLua.GetQuestField(_fromTitle, "Goal" + _fromIdx + "VarName").AsString;
                        if (string.IsNullOrEmpty(varName))
                        {
                            Debug.LogError("No varname available for goal " + (_fromIdx) + " of " + _fromTitle);
                            return false;
                        }
                        // A Kill goal is complete once its counter reaches the required count,
                        // e.g. with Goal1Kill = 3 a counter of 3 or 4 both return true.
                        var nbOfKillRequired = DialogueLua.GetQuestField(_fromTitle, "Goal" + _fromIdx + "Kill").AsInt;
                        return DialogueLua.GetVariable(varName).AsInt >= nbOfKillRequired;
                    }
                }
                // Reached only when type holds a value outside the three enum members.
                Debug.LogWarning("Goal type " + (type) + "in quest \"" + _fromTitle + "\" not recognize");
                return false;
            }
        }


        /// <summary>
        /// Last known quest title for this objective
        /// </summary>
        /// <returns></returns>
        public string GetQuestTitle()
        {
            return _fromTitle;
        }
    }

    /// <summary>
    /// Ordered list of a quest's objectives; an objective's list position is the goal index used
    /// for its Lua field names on write-back.
    /// </summary>
    public class QuestObjectives
    {
        private List<QuestObjective> objectives = new List<QuestObjective>();

        /// <summary>
        /// Nb of quest objectives
        /// </summary>
        public int Count
        {
            get
            {
                return objectives.Count;
            }
        }

        /// <summary>
        /// Retrieve quest objective by number
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public QuestObjective this[int number]
        {
            get
            {
                // Uses the List indexer, so a number outside 0..Count-1 throws
                // ArgumentOutOfRangeException.
                return objectives[number];
            }
            set
            {
                objectives[number] = value;
            }
        }

        /// <summary>
        /// Set quests objectives from lua datas
        /// </summary>
        /// <param name="title"></param>
        public void FromLua(string title)
        {
            // Replaces the list rather than appending, so repeated calls do not duplicate goals; a
            // missing or zero GoalCount yields an empty list.
            objectives = new List<QuestObjective>();
            var nbGoal = DialogueLua.GetQuestField(title, "GoalCount").AsInt;
            for (int i = 0; i < nbGoal; i++)
            {
                var o = new QuestObjective();
                o.FromLua(title, i);
                objectives.Add(o);
            }
        }

        /// <summary>
        /// Push quests objectives to lua
        /// </summary>
        /// <param name="title"></param>
        public void ToLua(string title)
        {
            // Each objective is written at its current list position, so entries swapped through
            // the indexer are renumbered in Lua; GoalCount itself is not written here.
            for (int i = 0; i < objectives.Count; i++)
            {
                objectives[i].ToLua(title, i);
            }
        }
    }

    /// <summary>
    /// OnAnyConversationLine callback
    /// Is called on conversation start
    /// </summary>
    /// <param name="st"></param>
    public void OnConversationLine(Subtitle st)
    {
        // Lines from an entry titled START are skipped; other lines mark the speaker by setting to
        // true the Lua variable named by prefixing the speaker's database name.
        if (st.dialogueEntry.Title == "START")
            return;

        DialogueLua.SetVariable("Connait" + st.speakerInfo.nameInDatabase, true);
        var allCurrentQuests = QuestLog.GetAllQuests(QuestState.Active);
        foreach (var title in allCurrentQuests)
        {
            // Goal group gating, shared with the purchase and kill handlers: previousGoalGroup
            // starts at 0, so group-0 goals are never gated, and the walk breaks when a goal's
            // group rises above the last one seen while any earlier goal is incomplete.
            var previousGoalGroup = 0;
            var questIsComplete = true;

            var nbGoal = DialogueLua.GetQuestField(title, "GoalCount").AsInt;

            for (int i = 0; i < nbGoal; i++)
            {
                var goalGroup = DialogueLua.GetQuestField(title, "Goal" + i + "Group").AsInt;
                if (goalGroup > previousGoalGroup)
                {
                    if (!questIsComplete)
                        break;
                    previousGoalGroup = goalGroup;
                }

                //Update quest if last goal is a "Talk"
                var goalType = DialogueLua.GetQuestField(title, "Goal" + i + "Type").AsString;
                if (goalType == "Talk")
                {
                }
                // GoalIsComplete runs for every goal reached, and it logs an error for each goal
                // lacking a VarName.
                if (!GoalIsComplete(title, i))
                    questIsComplete = false;
            }
        }
    }

    /// <summary>
    /// Notify quests system of a buy event
    /// </summary>
    /// <param name="card"></param>
    public void NotifyQuestsOfPurchase(string card)
    {
        var allCurrentQuests = QuestLog.GetAllQuests(QuestState.Active);
        foreach (var title in allCurrentQuests)
        {
            var previousGoalGroup = 0;
            // questIsComplete accumulates over every goal seen so far in this quest, not only over
            // the current group.
            var questIsComplete = true;

            var nbGoal = DialogueLua.GetQuestField(title, "GoalCount").AsInt;

            for (int i = 0; i < nbGoal; i++)
            {
                var goalGroup = DialogueLua.GetQuestField(title, "Goal" + i + "Group").AsInt;
                // Example: with goals 0 and 1 in group 0 and goal 2 in group 1, an incomplete goal
                // 1 breaks the loop on reaching goal 2, so a purchase cannot satisfy goal 2 before
                // group 0 is done.
                if (goalGroup > previousGoalGroup)
                {
                    if (!questIsComplete)
                        break;
                    previousGoalGroup = goalGroup;
                }

                //Update quest if last goal is a "Buy"
                var goalType = DialogueLua.GetQuestField(title, "Goal" + i + "Type").AsString;
                if (goalType == "Buy")
                {
                    var targetCard = DialogueLua.GetQuestField(title, "Goal" + i + "Target").AsString;
                    // An empty target accepts any card; otherwise card and target are compared
                    // case-insensitively through ToLower.
                    if (string.IsNullOrEmpty(targetCard) || (!string.IsNullOrEmpty(targetCard) && card.ToLower() == targetCard.ToLower()))
                    {
                        //Chained quest
                        var varName = DialogueLua.GetQuestField(title, "Goal" + i + "VarName").AsString;
                        // With an UpdateQuest value, the quest State is set only while the goal
                        // variable is still false, and the variable is set true afterwards, so the
                        // state change and autosave happen once per goal even if the card is
                        // bought again.
                        if (DialogueLua.GetQuestField(title, "Goal" + i + "UpdateQuest").HasReturnValue)
                        {
                            if (!DialogueLua.GetVariable(varName).AsBool)
                            {
                                DialogueLua.SetQuestField(title, "State", DialogueLua.GetQuestField(title, "Goal" + i + "UpdateQuest").AsString);
                                if (ConfigManager.Configuration.autoSave)
                                {
                                    // SaveManager.SaveGame starts its save coroutine and returns
                                    // at once, so the handler carries on without waiting for the
                                    // save.
                                    Singleton<GameManager>.Instance.SaveManager.SaveGame();
                                }
                            }
                        }
                        DialogueLua.SetVariable(varName, true);
                    }
                }
                // Completion is checked after this goal's update, so a goal satisfied by this
                // purchase counts as complete when the next group is reached in the same pass.
                if (!GoalIsComplete(title, i))
                    questIsComplete = false;
            }
        }
    }

    /// <summary>
    /// Case-insensitive name match that also accepts four hard-coded plural target names for their
    /// singular monster names; any other plural form does not match.
    /// </summary>
    private bool TargetIsMonster(string target, string monster)
    {
        target = target.ToLower();
        monster = monster.ToLower();
        if (target == monster)
            return true;
        if (monster == "mully mystique" && target == "mullys mystiques")
            return true;
        if (monster == "mobilus bafouilleur" && target == "mobilus bafouilleurs")
            return true;
        if (monster == "darktoos gourmand" && target == "darktoos gourmands")
            return true;
        if (monster == "cong grincheux" && target == "congs grincheux")
            return true;
        return false;
    }

    /// <summary>
    /// Notify quests system of a kill event
    /// </summary>
    /// <param name="monster"></param>
    public void NotifyQuestsOfKillMonster(string monster)
    {
        var allCurrentQuests = QuestLog.GetAllQuests(QuestState.Active);
        foreach (var title in allCurrentQuests)
        {
            var previousGoalGroup = 0;
            var questIsComplete = true;

            var nbGoal = DialogueLua.GetQuestField(title, "GoalCount").AsInt;

            for (int i = 0; i < nbGoal; i++)
            {
                var goalGroup = DialogueLua.GetQuestField(title, "Goal" + i + "Group").AsInt;
                if (goalGroup > previousGoalGroup)
                {
                    if (!questIsComplete)
                        break;
                    previousGoalGroup = goalGroup;
                }

                //Update quest if last goal is a "Kill"
                var goalType = DialogueLua.GetQuestField(title, "Goal" + i + "Type").AsString;
                if (goalType == "Kill")
                {
                    var targetName = DialogueLua.GetQuestField(title, "Goal" + i + "Target").AsString;
                    // The goal target is passed first and the killed monster second; the plural
                    // exceptions apply only in that direction.
                    if (TargetIsMonster(targetName, monster))
                    {
                        //Chained quest
                        var varName = DialogueLua.GetQuestField(title, "Goal" + i + "VarName").AsString;
                        // The kill counter lives in the Lua variable named by the goal's VarName,
                        // and each matching kill adds 1 to it.
                        var curMonsterKilled = DialogueLua.GetVariable(varName).AsInt;
                        DialogueLua.SetVariable(varName, curMonsterKilled + 1);
                        if (DialogueLua.GetQuestField(title, "Goal" + i + "UpdateQuest").HasReturnValue)
                        {
                            // The state change fires only when the counter equals the required
                            // count exactly, e.g. with Kill = 3 it fires on the kill that moves
                            // the counter from 2 to 3 and not on later kills, while GoalIsComplete
                            // uses >= and stays true.
                            if (DialogueLua.GetVariable(varName).AsInt == DialogueLua.GetQuestField(title, "Goal" + i + "Kill").AsInt)
                            {
                                DialogueLua.SetQuestField(title, "State", DialogueLua.GetQuestField(title, "Goal" + i + "UpdateQuest").AsString);
                                if (ConfigManager.Configuration.autoSave)
                                {
                                    Singleton<GameManager>.Instance.SaveManager.SaveGame();
                                }
                            }
                        }
                    }
                }
                if (!GoalIsComplete(title, i))
                    questIsComplete = false;
            }
        }
    }

    /// <summary>
    /// Is a quest goal complete
    /// </summary>
    /// <param name="questTitle"></param>
    /// <param name="index"></param>
    /// <returns></returns>
    public static bool GoalIsComplete(string questTitle, int index)
    {
        // Static counterpart of QuestObjective.IsComplete that reads everything from Lua by title
        // and index: Talk and Buy goals are complete when their VarName variable is true, and Kill
        // goals when the counter is at least Goal{i}Kill.
        var goalType = DialogueLua.GetQuestField(questTitle, "Goal" + index + "Type").AsString;

        switch (goalType)
        {
            case "Talk":
            {
                var varName = DialogueLua.GetQuestField(questTitle, "Goal" + index + "VarName").AsString;
                // A goal without a VarName is logged and treated as incomplete, which also blocks
                // later goal groups in the notify handlers.
                if (string.IsNullOrEmpty(varName))
                {
                    Debug.LogError("No varname available for goal " + (index) + " of " + questTitle);
                    return false;
                }
                return DialogueLua.GetVariable(varName).AsBool;
            }
            case "Buy":
            {
                var varName = DialogueLua.GetQuestField(questTitle, "Goal" + index + "VarName").AsString;
                if (string.IsNullOrEmpty(varName))
                {
                    Debug.LogError("No varname available for goal " + (index) + " of " + questTitle);
                    return false;
                }
                return DialogueLua.GetVariable(varName).AsBool;
            }
            case "Kill":
            {
                var varName = DialogueLua.GetQuestField(questTitle, "Goal" + index + "VarName").AsString;
                if (string.IsNullOrEmpty(varName))
                {
                    Debug.LogError("No varname available for goal " + (index) + " of " + questTitle);
                    return false;
                }
                var nbOfKillRequired = DialogueLua.GetQuestField(questTitle, "Goal" + index + "Kill").AsInt;
                return DialogueLua.GetVariable(varName).AsInt >= nbOfKillRequired;
            }
        }
        // Any type string other than the three handled ones, including an empty one from a missing
        // field, is logged and treated as incomplete.
        Debug.LogWarning("Goal type " + (goalType) + "in quest \"" + questTitle + "\" not recognize");
        return false;
    }
}
