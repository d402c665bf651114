using DG.Tweening;
using PixelCrushers.DialogueSystem;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using URandom = UnityEngine.Random;
/// <summary>
/// Runs one fight: deals the enemy's four context cards and the player's deck, plays four rounds
/// per day, and at day's end trades damage based on the nutrimeters until one side reaches zero
/// health.
/// </summary>
public class FightManager : MonoBehaviour
{

    public GameObject fightCanvas;

    [HideInInspector]
    public Player player;
    public Transform playerSpawnPoint;
    private GameObject _playerGO;
    private Animator _playerAnimator;

    [HideInInspector]
    public Enemy enemy;
    public Transform enemySpawnPoint;
    private Animator _enemyAnimator;
    private GameObject _enemyGO;
    private EnemyFightUI _enemyFightUI;

    // Les différentes rounds
    private enum Round { morning, noon, afternoon, evening};
    private Round _curRound;

    // GameObject prédéfini dans le canvas
    private GameObject _deckSlot;
    private GameObject _discardSlot;
    private GameObject _roundWindow;
    private GameObject _roundCursor;
    private GameObject _victoryWindow;
    private GameObject _defeatWindow;
    private GameObject _cardShowerWindow;
    private GameObject _deckChooseWindow;
    private GameObject _finishTurnButton;
    private GameObject _escapeButton;
    /// <summary>
    /// Set only by EnableInteraction, so the debug cheat buttons work only while the player may
    /// act.
    /// </summary>
    private bool _cheatPossible;
    private GameObject _cheatVictory;
    private GameObject _cheatDefeat;

    public GameObject centerMap;
    public GameObject eastMap;
    public GameObject westMap;
    public GameObject northMap;
    public GameObject southMap;

    GameObject _goTransform;
    GameObject _goExplosion;

    // Les différentes slots
    private GameObject[] _playerSlots = new GameObject[3];
    /// <summary>
    /// One slot per round, indexed by (int)Round. Each slot must hold exactly one context card once
    /// PrepareEnemyCards has run.
    /// </summary>
    private GameObject[] _enemySlots = new GameObject[4];

    // Texte lié aux rounds
    private string[] _roundToText = {"FIGHT_MORNING", "FIGHT_NOON", "FIGHT_AFTERNOON", "FIGHT_EVENING"};

    // Les nutrimètres
    [HideInInspector]
    public float[] _nutrimeters = new float[6];


    public GameObject infos;
    private Coroutine _infoCoroutine;

