using UnityEngine;

/// <summary>
/// Like MoveTo, but also turns the character to face along destination.forward after arriving.
/// </summary>
[RequireComponent (typeof(CharacterManager))]
public class MoveToRotate : MonoBehaviour 
{
    public Transform destination;
    public string luaCodeOnDestination;

    private CharacterManager _character;
    private GameObject _lookAt;

	// Use this for initialization
	void Start () 
    {
        RotationController.rotationReachedEvent += DestinationReached;
        _character = GetComponent<CharacterManager>();

        // A temporary look-at point one unit in front of the destination; it is destroyed on
        // arrival, or with this component.
        _lookAt = new GameObject();
        _lookAt.transform.position = destination.position + destination.forward;

        InvokeRepeating("Proceed", 0.01f, 1f);
	}

    public void Proceed()
    {
        _character.MoveToAndRotate(destination, _lookAt.transform);
    }

    public void DestinationReached(object o)
    {
        // Triggered by the static rotation event of any RotationController; only the turn toward
        // this look-at point counts.
        if (o as Transform != _lookAt.transform)
            return;

        RotationController.rotationReachedEvent -= DestinationReached;

        if(!string.IsNullOrEmpty(luaCodeOnDestination))
        {
            PixelCrushers.DialogueSystem.Lua.Run(luaCodeOnDestination);
        }

        Destroy(_lookAt);
        Destroy(this);
    }

    void OnDestroy()
    {
        RotationController.rotationReachedEvent -= DestinationReached;
        Destroy(_lookAt);
    }
}
