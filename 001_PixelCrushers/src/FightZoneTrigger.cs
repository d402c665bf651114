/*
 * While the player stays inside this zone, periodically rolls for a random encounter and sends the
 * player into an arena against a weighted pick from enemies. Entry arms a repeating CheckFight
 * with a cooldown, and exit cancels it. The HUDEnabled and HUDDisabled game events pause the
 * checks entirely.
 */
using UnityEngine;

public class FightZoneTrigger : MonoBehaviour {

    public float timeCheck;
    public float chanceEachCheck;

    public EnemyDatas[] enemies;
    public int[] weights;
    public bool authorizeZeroWeight;
    public float coolDown = 2;

    private float _waitTime;
    private int _weightSum;
    private bool _checkEnabled = true;

	// Use this for initialization
	void Start () {
        GameManager.gameEventHandler += new GameManager.GameEventHandler(GameEventReceived);

        if ( enemies.Length != weights.Length )
        {
            Debug.LogError("FightZoneTrigger Error("+gameObject.name+") : enemies and weights arrays should have the same size");
        }

        _weightSum = 0;

        // Zero weights become 1 unless authorizeZeroWeight is set, so {3,0,1} becomes {3,1,1} with
        // a sum of 5.
        for( int i = 0; i < weights.Length; ++ i )
        {
            if( weights[i] == 0 && !authorizeZeroWeight )
            {
                weights[i] = 1;
            }

            _weightSum += weights[i];
        }
    }

    public void OnTriggerEnter(Collider c)
    {
        if (c.gameObject.tag == "Player")
        {
            _waitTime = coolDown;
            // An entry without an exit replaces the repeating call, so CheckFight keeps its period.
            CancelInvoke("CheckFight");
            InvokeRepeating("CheckFight", timeCheck, timeCheck);
        }
    }

    public void OnTriggerExit(Collider c)
    {
        if (c.gameObject.tag == "Player")
        {
            CancelInvoke();
        }
    }

    private int ChooseEnemyToFight()
    {
        // Integer Random.Range excludes the max. With weights {3,1,1}, a choice of 0 to 2 picks
        // index 0, 3 picks 1, and 4 picks 2. The final return 0 covers a zero sum.
        int choice = Random.Range(0, _weightSum);
        int duke = 0;

        for(int i = 0; i < weights.Length; ++ i)
        {
            duke += weights[i];
            if( duke > choice )
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// With coolDown 2 and timeCheck 0.5, the calls at 0.5, 1.0, 1.5 and 2.0 seconds count the wait
    /// down to 0, and the first roll happens at 2.5. While the HUD is disabled, nothing counts
    /// down.
    /// </summary>
    private void CheckFight()
    {
        if( _checkEnabled )
        {
            if( _waitTime <= 0)
            {
                if( Random.Range( 0.0f, 1.0f ) < chanceEachCheck )
                {
                    // Checks stop before the arena is entered, so one roll starts at most one
                    // fight until the player enters again.
                    CancelInvoke();
                    int chosenEneny = ChooseEnemyToFight();

                    Singleton<GameManager>.Instance.LevelManager.EnterArena(enemies[chosenEneny].name);
                }
            }
            else
            {
                _waitTime -= timeCheck;
            }
        }
    }

    void OnDestroy()
    {
        // Removing a newly built delegate works because delegates compare equal by target and
        // method.
        GameManager.gameEventHandler -= new GameManager.GameEventHandler(GameEventReceived);
    }

    public void GameEventReceived(GameEvent evt, object sender)
    {
        if (evt.eventName == "HUDEnabled")
        {
            _checkEnabled = true;
        }
        else if (evt.eventName == "HUDDisabled")
        {
            _checkEnabled = false;
        }
    }
}