    private void Start(){


        // Int Random.Range excludes the upper bound, so this loads one of Xform0..Xform12. It
        // stays hidden until TransformEnemy shows it in place of the enemy.
        _goTransform = Instantiate(Resources.Load("Prefabs/Fight/Xform/Xform" + Random.Range(0, 13))) as GameObject;
        _goTransform.SetActive(false);


        //On s'abbonne pour écouter les événements
        GameManager.gameEventHandler += GameEventReceived;



    //On récupère les informations du joueur et de l'ennemi
        player = Singleton<DatasManager>.Instance.player;
        enemy = Singleton<DatasManager>.Instance.fightEnemy;
		_cheatVictory = GameObject.Find ("Canvas/FightUI/DropZone/Victory");
		_cheatDefeat = GameObject.Find ("Canvas/FightUI/DropZone/Defeat");

        //On bouge la caméra à l'endroit que l'on veut pour le combat
        Transform cam = Camera.main.transform;
        Transform loc = GameObject.Find("Zoom").transform;
        cam.position = loc.position;
        cam.rotation = loc.rotation;

        // On instancie le joueur à l'endroir prédéfini
        _playerGO = Instantiate(player.datas.prefab, Vector3.zero, Quaternion.identity) as GameObject;
        _playerGO.name = "PlayerGO";
        _playerGO.transform.SetParent(playerSpawnPoint, false);
        _playerGO.GetComponentInChildren<TargetFinder>().enabled = false;
        //On ajoute le script sur les infos du joueur
        PlayerFightUI pui = fightCanvas.transform.Find("FightUI/Player").gameObject.AddComponent<PlayerFightUI>();
        _playerAnimator = _playerGO.GetComponent<Animator>();
        pui.player = player;
        // Health and action points are refilled from the base data at the start of every fight.
        // Nothing carries over from an earlier fight.
        player.curHealth = player.datas.vie;
        player.curAP = player.datas.pointsAction;

        // The map and sky shown depend on the level the player will return to. Unknown level names
        // fall back to the center map.
        if(Singleton<DatasManager>.Instance.returningLevel == "CoeurNutriland_v3")
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            eastMap.SetActive(false);
            westMap.SetActive(false);
            northMap.SetActive(false);
            southMap.SetActive(false);
            centerMap.SetActive(true);
        }
        else if (Singleton<DatasManager>.Instance.returningLevel == "GrotteChasseur_v1")
        {
            Camera.main.clearFlags = CameraClearFlags.Color;
            centerMap.SetActive(false);
            eastMap.SetActive(false);
            westMap.SetActive(false);
            southMap.SetActive(false);
            northMap.SetActive(true);
        }
        else if (Singleton<DatasManager>.Instance.returningLevel == "MontagneBlanche_v1")
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            centerMap.SetActive(false);
            westMap.SetActive(false);
            northMap.SetActive(false);
            southMap.SetActive(false);
            eastMap.SetActive(true);
            Lua.Run("Snow(true)");

        }
        else if (Singleton<DatasManager>.Instance.returningLevel == "ForetCouleurs_v1")
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            centerMap.SetActive(false);
            eastMap.SetActive(false);
            westMap.SetActive(false);
            northMap.SetActive(false);
            southMap.SetActive(true);

        }
        else if (Singleton<DatasManager>.Instance.returningLevel == "ArchipelAbondant_v1")
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            centerMap.SetActive(false);
            eastMap.SetActive(false);
            northMap.SetActive(false);
            southMap.SetActive(false);
            westMap.SetActive(true);
        }
        else
        {
            Camera.main.clearFlags = CameraClearFlags.Skybox;
            eastMap.SetActive(false);
            westMap.SetActive(false);
            northMap.SetActive(false);
            southMap.SetActive(false);
            centerMap.SetActive(true);
        }

        // On instancie l'ennemi à l'endroit prédéfini
        _enemyGO = Instantiate(enemy.datas.prefab, Vector3.zero, Quaternion.identity) as GameObject;
        _enemyGO.name = enemy.datas.nom;
        _enemyGO.transform.SetParent(enemySpawnPoint, false);
        _enemyAnimator = _enemyGO.GetComponent<Animator>();
        //On ajoute le script sur les infos de l'ennemi
        _enemyFightUI = fightCanvas.transform.Find("Enemy").gameObject.AddComponent<EnemyFightUI>();
        // The enemy info panel starts invisible. CameraZoomEnemy fades it in.
        _enemyFightUI.GetComponent<CanvasGroup>().alpha = 0;
        _enemyFightUI.enemy = enemy;
        enemy.curHealth = enemy.datas.vie;

        // On récupère les slots & fenêtres dans le canvas
        _deckSlot = fightCanvas.transform.Find("FightUI/PlayerCards/Deck/Background").gameObject;
        _discardSlot = fightCanvas.transform.Find("FightUI/PlayerCards/DiscardPile/Picto").gameObject;
        _roundWindow = fightCanvas.transform.Find("FightUI/Windows/RoundWindow").gameObject;
        _roundCursor = fightCanvas.transform.Find("FightUI/Context/HorizontalList/OffscreenCursorSupport/RoundCursor").gameObject;
        _defeatWindow = fightCanvas.transform.Find("FightUI/Windows/DefeatWindow").gameObject;
        _victoryWindow = fightCanvas.transform.Find("FightUI/Windows/VictoryWindow").gameObject;
        _cardShowerWindow = fightCanvas.transform.Find("FightUI/Windows/CardShowerWindow").gameObject;
        _deckChooseWindow = fightCanvas.transform.Find("DeckChooseWindow").gameObject;

        _enemySlots[0] = fightCanvas.transform.Find("FightUI/Context/HorizontalList/Morning/Card/Background").gameObject;
        _enemySlots[1] = fightCanvas.transform.Find("FightUI/Context/HorizontalList/Noon/Card/Background").gameObject;
        _enemySlots[2] = fightCanvas.transform.Find("FightUI/Context/HorizontalList/Afternoon/Card/Background").gameObject;
        _enemySlots[3] = fightCanvas.transform.Find("FightUI/Context/HorizontalList/Evening/Card/Background").gameObject;
        _playerSlots[0] = fightCanvas.transform.Find("FightUI/PlayerCards/Hand/Card1/Background").gameObject;
        _playerSlots[1] = fightCanvas.transform.Find("FightUI/PlayerCards/Hand/Card2/Background").gameObject;
        _playerSlots[2] = fightCanvas.transform.Find("FightUI/PlayerCards/Hand/Card3/Background").gameObject;
        _finishTurnButton = fightCanvas.transform.Find("FightUI/PlayerCards/FinishRound").gameObject;
        _escapeButton = fightCanvas.transform.Find("FightUI/DropZone/Escape").gameObject;



        //On initialise le premier round
        _curRound = Round.morning;

        //On initialise les cartes d'ennemi (Les cartes du joueurs seront initialisées pendant le bull)
        PrepareEnemyCards();

        //On désactive les interactions
        EnableInteraction(false);

        // On lance l'introduction
        StartCoroutine(Intro());
    }
    void Update()
    {
		// Cheat buttons are shown only in debug mode and only while interaction is enabled, so
		// they cannot start Victory or Defeat during an animation.
		_cheatVictory.SetActive (_cheatPossible && ConfigManager.Configuration.debugMode);
		_cheatDefeat.SetActive (_cheatPossible && ConfigManager.Configuration.debugMode);
        //Update de la communication entre les cartes pour qu'elles sachent comment réagir
        UpdateCardInteraction();
    }
	private void OnDestroy(){
        GameManager.gameEventHandler -= GameEventReceived;
    }
	public void CheatKillEnemy(){
		if (_cheatPossible && ConfigManager.Configuration.debugMode) {	
			EnableInteraction(false);
			StartCoroutine("Victory");
		}
	}
	public void CheatKillKoam(){
		if (_cheatPossible && ConfigManager.Configuration.debugMode) {
			EnableInteraction(false);
			StartCoroutine("Defeat");
		}
	}
    /// <summary>
    /// Retourne la datas correspondant au contexte en cours, null si pas trouvé
    /// </summary>
    /// <returns></returns>
    public ContextCardDatas CurrentContextCard()
    {
        if (_enemySlots[(int)_curRound] == null)
        {
            return null;
        }

        if(_enemySlots[(int)_curRound].transform.childCount == 0)
        {
            return null;
        }

        // The "as" cast also yields null if the card in the slot is not a ContextCardDatas.
        return _enemySlots[(int)_curRound].transform.GetChild(0).gameObject.GetComponent<CardFiller>().card as ContextCardDatas;
    }


    /// <summary>
    /// Retourne le gameobject representant la pile de défausse
    /// </summary>
    public GameObject DiscardPile
    {
        get { return _discardSlot; }
    }



