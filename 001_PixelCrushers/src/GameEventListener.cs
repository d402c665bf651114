/*
 * Runs a block of Dialogue System Lua whenever the game broadcasts an event whose name matches the
 * chosen enum value. The component registers with GameManager's static handler in Start and
 * removes itself only in OnDestroy, so it keeps reacting while disabled but never before its first
 * Start has run.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine.SceneManagement;
using UnityEngine;

using System.Security;

public class GameEventListener : MonoBehaviour {

    public enum stringEvents { PrepareEnterKitchen, EnteredKitchen, ConsultDeck, FilterChanged, SixCardInDeck, PrepareLeaveKitchen, LeavedKitchen, ClickToBuyCard, ClickOwnedCard, BoughtCard, PrepareEnterArena, EnteredArena, BeginTurn, PrepareLeaveArena, LeavedArena, OpenMap, ConsultQuests, 
        EndConversation, KitchenAllFiltersDisabled, OpenGrimoire, ConsultSheets, ConsultFoods, ConsultAllies, ConsultEnemies};

    public stringEvents gameEvent;

    [Multiline]
    public string luaCode;

    void Start()
    {
        GameManager.gameEventHandler += GameEventReceived;
    }

    /// <summary>
    /// Game event received!
    /// </summary>
    /// <param name="evt">The event sent by a GameEvent object</param>
    public virtual void GameEventReceived(GameEvent evt, object sender)
    {
        // Matching is by the enum member's name, e.g. "BeginTurn", which is the string
        // TurnWindowUI broadcasts.
        if(evt.eventName == gameEvent.ToString())
        {
            Lua.Run(luaCode);
        }
    }

    void OnDestroy()
    {
        GameManager.gameEventHandler -= GameEventReceived;
    }

}
