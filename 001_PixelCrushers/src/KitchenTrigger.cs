/*
 * Replaces the DialogueSystemTrigger's send-message actions with a single one that sends
 * EnterKitchenFull to the GameManager's object. base.Start must run first to fill _trigger, and
 * the coroutine finishes inside StartCoroutine because it never waits.
 */
using UnityEngine;
using System.Collections;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(DialogueSystemTrigger))]
public class KitchenTrigger : DSTriggerInitializer {

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        StartCoroutine(InitTriggerCoroutine());
    }

    IEnumerator InitTriggerCoroutine()
    {
        _trigger.sendMessages = new DialogueSystemTrigger.SendMessageAction[1];
        _trigger.sendMessages[0] = new DialogueSystemTrigger.SendMessageAction();
        _trigger.sendMessages[0].gameObject = Singleton<GameManager>.Instance.gameObject;
        _trigger.sendMessages[0].message = "EnterKitchenFull";
        yield break;
    }

}
