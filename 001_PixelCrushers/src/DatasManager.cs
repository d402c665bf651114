using System.Collections.Generic;
using UnityEngine;
using PixelCrushers.DialogueSystem;

/// <summary>
/// A manager that holds all enemies, cards and player's datas.
/// </summary>
public class DatasManager : Singleton<DatasManager> 
{
    public PlayerDatas playerDatas;  // Saved player's datas.
    public EnemyDatas[] enemiesDatas;   // Saved enemies datas.
    public CardDatas[] gameCards;    // Game cards datas.
    public NutriSheet[] nutriSheets; // Nutri sheets.

    [HideInInspector]
    public List<GameObject> cards = new List<GameObject>();	// All the cards game objects.
	
	[HideInInspector]
	public Enemy fightEnemy;						// The fight enemy.
	
	[HideInInspector]
	public string returningLevel;					// Level to which came back.
	
	[HideInInspector]
    public Vector3 returningPlayerPosition;      // Saved player's position.

    [HideInInspector]
    public Quaternion returningPlayerRotation;  // Saved player's main character rotation.

    [HideInInspector]
    public Player player; // Current player.

    private static int _dropPosition = 0; // Drop position offset.

    /// <summary>
    /// Gets or sets the points gained.
    /// </summary>
    /// <value>The points.</value>
    public WebServiceManager.SavePointsParam Points
    {
        get
        {
            return _points;
        }

        set
        {
            _points = value;
        }
    }
    private WebServiceManager.SavePointsParam _points;    // Points gained.

    // Time of the last card drop.
    //
    private static float _timeLastDrop;

