using UnityEngine;

/// <summary>
/// Spins the object around its local Z axis at rotationSpeed degrees per second.
/// </summary>
public class SpriteRotator : MonoBehaviour 
{
    public float rotationSpeed = 5f;

    // Use this for initialization
	void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
        Vector3 eulerAngle = transform.rotation.eulerAngles;
        // Scaled by frame time so the spin speed does not depend on frame rate.
        eulerAngle.z += rotationSpeed * Time.deltaTime;
        transform.rotation = Quaternion.Euler(eulerAngle);
	}
}
