/*
 * Turns its GameObject about the vertical axis toward Target a little each frame. Once it is
 * within one degree, it raises the static rotationReachedEvent with Target as the sender and
 * removes itself.
 */
using UnityEngine;

public class RotationController : MonoBehaviour 
{
    // Event
    public delegate void RotationReachedEventHandler(object Sender);
    public static event RotationReachedEventHandler rotationReachedEvent;

    // Attributes
    public Transform Target;
    public float RotationSpeed;

    private Quaternion _lookRotation;
    private Vector3 _direction;

	// Use this for initialization
	void Start () 
    {

	}
	
	// Update is called once per frame
	void Update () 
    {
        _direction = (Target.position - transform.position).normalized;
        // Zeroing y keeps the rotation to yaw only.
        _direction.y = 0;
        _lookRotation = Quaternion.LookRotation(_direction);
        // Slerp by deltaTime * RotationSpeed eases in, covering a fraction of the remaining angle
        // each frame; speed 5 at 60 fps covers about 8% per frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, _lookRotation, Time.deltaTime * RotationSpeed);

        if(Quaternion.Angle(transform.rotation, _lookRotation) < 1f)
        {
            rotationReachedEvent(Target);
            Destroy(this);
        }
	}

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(transform.position, transform.position + _direction);
    }
}
