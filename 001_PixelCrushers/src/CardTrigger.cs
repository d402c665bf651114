/*
 * Places a collectible card in a level, unlocks it for the player on contact, and saves both
 * runtime-spawned triggers and each trigger's taken state as Dialogue System Lua variables keyed
 * by the level name. Triggers made through the static Instantiate are tracked in
 * dynamicCardTriggerList with the prefab path, object name and card id needed to rebuild them.
 * RecordPersistentData writes the list count and one entry per index. ApplyPersistentData reads
 * those entries back, respawns each trigger at the origin, then sends OnApplyPersistentData so the
 * new object restores its own position, rotation and taken flag from keys built from the level
 * name and its object name.
 */
using UnityEngine;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;

[RequireComponent(typeof(Collider))]
public class CardTrigger : MonoBehaviour {
    /// <summary>
    /// Describes one trigger spawned at runtime. Instantiate loads prefabPath from Resources and
    /// renames the copy to instanceName, which matters because the per-object save keys are built
    /// from that name.
    /// </summary>
    public class DynamicInstanceInfos
    {
        public string prefabPath;
        public string instanceName;

        public virtual GameObject Instantiate(Vector3 position, Quaternion rotation)
        {
            GameObject instance = Object.Instantiate(Resources.Load(prefabPath, typeof(GameObject)) as GameObject, position, rotation);
            instance.name = instanceName;
            return instance;
        }

        /// <summary>
        /// Each key joins the prefix, the index, the level name and a suffix, so index 2 in a level
        /// named Forest writes DynamicTriggerCard2ForestII_prefabPath. OnApplyPersistentData must
        /// be given the same index to read it back.
        /// </summary>
        public virtual void OnRecordPersistentData(int i)
        {
            DialogueLua.SetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_prefabPath", prefabPath);
            DialogueLua.SetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_instanceName", instanceName);
        }

        public virtual void OnApplyPersistentData( int i )
        {
            prefabPath = DialogueLua.GetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_prefabPath").AsString;
            instanceName = DialogueLua.GetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_instanceName").AsString;
        }
    }

    /// <summary>
    /// Adds the card id. It is resolved through DatasManager after the base spawn and assigned to
    /// the new object's CardTrigger before that object's Start runs, so Start can build the card
    /// view; the prefab must carry a CardTrigger.
    /// </summary>
    public class CardTriggerInstanceInfos : DynamicInstanceInfos
    {
        public string card;

        public override GameObject Instantiate(Vector3 position, Quaternion rotation) 
        {
            GameObject instance = base.Instantiate(position, rotation);
            CardDatas deserializedCard = Singleton<DatasManager>.Instance.GetCardDatas(card);
            CardTrigger trigger = instance.GetComponent<CardTrigger>();
            trigger.card = deserializedCard;
            return instance;
        }

        public override void OnRecordPersistentData(int i)
        {
            base.OnRecordPersistentData(i);
            DialogueLua.SetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_card", card);
        }

        public override void OnApplyPersistentData(int i)
        {
            base.OnApplyPersistentData( i );
            card = DialogueLua.GetVariable("DynamicTriggerCard" + i + Singleton<GameManager>.Instance.LevelManager.LevelName + "II_card").AsString;
        }
    }

    public CardDatas card;

    /// <summary>
    /// Static, so it spans every CardTrigger and outlives scene loads. It is keyed by the spawned
    /// object, filled by the static Instantiate, trimmed when a pickup unlocks a card, and emptied
    /// by ApplyPersistentData.
    /// </summary>
    public static Dictionary<GameObject, CardTriggerInstanceInfos> dynamicCardTriggerList = new Dictionary<GameObject, CardTriggerInstanceInfos>();

    private GameObject _cardGO;
    private bool _taken = false;
    public GameObject getFX;

    /// <summary>
    /// Spawns through the info object and registers the result, replacing any earlier entry for the
    /// same object.
    /// </summary>
    public static GameObject Instantiate( CardTriggerInstanceInfos cii, Vector3 position, Quaternion rotation ) {
        GameObject instance = cii.Instantiate(position, rotation);
        dynamicCardTriggerList[instance] = cii;
        return instance;
    }

    /// <summary>
    /// Indexes follow dictionary enumeration order, so three entries store a count of 3 and indexes
    /// 0, 1 and 2, which ApplyPersistentData walks in turn.
    /// </summary>
    public static void RecordPersistentData() {
        DialogueLua.SetVariable("DynamicTriggerCardNumber" + Singleton<GameManager>.Instance.LevelManager.LevelName, dynamicCardTriggerList.Count);
        int n = 0;
        foreach( KeyValuePair<GameObject, CardTriggerInstanceInfos> kv in dynamicCardTriggerList)
        {
            kv.Value.OnRecordPersistentData( n++ );   
        }
    }

