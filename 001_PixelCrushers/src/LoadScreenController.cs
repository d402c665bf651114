/*
 * Shows three save slots, reading each slot's info in turn before fading the screen in, and lets
 * the player load or delete a slot. Loading fades out, resets the game and loads the chosen slot;
 * when saves are not local, it waits for a GameLoaded or LoadGameError event. Deleting first asks
 * for confirmation through a two-button popup that reports back to this object, then deletes the
 * slot and refreshes only that slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;
using DG.Tweening;

public class LoadScreenController : BaseController
{
	public GameObject[] slots;	// Save's slots
	PopupTwoButtons _confirmWindow;
    /// <summary>
    /// Slot chosen in Delete, kept for the popup callback, which receives only the popup.
    /// </summary>
    private int _numSavParam;

	void Start()
	{
		StartCoroutine(GetSlotsInfos());
	}

	/// <summary>
	/// Slots are read one after another because InitSlot reads the shared
	/// SaveManager.getSlotInfosResult, which each GetSavedGameInfo call overwrites.
	/// </summary>
	IEnumerator GetSlotsInfos()
	{
		//Get the save status for each slot and update the buttons
		yield return StartCoroutine(InitSlot(0));
		yield return StartCoroutine(InitSlot(1));
		yield return StartCoroutine(InitSlot(2));

        ScreenGroup.DOFadeExtended(1f, 0.5f);
	}

	// click on a slot
	public void Load(int numSave)
	{
        Singleton<GameManager>.Instance.FadeManager.FadeOut(1f, true, () =>
		{
			if (!ConfigManager.Configuration.localSave)
			{
				// Subscribed before LoadGame so the result event of a non-local load is caught;
				// the handler unsubscribes itself on either outcome.
				GameManager.gameEventHandler += LoadGameEvent;
			}
			Singleton<GameManager>.Instance.ResetGame();
			Singleton<GameManager>.Instance.SaveManager.SetSaveSlot(numSave);
			Singleton<GameManager>.Instance.SaveManager.LoadGame();
			Singleton<GameManager>.Instance.inMenu = false;
		});
	}

	public void LoadGameEvent(GameEvent evt, object sender)
	{
		// Any other event is ignored and the subscription stays in place.
		if (evt.eventName != "GameLoaded" && evt.eventName != "LoadGameError")
		{
			return;
		}
		WebServiceManager.LoadGameEvent loadGameEvent = evt as WebServiceManager.LoadGameEvent;
		GameManager.gameEventHandler -= LoadGameEvent;
		// On success, the menu background scene object is destroyed. On error, Start runs again,
		// re-reading all three slots and fading the screen back in.
		if (loadGameEvent.eventName == "GameLoaded")
		{
            //Destroy background scene
            GameObject backgroundScene = GameObject.Find("BackgroundMenu_Scene");
            Destroy(backgroundScene);
        }
        else if (loadGameEvent.eventName == "LoadGameError")
        {
            // Reload the screen
            Start();
        }
	}

	// Click the Delete Button
	public void Delete(int numSave)
	{
		_numSavParam = numSave;
		// Display a popup diplaying a question around delete the save
		_confirmWindow = Singleton<GameManager>.Instance.PopupManager.DisplayPopupTwoButtons(GameObject.Find("UI_ScreenTransition"), Resources.Load("Sprites/Icon-question", typeof(Sprite)) as Sprite, DialogueManager.GetLocalizedText("MENU_LOAD_ERASE_POPUP"), string.Empty, DialogueManager.GetLocalizedText("ALL_NO"), DialogueManager.GetLocalizedText("ALL_YES"), this.gameObject);
	}

	public void OnClickPopupTwoButtonsButton2(PopupTwoButtons popup)
	{   
		// Deletes only when this is the popup created in Delete; the slot comes from _numSavParam.
		if (popup == _confirmWindow)
		{
			StartCoroutine(DeleteCoroutine(_numSavParam));
		}
	}

	/// <summary>
	/// The other popup button does nothing here.
	/// </summary>
	public void OnClickPopupTwoButtonsButton1(PopupTwoButtons popup)
	{
	}

	/// <summary>
	/// The slot's Info and Delete buttons are disabled while the web service call runs. InitSlot
	/// then re-enables Info and shows Delete only if the slot is still in use.
	/// </summary>
	public IEnumerator DeleteCoroutine(int numSave)
	{
		// reinitialize UI before calling webservice
		slots[_numSavParam].transform.Find("Info").GetComponent<Button>().interactable = false;
		slots[_numSavParam].transform.Find("Delete_Button_1").gameObject.SetActive(false);

		yield return StartCoroutine(Singleton<GameManager>.Instance.SaveManager.DeleteSavedGame(numSave));
		yield return StartCoroutine(InitSlot(numSave));
	}

	public IEnumerator InitSlot(int slot)
	{
		yield return StartCoroutine(Singleton<GameManager>.Instance.SaveManager.GetSavedGameInfo(slot));
		SaveManager.SlotInfo infos = Singleton<GameManager>.Instance.SaveManager.getSlotInfosResult;
		if (infos.used)
		{
			// Display elements (bleu rectangle)
			slots[slot].transform.Find("Info/Icons/ActiveSave").gameObject.SetActive(true);
			slots[slot].transform.Find("Info/Icons/InactiveSave").gameObject.SetActive(false);
			slots[slot].transform.Find("Info/EmptyMessage").gameObject.SetActive(false);
			slots[slot].transform.Find("Info/StatsCards").gameObject.SetActive(true);

			// Update Informations
			slots[slot].transform.Find("Info/StatsCards/NumberCards").GetComponent<Text>().text = infos.nCards.ToString() + " / " + Singleton<DatasManager>.Instance.GetCreatableCardNumber().ToString(); // "X/Y Cards"
			int hours, minutes, seconds;
			// Casting truncates fractional seconds. For example, 3725.9 becomes 3725: 3725 / 3600
			// gives 1 h, and the remainder 125 gives 2 min and 5 s, shown as 01h02m05s; 100 hours
			// or more prints three hour digits.
			int intPlaytime = (int)infos.playTime;
			hours = intPlaytime / 3600; //(3600 sec = 1 H)
			intPlaytime %= 3600; //(Cut off the hour part)
			minutes = intPlaytime / 60; //(60 sec = 1 min)
			intPlaytime %= 60; //(Cut off the minutes part)
			seconds = intPlaytime;
			slots[slot].transform.Find("Info/StatsCards/NumberCards/StatsTime/NumberTime").GetComponent<Text>().text = hours.ToString("00") + "h" + minutes.ToString("00") + "m" + seconds.ToString("00") + "s";   //  "XXhXXmXXs"

			slots[slot].transform.Find("Delete_Button_1").gameObject.SetActive(true);
		}
		else
		{
			slots[slot].transform.Find("Info/Icons/ActiveSave").gameObject.SetActive(false);
			slots[slot].transform.Find("Info/Icons/InactiveSave").gameObject.SetActive(true);
			slots[slot].transform.Find("Info/EmptyMessage").gameObject.SetActive(true);
			slots[slot].transform.Find("Info/StatsCards").gameObject.SetActive(false);
			slots[slot].transform.Find("Delete_Button_1").gameObject.SetActive(false);
		}
		slots[slot].transform.Find("Info").GetComponent<Button>().interactable = true;
	}

	// Returning on the Main Menu
	public void Back()
	{
		GoToNextScreen("MainScreen");
	}
}
