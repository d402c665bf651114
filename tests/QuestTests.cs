using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

public class QuestTests
{
    static string State(string quest) => DialogueLua.GetQuestField(quest, "State").AsString;
    static Lua.Result Var(string name) => DialogueLua.GetVariable(name);

    [Fact]
    public void GoalsAdvanceGroupByGroupThroughPurchasesKillsAndTalksAndTheirUpdateChangesTheQuestOnce()
    {
        Play.NewGame();
        QuestManager quests = Singleton<GameManager>.Instance.QuestManager;

        // A later group waits for the earlier one: no kill counts before the chase's card, no apple before Gaspard.
        quests.NotifyQuestsOfKillMonster("Mully Mystique");
        quests.NotifyQuestsOfPurchase("Pomme");
        Assert.Equal((1, "done"), (Var("MullyVaincus").AsInt, State("Le Mully Mystique")));
        Assert.Equal(0, Var("MullysChasses").AsInt);
        Assert.True(Var("ChasseCarteAchetee").AsBool); // an empty target takes any card
        Assert.Equal((false, "active"), (Var("QuetePommeAchetee").AsBool, State("Premiers pas")));

        // Talking to Gaspard meets the Talk goal; then the apple (any case) updates the quest and saves.
        DialogueManager.StartConversation("Rencontre Gaspard", GameObject.FindWithTag("Player").transform, GameObject.Find("Gaspard").transform);
        Assert.True(Engine.RunUntil(() => Var("ConnaitGaspard").AsBool, 3));
        DialogueManager.StopConversation();
        quests.NotifyQuestsOfPurchase("POMME");
        Engine.Frame();
        Assert.Equal((true, "success"), (Var("QuetePommeAchetee").AsBool, State("Premiers pas")));
        Assert.Contains("[\"Premiers pas\"]={[\"Name\"]=\"Premiers pas\", [\"State\"]=\"success\"", PlayerPrefs.GetString("SavedSlot0"));
        DialogueLua.SetQuestField("Premiers pas", "State", "active");
        quests.NotifyQuestsOfPurchase("Pomme");
        Assert.Equal("active", State("Premiers pas")); // only the first purchase updates

        // Kills of the plural target count up; the update comes when the count is reached exactly.
        quests.NotifyQuestsOfKillMonster("Koam");
        quests.NotifyQuestsOfKillMonster("mully mystique");
        Assert.Equal((1, "active"), (Var("MullysChasses").AsInt, State("La chasse aux Mullys")));
        quests.NotifyQuestsOfKillMonster("Mully Mystique");
        Assert.Equal((2, "success"), (Var("MullysChasses").AsInt, State("La chasse aux Mullys")));
        DialogueLua.SetQuestField("La chasse aux Mullys", "State", "active");
        quests.NotifyQuestsOfKillMonster("Mully Mystique");
        Assert.Equal((3, "active"), (Var("MullysChasses").AsInt, State("La chasse aux Mullys")));
    }
}
