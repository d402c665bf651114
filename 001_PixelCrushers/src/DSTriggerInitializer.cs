/*
 * Caches the required DialogueSystemTrigger in Start; subclasses call base.Start before
 * configuring it.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(DialogueSystemTrigger))]
public class DSTriggerInitializer : MonoBehaviour {

    protected DialogueSystemTrigger _trigger;

    // Use this for initialization
    public virtual void Start () {
        _trigger = gameObject.GetComponent<DialogueSystemTrigger>();
    }
}