    void Awake()
    {
        _timeLastDrop = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Protected so that instances come only through Singleton&lt;DatasManager&gt;.
    /// </summary>
    protected DatasManager() { } // Guarantee this will be always a singleton only - can't use the constructor!

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start ()
    {
        Reset();
    }

    /// <summary>
    /// Resets this instance.
    /// </summary>
    public void Reset()
    {
        // Destroy all current cards.
        //
        foreach (GameObject go in cards)
        {
            // These are scene objects created by an earlier Reset; the list is rebuilt below.
            Destroy(go);
        }

        // Destroy current player.
        //
        player = GetComponent<Player>();
        if (player != null)
        {
            Destroy(player);
        }

        // Destroy current enemy.
        //
        fightEnemy = GetComponent<Enemy>();
        // Uses Unity's bool conversion, so a component that has already been destroyed counts as
        // absent.
        if (fightEnemy)
        {
            Destroy(fightEnemy);
        }
        
        // Purge cards.
        //
        cards = new List<GameObject>();

        // Fill the cards array.
        //
        foreach (CardDatas cardDatas in gameCards)
        {
            // A CardDatas subtype other than the three handled leaves this null, and the next line
            // throws.
            GameObject myCardGO = null;
            if (cardDatas is FoodCardDatas)
            {
                myCardGO = FoodCard.Instantiate(cardDatas);
            }
            else if (cardDatas is ContextCardDatas)
            {
                myCardGO = ContextCard.Instantiate(cardDatas);
            }
            else if (cardDatas is PhysicalActivityCardDatas)
            {
                myCardGO = PhysicalActivityCard.Instantiate(cardDatas);
            }

            myCardGO.transform.SetParent(gameObject.transform);
            // Cards are kept as inactive children, one for each entry in gameCards and in the same
            // order.
            myCardGO.SetActive(false);
            cards.Add(myCardGO);
        }

        // create the player.
        //
        player = gameObject.AddComponent<Player>();
        player.Initialize();

        // Retrieve an enemy instance.
        //
        fightEnemy = gameObject.AddComponent<Enemy>();
        fightEnemy.datas = Resources.Load("ContentData/Enemies/Mully Mystique") as EnemyDatas;
    }

    /// <summary>
    /// Gets the card game object.
    /// </summary>
    /// <returns>The card game object.</returns>
    /// <param name="cd">Card datas.</param>
    public GameObject GetCardGameObject(CardDatas cd)
    {
        foreach (GameObject go in cards)
        {
            // Matched by reference, so only the same CardDatas asset that built the card will find
            // it.
            if (go.GetComponent<Card>().datas == cd)
            {
                return go;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the card datas.
    /// </summary>
    /// <returns>The card datas.</returns>
    /// <param name="name">Card name to retrieve.</param>
    public CardDatas GetCardDatas(string name)
    {
        foreach (CardDatas cd in gameCards)
        {
            if (cd.nom == name)
            {
                return cd;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the cards owned by the player.
    /// </summary>
    /// <returns>The cards owned by player number.</returns>
    public int GetCardsOwnedByPlayerNumber()
    {
        return GetAllCardsOwnedByPlayer().Count;
    }

    /// <summary>
    /// Gets the creatable cards.
    /// </summary>
    /// <returns>The creatable cards.</returns>
    public int GetCreatableCardNumber()
    {
        int number = 0;

        foreach (GameObject cardGameObject in cards)
        {
            Card card = cardGameObject.GetComponent<Card>();

            // Context cards are not counted as creatable.
            if (card.datas is FoodCardDatas || card.datas is PhysicalActivityCardDatas)
            {
                number++;
            }
        }

        return number;
    }

    /// <summary>
    /// Gets a value indicating whether this instance is card owned by player the specified card.
    /// </summary>
    /// <returns><c>true</c> if this instance is card owned by player the specified card; otherwise, <c>false</c>.</returns>
    /// <param name="c">Card.</param>
    public bool isCardOwnedByPlayer(CardDatas c)
    {
        GameObject cardGO = GetCardGameObject(c);
        return (isCardOwnedByPlayer(cardGO));
    }

    /// <summary>
    /// Gets a value indicating whether this instance is card owned by player the specified card.
    /// </summary>
    /// <returns><c>true</c> if this instance is card owned by player the specified card; otherwise, <c>false</c>.</returns>
    /// <param name="go">Card.</param>
    public bool isCardOwnedByPlayer(GameObject go)
    {
        // Throws if the object has no Card component, or if it is null because the CardDatas has
        // no card.
        if (go.GetComponent<Card>().ownByPlayer == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Gets the cards id owned by player.
    /// </summary>
    /// <returns>All the cards id owned by player.</returns>
    public List<GameObject> GetAllCardsOwnedByPlayer()
    {
        List<GameObject> list = new List<GameObject>();

        // Retrieve all cards owned by player.
        //
        foreach (GameObject card in cards)
        {
            if (isCardOwnedByPlayer(card))
            {
                list.Add(card);
            }
        }

        return list;
    }

    public void OnRecordPersistentData()
    {
        // Card state is written only during a real save, not on other persistent-data calls.
        if (Singleton<GameManager>.Instance.SaveManager.isSaving == false)
        {
            return;
        }

        // Save cards Ownership.
        //
        List<GameObject> ownedCards = GetAllCardsOwnedByPlayer();
        // The count is stored first; the load loop reads exactly that many indexed entries.
        DialogueLua.SetVariable("cards_owned_number", ownedCards.Count);

        for (int i = 0; i < ownedCards.Count; i++)
        {
            DialogueLua.SetVariable("cards_owned_" + i, ownedCards[i].GetComponent<Card>().datas.nom);
            DialogueLua.SetVariable("cards_inkitchen_" + i, ownedCards[i].GetComponent<Card>().datas.dispodanscuisine);
        }

        // Save returning level.
        //
        DialogueLua.SetVariable("returningLevel", Singleton<GameManager>.Instance.LevelManager.LevelName);
    }

    public void OnApplyPersistentData()
    {
        // Restore cards Ownership.
        //
        if (Singleton<GameManager>.Instance.SaveManager.isLoading == false)
        {
            return;
        }

        foreach (GameObject u in cards)
        {
            Card card = u.GetComponent<Card>();
            // Every card is first reset to not owned, so cards owned before the load but absent
            // from the save are removed.
            card.ownByPlayer = false;
        }

        int count = DialogueLua.GetVariable("cards_owned_number").AsInt;

        for (int i = 0; i < count; i++)
        {
            string cardName = DialogueLua.GetVariable("cards_owned_" + i).AsString;
            bool cardAvailable = DialogueLua.GetVariable("cards_inkitchen_" + i).AsBool;

            foreach (GameObject u in cards)
            {
                Card card = u.GetComponent<Card>();
                // Cards are matched by name, so a saved name with no matching card is silently
                // skipped.
                if (cardName == card.datas.nom)
                {
                    card.ownByPlayer = true;
                    card.availableInKitchen = cardAvailable;
                    break;
                }
            }
        }

        // Restore returning level.
        //
        returningLevel = DialogueLua.GetVariable("returningLevel").AsString;
    }

    /// <summary>
    /// Unlocks a card locked dynamic.
    /// </summary>
    /// <param name="card">Card.</param>
    public void UnlockCardDynamic(string card)
    {
        CardDatas cd = Singleton<DatasManager>.Instance.GetCardDatas(card);

        if (cd != null)
        {
            CardTrigger.CardTriggerInstanceInfos infos = new CardTrigger.CardTriggerInstanceInfos();
            infos.prefabPath = "Prefabs/Engine/CardTrigger";
            infos.instanceName = cd.nom + "CardTrigger";
            infos.card = card;

            // Drops more than one second apart start again at slot 0; quicker drops move through
            // the slots.
            if ((Time.realtimeSinceStartup - _timeLastDrop) > 1)
            {
                _dropPosition = 0;
            }

            GameObject player = GameObject.FindGameObjectWithTag("Player");
            // The player needs children named Drop0 to Drop4, otherwise Find returns null and this
            // throws.
            CardTrigger.Instantiate(infos, player.transform.Find("Drop" + _dropPosition).transform.position, player.transform.Find("Drop" + _dropPosition).transform.rotation);
            // Five slots: the sixth quick drop lands on Drop0 again.
            _dropPosition = (_dropPosition + 1) % 5;

            _timeLastDrop = Time.realtimeSinceStartup;
        }
    }

    /// <summary>
    /// Unlocks a card.
    /// </summary>
    /// <param name="name">Name.</param>
    public void UnlockCard(string name)
    {
        CardDatas cd = Singleton<DatasManager>.Instance.GetCardDatas(name);

        if (cd != null)
        {
            UnlockCard(cd);
        }
    }

    /// <summary>
    /// Unlocks a card.
    /// </summary>
    /// <param name="cd">Cd.</param>
    public void UnlockCard(CardDatas cd)
    {
        GameObject go = Singleton<DatasManager>.Instance.GetCardGameObject(cd);
        // Throws if no card object was created for this data.
        go.GetComponent<Card>().ownByPlayer = true;
        Singleton<GameManager>.Instance.TooltipManager.DisplayTooltip("DeckTooltip", string.Format(DialogueManager.GetLocalizedText("HUD_WIN_CARD"), cd.nom), 2.0f);
    }
}
