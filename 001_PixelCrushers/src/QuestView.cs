/*
 * Writes a quest's name, description, goals and rewards into its text fields. The
 * placeholder-to-content switching comes from GrimoireView.
 */
using UnityEngine;
using UnityEngine.UI;


public class QuestView : GrimoireView {

    public Text Name;
    public Text Description;
    public Text Entries;
    public Text Goals;
    public Text Completion;
    public Text Rewards;

    public void Fill(string name, string description, string entries ,string goals, int completion, string rewards)
    {
        Name.text = name;
        Description.text = description;
        Goals.text = goals;
        Rewards.text = rewards;
    }
}
