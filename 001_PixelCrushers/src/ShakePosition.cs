using UnityEngine;

/// <summary>
/// Shakes the object around its place for a moment to draw the eye to it, then puts it back and
/// removes itself.
/// </summary>
public class ShakePosition : MonoBehaviour
{
    public float duration = 0.5f;
    public float amplitude = 5f;

    private Vector3 _origin;
    private float _elapsed;

    void Awake()
    {
        // One shake at a time: a second one would take the shaken position as the place to return to.
        if (GetComponents<ShakePosition>().Length > 1)
        {
            enabled = false;
            Destroy(this);
        }
    }

    void Start()
    {
        _origin = transform.localPosition;
    }

    void Update()
    {
        _elapsed += Time.deltaTime;

        if (_elapsed < duration)
        {
            Vector2 offset = Random.insideUnitCircle * amplitude;
            transform.localPosition = _origin + new Vector3(offset.x, offset.y, 0);
        }
        else
        {
            transform.localPosition = _origin;
            Destroy(this);
        }
    }
}
