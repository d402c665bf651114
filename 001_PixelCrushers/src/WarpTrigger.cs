/*
 * When an object tagged Player enters, asks the level manager to move the player to the configured
 * level and spawn point, passing stopMove along.
 */
using UnityEngine;

public class WarpTrigger : MonoBehaviour {

    public string destinationLevel;
    public string destinationSpawnpoint;
    public bool stopMove;

    public void OnTriggerEnter(Collider c)
    {
        if (c.gameObject.tag == "Player")
        {
            Singleton<GameManager>.Instance.LevelManager.PlayerGoto(destinationLevel, destinationSpawnpoint, true, stopMove);
        }
    }
}
