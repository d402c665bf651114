/*
 * Holds a per-object stop distance and draws it as a yellow wire sphere in the editor.
 */
using UnityEngine;

public class DistFromClickable : MonoBehaviour 
{
    public float distance = 2f;

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, distance);
    }
}
