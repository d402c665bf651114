/*
 * Runs every scene transition: the main menu, arena, kitchen and player warps. Each coroutine
 * follows the same order: cancel movement, pause any running conversation, fade out for 1 s,
 * record Dialogue System persistent data, load the scene, apply data, fade in, and sometimes
 * autosave. ControlConversation is called once on leaving and again on arrival, so a conversation
 * interrupted by a transition restarts afterward. Its pending state is also written to and read
 * from Lua variables so it survives saving. GameManager's inArena and inKitchen flags block
 * re-entry while a visit is in progress.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;

public class LevelManager : MonoBehaviour {

	public const string CENTERLEVELSCENENAME = "CoeurNutriland_v3";
	public const string NORTHLEVELSCENENAME = "GrotteChasseur_v1";
	public const string EASTLEVELSCENENAME = "MontagneBlanche_v1";
	public const string SOUTHLEVELSCENENAME = "ForetCouleurs_v1";
	public const string WESTLEVELSCENENAME = "ArchipelAbondant_v1";

	/// <summary>
	/// Set when ControlConversation stops a conversation, and holds the title to start again later.
	/// </summary>
	private bool _restartConversation = false;
	private string _conversationToRestart = string.Empty;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public string LevelName { get { return Application.loadedLevelName; } }

	public string FullLevelName { get {
			
			// Compares against the five scene-name constants and returns a localized name; any
			// other scene gives "Unknown...".
			if(LevelName == CENTERLEVELSCENENAME)
				return DialogueManager.GetLocalizedText("GAME_LEVELCENTER_NAME");
			if(LevelName == NORTHLEVELSCENENAME)
				return DialogueManager.GetLocalizedText("GAME_LEVELNORTH_NAME");
			if(LevelName == EASTLEVELSCENENAME)
				return DialogueManager.GetLocalizedText("GAME_LEVELEAST_NAME");
			if(LevelName == SOUTHLEVELSCENENAME)
				return DialogueManager.GetLocalizedText("GAME_LEVELSOUTH_NAME");
			if(LevelName == WESTLEVELSCENENAME)
				return DialogueManager.GetLocalizedText("GAME_LEVELWEST_NAME");

			return "Unknown...";
		}
	}

	public void ControlConversation () {
		
		// The first call during an active conversation stops it and records its title. The next
		// call, once no conversation is active, broadcasts CancelMoveEvent and restarts that
		// title. Calls with no conversation and nothing pending do nothing.
		if(DialogueManager.IsConversationActive) {
			_restartConversation = true;
			_conversationToRestart = DialogueManager.LastConversationStarted;
			DialogueManager.StopConversation();
		} else if(_restartConversation) {
			GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);
			_restartConversation = false;
			DialogueManager.StartConversation(_conversationToRestart);
		}
	}

	public void EnterMainMenu() {
		StartCoroutine("EnterMainMenuCoroutine");
	}
	
	private IEnumerator EnterMainMenuCoroutine() {

		ControlConversation();

		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);
		
		// Set before WelcomeScreen loads so the menu scene can find it already set.
		Singleton<GameManager>.Instance.backFromGame = true;
		
		yield return StartCoroutine(LoadLevelCoroutine("WelcomeScreen"));
		
		yield return new WaitForSeconds(0.5f);

		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);
	}
	
	public void EnterArena(string enemy) {
		StartCoroutine(EnterArenaCoroutine(enemy));
	}
	
	public IEnumerator EnterArenaCoroutine(string enemy) {
		
		GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);

		SoundManager.PlayConnection("Fight");

		// This guard runs after the move cancel and the Fight sound, so a repeated call still
		// triggers those two.
		if(Singleton<GameManager>.Instance.inArena)
			yield break;
		
		GameManager.BroadcastGameEvent(new GameEvent("PrepareEnterArena"), this.gameObject);

		ControlConversation();

		// Set before any wait, so a second EnterArena during the fade stops at the guard above.
		Singleton<GameManager>.Instance.inArena = true;
		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);

		// Record runs before the scene unloads so ExitArenaCoroutine's Apply can restore this
		// level's state.
		PersistentDataManager.Record();
		PersistentDataManager.LevelWillBeUnloaded();

		// ExitArenaCoroutine loads this scene name to return.
		Singleton<DatasManager>.Instance.returningLevel = Singleton<GameManager>.Instance.LevelManager.LevelName;
		Singleton<DatasManager>.Instance.fightEnemy = gameObject.AddComponent<Enemy>();
		// Resources.Load gives null for an unknown enemy name, and the as cast leaves datas null.
		Singleton<DatasManager>.Instance.fightEnemy.datas = Resources.Load("ContentData/Enemies/" + enemy) as EnemyDatas;

		yield return StartCoroutine(LoadLevelCoroutine("Fight"));
		
		GameManager.BroadcastGameEvent(new GameEvent("EnteredArena"), this.gameObject);
		
		yield return new WaitForSeconds(0.5f);
		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);
	}

	public void ExitArena() {
		StartCoroutine(ExitArenaCoroutine());
	}
	
	public IEnumerator ExitArenaCoroutine() {
		
		GameManager.BroadcastGameEvent(new GameEvent("PrepareLeaveArena"), this.gameObject);
		Singleton<GameManager>.Instance.HideCards();
		
		Destroy(Singleton<DatasManager>.Instance.fightEnemy);
		Singleton<DatasManager>.Instance.fightEnemy = null;
		
		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);
		
		yield return StartCoroutine(LoadLevelCoroutine(Singleton<DatasManager>.Instance.returningLevel));

		// The player's NavMeshAgent is off while Apply runs, so restored positions are set on the
		// transform without the agent acting on them.
		GameObject.FindGameObjectWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().enabled =false;
		
		PersistentDataManager.Apply();

		GameObject.FindGameObjectWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().enabled =true;
		
		yield return new WaitForSeconds(0.5f);
		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);
		
		// Cleared only after the fade-in finishes, so EnterArena stays blocked for the whole
		// return trip.
		Singleton<GameManager>.Instance.inArena = false;
		
		GameManager.BroadcastGameEvent(new GameEvent("LeavedArena"), this.gameObject);

		if(ConfigManager.Configuration.autoSave)
			yield return Singleton<GameManager>.Instance.SaveManager.StartCoroutine(Singleton<GameManager>.Instance.SaveManager.SaveGameCoroutine());

		// Restarts a conversation paused by EnterArenaCoroutine, if one is pending.
		ControlConversation();
	}

	public IEnumerator LoadLevelCoroutine(string level) {
		AsyncOperation op = Application.LoadLevelAsync(level);
		yield return op;
		
		// Two frame ends pass after loading before the camera and persistent objects are touched.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		// Camera.main now resolves to the newly loaded scene's camera.
		PixelCrushers.DialogueSystem.DialogueManager.DisplaySettings.cameraSettings.sequencerCamera = Camera.main;
		Singleton<GameManager>.Instance.ActiveAllNeeded();
	}

	public void PlayerGoto(string level, string spawnpoint, bool doFade, bool stopMove){
		StartCoroutine(PlayerGotoCoroutine(level, spawnpoint, doFade, stopMove));
	}
	
	public IEnumerator PlayerGotoCoroutine(string level, string spawnpoint, bool doFade, bool stopMove) {
		
		if(stopMove)
			GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);

		ControlConversation();
		
		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);
		
		PersistentDataManager.Record();
		PersistentDataManager.LevelWillBeUnloaded();
		
		yield return StartCoroutine(LoadLevelCoroutine(level));
		
		PersistentDataManager.Apply();

		// With a null or empty spawn point the player keeps the position set by Apply. With a name
		// that is not found, GameObject.Find returns null and this throws.
		if(!string.IsNullOrEmpty(spawnpoint)) {
			Transform t = GameObject.Find(spawnpoint).transform;
			Transform player = GameObject.FindGameObjectWithTag("Player").transform;
			player.GetComponent<CharacterManager>().Warp(t.position, t.rotation);

			// Waits a frame after the warp before resetting the camera offset from its target.
			yield return new WaitForEndOfFrame();

			GameObject.FindGameObjectWithTag("MainCamera").transform.parent.GetComponent<CameraSystem>().DefaultCameraOffsetFromTarget();
		}

		if(ConfigManager.Configuration.autoSave)
			yield return Singleton<GameManager>.Instance.SaveManager.StartCoroutine(Singleton<GameManager>.Instance.SaveManager.SaveGameCoroutine());
		
		yield return new WaitForSeconds(0.5f);
		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);

		ControlConversation();
	}

	public void EnterKitchenFull () {
		EnterKitchen(false);
	}
	
	public void EnterKitchen (bool deckOnly = false) {
		StartCoroutine(EnterKitchenCoroutine (deckOnly));
	}
	
	private IEnumerator EnterKitchenCoroutine (bool deckOnly) {
		
		GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);

		// Without the grimoire the kitchen cannot open; only the move cancel above has happened.
		if(!Singleton<DatasManager>.Instance.player._ownGrimoire)
			yield break;

		if(Singleton<GameManager>.Instance.inKitchen)
			yield break;
		
		GameManager.BroadcastGameEvent(new GameEvent("PrepareEnterKitchen"), this.gameObject);

		ControlConversation();

		Singleton<GameManager>.Instance.inKitchen = true;
		// Stored on GameManager for the Kitchen scene to read after it loads.
		Singleton<GameManager>.Instance.DeckOnly = deckOnly;
		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);
		
		PersistentDataManager.Record();
		PersistentDataManager.LevelWillBeUnloaded();
		
		yield return StartCoroutine(LoadLevelCoroutine("Kitchen"));
		
		GameManager.BroadcastGameEvent(new GameEvent("EnteredKitchen"), this.gameObject);
		
		yield return new WaitForSeconds(0.5f);
		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);
	}
	
	public void ExitKitchen() {
		StartCoroutine(ExitKitchenCoroutine());
	}
	
	public IEnumerator ExitKitchenCoroutine() {
		
		GameManager.BroadcastGameEvent(new GameEvent("PrepareLeaveKitchen"), this.gameObject);
		Singleton<GameManager>.Instance.HideCards();
		
		Singleton<GameManager>.Instance.FadeManager.FadeOut(1,false);
		yield return new WaitForSeconds(1.0f);
		
		// Returns to whatever scene name DatasManager.returningLevel holds; this method does not
		// set it.
		yield return StartCoroutine(LoadLevelCoroutine(Singleton<DatasManager>.Instance.returningLevel));

		GameObject.FindGameObjectWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().enabled =false;
		
		PersistentDataManager.Apply();

		GameObject.FindGameObjectWithTag("Player").GetComponent<UnityEngine.AI.NavMeshAgent>().enabled =true;
		
		yield return new WaitForSeconds(0.5f);
		Singleton<GameManager>.Instance.FadeManager.FadeIn(1);
		yield return new WaitForSeconds(1.1f);
		
		Singleton<GameManager>.Instance.inKitchen = false;
		
		GameManager.BroadcastGameEvent(new GameEvent("LeavedKitchen"), this.gameObject);

		ControlConversation();
	}


	public void OnRecordPersistentData()
	{
		// Copies the pending restart into Lua variables so it is stored with the Dialogue System's
		// persistent data.
		DialogueLua.SetVariable("GameEngineRestartConversation", _restartConversation);
		DialogueLua.SetVariable("GameEngineLastConversation", _conversationToRestart);
	}

	public void OnApplyPersistentData()
	{
		// Reads back the values stored above, so a restart pending at save time happens after
		// loading.
		_restartConversation = DialogueLua.GetVariable("GameEngineRestartConversation").AsBool;
		_conversationToRestart = DialogueLua.GetVariable("GameEngineLastConversation").AsString;
	}
}
