/*
 * Carries a game event's name, which listeners match against strings.
 */
using UnityEngine;

public class GameEvent{

    public string eventName;

    public GameEvent(string name)
    {
        eventName = name;
    }
    
}
