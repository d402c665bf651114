/*
 * Acts as the persistent hub the other scripts reach through Singleton<GameManager>.Instance.
 * Start collects the manager components on this object (and the scene's ScreenFader) and keeps the
 * object alive across scene loads. Update accumulates play time and applies PersistentActiveData
 * once the Dialogue System database exists. It also relays Dialogue System conversation messages
 * into the shared conversationRunning flag and the static game event, holds the kitchen, arena,
 * deck-only and menu flags that LevelManager and HUDController read and write, and hides cards and
 * shows system popups.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(LevelManager))]
[RequireComponent(typeof(SaveManager))]
[RequireComponent(typeof(PopupManager))]
public class GameManager : Singleton<GameManager> {
	
	/// <summary>
	/// These references stay null until Start runs. QuestManager, TooltipManager and
	/// WebServiceManager come from GetComponent without a RequireComponent, so they are null if
	/// those components are absent.
	/// </summary>
	private PopupManager _popupManager;
	public PopupManager PopupManager { get { return _popupManager; } }
    
	private SaveManager _saveManager;
	public SaveManager SaveManager { get { return _saveManager; } }

	private LevelManager _levelManager;
	public LevelManager LevelManager { get { return _levelManager; } }

	/// <summary>
	/// Found anywhere in the loaded scene, not on this object.
	/// </summary>
	private ScreenFader _fadeManager; 
	public ScreenFader FadeManager { get { return _fadeManager; } }

	private QuestManager _questManager;
	public QuestManager QuestManager { get { return _questManager; } }

	private TooltipManager _tooltipManager;
	public TooltipManager TooltipManager { get { return _tooltipManager; } }
	
	private WebServiceManager _webserviceManager;
	public WebServiceManager WebServiceManager { get { return _webserviceManager; } }
	
	public bool conversationRunning = false;
	
    public delegate void GameEventHandler(GameEvent evt, object Sender);
    public static event GameEventHandler gameEventHandler;
	
	/// <summary>
	/// Grows every frame in Update, whatever the menu, kitchen or arena flags say; the setter
	/// replaces the running total.
	/// </summary>
	private float _playTime = 0f;
	public float PlayTime {
		get { return _playTime; }
		set { _playTime = value; }
	}
	
	private bool _inMenu = false;
	public bool inMenu {
		get { return _inMenu; }
		set { _inMenu = value; }
	}

	private bool _inKitchen = false;
	public bool inKitchen {
		get { return _inKitchen; }
		set { _inKitchen = value; }
	}

	private bool _deckOnly = false;
	public bool DeckOnly {
		get { return _deckOnly; }
		set { _deckOnly = value; }
	}

	private bool _inArena = false;
	public bool inArena {
		get { return _inArena; }
		set { _inArena = value; }
	}
	
	public bool movementEnabled = true;
	
	public bool backFromGame = false;
	public bool spawnCards = false;
	
	/// <summary>
	/// Latch so ActiveAllNeeded runs from Update only once; it is cleared only in Start.
	/// </summary>
	private bool _neededActivated = false;
	
	private PopupTwoButtons _systemPopupTB = null;
	public PopupTwoButtons SystemPopupTB { get { return _systemPopupTB; } }
    
	private PopupOneButton _systemPopupOB = null;
	public PopupOneButton SystemPopupOB { get { return _systemPopupOB; } }

	protected GameManager() {}
	
	private void Start(){
		
		OptionScreenController.DefaultSoundsVolume();
		
		Input.multiTouchEnabled = false;
		
		_popupManager = GetComponent<PopupManager>();
		_saveManager = GetComponent<SaveManager>();
		_levelManager = GetComponent<LevelManager>();
		_fadeManager = FindObjectOfType<ScreenFader>();
		_questManager = GetComponent<QuestManager>();
		_tooltipManager = GetComponent<TooltipManager>();
		_webserviceManager = GetComponent<WebServiceManager>();
		
		// Children of this object survive scene loads too, which HideCard relies on.
		DontDestroyOnLoad(gameObject);
		
		_neededActivated = false;
	}
	
	private void Update(){
		_playTime += Time.deltaTime;
		
		// DatabaseManager stays null until the Dialogue System is ready, so the first apply waits
		// for it. Later scene loads reapply through LevelManager.LoadLevelCoroutine.
		if(DialogueManager.DatabaseManager != null && _neededActivated == false) {
			ActiveAllNeeded();
			
			_neededActivated = true;
		}
	}
	
	
	public void ActiveAllNeeded () {
		// FindObjectsOfTypeAll also returns inactive objects, so components on disabled objects
		// get their persistent state applied as well.
		PersistentActiveData [] actives = Resources.FindObjectsOfTypeAll( typeof(PersistentActiveData) ) as PersistentActiveData[];
		foreach(PersistentActiveData pattivedata in actives) {
			pattivedata.OnApplyPersistentData();
		}
	}
	
	#region Dialogue System events forwarding
	
	public void OnConversationStart(Transform t) {
		// HUDController reads this flag every frame to fade the HUD out.
		conversationRunning = true;
	}
	
	public void OnConversationLine(Subtitle st) {
		_questManager.OnConversationLine(st);
	}	
	
	public void OnConversationEnd(Transform t) {
		conversationRunning = false;
		// Only a normal end broadcasts EndConversation; a cancelled conversation just clears the
		// flag.
		BroadcastGameEvent(new GameEvent("EndConversation"), null);
	}
	
	public void OnConversationCancelled(Transform t) {
		conversationRunning = false;
	}
	
	#endregion
	
	public void OnRecordPersistentData () {
		CardTrigger.RecordPersistentData ();
	}
	
	public void OnApplyPersistentData () {
		CardTrigger.ApplyPersistentData ();
	}
	
	/// <summary>
	/// Nothing is yielded before the loop, so every card is hidden synchronously inside the
	/// StartCoroutine call.
	/// </summary>
	public IEnumerator HideCardsCoroutine () {
		GameObject[] cards = GameObject.FindGameObjectsWithTag("Card");
		
		foreach(GameObject card in cards)
			HideCard(card);
		
		yield break;
	}
	
	public void HideCards() {
		StartCoroutine(HideCardsCoroutine());
	}
	
	public void HideCard(GameObject go) {
		go.GetComponent<CardCtrl>().Interactable(true); // reset it first
		// The card is made interactable again before being disabled, so it comes back usable when
		// it is next activated.
		go.SendMessage("GlobalInteraction", true);
		
		go.SetActive(false);
		// Parenting under this DontDestroyOnLoad object keeps the card across scene loads; false
		// resets it to local coordinates under the new parent.
		go.transform.SetParent(Singleton<GameManager>.Instance.gameObject.transform, false);
		
		go.GetComponent<CanvasGroup>().alpha = 1;
	}
	
    public void ResetGame() {
        DialogueManager.ResetDatabase(); // 'Reset to start state' is checked.
        Singleton<DatasManager>.Instance.Reset();
		
		_tooltipManager.Reset();
    }

	public void CameraShake(float time, float amount, float decrease) {
		// Every call adds another CameraShake component to the main camera.
		CameraShake cameraShake = Camera.main.gameObject.AddComponent<CameraShake>();
		cameraShake.time = time;
		cameraShake.amplitude = amount;
		cameraShake.decreaseFactor = decrease;
	}
	
    public static void BroadcastGameEvent(GameEvent evt, object sender) {
        // The event is null while nothing is subscribed.
        if(gameEventHandler != null) gameEventHandler(evt, sender);
    }

	public static IEnumerator WaitAsyncOperation(AsyncOperation operationToWait, System.Action Callback) {
		yield return operationToWait;
		Callback();
	}

	#region SYSTEM POPUP
	
	public void PopupErrorOneButton(string title, string message, string button, GameObject msgReceiver) {
		// The returned popup is kept in SystemPopupOB, so a receiver can tell which popup called
		// back. GameObject.Find returns null if no UI_ScreenTransition object exists.
		_systemPopupOB = PopupManager.DisplayPopupOneButton(
			GameObject.Find("UI_ScreenTransition") as GameObject,
		(Resources.Load("Sprites/Icon-attention", typeof(Sprite)) as Sprite),
		title,
		message,
		button,
		msgReceiver
			);
	}

	public void PopupErrorTwoButtons(string title, string message, string button1, string button2, GameObject msgReceiver) {
		_systemPopupTB = PopupManager.DisplayPopupTwoButtons(
			GameObject.Find("UI_ScreenTransition") as GameObject,
		(Resources.Load("Sprites/Icon-attention", typeof(Sprite)) as Sprite),
		title,
		message,
		button1,
		button2,
		msgReceiver
			);
	}

	#endregion
	
	public static string GetGameObjectPath(GameObject obj)
	{
		// Builds the path upward from the object. For example, Btn under Panel under Canvas gives
		// "/Btn", then "/Panel/Btn", then "/Canvas/Panel/Btn".
		string path = "/" + obj.name;
		while (obj.transform.parent != null)
		{
			obj = obj.transform.parent.gameObject;
			path = "/" + obj.name + path;
		}
		return path;
	}
}
