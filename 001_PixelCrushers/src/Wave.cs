/*
 * Bobs each child renderer's object up and down, starting each one at a staggered random delay.
 * Each new tween picks a height above the stored starting y and chains into the next when it
 * completes.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

public class Wave : MonoBehaviour
{

    public float amplitudeMin;
    public float amplitudeMax = 0.3f;
    public float speedMin = 0.2f;
    public float speedMax = 0.5f;

    private Dictionary<GameObject, float> _originalYList = new Dictionary<GameObject, float>();

    void Start()
    {
        // store original pos
        Renderer[] rends = this.GetComponentsInChildren<Renderer>();
        foreach (Renderer rend in rends)
        {
            _originalYList[rend.gameObject] = rend.gameObject.transform.position.y;
        }
        // Launch waves
        StartCoroutine(DifferWaves());
    }

    IEnumerator DifferWaves()
    {
        foreach (KeyValuePair<GameObject, float> kvp in _originalYList)
        {
            yield return new WaitForSeconds(Random.Range(0.01f, 0.99f));
            WaveNow(kvp.Key);
        }
    }

    void WaveNow(GameObject go)
    {
        // With amplitudeMin 0 and amplitudeMax 0.3, each target is between 0 and 0.3 above the
        // start, reached in 0.2 to 0.5 seconds.
        go.transform.DOMoveY(_originalYList[go] + amplitudeMin + Random.Range(0, amplitudeMax - amplitudeMin), speedMin + Random.Range(0, speedMax - speedMin)).SetEase(Ease.InOutSine).OnComplete( () => WaveNow(go) );
    }
}
