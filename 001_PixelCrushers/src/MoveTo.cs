using UnityEngine;

/// <summary>
/// Keeps ordering the character to move to destination every second until it arrives, then runs the
/// Lua script once and removes itself.
/// </summary>
[RequireComponent (typeof(CharacterManager))]
public class MoveTo : MonoBehaviour 
{
    public Transform destination;
    public string luaCodeOnDestination;

    private CharacterManager _character;

	// Use this for initialization
	void Start () 
    {
        // Static event: every character's arrival raises it, so DestinationReached checks whose
        // it is, then unsubscribes to run only once.
        CharacterManager.destinationReachedEvent += DestinationReached;
        _character = GetComponent<CharacterManager>();

        // Repeated so the order is reissued if the movement is cancelled or rejected.
        InvokeRepeating("Proceed", 0.01f, 1f);
	}

    public void Proceed()
    {
        _character.MoveTo(destination);
    }

    public void DestinationReached(object o)
    {
        if (o as GameObject != gameObject)
            return;

        CharacterManager.destinationReachedEvent -= DestinationReached;

        if(!string.IsNullOrEmpty(luaCodeOnDestination))
        {
            PixelCrushers.DialogueSystem.Lua.Run(luaCodeOnDestination);
        }

        Destroy(this);
    }

    void OnDestroy()
    {
        CharacterManager.destinationReachedEvent -= DestinationReached;
    }
}