    public static void ApplyPersistentData() {
        // Cleared first so only the respawned triggers end up tracked.
        dynamicCardTriggerList.Clear();
        int n = DialogueLua.GetVariable("DynamicTriggerCardNumber" + Singleton<GameManager>.Instance.LevelManager.LevelName).AsInt;
        for (int i = 0; i < n; ++i)
        {
            CardTriggerInstanceInfos cii = new CardTriggerInstanceInfos();
            cii.OnApplyPersistentData( i );
            GameObject instance = Instantiate( cii, Vector3.zero, Quaternion.identity );
            // SendMessage runs synchronously, so position, rotation and the taken flag are
            // restored right after the spawn at the origin and before the object's Start.
            instance.SendMessage("OnApplyPersistentData");
        }
    }

    // Use this for initialization
    void Start () {
        // Unity skips Start while this component is disabled, so a trigger already marked taken by
        // OnApplyPersistentData never builds its card view. Otherwise UpdateStatus at the end
        // applies any taken state.
        if (card != null)
        {
            _cardGO = GameObject.Instantiate(Singleton<DatasManager>.Instance.GetCardGameObject(card));
            if (_cardGO != null)
            {
                _cardGO.SetActive(true);
                // With worldPositionStays false, the card keeps its local layout under the
                // Canvas/cardHolder child and is then scaled to fit it.
                _cardGO.transform.SetParent(transform.Find("Canvas/cardHolder"), false);
                _cardGO.GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
                UpdateStatus();
            }
        }
    }

    private void OnDestroy()
    {
        if (_cardGO != null) Destroy(_cardGO);
    }

    public void OnRecordPersistentData()
    {
        // Keys are level name plus object name plus suffix, so two objects sharing a name in one
        // level share save slots. Position and the four quaternion components are stored as
        // strings.
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "Saved", _taken);
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosX", transform.position.x.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosY", transform.position.y.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosZ", transform.position.z.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotX", transform.rotation.x.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotY", transform.rotation.y.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotZ", transform.rotation.z.ToString());
        DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotW", transform.rotation.w.ToString());
    }

    public void OnApplyPersistentData()
    {
        // Reads the keys OnRecordPersistentData wrote for this object name, parses the floats back
        // and rebuilds the quaternion from its raw components.
        _taken = DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "Saved").AsBool;
        Vector3 newPos = new Vector3();
        newPos.x = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosX").AsString);
        newPos.y = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosY").AsString);
        newPos.z = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosZ").AsString);
        Quaternion newRot = new Quaternion();
        newRot.x = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotX").AsString);
        newRot.y = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotY").AsString);
        newRot.z = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotZ").AsString);
        newRot.w = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotW").AsString);
        transform.position = newPos;
        transform.rotation = newRot;
        UpdateStatus();
    }

    /// <summary>
    /// Acts only when taken, and then requires a BoxCollider, a SphereCollider and a Rigidbody on
    /// this object. Deactivating every child also hides the card view held under the Canvas.
    /// </summary>
    private void UpdateStatus()
    {
        if (_taken)
        {
            gameObject.GetComponent<BoxCollider>().enabled = false;
            gameObject.GetComponent<SphereCollider>().enabled = false;
            gameObject.GetComponent<CardTrigger>().enabled = false;
            Destroy(gameObject.GetComponent<Rigidbody>());
            for (int i = 0; i < transform.childCount; ++i)
            {
                transform.GetChild(i).gameObject.SetActive(false);
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Player" && !_taken)
        {
            // Set first, so later contacts are ignored.
            _taken = true;
            // Si la carte était déjà possédée, ne rien donner
            if (card != null && !Singleton<DatasManager>.Instance.isCardOwnedByPlayer(card))
            {
                // Only an unowned card is unlocked and removed from the respawn list; an owned
                // card's trigger is still marked taken and plays the effect.
                Singleton<DatasManager>.Instance.UnlockCard(card);
                Destroy(_cardGO);
                dynamicCardTriggerList.Remove(gameObject);
            }
            // The pickup effect spawns one unit above the trigger with its rotation.
            Instantiate(getFX, transform.position + new Vector3(0f, 1f, 0f), transform.rotation);
            UpdateStatus();
        }
    }
}
