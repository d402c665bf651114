/*
 * At start, turns on carving for a NavMeshObstacle on the same object so it cuts its shape out of
 * the NavMesh, or logs an error when the object has none.
 */
using UnityEngine;
using UnityEngine.AI;

public class Obstacle : MonoBehaviour
{
    private void Start()
    {
        NavMeshObstacle obstacle = GetComponent<NavMeshObstacle>();
        if(obstacle != null)
        {
            obstacle.carving = true;
        }
        else
        {
            Debug.LogError("Obstacle needs a NavMeshAgent Component to be added on same gameObject");
        }
    }
}
