/*
 * Spawns a floating number over a character: green for zero or more, red with a hit sound below
 * zero. Start places it above its parent's capsule collider, turns it to match the main camera,
 * then raises, punches and fades it, and destroys it after two seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class Hitpoints : MonoBehaviour
{
    public float points;
    private Text text;

    // Use this for initialization
    void Start()
    {
        text = transform.Find("Points").GetComponent<Text>();
        text.text = points.ToString();

		if (points >= 0)
		{
			text.color = Color.green;
		}
		else
		{
			text.color = Color.red;
			AudioClip audio = SoundManager.Load("SmallBluntimp - Mono");
			SoundManager.PlaySFX(audio, false, 0, float.MaxValue, float.MaxValue, new Vector3(), null);
		}
			
        // Offsets upward by 1.01 times the height of the first capsule collider found under the
        // parent, which must exist.
        transform.position = new Vector3(transform.position.x, transform.position.y + transform.parent.GetComponentInChildren<CapsuleCollider>().height * 1.01f, transform.position.z);
        transform.rotation = Camera.main.transform.rotation;
        transform.DOMoveY(transform.position.y + 1, 1);
        transform.DOPunchScale(new Vector3(.015f, .015f, .015f), .24f, 2, 1);
        GetComponent<CanvasGroup>().DOFadeExtended(0, 1);

        Destroy(gameObject, 2);
    }
}
