using UnityEngine;

/// <summary>
/// The camera rig (parent of the main camera): follows the player at an offset.
/// DefaultCameraOffsetFromTarget puts it back at the default offset at once, as after a warp.
/// </summary>
public class CameraSystem : MonoBehaviour
{
    public Transform target;
    public Vector3 defaultOffset = new Vector3(0f, 8f, -8f);
    public float followSpeed = 5f;

    private Vector3 _offset;

    void Start()
    {
        DefaultCameraOffsetFromTarget();
    }

    void LateUpdate()
    {
        if (Target() != null)
        {
            transform.position = Vector3.Lerp(transform.position, Target().position + _offset, Time.deltaTime * followSpeed);
        }
    }

    public void DefaultCameraOffsetFromTarget()
    {
        _offset = defaultOffset;
        if (Target() != null)
        {
            transform.position = Target().position + _offset;
        }
    }

    /// <summary>
    /// The target set in the scene, else the object tagged Player.
    /// </summary>
    private Transform Target()
    {
        if (target == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            target = player != null ? player.transform : null;
        }

        return target;
    }
}
