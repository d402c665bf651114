/*
 * Drives an in-game book menu whose tabs each pair a left-page list with a right-page detail view.
 * Open shows the root canvas and resets every tab to hidden with the intro page showing. It then
 * rebuilds every list from Dialogue System actors and Lua variables, the player's cards, the
 * nutrition sheets and the quest log, and fades in. Each list filler returns a first element, kept
 * in Tab._firstItem. TabClick cross-fades to the clicked tab and selects that element through
 * ClickOnElement, which routes the element's category string to a Filling method that pushes
 * details into the tab's filler component.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using DG.Tweening;

public class GrimoireControllerV2 : MonoBehaviour {
	#region "PUBLIC FIELDS"
	
	/// <summary>
	/// Faded between alpha 0 and 1 by Open and Close; its GameObject is active only while the menu
	/// is shown or fading.
	/// </summary>
	public CanvasGroup _rootCanvasGroup;
	public GameObject _introContent;
	public Button _mainMenuButton;
	/// <summary>
	/// Its TabView child is the intro tab's highlight, switched on by HideEverythingButIntro and
	/// off by TabClick for any other tab.
	/// </summary>
	public GameObject _introButton;

	/// <summary>
	/// Entries are found by their _name string; the fill and detail methods need tabs named
	/// "Quests", "Sheets", "Foods", "Allies" and "Enemies", and GetTab returns null for any other
	/// name.
	/// </summary>
	public Tab[] _tabList;
	[System.Serializable]
	public class Tab {
		public string _name;
		public GameObject _tabButton;
		public GameObject _tabLeftContent;
		public GameObject _tabRightContent;
		[HideInInspector]
		public bool _isActive;
		[HideInInspector]
		public SelectableListElement _firstItem;
	}

	#endregion "PUBLIC FIELDS"
	
	#region "PRIVATE FIELDS"
	
	/// <summary>
	/// Kept so the popup callback can tell that the confirmation it receives is this quit prompt.
	/// </summary>
	PopupTwoButtons _quitConfirm;
	/// <summary>
	/// The highlighted list element across all tabs; ClickOnElement deselects it before
	/// highlighting the next, even when the next one is in another tab.
	/// </summary>
	SelectableListElement _actualSelection;
	/// <summary>
	/// Set true at the start of Open, but cleared only when the close fade finishes, so IsOpen
	/// still reports true during the 0.2 second fade-out.
	/// </summary>
	bool _isOpen;

	Dictionary<string, string> _sheetsTitleToName;

	#endregion "PRIVATE FIELDS"


	#region "CALLED GODLIKE WHEN"

	/// <summary>
	/// The menu starts hidden; Open must reactivate the GameObject before its fade can be seen.
	/// </summary>
	void Start() {
		this._rootCanvasGroup.gameObject.SetActive(false);
	}

	public void Open() {
		GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);
		_isOpen = true;
		this._rootCanvasGroup.gameObject.SetActive(true);
		HideEverythingButIntro();
		FillLeftPageLists();
		// The "OpenGrimoire" event is broadcast from the fade tween's completion callback, so
		// listeners run only once the menu is fully faded in.
		this._rootCanvasGroup.DOFadeExtended(1f, 0.2f).OnComplete(delegate() {
			GameManager.BroadcastGameEvent(new GameEvent("OpenGrimoire"), "grimoire");
		});
	}

	public void Close() {
		// Deactivation and the _isOpen reset wait for the fade-out to complete.
		this._rootCanvasGroup.DOFadeExtended(0f, 0.2f).OnComplete(delegate() {
			this._rootCanvasGroup.gameObject.SetActive(false);
			_isOpen = false;
		});
	}

	#endregion "CALLED GODLIKE WHEN"

	#region "PRIVATE METHODS"

	/// <summary>
	/// Every tab's contents are set to alpha 0 and deactivated, so a later PermuteContent fades
	/// them in from zero. Clearing every _isActive means the next TabClick finds no active tab and
	/// fades out the intro page instead.
	/// </summary>
	private void HideEverythingButIntro() {
		foreach (Tab tab in this._tabList) {
			tab._tabButton.GetComponentInChildren<TabView>().SetActive(false);
			tab._tabLeftContent.GetComponent<CanvasGroup>().alpha = 0f;
			tab._tabLeftContent.SetActive(false);
			tab._tabRightContent.GetComponent<CanvasGroup>().alpha = 0f;
			tab._tabRightContent.SetActive(false);
			tab._isActive = false;
		}
		this._introContent.SetActive(true);
		this._introContent.GetComponent<CanvasGroup>().interactable = true;
		this._introContent.GetComponent<CanvasGroup>().alpha = 1f;
		this._introButton.GetComponentInChildren<TabView>().SetActive(true);
		//Special case to not make main menu button disapear on first opening
		if(this._mainMenuButton != null) {
			this._mainMenuButton.interactable = true;
		}
	}

	/// <summary>
	/// Fills all the left pages (the lists of elements from which can be selected something in order to display it with details in the right page).
	/// </summary>
	private void FillLeftPageLists() {
		// Each call below, except FillIntro, stores its tab's first list element in _firstItem for
		// TabClick to select.
		FillIntro();
		FillQuestsList();
		FillSheetsList();
		FillFoodsList();
		FillAlliesList();
		FillEnemiesList();
	}

	private void FillEnemiesList() {
		// Throws on the next line's tab access if _tabList has no tab named "Enemies"; the same
		// precondition holds for every GetTab caller.
		Tab tab = GetTab("Enemies");

		List<Actor> actors = DialogueManager.Instance.MasterDatabase.actors;
		List<string> enemies = new List<string>(); 

		foreach (Actor actor in actors) {
			// An actor is listed only when a Lua variable "Connait" plus its name exists, its
			// IsBoss field is true and that variable is true; for an actor named X the variable is
			// ConnaitX.
			if(DialogueLua.DoesVariableExist("Connait"+actor.Name) && actor.LookupBool("IsBoss")){
				if( DialogueLua.GetVariable("Connait"+actor.Name).AsBool ){
					enemies.Add(actor.Name);
				}
			}
		}

		EnemyDataFiller enemyDataFiller = tab._tabLeftContent.GetComponent<EnemyDataFiller>();
		// The returned element is the one TabClick selects when the tab opens.
		tab._firstItem = enemyDataFiller.FillPnjList(enemies.ToArray(), PnjDataFiller.PnjSide.ENEMY);
	}

	private void FillAlliesList() {
		Tab tab = GetTab("Allies");

		List<Actor> actors = DialogueManager.Instance.MasterDatabase.actors;
		List<string> allies = new List<string>(); 

		foreach (Actor actor in actors) {
			// Same filter as the enemy list, but on the IsAlly field.
			if(DialogueLua.DoesVariableExist("Connait"+actor.Name) && actor.LookupBool("IsAlly")){
				if( DialogueLua.GetVariable("Connait"+actor.Name).AsBool ){
					allies.Add(actor.Name);
				}
			}
		}

		AllyDataFiller allyDataFiller = tab._tabLeftContent.GetComponent<AllyDataFiller>();
		tab._firstItem = allyDataFiller.FillPnjList(allies.ToArray(), PnjDataFiller.PnjSide.ALLY);
	}

	private void FillFoodsList() {
		Tab tab = GetTab("Foods");

		List<GameObject> cards = Singleton<DatasManager>.Instance.GetAllCardsOwnedByPlayer();
		List<string> mundaneCards = new List<string>();
		List<string> epicCards = new List<string>();
		List<string> mythicCards = new List<string>();

		// Cards of any type other than the three checked are left out of every list.
		foreach(GameObject card in cards) {
			if(card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.classique) {
				mundaneCards.Add(card.GetComponent<Card>().datas.nom);
			} else if(card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.epique) {
				epicCards.Add(card.GetComponent<Card>().datas.nom);
			} else if(card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.mythique) {
				mythicCards.Add(card.GetComponent<Card>().datas.nom);
			}
		}

		FoodDataFiller foodDataFiller = tab._tabLeftContent.GetComponent<FoodDataFiller>();
		// The first non-null result of the classic, epic and mythic lists becomes _firstItem, but
		// all three lists are still filled. With no classic cards and two epic cards, _firstItem
		// is the first epic element.
		tab._firstItem = foodDataFiller.FillClassicFoodsList(mundaneCards.ToArray());
		if(tab._firstItem == null) {
			tab._firstItem = foodDataFiller.FillEpicFoodsList(epicCards.ToArray());
		} else {
			foodDataFiller.FillEpicFoodsList(epicCards.ToArray());
		}
		if(tab._firstItem == null) {
			tab._firstItem = foodDataFiller.FillMythicFoodsList(mythicCards.ToArray());
		} else {
			foodDataFiller.FillMythicFoodsList(mythicCards.ToArray());
		}
	}

	private void FillSheetsList() {
		Tab tab = GetTab("Sheets");

		NutriSheet[] sheets = Singleton<DatasManager>.Instance.nutriSheets;
		// Titles keep the order of the nutriSheets array; FillingSheet later matches on these raw
		// titles, not on localized text.
		string[] sheetTitles = new string[sheets.Length];
		for(int i = 0 ; i < sheets.Length ; i++) {
			sheetTitles[i] = sheets[i].title;
		}

		SheetDataFiller sheetDataFiller = tab._tabLeftContent.GetComponent<SheetDataFiller>();
		tab._firstItem = sheetDataFiller.FillSheetsList(sheetTitles);
	}

	private void FillQuestsList() {
		Tab tab = GetTab("Quests");

		// Primary holds Active or Success quests whose State field is not "done", so a succeeded
		// quest is primary until its State becomes "done". Secondary holds Success quests whose
		// State is "done".
		string[] activeQuestNames = QuestLog.GetAllQuests(QuestState.Active | QuestState.Success, false);
		List<string> primaryQuestTitles = new List<string>();
		foreach (string questName in activeQuestNames) {
			if(DialogueLua.GetQuestField(questName, "State").AsString != "done") {
				primaryQuestTitles.Add(questName);
			}
		}
		QuestDataFiller questDataFiller = tab._tabLeftContent.GetComponent<QuestDataFiller>();
		tab._firstItem = questDataFiller.FillPrimaryQuestsList(primaryQuestTitles.ToArray());

		string[] succeededQuestNames = QuestLog.GetAllQuests(QuestState.Success, false);
		List<string> secondaryQuestTitles = new List<string>();
		foreach (string questName in succeededQuestNames) {
			if(DialogueLua.GetQuestField(questName, "State").AsString == "done") {
				secondaryQuestTitles.Add(questName);
			}
		}
		// As with food, the secondary list supplies _firstItem only when the primary list gave
		// none.
		if(tab._firstItem == null) {
			tab._firstItem = questDataFiller.FillSecondaryQuestsList(secondaryQuestTitles.ToArray());
		} else {
			questDataFiller.FillSecondaryQuestsList(secondaryQuestTitles.ToArray());
		}
	}

	//Directly where intro tab is.
	private void FillIntro() {
		int cardNumber = Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber();
		int maxCardNumber = Singleton<DatasManager>.Instance.GetCreatableCardNumber();
		int xp = Singleton<DatasManager>.Instance.player.curXP;
		int fatigue = Singleton<DatasManager>.Instance.player.Force();
		
		// The player's card count, creatable card total, current XP and the value of
		// player.Force() are passed straight through to the intro filler.
		this._introContent.GetComponent<IntroDataFiller>().FillPlayerInfo(cardNumber, maxCardNumber, xp, fatigue);
	}

	/// <summary>
	/// Fills the right page with all details needed for selected element.
	/// </summary>
	/// <param name="category">Category of the selected element.</param>
	/// <param name="name">Name of the selected element.</param>
	private void FillingRightPage(string category, string name) {
		// Category strings come from the list elements; the shown quest and sheet lists are built
		// with "quest" and "sheet". An unmatched category leaves the right page unchanged.
		switch (category) {
			case "quest":
				FillingQuest(name);
				break;
			case "sheet":
				FillingSheet(name);
				break;
			case "food":
				FillingFood(name);
				break;
			case "ally":
				FillingAlly(name);
				break;
			case "enemy":
				FillingEnemy(name);
				break;
		}
	}

	private void FillingQuest(string name) {
		Tab tab = GetTab("Quests");

		// The raw quest name is the Lua key; only the displayed name and description are
		// localized.
		string lua_description = DialogueLua.GetLocalizedQuestField(name, "Description").AsString;
		QuestManager.QuestObjectives goals = new QuestManager.QuestObjectives();
		goals.FromLua(name);
		string lua_questName = DialogueLua.GetLocalizedQuestField(name, "Name").AsString;

		tab._tabLeftContent.GetComponent<QuestDataFiller>().FillQuest(lua_questName, lua_description, goals);
	}

	private void FillingSheet(string name) {
		Tab tab = GetTab("Sheets");

		// Linear search on the untranslated title; the first match is localized and shown, and no
		// match leaves the page as it was.
		NutriSheet[] sheets = Singleton<DatasManager>.Instance.nutriSheets;
		foreach (NutriSheet sheet in sheets)
		{
			if (sheet.title == name)
			{
				tab._tabLeftContent.GetComponent<SheetDataFiller>().FillSheet(DialogueManager.GetLocalizedText(sheet.title), DialogueManager.GetLocalizedText(sheet.chapter), DialogueManager.GetLocalizedText(sheet.content), sheet.illustration);
				break;
			}
		}
	}

	private void FillingFood(string name) {
		Tab tab = GetTab("Foods");
		List<GameObject> cards = Singleton<DatasManager>.Instance.GetAllCardsOwnedByPlayer();

		// The loop does not stop at a match, so every owned card with this name and a food type
		// refills the page and the last one wins.
		foreach(GameObject card in cards) {
			if(card.GetComponent<Card>().datas.nom == name) {
				if(card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.classique
				 || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.epique
				 || card.GetComponent<Card>().datas.Type() == CardDatas.TypesCarte.mythique) {
					FoodCardDatas foodCard = (FoodCardDatas)card.GetComponent<Card>().datas;
					List<string> fields = new List<string>();
					foreach(float value in foodCard.valeurNutritionnelle) {
						// Each nutritional value is converted with float.ToString, so the current
						// culture sets the decimal separator.
						fields.Add(value.ToString());
					}
					FoodDataFiller filler = tab._tabLeftContent.GetComponent<FoodDataFiller>();
					filler.FillFood(DialogueManager.GetLocalizedText(foodCard.nom), DialogueManager.GetLocalizedText(foodCard.description), fields.ToArray(), DialogueManager.GetLocalizedText(foodCard.additionnalText));
				}
			}
		}
	}

	/// <summary>
	/// Returns an empty PnjDetails when no actor has this name; otherwise the first matching actor
	/// fills it.
	/// </summary>
	private PnjDataFiller.PnjDetails FillingPnj(string name) {
		PnjDataFiller.PnjDetails pnj = new PnjDataFiller.PnjDetails();

		List<Actor> actors = DialogueManager.Instance.MasterDatabase.actors;
		foreach(Actor actor in actors) {
			if(actor.Name == name) {
				// Portrait index 1 is turned into a sprite covering the whole texture with a
				// centred pivot; the illustration stays null when the actor has none.
				Texture2D pixelillustrationTex = actor.GetPortraitTexture(1);
				Sprite pixelillustrationSpr = null;
				if(pixelillustrationTex != null) {
					pixelillustrationSpr = Sprite.Create(pixelillustrationTex, new Rect(0,0,pixelillustrationTex.width,pixelillustrationTex.height), new Vector2(0.5f, 0.5f));
				}

				pnj._name = actor.LocalizedName;
				pnj._description = LookupActorLocalizedValueWithLowerCaseFallback("Description", actor);
				pnj._illustration = pixelillustrationSpr;
				pnj._breed = LookupActorLocalizedValueWithLowerCaseFallback("Race", actor);
				pnj._age = LookupActorLocalizedValueWithLowerCaseFallback("Age", actor);
				pnj._situation = LookupActorLocalizedValueWithLowerCaseFallback("Relations", actor);
				pnj._biography = LookupActorLocalizedValueWithLowerCaseFallback("Biographie", actor);
				pnj._keywords = LookupActorLocalizedValueWithLowerCaseFallback("Keywords", actor);
				break;
			}
		}

		return pnj;
	}

	//Workaround to make the fallback on lower case field not needed when calling lookup with lower case fields.
	private string LookupActorLocalizedValueWithLowerCaseFallback(string valueName, Actor actor) {
		string result = actor.LookupLocalizedValue(valueName);
		if(string.IsNullOrEmpty(result)) {
			valueName = valueName.ToLower();
			result = actor.LookupLocalizedValue(valueName);
		}
		return result;
	}

	private void FillingAlly(string name) {
		Tab tab = GetTab("Allies");
		PnjDataFiller.PnjDetails pnj = FillingPnj(name);
		
		// The detail filler component sits on the left-content object even though it fills the
		// right page.
		AllyDataFiller filler = tab._tabLeftContent.GetComponent<AllyDataFiller>() as AllyDataFiller;
		filler.FillPnj(pnj);
	}

	private void FillingEnemy(string name) {
		Tab tab = GetTab("Enemies");
		PnjDataFiller.PnjDetails pnj = FillingPnj(name);
			
		EnemyDataFiller filler = tab._tabLeftContent.GetComponent<EnemyDataFiller>() as EnemyDataFiller;
		filler.FillPnj(pnj);
	}

	#endregion "PRIVATE METHODS"

	#region "PUBLIC METHODS"

	public void GoToMainMenu() {
		// The popup is parented to the object named "HUD" and gets this GameObject as its owner;
		// the second button is labelled ALL_YES, and OnClickPopupTwoButtonsButton2 below performs
		// the quit.
		_quitConfirm = Singleton<GameManager>.Instance.PopupManager.DisplayPopupTwoButtons(
			GameObject.Find("HUD"),
			(Sprite)Resources.Load("Sprites/Icon-question", typeof(Sprite)),
			DialogueManager.GetLocalizedText("GRIMOIRE_AREYOUSURE"),
			string.Format(DialogueManager.GetLocalizedText("GRIMOIRE_QUITCONFIRM"), "10"),
			DialogueManager.GetLocalizedText("ALL_NO"),
			DialogueManager.GetLocalizedText("ALL_YES"), this.gameObject
		);
	}
	public void OnClickPopupTwoButtonsButton1(PopupTwoButtons popup) {}
	public void OnClickPopupTwoButtonsButton2(PopupTwoButtons popup) {
		// Ignores other two-button popups; for the quit prompt it saves first when autoSave is on,
		// then loads the main menu.
		if(popup == _quitConfirm) {
			if(ConfigManager.Configuration.autoSave) {
				Singleton<GameManager>.Instance.SaveManager.SaveGame();
			}
			Singleton<GameManager>.Instance.LevelManager.EnterMainMenu();
		}
	}

	/// <summary>
	/// "Intro" resets every tab. Any other name turns off the intro highlight, then finds the named
	/// tab and the tab currently active.
	/// </summary>
	public void TabClick (string newTabName) {
		if(newTabName == "Intro") {
			HideEverythingButIntro();
		} else {

			this._introButton.GetComponentInChildren<TabView>().SetActive(false);
			Tab newTab = null;
			Tab activeTab = null;

			foreach (Tab tab in this._tabList) {
				if(tab._name == newTabName) {
					newTab = tab;
				} else if (tab._isActive) {
					activeTab = tab;
				}
			}
			if(newTab != null) {
				// A non-interactable tab is not switched to, but the scroll reset below still
				// runs. The broadcast event name is "Consult" plus the tab name, for example
				// "ConsultQuests".
				if(newTab._tabButton.GetComponentInChildren<TabView>().IsInteractable()) {
					GameManager.BroadcastGameEvent(new GameEvent("Consult"+newTabName), newTabName);
					PermuteTab(activeTab, newTab);
					// Selecting the first element fills the right page, so it never shows details
					// left from another tab.
					if(newTab._firstItem != null) ClickOnElement(newTab._firstItem);
				} 
				// Runs only when a tab with this name exists; the broadcast waits until the end of
				// the frame, after the contents just activated have registered their listeners.
				StartCoroutine(SendResetGrimoireScrollRects());
			}
		}
	}

	/// <summary>
	/// ResetScrollRects components listen for this event and scroll their list back to the top.
	/// </summary>
	private IEnumerator SendResetGrimoireScrollRects() {
		yield return new WaitForEndOfFrame();
		GameManager.BroadcastGameEvent(new GameEvent("ResetGrimoireScrollRects"), null);
	}

	/// <summary>
	/// toHide is null when no other tab is active, and the outgoing left page is then the intro
	/// content. A tab with no first item gets no right page, and the old right page is only faded
	/// out.
	/// </summary>
	private void PermuteTab(Tab toHide, Tab toDisplay) {
		if(toHide != null) {
			toHide._tabButton.GetComponentInChildren<TabView>().SetActive(false);
		}
		toDisplay._tabButton.GetComponentInChildren<TabView>().SetActive(true);
		
		if(toHide != null) {
			PermuteContent(toHide._tabLeftContent, toDisplay._tabLeftContent);
			if(toDisplay._firstItem != null) {
				PermuteContent(toHide._tabRightContent, toDisplay._tabRightContent);
			} else {
				// Only faded to alpha 0; the old right content stays active.
				toHide._tabRightContent.GetComponent<CanvasGroup>().DOFadeExtended(0f, .2f);
			}
			toHide._isActive = false;
			toDisplay._isActive = true;
		} else {
			PermuteContent(this._introContent, toDisplay._tabLeftContent);
			if(toDisplay._firstItem != null) {
				PermuteContent(null, toDisplay._tabRightContent);
			}
			toDisplay._isActive = true;
		}
	}

	/// <summary>
	/// With a content to hide, the switch is sequential: 0.2 s fade-out, deactivation, then a 0.2 s
	/// fade-in, about 0.4 s in all. With null, the new content fades in at once.
	/// </summary>
	private void PermuteContent(GameObject contentToHide, GameObject contentToDisplay) {
		if(contentToHide == null) {
			contentToDisplay.SetActive(true);
			contentToDisplay.GetComponent<CanvasGroup>().DOFadeExtended(1f, .2f);
		} else {
			// A fade-out still running from an earlier switch must not hide it at its end.
			contentToDisplay.GetComponent<CanvasGroup>().DOKill();
			contentToDisplay.SetActive(true);
			contentToHide.GetComponent<CanvasGroup>().DOFadeExtended(0f, .2f).OnComplete(delegate() {
				contentToHide.SetActive(false);
				contentToDisplay.GetComponent<CanvasGroup>().DOFadeExtended(1f, .2f);
			});
		}
	}

	/// <summary>
	/// Returns the first tab with this name, or null.
	/// </summary>
	private Tab GetTab(string tabName) {
		Tab result = null;
		foreach(Tab tab in this._tabList) {
			if(tab._name == tabName) {
				result = tab;
				break;
			}
		}
		return result;
	}

	public void ClickOnElement(SelectableListElement listElement) {
		if(this._actualSelection != null) {
			this._actualSelection.SetActive(false);
		} 
		listElement.SetActive(true);
		this._actualSelection = listElement;
		// The element's category and name choose and fill the matching detail view through
		// FillingRightPage.
		FillingRightPage(listElement.GetCategory(), listElement.GetName());
	}

	public bool IsOpen() {
		return _isOpen;
	}

	#endregion "PUBLIC METHODS"
}
