/*
 * Fills the quest tab of the book menu. The two list methods pass quest titles to the inherited
 * FillList under separate roots, with the category "quest" that the menu controller routes back to
 * FillQuest. FillQuest rebuilds the goal rows on each call: it destroys the previous instances,
 * picks a prefab per objective type from _goalsPrefabs and parents it under _goalsRoot. It then
 * writes a description and a 0 to 100 progress into children found by the paths "Description",
 * "Advancement/Percentage/Value" and "Advancement/LabelAndSlider/Slider", which every goal prefab
 * must contain.
 */
using System;
using UnityEngine.UI;
using UnityEngine;
using PixelCrushers.DialogueSystem;

public class QuestDataFiller : AbstractDataFiller {
	#region "FIELDS"
	//================= QUESTS LIST ELEMENTS/BUTTONS =================//
	[Header("Quests list elements")]
	public Transform _primaryQuestsListRoot;
	public Transform _secondaryQuestsListRoot;
	public GameObject _listElementPrefab;

	//================= QUEST DATA FIELDS =================//
	[Header("Quest data fields")]
	public Text _questName;
	public Text _description;
	public Transform _goalsRoot;
	/// <summary>
	/// Maps an objective type to its row prefab; the first entry with a matching type is used.
	/// </summary>
	[Serializable] public struct PrefabForGoal {
		public QuestManager.QuestObjective.Type _type;
		public GameObject _prefab;
	}
	public PrefabForGoal[] _goalsPrefabs;

	#endregion "FIELDS"

	#region "PUBLIC METHODS"

	/// <summary>
	/// Before setting the elements in the left page, the right page shows only the Intro content.
	/// The first element to be displayed in the left page, if exists, will be the returned SelectableListElement.
	/// </summary>
	public SelectableListElement FillPrimaryQuestsList(string[] primaryQuestTitles) {
		return FillList(primaryQuestTitles, _primaryQuestsListRoot, _listElementPrefab, "quest", false);
	}

	/// <summary>
	/// Before setting the elements in the left page, the right page shows only the Intro content.
	/// The first element to be displayed in the left page, if exists, will be the returned SelectableListElement.
	/// </summary>
	public SelectableListElement FillSecondaryQuestsList(string[] secondaryQuestTitles) {
		return FillList(secondaryQuestTitles, _secondaryQuestsListRoot, _listElementPrefab, "quest", false);
	}

	public void FillQuest(string title, string description, QuestManager.QuestObjectives goals) {
		_questName.text = title;
		_description.text = description;

		// Destroy takes effect at the end of the frame, so childCount does not shrink during the
		// loop and every old row is reached; new rows are added after the old ones until then.
		if(_goalsRoot.childCount > 0) {
			for(int i = 0 ; i < _goalsRoot.childCount ; i++) {
				Destroy(_goalsRoot.GetChild(i).gameObject);
			}
		}
		for(int i = 0 ; i < goals.Count ; i++) {
			GameObject prefabForThisGoal = SelectPrefabForGoalType(goals[i].type);
			// Objectives with no prefab for their type get no row; SelectPrefabForGoalType has
			// already logged an error.
			if(prefabForThisGoal != null) {
				GameObject newGoal = Instantiate(prefabForThisGoal, Vector3.zero, Quaternion.identity);
				// Passing false keeps the prefab's local layout instead of its world position.
				newGoal.transform.SetParent(_goalsRoot, false);
				InjectDataIntoGoalInstance(goals[i], newGoal);
			}
		}
	}

	#endregion "PUBLIC METHODS"

	#region "PRIVATE METHODS"

	private GameObject SelectPrefabForGoalType(QuestManager.QuestObjective.Type type) {
		GameObject prefab = null;
		bool found = false;
		for(int i = 0; !found && i < _goalsPrefabs.Length ; i++) {
			if(_goalsPrefabs[i]._type == type) {
				prefab = _goalsPrefabs[i]._prefab;
				found = true;
			}
		}
		if(prefab == null) {
			Debug.LogError("No prefab to display for this type of goal : " + type);
		}
		return prefab;
	}

	private void InjectDataIntoGoalInstance(QuestManager.QuestObjective questObjective, GameObject newGoal) {
		// Objective types other than Buy, Kill and Talk get a row with the prefab's default text.
		switch (questObjective.type) {
			case QuestManager.QuestObjective.Type.Buy:
				InjectBuyData(questObjective, newGoal);
				break;
			case QuestManager.QuestObjective.Type.Kill:
				InjectKillData(questObjective, newGoal);
				break;
			case QuestManager.QuestObjective.Type.Talk:
				InjectTalkData(questObjective, newGoal);
				break;
		}
	}