/*************************************************************************
 *                    FONCTIONS UTILES POUR LES CARTES                   *
 *************************************************************************/

    /// <summary>
    /// Active ou dactive les intéraction pour toutes les cartes en mode des cinématiques
    /// </summary>
    /// <param name="enable">Activé o non</param>
    private void EnableInteraction(bool enable){

        _cheatPossible = enable;
        GameObject[] cards = GameObject.FindGameObjectsWithTag("Card");

        foreach (GameObject card in cards)
        {
            card.SendMessage("GlobalInteraction", enable);
        }

        _finishTurnButton.GetComponent<Button>().interactable = enable;
        _escapeButton.GetComponent<Button>().interactable = enable;
    }

    /// <summary>
    /// remplie les slot vide du joueurs avec les cartes du deck et si possible refill le deck
    /// </summary>
    public void RefillEmptySlots()
    {
        EnableInteraction(false);
        // Starts at 3 and loses one for each empty slot the deck could not supply. Any value below
        // 3 triggers RefillDeck. Example: two empty slots and a deck with one child give 1, so the
        // deck is refilled.
        int movingCards = 3;
        for (int i = 0; i < _playerSlots.Length; i++)
        {
            if (_playerSlots[i].transform.childCount == 0)
            {
                // The same "more than one child" test as MoveCardToSlot. The deck's last child is
                // never dealt.
                if(_deckSlot.transform.childCount > 1)
                {
                    StartCoroutine(MoveCardToSlot(i));
                }
                else
                {
                    movingCards--;
                }
            }
        }
        // Runs right after the move coroutines have only been started, not finished. RefillDeck
        // locks interaction again on its first step.
        EnableInteraction(true);
        if (movingCards < 3)
        {
            StartCoroutine(RefillDeck());
        }
    }
    /// <summary>
    /// Refill le deck en prennant les cartes du deck de défausse
    /// </summary>
    /// <returns></returns>
    private IEnumerator RefillDeck()
    {
        EnableInteraction(false);
        // Always moves child 0. Each finished Move reparents that card under the deck, so the loop
        // ends once the discard pile is empty.
        while (_discardSlot.transform.childCount > 0)
        {
            yield return StartCoroutine(_discardSlot.transform.GetChild(0).GetComponent<MoveCtrl>().Move(_deckSlot, MoveCtrl.Rotation.forceBack, true, 1, fightCanvas, 0.1f));
        }
        // The returned cards were put after the deck's final child, which goes back to last place.
        _deckSlot.transform.GetChild(0).SetAsLastSibling();

        // The returned cards are shuffled in the deck before the hand is refilled.
        yield return StartCoroutine(FlushPlayerDeck());
        yield return StartCoroutine(MoveFirstThreeCards());
        EnableInteraction(true);
    }

    /// <summary>
    /// Lance un nouveau round
    /// </summary>
    private IEnumerator NewRound(Round turn)
    {
        yield return StartCoroutine(MoveRoundCursor(turn));
        yield return new WaitForSeconds(1);

        _roundWindow.SetActive(true);
        TurnWindowUI tui = _roundWindow.GetComponent<TurnWindowUI>();
        tui.turnName = RoundToText(turn);
        // Assumes the enemy slot for this round still holds its card.
        tui.card = _enemySlots[(int)turn].transform.GetChild(0).gameObject;
        tui.messageReceiver = gameObject;
        tui.Init();
    }

    /// <summary>
    /// Called back by the round window when it closes. Action points are restored to full at the
    /// start of every round, not added on top of what is left.
    /// </summary>
    public void RoundStarted()
    {
        player.curAP = player.datas.pointsAction;
        //On réactive les intéraction
        EnableInteraction(true);
    }

    /// <summary>
    /// Appellée lors que le bouton finir le round est cliqué
    /// </summary>
    public void RoundFinish(){
        //On désactive les intéraction
        EnableInteraction(false);

        // Nutriment animations still in flight when the round ends are credited now and destroyed,
        // so their values count for this round.
        AddNutriment[] nuts = FindObjectsOfType<AddNutriment>();
        foreach (AddNutriment nut in nuts)
        {
            _nutrimeters[nut.id] += nut.value;
            Destroy(nut.gameObject);
        }

        // Evening is the last round. After it the day is resolved instead of advancing _curRound.
        if(_curRound == Round.evening)
        {
            EndDay();
        }
        else
        {
            _curRound++;
            StartCoroutine(NewRound(_curRound));
        }
    }
    public void Escape()
    {
        StartCoroutine(EscapeCoroutine());
    }
    private IEnumerator EscapeCoroutine()
    {
        EnableInteraction(false);
        _playerAnimator.SetInteger("ArrivalId", 0);
        // Waits until the animator has actually reached IdleRelaxed before walking the player out,
        // so the move does not start mid-animation.
        while (!_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("IdleRelaxed"))
        {
            yield return new WaitForEndOfFrame();
        }
        Lua.Run("MoveTo([[PlayerGO]],[[EscapePoint]],[[]])");
        Singleton<GameManager>.Instance.LevelManager.ExitArena();
    }

/*************************************************************************
 *                    FONCTIONS UTILES POUR LE COMBAT                    *
 *************************************************************************/

    /// <summary>
    /// Lance l'animation pour changer de round
    /// </summary>
    /// <param name="turn">Le round cible</param>
    /// <returns></returns>
    private IEnumerator MoveRoundCursor(Round turn)
    {
        Text roundCursorText = _roundCursor.transform.Find("Text").GetComponent<Text>();
        // The cursor text fades out (0.2 s), changes and moves to the round's CursorSupport (0.25
        // s), then fades back in.
        roundCursorText.DOFade(0, 0.2f);
        yield return new WaitForSeconds(0.2f);
        roundCursorText.text = DialogueManager.GetLocalizedText(RoundToText(turn));
        // CursorSupport is looked up two levels above the slot's Background, under the round's
        // entry in the HorizontalList.
        yield return StartCoroutine(_roundCursor.GetComponent<MoveCtrl>().Move(_enemySlots[(int)turn].transform.parent.parent.Find("CursorSupport").gameObject, MoveCtrl.Rotation.noChange, false, 1, fightCanvas, 0.25f));
        roundCursorText.DOFade(1, 0.2f);
        yield return new WaitForSeconds(0.2f);
    }
    /// <summary>
    /// Obtient un texte a partir de la constante Round
    /// </summary>
    /// <param name="turn">Le round voulu</param>
    /// <returns>la text lié</returns>
    private string RoundToText(Round turn)
    {
        return _roundToText[(int)turn];
    }

