using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Shown before a fight: one button per deck ("Background/Decks/Deck1" to "Deck5"); only the
/// playable decks can be chosen. Choosing sets the player's current deck and closes the window,
/// which is what the fight waits for.
/// </summary>
public class DeckChooseWindowUI : MonoBehaviour
{
    /// <summary>
    /// The kitchen's rule: a deck holds 6 to 15 cards.
    /// </summary>
    public static bool IsPlayable(List<CardDatas> deck)
    {
        return deck.Count >= 6 && deck.Count <= 15;
    }

    public void Init()
    {
        Player player = Singleton<DatasManager>.Instance.player;

        for (int i = 0; i < player._decks.Length; i++)
        {
            int deck = i;
            Transform t = transform.Find("Background/Decks/Deck" + (i + 1));
            t.Find("Text").GetComponent<Text>().text = "Deck " + (i + 1) + "\n" + player._decks[i].Count;

            Button button = t.GetComponent<Button>();
            button.interactable = IsPlayable(player._decks[i]);
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => OnClickDeck(deck));
        }

        transform.Find("Background").GetComponent<CanvasGroup>().alpha = 0;
        transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(1f, .5f);
    }

    public void OnClickDeck(int deck)
    {
        if (!IsPlayable(Singleton<DatasManager>.Instance.player._decks[deck]))
        {
            return;
        }

        Singleton<DatasManager>.Instance.player.CurrentDeckId = deck;
        StartCoroutine(Quit());
    }

    private IEnumerator Quit()
    {
        Tween t = transform.Find("Background").GetComponent<CanvasGroup>().DOFadeExtended(0, .5f);
        yield return t.WaitForCompletion();
        gameObject.SetActive(false);
    }
}
