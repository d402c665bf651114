using UnityEngine;

/// <summary>
/// Shakes the camera by amplitude while time runs out (decreaseFactor times faster than real
/// time), then puts it back and removes itself.
/// </summary>
public class CameraShake : MonoBehaviour
{
    public float time;
    public float amplitude;
    public float decreaseFactor = 1f;

    private Vector3 _origin;

    void Start()
    {
        _origin = transform.localPosition;
    }

    void Update()
    {
        if (time > 0)
        {
            transform.localPosition = _origin + Random.insideUnitSphere * amplitude;
            time -= Time.deltaTime * decreaseFactor;
        }
        else
        {
            transform.localPosition = _origin;
            Destroy(this);
        }
    }
}
