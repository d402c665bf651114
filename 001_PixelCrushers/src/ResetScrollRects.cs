/*
 * Scrolls the attached ScrollRect to the top when enabled and whenever the
 * "ResetGrimoireScrollRects" game event is broadcast, listening only while enabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResetScrollRects : MonoBehaviour {

	void OnEnable() {
		GameManager.gameEventHandler += new GameManager.GameEventHandler(this.ResetScrollRectsNow);
		Scrollbar sb = this.GetComponent<ScrollRect>().verticalScrollbar;
		sb.value = 1f;
	}

	void OnDisable() {
		GameManager.gameEventHandler -= new GameManager.GameEventHandler(this.ResetScrollRectsNow);
	}

	public void ResetScrollRectsNow(GameEvent evt, System.Object o) {
		if(evt.eventName == "ResetGrimoireScrollRects") {
			Scrollbar sb = this.GetComponent<ScrollRect>().verticalScrollbar;
			sb.value = 1f;
		}
	}
}
