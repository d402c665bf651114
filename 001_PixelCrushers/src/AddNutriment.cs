using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// A drop of one food group that flies from where a card was played to its nutrimeter; on arrival
/// it broadcasts AddNutrimentFinished with itself as sender (the fight adds value to meter id) and
/// goes away.
/// </summary>
[RequireComponent(typeof(Image))]
public class AddNutriment : MonoBehaviour
{
    public int id;
    public float value;
    public Color color;
    public Vector2 positionStart;
    public Vector3 positionEnd;
    public float duration = 0.75f;

    void Start()
    {
        GetComponent<Image>().color = color;
        transform.position = positionStart;
        transform.DOMove(positionEnd, duration).OnComplete(Finished);
    }

    private void Finished()
    {
        // Deactivated first, so a round ending in the same frame does not find it and count it again.
        gameObject.SetActive(false);
        GameManager.BroadcastGameEvent(new GameEvent("AddNutrimentFinished"), this);
        Destroy(gameObject);
    }
}