	private void InjectBuyData(QuestManager.QuestObjective questObjective, GameObject newGoal) {
		Text description = newGoal.transform.Find("Description").GetComponent<Text>();
		Text advancement = newGoal.transform.Find("Advancement/Percentage/Value").GetComponent<Text>();
		Slider slider = newGoal.transform.Find("Advancement/LabelAndSlider/Slider").GetComponent<Slider>();

		if( ! String.IsNullOrEmpty(questObjective.targetName)) {
			description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_BUY_SPECIFIC"), questObjective.targetName);
		} else {
			description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_BUY_NOTARGET"));
		}
		
		slider.minValue = 0;
		slider.maxValue = 100;
		// Buy progress is all or nothing: 100 when complete, otherwise 0.
		if( questObjective.IsComplete ) {
			advancement.text = "100";
			slider.value = 100;
		} else {
			advancement.text = "0";
			slider.value = 0;
		}
	}

	private void InjectKillData(QuestManager.QuestObjective questObjective, GameObject newGoal) {
		Text description = newGoal.transform.Find("Description").GetComponent<Text>();
		Text advancement = newGoal.transform.Find("Advancement/Percentage/Value").GetComponent<Text>();
		Slider slider = newGoal.transform.Find("Advancement/LabelAndSlider/Slider").GetComponent<Slider>();

		// Int32.Parse throws FormatException if nbKill is not an integer. The Lua kill count is
		// clamped to the target, so with nbKill "3" and 5 kills the display is 3 of 3.
		int nbKillAttempt = Int32.Parse(questObjective.nbKill);
		int nbKillSucess = DialogueLua.GetVariable(questObjective.varName).AsInt;
		if(nbKillSucess > nbKillAttempt) {
			nbKillSucess = nbKillAttempt;
		}

		// More than one required kill uses the counted text; a single kill chooses between the
		// boss text and the single-target text from the target's IsBoss field.
		if(nbKillAttempt > 1) {
			if( ! String.IsNullOrEmpty(questObjective.targetName)) {
				description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_KILL_SPECIFIC"), questObjective.targetName, nbKillSucess, nbKillAttempt);
			} else {
				description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_KILL_NOTARGET"));
			}
		} else {
			if( ! String.IsNullOrEmpty(questObjective.targetName)) {
				if(TargetIsBoss(questObjective.targetName)) {
					description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_KILL_BOSS"), questObjective.targetName, nbKillSucess, nbKillAttempt);
				} else {
					description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_KILL_ONE_SPECIFIC"), questObjective.targetName, nbKillSucess, nbKillAttempt);
				}
			} else {
				description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_KILL_ONE_NOTARGET"));
			}
		}

		slider.minValue = 0;
		slider.maxValue = 100;
		// Integer division truncates: 2 kills of 3 gives 200 / 3 = 66.
		int percent = nbKillSucess *100 / nbKillAttempt;
		advancement.text = percent.ToString();
		slider.value = percent;
	}

	private bool TargetIsBoss(string target) {
		// Reads the IsBoss field of the actor named by the objective through Dialogue System Lua.
		bool isBoss = DialogueLua.GetActorField(target, "IsBoss").AsBool;
		return isBoss;
	}

	private void InjectTalkData(QuestManager.QuestObjective questObjective, GameObject newGoal) {
		Text description = newGoal.transform.Find("Description").GetComponent<Text>();
		Text advancement = newGoal.transform.Find("Advancement/Percentage/Value").GetComponent<Text>();
		Slider slider = newGoal.transform.Find("Advancement/LabelAndSlider/Slider").GetComponent<Slider>();

		if( ! String.IsNullOrEmpty(questObjective.targetName)) {
			// A target starting with "@" is shown as literal text without that sign, so "@Find the
			// key" shows "Find the key", with no localization.
			if(questObjective.targetName.StartsWith("@")){
				description.text = questObjective.targetName.Substring(1);
			} else {
				description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_TALK_SPECIFIC"), questObjective.targetName);
			}
		} else {
			description.text = String.Format(DialogueManager.GetLocalizedText("GRIMOIRE_GOAL_TALK_NOTARGET"));
		}
		
		slider.minValue = 0;
		slider.maxValue = 100;
		if( questObjective.IsComplete ) {
			advancement.text = "100";
			slider.value = 100;
		} else {
			advancement.text = "0";
			slider.value = 0;
		}
	}

	#endregion "PRIVATE METHODS"
}