/*************************************************************************
 *      FONCTIONS des Coroutines de début, fin, journée et Résolution    *
 *************************************************************************/

    /// <summary>
    /// Introduction de la phase de combat
    /// </summary>
    private IEnumerator Intro(){

        // On attend un peu (à cause d'ActiveLOS qui fonctionne en coroutine)
        yield return new WaitForEndOfFrame();

        foreach (GameObject slot in _enemySlots)
        {
            // Enemy cards are hidden here and made visible again one by one in MoveEnemyCards, so
            // they appear to fly in from the enemy.
            slot.transform.GetChild(0).gameObject.SetActive(false);
        }

        // On zoom sur la carte de l'ennemi
        yield return StartCoroutine(CameraZoomEnemy());

        yield return StartCoroutine(FadeEnemyInfo());

        // On affiche l'interface pas encore visible
        yield return StartCoroutine(ShowInterface());

        // On vide les cartes présentes dans le deck de départ (sur fond noir)
        yield return StartCoroutine(FlushPlayerDeck());

        // On passe aux 3 premières cartes
        yield return StartCoroutine(MoveFirstThreeCards());

        //On envoie les cartes de l'ennemi
        yield return StartCoroutine(MoveEnemyCardsToSlots());

        // On lance la journée
        yield return StartCoroutine(NewDay());
    }
    /// <summary>
    /// On zoom sur l'ennemi et on affiche les interfaces
    /// </summary>
    private IEnumerator CameraZoomEnemy()
    {
        _enemyAnimator.SetInteger("IdleId",1);
        _enemyAnimator.SetInteger("ArrivalId", 1);
        yield return new WaitForSeconds(1);
        _enemyFightUI.GetComponent<CanvasGroup>().DOFadeExtended(1, 0.5f);
        Transform cam = Camera.main.transform;
        Transform loc = GameObject.Find(enemy.datas.fightZoomName).transform;
        cam.DOMove(loc.position, 0.5f);
        cam.DOLocalRotate(loc.eulerAngles, 0.5f);
        yield return new WaitForSeconds(0.5f);

        // The deck must be chosen before PreparePlayerCards reads player.CurrentDeck.
        yield return StartCoroutine(DeckChoose());

        PreparePlayerCards();

        cam = Camera.main.transform;
        loc = GameObject.Find("DeZoom").transform;
        cam.DOMove(loc.position, 0.5f);
        cam.DOLocalRotate(loc.eulerAngles, 0.5f);
        yield return new WaitForSeconds(0.5f);
        _playerAnimator.SetInteger("IdleId", 1);
        _playerAnimator.SetInteger("ArrivalId", 1);
        yield return new WaitForSeconds(0.5f);


    }

    /// <summary>
    /// Currently finishes immediately. It is still yielded in Intro to keep the sequence in place.
    /// </summary>
    private IEnumerator FadeEnemyInfo()
    {
        yield break;
    }

    private IEnumerator DeckChoose()
    {
        _deckChooseWindow.SetActive(true);
        DeckChooseWindowUI dcui = _deckChooseWindow.GetComponent<DeckChooseWindowUI>();
        dcui.Init();
        // The choose window is expected to deactivate itself when the player confirms, which ends
        // this wait.
        while (_deckChooseWindow.activeInHierarchy)
        {
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator ShowInterface()
    {
        Tween t = fightCanvas.transform.Find("FightUI").transform.DOLocalMove(new Vector3(0, 0, 0), 1, true).SetEase(Ease.OutBounce);
        yield return t.WaitForCompletion();
    }

    /// <summary>
    /// Envoie toutes les cartes du deck du joueur à l'endroit pour le mode combat
    /// </summary>
    private IEnumerator FlushPlayerDeck()
    {
        // On initialise toutes les cartes
        CardFiller[] focusCards = _deckSlot.GetComponentsInChildren<CardFiller>();

        //On boucle (à l'envers)
        for (int i = focusCards.Length-1; i >= 0;  i--)
        {
            // Int Range(1,15) picks one of deal_cards_1..14.
            SoundManager.PlaySFX(SoundManager.Load("deal_cards_" + URandom.Range(1,15)), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
            Tween t = focusCards[i].transform.DOLocalMove(new Vector3(0, 250, 0), 0.1f, true).SetEase(Ease.InSine).OnComplete(() => {focusCards[i].transform.DOLocalMove(new Vector3(0, 0, 0), 0.1f, true).SetEase(Ease.OutSine);  });
            yield return t.WaitForCompletion();
            focusCards[i].transform.SetSiblingIndex(URandom.Range(0, focusCards.Length));
        }
    }

    /// <summary>
    /// Déplace les 3 premières cartes du deck du joueur vers leur position en mode combat,
    /// il n'y a pas d'animation complexe pour les déplacées
    /// </summary>
    private IEnumerator MoveFirstThreeCards()
    {
        yield return StartCoroutine(MoveCardToSlot(0));
        yield return StartCoroutine(MoveCardToSlot(1));
        yield return StartCoroutine(MoveCardToSlot(2));
    }

    /// <summary>
    /// Déplace la première carte du deck du joueur dans un slot
    /// </summary>
    /// <param name="slot"></param>
    /// <returns></returns>
    private IEnumerator MoveCardToSlot(int slot)
    {
        // Does nothing if the slot is already occupied or the deck has one child or fewer.
        // MoveFirstThreeCards can therefore be called safely on a partly filled hand.
        if (_playerSlots[slot].transform.childCount == 0 && _deckSlot.transform.childCount > 1)
        {
            GameObject card = _deckSlot.transform.GetChild(0).gameObject;
            yield return StartCoroutine(card.GetComponent<CardCtrl>().Move(_playerSlots[slot], CardCtrl.Rotation.forceFront, true, fightCanvas));
        }
    }
    /// <summary>
    /// Déplace les cartes de l'ennemi (pour chaque round)
    /// </summary>
    private IEnumerator MoveEnemyCardsToSlots()
    {
        yield return StartCoroutine(MoveEnemyCards(0));
        yield return StartCoroutine(MoveEnemyCards(1));
        yield return StartCoroutine(MoveEnemyCards(2));
        yield return StartCoroutine(MoveEnemyCards(3));
    }
    /// <summary>
    /// // Déplace la première carte de l'ennemi pour un round bien précis
    /// </summary>
    /// <param name="turn">round en INT</param>
    private IEnumerator MoveEnemyCards(int turn)
    {
        // Expects the card that PrepareEnemyCards placed as child 0. It is reactivated here
        // because Intro hid it.
        GameObject card = _enemySlots[turn].transform.GetChild(0).gameObject;
        card.SetActive(true);
        // The card starts from the enemy model's screen position and flies to its round slot.
        yield return StartCoroutine(card.GetComponent<CardCtrl>().MoveFrom(_enemySlots[turn].transform.gameObject,CardCtrl.Rotation.noChange,false,fightCanvas, Camera.main.WorldToScreenPoint(_enemyGO.transform.position)));
    }

    /// <summary>
    /// Sortie du combat
    /// </summary>
    private IEnumerator Outro()
    {
        // A transformed enemy has had its GameObject destroyed in TransformEnemy, so its animator
        // parameters are only reset when no transformation took place.
        if (!enemy.datas.toRetransform)
        {
            _enemyAnimator.SetInteger("ArrivalId", 0);
            _enemyAnimator.SetInteger("IdleId", 0);
            _enemyAnimator.SetInteger("AttackId", 0);
            _enemyAnimator.SetInteger("DieId", 0);
            _enemyAnimator.SetInteger("DefendId", 0);
            _enemyAnimator.SetInteger("HitId", 0);

            _playerAnimator.SetInteger("ArrivalId", 0);
            _playerAnimator.SetInteger("IdleId", 0);
            _playerAnimator.SetInteger("AttackId", 0);
            _playerAnimator.SetInteger("DieId", 0);
            _playerAnimator.SetInteger("DefendId", 0);
            _playerAnimator.SetInteger("HitId", 0);
        }

        Singleton<GameManager>.Instance.LevelManager.ExitArena();
        yield break;
    }

    /// <summary>
    /// Nouvelle journée
    /// </summary>
    private IEnumerator NewDay()
    {
        _curRound = Round.morning;
        ResetNutrimeters();
        yield return StartCoroutine(NewRound(_curRound));
    }

    /// <summary>
    /// Reset des nutrimètres
    /// </summary>
    private void ResetNutrimeters(){
        for(int i=0; i<_nutrimeters.Length; i++)
        {
            _nutrimeters[i] = 0;
        }
    }

    /// <summary>
    /// Fin de la journée en appellant la coroutine
    /// </summary>
    public void EndDay(){
        StartCoroutine(Bilan());
    }

    /// <summary>
    /// Bilan fin de journée et résolution du combat
    /// </summary>
    private IEnumerator Bilan(){


        EnableInteraction(false);
        // One frame lets NutrimetersUI recount with the nutriments RoundFinish credited, so both
        // hits use that count.
        yield return null;
        // Le joueur attaque
        NutrimetersUI _nUI = fightCanvas.transform.Find("FightUI/Nutrimeters").GetComponent<NutrimetersUI>();
        yield return StartCoroutine(PlayerAttack(player.Force() * _nUI.numberInRange()));

        // L'ennemi attaque
        if (enemy.curHealth > 0){
          // The enemy only strikes back if the player's attack left it alive.
          yield return StartCoroutine(EnemyAttack(enemy.datas.force * (_nutrimeters.Length - _nUI.numberInRange())));
        }

        // Vérifie si le joueur a gagné
        if (enemy.curHealth > 0 && player.curHealth > 0){
            // Si non nouvelle journée
            yield return StartCoroutine(NewDay());
        } else{
            // Si oui résolution
            yield return StartCoroutine(Resolution());
        }
    }

    /// <summary>
    /// Anime l'attaque du joueur
    /// </summary>
    /// <param name="degat">Degat à faire</param>
    private IEnumerator PlayerAttack(int degat)
    {
        _playerAnimator.SetInteger("AttackId", 1);
        // The first loop waits for Attack1 to start and the second for it to end, so damage lands
        // after the full swing.
        while (!_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack1"))
        {
            yield return new WaitForEndOfFrame();
        }
        while (_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack1"))
        {
            yield return new WaitForEndOfFrame();
        }
        _playerAnimator.SetInteger("AttackId", 0);

        if(degat > 0)
        {
            Singleton<GameManager>.Instance.CameraShake(2, 0.05f, 5);
        }

        // Computed before health is applied so the animation branch below can tell a killing blow.
        // Clamping keeps health in 0..vie.
        int finalHealth = Mathf.Clamp(enemy.curHealth - degat, 0, enemy.datas.vie);

        GameObject go = Instantiate(Resources.Load("Prefabs/Fight/Hitpoints"), Vector3.zero, Quaternion.identity) as GameObject;
        Hitpoints hp = go.GetComponent<Hitpoints>();
        // The floating number shows the damage as a negative value, or 0 when no damage was done.
        hp.points = -degat;
        go.transform.SetParent(enemySpawnPoint.transform,false);
        enemy.curHealth = Mathf.Clamp(enemy.curHealth - degat, 0, enemy.datas.vie);

        if(degat > 0){
            // DieId is set before HitId so the animator can continue from Hit1 into Die1 on a
            // killing blow.
            if(finalHealth == 0) {
                _enemyAnimator.SetInteger("DieId", 1);
            }
            _enemyAnimator.SetInteger("HitId", 1);
            while (!_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hit1"))
            {
                yield return new WaitForEndOfFrame();
            }

            if(finalHealth>0)
            {
                while (_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hit1"))
                {
                    yield return new WaitForEndOfFrame();
                }
                _enemyAnimator.SetInteger("HitId", 0);
            }
            else{
                while (!_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Die1"))
                {
                    yield return new WaitForEndOfFrame();
                }
                // Waits for the whole Die1 clip before the impact sound.
                yield return new WaitForSeconds(_enemyAnimator.GetCurrentAnimatorStateInfo(0).length);
                SoundManager.PlaySFX(SoundManager.Load("BigBluntingImpact - Mono"), false, 0, float.MaxValue, float.MaxValue,
                               default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
            }
        }
        else{
            _enemyAnimator.SetInteger("DefendId", 1);
            while (!_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Defend1"))
            {
                yield return new WaitForEndOfFrame();
            }
            while (_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Defend1"))
            {
                yield return new WaitForEndOfFrame();
            }
            _enemyAnimator.SetInteger("DefendId", 0);
        }
    }

    /// <summary>
    /// Anime l'attaque du l'ennemi
    /// </summary>
    /// <param name="degat">Degat à faire</param>
    private IEnumerator EnemyAttack(int degat)
    {
        _enemyAnimator.SetInteger("AttackId", 1);
        while (!_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack1"))
        {
            yield return new WaitForEndOfFrame();
        }
        while (_enemyAnimator.GetCurrentAnimatorStateInfo(0).IsName("Attack1"))
        {
            yield return new WaitForEndOfFrame();
        }

        _enemyAnimator.SetInteger("AttackId", 0);

        // Mirror of PlayerAttack with the roles swapped: computed before applying, to pick the
        // death branch.
        int finalHealth = Mathf.Clamp(player.curHealth - degat, 0, player.datas.vie);

        if(degat > 0)
        {
            Singleton<GameManager>.Instance.CameraShake(2, 0.05f, 5);
        }

        GameObject go = Instantiate(Resources.Load("Prefabs/Fight/Hitpoints"), Vector3.zero, Quaternion.identity) as GameObject;
        Hitpoints hp = go.GetComponent<Hitpoints>();
        hp.points = -degat;
        go.transform.SetParent(playerSpawnPoint.transform,false);
        player.curHealth = Mathf.Clamp(player.curHealth - degat, 0, player.datas.vie);

        if(degat > 0){
            if (finalHealth == 0){
                _playerAnimator.SetInteger("DieId", 1);
            }
            _playerAnimator.SetInteger("HitId", 1);
            while (!_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hit1"))
            {
                yield return new WaitForEndOfFrame();
            }
            if(finalHealth>0){
                while (_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Hit1"))
                {
                    yield return new WaitForEndOfFrame();
                }
                _playerAnimator.SetInteger("HitId", 0);
            }
            else
            {
                while (!_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Die1"))
                {
                    yield return new WaitForEndOfFrame();
                }
                yield return new WaitForSeconds(_playerAnimator.GetCurrentAnimatorStateInfo(0).length);
                SoundManager.PlaySFX(SoundManager.Load("BigBluntingImpact - Mono"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
            }
        }
        else{
            _playerAnimator.SetInteger("DefendId", 1);
            while (!_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Defend1"))
            {
                yield return new WaitForEndOfFrame();
            }
            while (_playerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Defend1"))
            {
                yield return new WaitForEndOfFrame();
            }
            _playerAnimator.SetInteger("DefendId", 0);
        }
    }

    /// <summary>
    /// Résoud le combat en fonction du camps en vie ou non
    /// </summary>
    private IEnumerator Resolution(){
        // Victory goes to whoever still has health. A player at 0 loses even if the enemy also
        // reached 0.
        if (player.curHealth > 0) {
            yield return StartCoroutine(Victory());
        } else {
            yield return StartCoroutine(Defeat());
        }
    }

    /// <summary>
    /// Déclenche l'animation de victoire
    /// </summary>
    private IEnumerator Victory(){

        if (enemy.datas.toRetransform)
        {
            // For enemies flagged toRetransform, the model is replaced by the preloaded transform
            // prefab before the victory window opens.
            yield return StartCoroutine(TransformEnemy(_enemyGO));
        }

        SoundManager.PlayConnection("CoeurNutriland_v3", false, 0);

        yield return new WaitForSeconds(2);
        SoundManager.PlaySFX(SoundManager.Load("AFB194"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
        _victoryWindow.SetActive(true);
        VictoryWindowUI vui = _victoryWindow.GetComponent<VictoryWindowUI>();
        // The window only displays the experience. It is granted in OnValidVictory when the player
        // confirms.
        vui.nutrixperience = enemy.datas.experience;
        vui.Init();

        Singleton<GameManager>.Instance.QuestManager.NotifyQuestsOfKillMonster(enemy.datas.nom);
    }

    /// <summary>
    /// Appellée lorsque la fenêtre de victoire est validée
    /// </summary>
    public void OnValidVictory()
    {
        player.UpdateNutrixperience(enemy.datas.experience);
        StartCoroutine(Outro());
    }

    /// <summary>
    /// Lance le spectacle de transofmation de l'ennemi
    /// </summary>
    /// <param name="go"></param>
    /// <returns></returns>
    private IEnumerator TransformEnemy(GameObject go)
    {
        // Ten effect instances are spawned at random points within a unit sphere around the enemy.
        for (int i = 0; i < 10; i++)
        {
            Vector3 randomLocation = Random.insideUnitSphere;
            Instantiate(Resources.Load("Prefabs/Fight/XFormFX"), go.transform.position + (randomLocation * 1f), Quaternion.identity);
        }

        SoundManager.PlaySFX(SoundManager.Load("Spell01 - Mono"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);

        // The enemy shrinks over 1 s, then the replacement grows from the same tiny scale at the
        // same pose and parent, giving a swap in place.
        go.transform.DOScale(new Vector3(0.01f, 0.01f, 0.01f), 1f);
        yield return new WaitForSeconds(1);
        _goTransform.SetActive(true);
        _goTransform.transform.position = go.transform.position;
        _goTransform.transform.rotation = go.transform.rotation;
        _goTransform.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
        // worldPositionStays is true, so the position and rotation set above are kept after
        // reparenting.
        _goTransform.transform.SetParent(go.transform.parent, true);
        _goTransform.transform.DOScale(new Vector3(1, 1, 1), 1f);
        yield return new WaitForSeconds(1);
        // The enemy object is destroyed here, which is why Outro skips its animator when a
        // transformation took place.
        Destroy(go);
        yield return new WaitForSeconds(2);
    }

    /// <summary>
    /// Déclanche l'animation de défaite
    /// </summary>
    private IEnumerator Defeat(){

        SoundManager.PlayConnection("CoeurNutriland_v3", false, 0);


        yield return new WaitForSeconds(2);
        SoundManager.PlaySFX(SoundManager.Load("AFB219"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
        _defeatWindow.SetActive(true);
        DefeatWindowUI dui = _defeatWindow.GetComponent<DefeatWindowUI>();
        dui.Init();
    }

    /// <summary>
    /// Appellée lorsque la fenêtre de défaite est validée
    /// </summary>
    public void OnValidDefeat()
    {
        StartCoroutine(Outro());
    }



/*************************************************************************
 *                    FONCTIONS UTILES POUR LES CARTES                   *
 *************************************************************************/

    /// <summary>
    /// Prépare les cartes au début pour choisir le deck
    /// </summary>
    private void PrepareCards(){
		PreparePlayerCards();
        PrepareEnemyCards();

    }

    /// <summary>
    /// Adds one card object per entry of the current deck. Each starts flipped, non-interactive and
    /// reporting to this manager.
    /// </summary>
    private void PreparePlayerCards()
    {

        //On instancie chaque carte dans le deck du joueur
        foreach (CardDatas card in player.CurrentDeck)
        {
            GameObject go = Singleton<DatasManager>.Instance.GetCardGameObject(card);
            go.transform.SetParent(_deckSlot.transform, false);
            go.SetActive(true);
            // Moving to last place and then one step back puts each new card just before the
            // slot's final child, which therefore stays last.
            go.transform.SetAsLastSibling();
            go.transform.SetSiblingIndex(go.transform.GetSiblingIndex() - 1);
            go.GetComponent<CardCtrl>().Flip(true);
            go.GetComponent<CardCtrl>().messageReceiver = gameObject;
            go.GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
            go.GetComponent<CanvasGroup>().alpha = 1;
            go.SendMessage("GlobalInteraction", false);
        }

    }

    /// <summary>
    /// Prépare les cartes d'ennemi
    /// </summary>
    private void PrepareEnemyCards()
    {
        int revealed = 0;

        List<int> indexes = new List<int>();

        int sum = enemy.datas.poidsContextes.Sum();

        while (indexes.Count < 4)
        {
            int index = 0;
            do
            {
                // val lies in 0..sum-1. The chosen index is the first whose running total exceeds
                // val. Example: weights {3,1,2}, sum 6, val 3 gives running totals 3 and then 4,
                // so index 1 is chosen.
                int val = UnityEngine.Random.Range(0, sum);
                int curSum = 0;
                index = 0;
                for (; index < enemy.datas.poidsContextes.Count; index++)
                {
                    curSum += enemy.datas.poidsContextes[index];
                    if (curSum > val)
                    {
                        break;
                    }
                }
            } while (indexes.Contains(index));
            indexes.Add(index);
        }

        int i = 0;
        foreach (int index in indexes)
        {
            GameObject go = Singleton<DatasManager>.Instance.GetCardGameObject(enemy.datas.contextes[index]);
            // Cards are placed in draw order into morning, noon, afternoon and evening.
            go.transform.SetParent(_enemySlots[i++].transform, false);
            go.SetActive(true);
            // Only the first furtivite.maximum cards get a chance to be flipped, each with
            // probability probabilite. The remaining cards are never flipped here.
            if (revealed < enemy.datas.furtivite.maximum) {
                if (Random.Range(0f,1f) < enemy.datas.furtivite.probabilite) {
                    go.GetComponent<CardCtrl>().Flip(true);
                }
                revealed++;
            }
            go.GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
            go.GetComponent<CardCtrl>().messageReceiver = gameObject;
            go.GetComponent<CanvasGroup>().alpha = 1;
            go.SendMessage("GlobalInteraction", false);
        }
    }

/*************************************************************************
 *          Gestion des fenêtres en mode combat  & affichage IG / info    *
 *************************************************************************/
    /// <summary>
    /// Appellée lors que l'on clique sur une carte pour agrandir dans une fenêtre
    /// </summary>
    public void OnCardClicked(GameObject card)
    {
        // Only non-flipped cards open the enlarged view. Interaction stays locked until
        // OnEndCardClicked.
        if (!card.GetComponent<CardCtrl>().isFlip())
        {
            EnableInteraction(false);
            _cardShowerWindow.SetActive(true);
            CardShowerUI csui = _cardShowerWindow.GetComponent<CardShowerUI>();
            csui.card = card;
            csui.messageReceiver = gameObject;
            csui.Init();
        }
    }
    /// <summary>
    /// Appel lors un message vient de la card Shower de mettre fin à son état
    /// </summary>
    public void OnEndCardClicked(){
        EnableInteraction(true);
    }

    /// <summary>
    /// Update les cartes par rapport leur parent pour savoir comment intéragir
    /// </summary>
    private void UpdateCardInteraction()
    {
        GameObject[] cards = GameObject.FindGameObjectsWithTag("Card");

        foreach (GameObject card in cards)
        {
            // Every Card-tagged object must have a parent with CardSlotType. Slot types not listed
            // here leave the card's state unchanged.
            switch (card.transform.parent.GetComponent<CardSlotType>().slotType)
            {
                case CardSlotType.SlotTypes.Context:
                    card.GetComponent<CardCtrl>().Interactable(true);
                    break;
                case CardSlotType.SlotTypes.Deck:
                    card.GetComponent<CardCtrl>().Interactable(false);
                    break;
                case CardSlotType.SlotTypes.Discard:
                    card.GetComponent<CardCtrl>().Interactable(false);
                    break;
                case CardSlotType.SlotTypes.PlayerHand:
                    card.GetComponent<CardCtrl>().Interactable(true);
                    break;
                case CardSlotType.SlotTypes.inAir:
                    card.GetComponent<CardCtrl>().Interactable(false );
                    break;

            }
        }


    }

    /// <summary>
    /// Affiche les d'information en attirant le regard sur un élément,
    /// si une fonction est déjà en cours on l'arrete
    /// </summary>
    /// <param name="text"></param>
    /// <param name="go"></param>
    private void ShowInfo(string text, GameObject go)
    {
        // Only one info message runs at a time. A new message cancels the previous one.
        if(_infoCoroutine != null)
        {
            StopCoroutine(_infoCoroutine);
        }
        _infoCoroutine = StartCoroutine(ShowInfoCoroutine(text, go));
    }
    /// <summary>
    /// Affiche une information en attirant le regard sur un élément
    /// </summary>
    /// <param name="go">Element cible</param>
    /// <param name="text">Texte de l'information</param>
    private IEnumerator ShowInfoCoroutine(string text, GameObject go)
    {
        ShowInfo(true);
        infos.GetComponentInChildren<Text>().text = text;
        // The info panel is always centered on screen, whatever element is highlighted.
        infos.transform.position = new Vector3((Screen.width / 2), (Screen.height / 2));
        // Adds a ShakePosition component to the target to draw attention to it.
        go.AddComponent<ShakePosition>();
        yield return new WaitForSeconds(1);
        ShowInfo(false);
    }
    /// <summary>
    /// Permet d'afficher les information de "drop/dragg" etc...
    /// </summary>
    /// <param name="show"><b>True</b>affiché,<b>False</b>caché</param>
    public void ShowInfo(bool show)
    {
        if (show)
        {
            infos.SetActive(true);
            infos.GetComponent<CanvasGroup>().DOFadeExtended(1, 1);
        }
        else
        {
            infos.GetComponent<CanvasGroup>().DOFadeExtended(0, 0);
            infos.SetActive(false);
        }
    }

/*************************************************************************
 *                Gestion des evenements a travers le jeux...            *
 *************************************************************************/
    /// <summary>
    /// Loop receiving events
    /// </summary>
    /// <param name="evt">Evenement</param>
    /// <param name="sender">Emetteur</param>
    public void GameEventReceived(GameEvent evt, object sender)
    {
        //On annule si l'event est un drag d'une carte
        if (evt.eventName == "BeginDragCard")
        {
            // Starting a drag hides any info message currently shown.
            if (_infoCoroutine != null)
            {
                StopCoroutine(_infoCoroutine);
                ShowInfo(false);
            }
        }
        else if (evt.eventName == "AddNutrimentFinished")
        {
            // The sender must be an AddNutriment. Its value is credited to its meter when its
            // animation finishes.
            AddNutriment nut = (AddNutriment)sender;
            _nutrimeters[nut.id] += nut.value;
        }
    }
/*************************************************************************
 *       Gestion des retours d'informations des cartes joueur           *
 *      & gestion des animation suivant le retour des cartes            *
 *************************************************************************/
    /// <summary>
    /// Permet de creer un feedback sur le plateau après avoir poser une carte
    /// </summary>
    /// <param name="position">Position convertie en viewport</param>
    public void FeedBackCardPlayed(Vector2 position)
    {
        _goExplosion = Instantiate(Resources.Load("Prefabs/Fight/Explosion")) as GameObject;
        _goExplosion.transform.SetParent(GameObject.Find("Landscape/Characters/ExplosionPoint").transform, false);
    }
    /// <summary>
    /// Anime le nutriment lors de l'ajout
    /// </summary>
    /// <param name="position">Position du deplacement</param>
    /// <param name="value">Valeur du chargement</param>
    /// <param name="nutriment">Ref au nutriment a loader</param>
    public void FeedBackAddNutriment(Vector2 position, int nutriment, float value)
    {
        // Only positive amounts spawn an animation, so zero or negative amounts never reach the
        // meters through this path.
        if(value > 0)
        {
            // The nutrient index selects the matching child of the Nutrimeters panel, so children
            // must be ordered like the meter indexes.
            Transform transform = GameObject.Find("FightUI/Nutrimeters").transform.GetChild(nutriment);

            GameObject go = Instantiate(Resources.Load("Prefabs/Fight/AddNutriment")) as GameObject;
            go.transform.SetParent(fightCanvas.transform.Find("FightUI/Windows"), false);
            AddNutriment nutriGo = go.GetComponent<AddNutriment>();
            nutriGo.value = value;
            nutriGo.id = nutriment;
            nutriGo.color = CardDatas.GroupToColor(nutriment);
            nutriGo.positionStart = position;
            nutriGo.positionEnd = transform.position;
        }
    }
    /// <summary>
    /// Anime la vision lorsou'une carte a été poser mais est une "faux coup"
    /// </summary>
    /// <param name="position">Position du coup</param>
    public void FeedbackCantBePlayed(Vector2 position)
    {
        SoundManager.PlaySFX(SoundManager.Load("CancelMistakeDangerSound18 - Stereo"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
        // Highlights the current round's context slot, the card the drop was refused against.
        ShowInfo(DialogueManager.GetLocalizedText("FIGHT_ALERT_CANTDROP"), _enemySlots[(int)_curRound]);
    }
    /// <summary>
    /// Anime le point d'action de l'utilisateur
    /// </summary>
    /// <param name="position">Position du coup</param>
    public void FeedbackNotEnoughtAP(Vector2 position)
    {
        SoundManager.PlaySFX(SoundManager.Load("CancelMistakeDangerSound18 - Stereo"), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
        ShowInfo(DialogueManager.GetLocalizedText("FIGHT_ALERT_NOPA"), fightCanvas.transform.Find("FightUI/PlayerCards/Deck/Counter").gameObject);
    }
    /// <summary>
    /// Anime le point d'action de l'utilisateur
    /// </summary>
    /// <param name="position">Position du coup</param>
    public void FeedbackActionPointConsumed(Vector2 position)
    {
        // Int Range(1,16) picks one of drop_the_card_1..15.
        SoundManager.PlaySFX(SoundManager.Load("drop_the_card_" + URandom.Range(1, 16)), false, 0, float.MaxValue, float.MaxValue,
                                default(Vector3), null, SoundDuckingSetting.DoNotDuck, 0, 1);
        GameObject ap = fightCanvas.transform.Find("FightUI/PlayerCards/Deck/Counter/Text").gameObject;
        ap.AddComponent<ShakePosition>();
    }
}
