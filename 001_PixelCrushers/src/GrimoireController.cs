/*
 * Drives an in-game book UI: it opens and closes the book with DOTween fades and moves between a
 * home page, tabbed categories and a character list/sheet pair. Opening starts a coroutine that
 * destroys the old list entries, waits until the end of the frame, and then refills the quest,
 * teaching-sheet, ally, boss and food lists. That content comes from Dialogue System Lua state,
 * the dialogue database actors and the DatasManager singleton. Each list item is given this
 * controller, a title and a category string. SetSelectedElement moves one shared cursor to the
 * selected item and calls the matching Select method, which fills one view and lets ShowContent
 * switch it in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

public class GrimoireController : GrimoireView
{
	// Pages
	public CanvasGroup TabsTitleGroup;	// Top navigation bar
	public GameObject MainWindow;	// Main opened page
	public TabsController MainTabsCtrl;
	public CanvasGroup HomePage;

	// Current category
	public TabsController CharactersListTabsCtrl;
	public CanvasGroup CharacterListSelectionPage;
	public CanvasGroup CharactersSheetPage;

	// Selection indicator
	private ListSelectableElement actualSelection;
	public GameObject SelectionIndicatorPrefab;	// The actual "cursor"
	/// <summary>
	/// Created from SelectionIndicatorPrefab on the first selection, then reused and only
	/// reparented on later selections.
	/// </summary>
	private Transform SelectionIndicator;    // Transform of the selection indicator

	// Open button (right pocket)
	public GameObject OpenButton;

	// Content lists
	public Transform PrimaryQuestList;
	public Transform SecondaryQuestList;
	public Transform TeachingFileList;
	public Transform AllyList;
	public Transform BossList;
	public Transform FoodFileList;
	public GameObject ListItemPrefab;
	public GameObject ListSectionTitleItemPrefab;
	public GameObject EmptyListItemPrefab;

	// Contents
	public NutriSheetView nutrisheetView;
	public PnjView pnjView;
	public FoodSheetView foodsheetView;
	public QuestView questView;

	/// <summary>
	/// Hides the navigation bar and main window so the book starts closed, and puts all four views
	/// in their InitContent state so no sheet is switched in before a selection.
	/// </summary>
	void Start()
	{
		// Disable GOs
		TabsTitleGroup.gameObject.SetActive(false);
		MainWindow.SetActive(false);

		// Init content
		questView.InitContent();
		pnjView.InitContent();
		foodsheetView.InitContent();
		nutrisheetView.InitContent();
	}

	public void HomePageButtonClick(string tabName)
	{
		// The home page fades out over 0.2 s. Only when that fade completes is it deactivated, the
		// navigation bar shown and faded in over 0.5 s, and the requested tab selected.
		HomePage.DOFadeExtended(0f, 0.2f).OnComplete(() =>
			{
				HomePage.gameObject.SetActive(false);
				TabsTitleGroup.gameObject.SetActive(true);
				TabsTitleGroup.DOFadeExtended(1f, 0.5f);
				MainTabsCtrl.ButtonClickAsTab(tabName);
			}
		);
	}

	public void CharacterSelectionButtonClick(string characterListName)
	{
		// The tab is switched at once, while the list page is still fading out over 0.2 s; the
		// sheet page only appears and fades in after that fade completes.
		CharactersListTabsCtrl.ButtonClickAsTab(characterListName);
		CharacterListSelectionPage.DOFadeExtended(0f, 0.2f).OnComplete(() =>
			{
				CharacterListSelectionPage.gameObject.SetActive(false);
				CharactersSheetPage.gameObject.SetActive(true);
				CharactersSheetPage.DOFadeExtended(1f, 0.5f);
			}
		);
	}

	// Reinit the sheet page
	public void ReinitCharacterSheetPage()
	{
		// Instantly undoes, with no tweens, the state CharacterSelectionButtonClick leaves: the
		// sheet page is hidden at alpha 0 and the list page is active at alpha 1, ready for the
		// next fade.
		CharactersSheetPage.alpha = 0f;
		CharactersSheetPage.gameObject.SetActive(false);
		CharacterListSelectionPage.gameObject.SetActive(true);
		CharacterListSelectionPage.alpha = 1f;
	}

	// Set the super cursor
	public void SetSelectedElement(ListSelectableElement selectedElement)
	{
		actualSelection = selectedElement;
		if(SelectionIndicator == null)
		{
            SelectionIndicator = Instantiate(SelectionIndicatorPrefab).transform;
		}
		// worldPositionStays false keeps the indicator's prefab-local placement, so it sits the
		// same way inside whichever item it moves into.
		SelectionIndicator.SetParent(actualSelection.transform, false);

		// Call the corresponding view function according to the list item category
        switch (actualSelection.Category) {
            case "Quest":
                SelectQuest(actualSelection.Title);
                break;
            case "NutriSheet":
                SelectNutriSheet(actualSelection.Title);
                break;
            case "Ally":
                SelectAlly(actualSelection.Title);
                break;
            case "Boss":
                SelectBoss(actualSelection.Title);
                break;
            case "FoodFiles":
                SelectFoodSheet(actualSelection.Title);
                break;
        }
	}

	// Open the book
	public void Open()
	{
        MainWindow.SetActive(true);
        // The lists are rebuilt on every opening, so quests, sheets, characters and cards unlocked
        // since the last opening appear.
        StartCoroutine(FillingListAfterClear());
		// Toggles the Image on this same object together with the window; Close disables it again.
		GetComponent<Image>().enabled = true;
		MainWindow.GetComponent<CanvasGroup>().DOFadeExtended(1f, 0.5f);
		// The open button fades out over 0.2 s and is deactivated only once the fade completes.
		OpenButton.GetComponent<CanvasGroup>().DOFadeExtended(0f, 0.2f).OnComplete(() => {
			OpenButton.SetActive(false);
		});
	}

	// Close the book
	public void Close()
    {
        OpenButton.SetActive(true);
        GetComponent<Image>().enabled = false;
        // The open button is reactivated at once but fades in after a 0.3 s delay, overlapping the
        // main window's 0.5 s fade-out.
        OpenButton.GetComponent<CanvasGroup>().DOFadeExtended(1f, 0.2f).SetDelay(0.3f);
        MainWindow.GetComponent<CanvasGroup>().DOFadeExtended(0f, 0.5f).OnComplete(() => {
			// After the window fade ends, the home page is restored at alpha 1, the navigation bar
			// is hidden at alpha 0 and the tabs are reset. The next Open therefore starts from the
			// home page, which HomePageButtonClick fades out.
			MainWindow.SetActive(false);
            HomePage.gameObject.SetActive(true);
            HomePage.alpha = 1f;
			TabsTitleGroup.gameObject.SetActive(false);
			TabsTitleGroup.alpha = 0f;
			MainTabsCtrl.Reset();
		});
    }

	// Sorting by section
	static int SortNutriSheetBySection(NutriSheet first, NutriSheet second)
    {
        // Comparison used by Array.Sort in FillingList. It brings sheets of the same section next
        // to each other, so each section name forms one run and gets one title.
        return string.Compare(first.section, second.section);
    }

	// Wait for the book is open before filling the list
	IEnumerator FillingListAfterClear() {
        // Destroy only takes effect after the current frame's update, so until then the old
        // children are still counted. Waiting for the end of frame before FillingList lets
        // CheckEmptyList count only the new items.
        ClearList(PrimaryQuestList);
        ClearList(SecondaryQuestList);
        ClearList(TeachingFileList);
        ClearList(AllyList);
        ClearList(BossList);
        ClearList(FoodFileList);
        yield return new WaitForEndOfFrame();
        FillingList();
    }

	// This function fill the list with the content stored in the Datas prefabs
	void FillingList()
	{
		// Quest's lists
		QuestState questState = QuestState.Active | QuestState.Success | QuestState.Failure;
		// Quests in any of these three states are listed; quests in other states are left out.
		string[] quests = QuestLog.GetAllQuests(questState, false);

		foreach (string quest in quests)
		{
			// If primary quest list
			Transform targetTransform = SecondaryQuestList;
			string category = "Quest";
			if (DialogueLua.GetQuestField(quest, "IsPrimary").AsBool == true)
			{
				targetTransform = PrimaryQuestList;
			}
			GameObject listItem = Instantiate(ListItemPrefab);
			listItem.transform.SetParent(targetTransform, false);
			listItem.GetComponent<ListSelectableElement>().Init(this, quest, category);
		}

		CheckEmptyList(PrimaryQuestList);
		CheckEmptyList(SecondaryQuestList);


		// NutriSheet's list
		NutriSheet[] allNutriSheets = Singleton<DatasManager>.Instance.nutriSheets;

		// Sort nutrisheets by section
		System.Array.Sort(allNutriSheets, SortNutriSheetBySection);

		// Holds the section of the last title written. A new title is added each time the section
		// changes from it.
		string currentSection = String.Empty;
		foreach (NutriSheet nutriSheet in allNutriSheets)
		{
            if (DialogueLua.DoesVariableExist(nutriSheet.variable)) { // If the nutrisheet variable exist in lua (otherwise it can be blocked and the fill of the other nutrisheet stops
                // A section title is added as soon as the sheet's variable exists, even if no
                // sheet in that section is opened. Such a title counts as a child, so
                // CheckEmptyList then adds no placeholder to this list.
                if (nutriSheet.section != currentSection)   // If the nutrisheet is in another section than the last one
                {
                    // Create a section title
                    GameObject sectionTitle = Instantiate(ListSectionTitleItemPrefab);
                    sectionTitle.transform.SetParent(TeachingFileList, false);
                    sectionTitle.GetComponent<Text>().text = nutriSheet.section;
                    currentSection = nutriSheet.section;
                }
                
                // Only sheets whose Lua variable is true get a list entry.
                bool isOpened = DialogueLua.GetVariable(nutriSheet.variable).AsBool;
                if (isOpened == true) {  // If the nutrisheet is opened
                    GameObject listItem = Instantiate(ListItemPrefab);
                    listItem.transform.SetParent(TeachingFileList, false);
                    listItem.GetComponent<ListSelectableElement>().Init(this, nutriSheet.title, "NutriSheet");
                }
            }
		}

		CheckEmptyList(TeachingFileList);

        // Char's lists
        var allChars = DialogueManager.Instance.MasterDatabase.actors;
        foreach (Actor actor in allChars) {
            Transform targetTransform = null;
            string category = String.Empty;

            // IsBoss is checked first, so an actor flagged as both boss and ally goes only to the
            // boss list. An actor with neither flag keeps a null target and is skipped.
            if (actor.LookupBool("IsBoss") == true) {
                category = "Boss";
                targetTransform = BossList;
            }
            else if (actor.LookupBool("IsAlly") == true) {
                category = "Ally";
                targetTransform = AllyList;
            }

            bool unlocked = false;
            // An actor is unlocked only if a Lua variable named "Connait" followed by the actor's
            // Name exists and is true.
            if (DialogueLua.DoesVariableExist("Connait" + actor.Name)) {
                if (DialogueLua.GetVariable("Connait" + actor.Name).AsBool == true) {
                    unlocked = true;
                }
            }

            if (targetTransform != null && unlocked) {
                GameObject listItem = Instantiate(ListItemPrefab);
                listItem.transform.SetParent(targetTransform, false);
                listItem.GetComponent<ListSelectableElement>().Init(this, actor.Name, category);
            }
        }

        CheckEmptyList(AllyList);
        CheckEmptyList(BossList);

        // Food's list
        var allCards = Singleton<DatasManager>.Instance.GetAllCardsOwnedByPlayer();
        foreach (GameObject card in allCards) {
            // Only classique, epique and mythique cards are listed. SelectFoodSheet checks the same
            // three types before casting to FoodCardDatas.
            if ((card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.classique || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.epique || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.mythique)) {
                // Only food cards
                GameObject listItem = Instantiate(ListItemPrefab);
                listItem.transform.SetParent(FoodFileList, false);
                // The entry title is the card's nom, which SelectFoodSheet later matches against
                // the owned cards.
                listItem.GetComponent<ListSelectableElement>().Init(this, card.GetComponent<Card>().datas.nom, "FoodFiles");
            }
        }

        CheckEmptyList(FoodFileList);
    }

	// Clear a list
	void ClearList(Transform listRoot) {
        // Because Destroy is deferred, childCount does not shrink during the loop, so indexing by
        // i reaches every child.
        for (int i = 0; i < listRoot.childCount; i++) {
            Destroy(listRoot.GetChild(i).gameObject);
        }
    }

	// If the list is empty display an empty message
	void CheckEmptyList(Transform list)
	{
		// Called after filling, so it counts the new entries and section titles; a placeholder is
		// added only when there are none.
		if (list.childCount == 0)
		{
			GameObject emptyMessage = Instantiate(EmptyListItemPrefab);
			emptyMessage.transform.SetParent(list, false);
		}
	}

	// Display the wanted content
	void ShowContent(string type)
	{
		// Exactly one view gets SwitchContent and the other three get InitContent; an unrecognized
		// type leaves every view unchanged. These type names are passed only by the Select methods
		// and differ from the list categories.
		switch (type)
		{
			case "Quest":
				questView.SwitchContent();
				pnjView.InitContent();
				foodsheetView.InitContent();
				nutrisheetView.InitContent();
				break;
			case "Nutrisheet":
				questView.InitContent();
				pnjView.InitContent();
				foodsheetView.InitContent();
				nutrisheetView.SwitchContent();
				break;
			case "Pnj":
				questView.InitContent();
				pnjView.SwitchContent();
				foodsheetView.InitContent();
				nutrisheetView.InitContent();
				break;
			case "Foodsheet":
				questView.InitContent();
				pnjView.InitContent();
				foodsheetView.SwitchContent();
				nutrisheetView.InitContent();
				break;
		}
	}

	// Called from the list item, store in the prefab the content and switch to the correct content
	public void SelectQuest(string name)
	{
		string desc = DialogueLua.GetQuestField(name, "Description").AsString;
		string entry = string.Empty;

		// QuestLog entries are numbered from 1, so loop index i fetches entry i + 1; each entry is
		// followed by a blank line.
		for (int i = 0; i < QuestLog.GetQuestEntryCount(name); i++)
		{
			entry += QuestLog.GetQuestEntry(name, i + 1) + "\n\n";
		}

		string goals = string.Empty;
		int goalCount = DialogueLua.GetQuestField(name, "GoalCount").AsInt;
		// Goals are read from fields Goal0 to Goal(GoalCount - 1), each with a Type and a Target;
		// a type other than Talk, Buy or Kill adds no line.
		for (int i = 0; i < goalCount; i++)
		{
			string target = DialogueLua.GetQuestField(name, "Goal" + i + "Target").AsString;
			switch (DialogueLua.GetQuestField(name, "Goal" + i + "Type").AsString)
			{
				case "Talk":
					goals += "- Parler à " + target + "\n";
					break;
				case "Buy":
					// With a target, the line names the specific card; with an empty or null
					// target, the generic wording is used.
					if(!string.IsNullOrEmpty(target))
                    {
						goals += "- Acheter la carte " + target + "\n";
					}
                    else
                    {
						goals += "- Acheter une carte " + target + "\n";
					}
					break;
				case "Kill":
					string varName = DialogueLua.GetQuestField(name, "Goal" + i + "VarName").AsString; // La variable pour connaître le nombre d'ennemis vaincus
					int numActual = DialogueLua.GetVariable(varName).AsInt;
					int numMax = DialogueLua.GetQuestField(name, "Goal" + i + "Kill").AsInt;
					// Progress is capped at the maximum: for Kill 3, a counter of 5 shows (3/3)
					// and a counter of 2 shows (2/3).
					goals += ("- Vaincre " + numMax + " " + target + "(" + (numActual > numMax ? numMax : numActual) + "/" + numMax + ")\n");
					break;
			}
		}

		// Always passed to Fill as zero; rewards appear only through the Rewards text field.
		int xpReward = 0;
		string rewards = DialogueLua.GetQuestField(name, "Rewards").AsString;

		questView.Fill(name, desc, entry, goals, xpReward, rewards);

		ShowContent("Quest");
	}

	// Called from the list item, store in the prefab the content and switch to the correct content
	public void SelectNutriSheet(string name)
	{
		var ns = Singleton<DatasManager>.Instance.nutriSheets;
		foreach (NutriSheet n in ns)
		{
			// The first sheet with a matching title is shown; if none matches, nothing is filled
			// or switched.
			if (n.title == name)
			{
				nutrisheetView.Fill(n.chapter.ToString(), n.subchapter.ToString(), n.title, n.content, n.illustration);
				ShowContent("Nutrisheet");
				break;
			}
		}
	}

	// Called from the list item, store in the prefab the content and switch to the correct content
	public void SelectAlly(string name)
	{
        var allChars = DialogueManager.Instance.MasterDatabase.actors;
        foreach (Actor actor in allChars) {
        	if (actor.Name == name) {
                // Portrait 1 becomes a sprite covering the whole texture with a centered pivot; a
                // missing texture leaves the portrait null.
                Texture2D tex = actor.GetPortraitTexture(1);
                Sprite portrait = null;
                if (tex != null)
                {
                    portrait = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
				pnjView.FillAlly(actor.Name, actor.LookupValue("Race"), actor.LookupValue("Age"), actor.LookupValue("Relations"), actor.LookupValue("Biographie"), actor.LookupValue("Keywords"), portrait);
                break;
            }
        }

		// Runs even when no actor matched, so the ally panel then shows whatever it was last
		// filled with.
		pnjView.Show("Ally");
		ShowContent("Pnj");
	}

	// Called from the list item, store in the prefab the content and switch to the correct content
	public void SelectBoss(string name)
	{
		var allChars = DialogueManager.Instance.MasterDatabase.actors;
		foreach (Actor actor in allChars)
		{
			if (actor.Name == name)
			{
				string fullname = string.Empty;
				// These -1 values and the empty strings stay as they are when no EnemyDatas entry
				// has a matching name.
				int vie = -1;
				int force = -1;
				float furtivite = -1;
				float agilite = -1;
                Texture2D tex = actor.GetPortraitTexture(1);
                Sprite portrait = null;
                if (tex != null) {
                    portrait = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                string biographie = string.Empty;
                EnemyDatas[] enemies = Singleton<DatasManager>.Instance.enemiesDatas;
                // The loop does not break, so if several entries share the name, the last one's
                // values are used.
                foreach (EnemyDatas e in enemies) {
                	if (e.name == name) {
						fullname = e.nom;
						vie = e.vie;
						force = e.force;
						furtivite = e.furtivite.probabilite;
						agilite = e.agilite;
                        biographie = e.biographie;
                    }
                }
				pnjView.FillBoss(fullname, vie, force, furtivite, agilite, biographie, portrait);
				break;
			}
		}

		pnjView.Show("Boss");
		ShowContent("Pnj");
	}

	// Called from the list item, store in the prefab the content and switch to the correct content
	public void SelectFoodSheet(string name)
	{
        var allCards = Singleton<DatasManager>.Instance.GetAllCardsOwnedByPlayer();
        foreach (GameObject card in allCards) {
            // The first owned card with this nom and one of the three listed types is cast to
            // FoodCardDatas and shown; if none qualifies, nothing changes.
            if(card.GetComponent<Card>().datas.nom == name)
            {
                if ((card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.classique || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.epique || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.mythique))
                {
                    FoodCardDatas food = (FoodCardDatas)card.GetComponent<Card>().datas;
					foodsheetView.Fill(food.nom, food.description, food.valeurNutritionnelle, food.additionnalText);
					ShowContent("Foodsheet");
					break;
				}
            }
        }
	}
}
