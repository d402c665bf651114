/*
 * Drives the in-game HUD. Start finds its child widgets by name and wires the save, load, quit and
 * deck buttons to SaveManager and LevelManager. Each frame, Update fades the grimoire, deck, quit
 * and minimap widgets in or out depending on GameManager and UI state, and broadcasts HUDDisabled
 * or HUDEnabled only on a change. Quitting goes through a two-button popup whose answer comes back
 * to this object.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using PixelCrushers.DialogueSystem;

public class HUDController : MonoBehaviour {
	
	private Button _saveButton;
	private Button _loadButton;
	private Button _grimoireButton;
	private Button _quitButton;
    private Button _deckButton;

    private CanvasGroup _minimap;

	private GrimoireControllerV2 _grimoire;
	
	private GameObject _fps;
	
	
	private PopupTwoButtons _confirmQuit;
	
	void Start() {
		
		// Children are looked up by exact name; a missing child makes Start throw a null reference
		// here.
		_saveButton = transform.Find("Save").GetComponent<Button>();
		_saveButton.onClick.AddListener (() => {
			Singleton<GameManager>.Instance.SaveManager.SaveGame(); 
		});
		
		_loadButton = transform.Find("Load").GetComponent<Button>();
		_loadButton.onClick.AddListener (() => {
			Singleton<GameManager>.Instance.SaveManager.LoadGame();
		});
		
		_quitButton = transform.Find("Quit").GetComponent<Button>();
		_quitButton.onClick.AddListener (() => {
			OnClickQuit();
		});
		
		_fps = transform.Find("Fps").gameObject;
		
		_grimoire = transform.Find("Grimoire_V2").GetComponent<GrimoireControllerV2>();
		
		// This call has to come after the save, load, quit and fps lookups because
		// EnableDebugTools uses them. _cheatPossible is false here, so those debug widgets start
		// hidden.
		EnableDebugTools(_cheatPossible);
		
		_grimoireButton = transform.Find("GrimoireButton").GetComponent<Button>();
		_deckButton = transform.Find("Deck").GetComponent<Button>();
		_deckButton.onClick.AddListener (() => {
			Singleton<GameManager>.Instance.LevelManager.EnterKitchen(false);
		});

		_minimap = transform.Find("MiniMap").GetComponent<CanvasGroup>();
	}
	
	/// <summary>
	/// Remembers the last state so the fades and the broadcast fire once per change, not every
	/// frame.
	/// </summary>
	private bool _interfaceEnabled = true;
	void Update () {
		
		// Any of a running conversation, disabled movement, the fullscreen map or an open grimoire
		// hides the HUD.
		if(Singleton<GameManager>.Instance.conversationRunning || Singleton<GameManager>.Instance.movementEnabled == false || _minimap.GetComponent<MiniMap>().fullscreenMapIsOpen || _grimoire.IsOpen()) {
			if(_interfaceEnabled) {
				
				GameManager.BroadcastGameEvent(new GameEvent("HUDDisabled"), gameObject);
				
				_interfaceEnabled = false;
				_grimoireButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(0, 0.2f);
				_deckButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(0, 0.2f);
				_quitButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(0, 0.2f);
				_minimap.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(0, 0.2f);
			}
		} else {
			if(_interfaceEnabled == false) {
				
				GameManager.BroadcastGameEvent(new GameEvent("HUDEnabled"), gameObject);
				
				_interfaceEnabled = true;
				_grimoireButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(1, 0.2f);
				_deckButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(1, 0.2f);
				_quitButton.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(1, 0.2f);
				_minimap.gameObject.GetComponent<CanvasGroup>().DOFadeExtended(1, 0.2f);
			}
		}
		
		// The grimoire button is shown only once the player owns the grimoire.
		_grimoireButton.gameObject.SetActive(Singleton<DatasManager>.Instance.player._ownGrimoire);
		// Six owned cards are needed: with 5 the deck button is disabled and its image grey, with
		// 6 it is enabled and white.
		_deckButton.interactable = Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber()>=6;
		_deckButton.transform.Find("Image").GetComponent<Image>().color = (Singleton<DatasManager>.Instance.GetCardsOwnedByPlayerNumber()>=6) ? Color.white : Color.grey ;
	}
	
	void OnDestroy() {
	}
	
	private void OnClickQuit() {
		
		// This object is the message receiver, so the popup's answers arrive at the two handlers
		// below. The second button carries the ALL_YES text.
		_confirmQuit = Singleton<GameManager>.Instance.PopupManager.DisplayPopupTwoButtons(
			gameObject,
			(Resources.Load("Sprites/Icon-question", typeof(Sprite)) as Sprite),
			DialogueManager.GetLocalizedText("KITCHEN_AREYOUSURE"),
			DialogueManager.GetLocalizedText("ALL_GAME_QUIT_CONFIRM"),
			DialogueManager.GetLocalizedText("ALL_NO"),
			DialogueManager.GetLocalizedText("ALL_YES"),
			gameObject
			);
		
	}
	
	public void OnClickPopupTwoButtonsButton2 (PopupTwoButtons popup) {
		// The identity check ignores answers from any other two-button popup sent to this object.
		if(popup == _confirmQuit) {
			if(ConfigManager.Configuration.autoSave)
				Singleton<GameManager>.Instance.SaveManager.SaveGame();
			
			Singleton<GameManager>.Instance.LevelManager.EnterMainMenu();
		}
	}
	
	public void OnClickPopupTwoButtonsButton1 (PopupTwoButtons popup) { return; }
	
	
	
	private bool _cheatPossible = false;
	
	/// <summary>
	/// Expects a LuaConsole on this same object.
	/// </summary>
	public void EnableDebugTools(bool enable) {
		transform.GetComponent<LuaConsole>().visible = enable;
		_saveButton.gameObject.SetActive(enable);
		_loadButton.gameObject.SetActive(enable);
		_fps.SetActive(enable);
		// Quit is no debug tool: the player keeps it.
		_quitButton.gameObject.SetActive(true);
	}
	
}
