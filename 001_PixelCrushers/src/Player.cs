using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// The current player: health and action points in fights, nutrixperience, manakeo, the grimoire,
/// and five decks of cards. Made by DatasManager.Reset; saved and loaded with the game like the
/// owned cards.
/// </summary>
public class Player : MonoBehaviour
{
    public const int DeckCount = 5;

    public PlayerDatas datas;
    public int curHealth;
    public int curAP;
    public int curXP;
    public int curManakeo;
    public bool _ownGrimoire;
    public List<CardDatas>[] _decks;

    /// <summary>
    /// Index of the deck used in fights, 0 to 4.
    /// </summary>
    public int CurrentDeckId { get; set; }

    public List<CardDatas> CurrentDeck
    {
        get { return _decks[CurrentDeckId]; }
    }

    /// <summary>
    /// Starts from the player's datas, with empty decks but the first, which holds every card owned
    /// from the start (context cards aside).
    /// </summary>
    public void Initialize()
    {
        datas = Singleton<DatasManager>.Instance.playerDatas;
        curHealth = datas.vie;
        curAP = datas.pointsAction;
        curXP = 0;
        curManakeo = 0;
        _ownGrimoire = false;
        CurrentDeckId = 0;

        _decks = new List<CardDatas>[DeckCount];
        for (int i = 0; i < DeckCount; i++)
        {
            _decks[i] = new List<CardDatas>();
        }

        foreach (CardDatas cd in Singleton<DatasManager>.Instance.gameCards)
        {
            if (cd.possedeeParJoueur && !(cd is ContextCardDatas))
            {
                _decks[0].Add(cd);
            }
        }
    }

    /// <summary>
    /// Attack strength: multiplied by the number of nutrimeters in range at the end of a day.
    /// </summary>
    public int Force()
    {
        return datas.force;
    }

    /// <summary>
    /// Adds nutrixperience; what is gained also counts in the player's points (SaveManager).
    /// </summary>
    public void UpdateNutrixperience(int value)
    {
        curXP += value;

        if (value != 0)
        {
            if (Singleton<DatasManager>.Instance.Points == null)
            {
                Singleton<DatasManager>.Instance.Points = new WebServiceManager.SavePointsParam();
            }

            SaveManager saveManager = Singleton<GameManager>.Instance.SaveManager;
            saveManager.StartCoroutine(saveManager.UpdatePoints(value));
        }
    }

    public void UpdateManakeo(int value)
    {
        curManakeo += value;
    }

    public void OnRecordPersistentData()
    {
        // As for the owned cards, the player is written only during a real save.
        if (Singleton<GameManager>.Instance.SaveManager.isSaving == false)
        {
            return;
        }

        DialogueLua.SetVariable("player_xp", curXP);
        DialogueLua.SetVariable("player_manakeo", curManakeo);
        DialogueLua.SetVariable("player_grimoire", _ownGrimoire);
        DialogueLua.SetVariable("player_deck", CurrentDeckId);

        for (int d = 0; d < DeckCount; d++)
        {
            DialogueLua.SetVariable("player_deck" + d + "_number", _decks[d].Count);
            for (int i = 0; i < _decks[d].Count; i++)
            {
                DialogueLua.SetVariable("player_deck" + d + "_" + i, _decks[d][i].nom);
            }
        }
    }

    public void OnApplyPersistentData()
    {
        if (Singleton<GameManager>.Instance.SaveManager.isLoading == false)
        {
            return;
        }

        curXP = DialogueLua.GetVariable("player_xp").AsInt;
        curManakeo = DialogueLua.GetVariable("player_manakeo").AsInt;
        _ownGrimoire = DialogueLua.GetVariable("player_grimoire").AsBool;
        CurrentDeckId = DialogueLua.GetVariable("player_deck").AsInt;

        for (int d = 0; d < DeckCount; d++)
        {
            _decks[d].Clear();
            int count = DialogueLua.GetVariable("player_deck" + d + "_number").AsInt;
            for (int i = 0; i < count; i++)
            {
                // A saved name with no matching card is skipped, as for the owned cards.
                CardDatas cd = Singleton<DatasManager>.Instance.GetCardDatas(DialogueLua.GetVariable("player_deck" + d + "_" + i).AsString);
                if (cd != null)
                {
                    _decks[d].Add(cd);
                }
            }
        }
    }
}
