/*
 * Each frame, mirrors the fight's nutrimeter values into per-child labels, computes each
 * nutrimeter's recommended range scaled by the enemy's agilite, and tints the value image green or
 * red by whether the value falls inside. Child i of this transform must hold nutrimeter i, with
 * Image/Text and Background/Text labels. The count of in-range nutrimeters is rebuilt every Update
 * and read through numberInRange; ShowRangeColors(false) keeps counting but paints every image
 * white.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class NutrimetersUI : MonoBehaviour {

    public FightManager fightManager;

    /// <summary>
    /// The nutrimeters value GUI. Array is ordered as -> Croq'Protéines, Fibres-o-tec, Nutri-true, 
    /// Acidif'8, Ions-timbre, Aqua-hydrate, Mastico-mochi, Zingue-tops.
    /// </summary>
    private Text[] _nutrimetersUI;
    private Text[] _nutrimetersRangeUI;

	private bool _showRangeColors;

    /// <summary>
    /// Number of nutrimeters whose value is in the recommanded range of the enemy.
    /// </summary>
    private int _numberInRange;

    Color myRed = new Color32(246, 71, 68,255);
    Color myGreen = new Color32(119, 202, 96, 255);

	void Start () {
        
        // Label arrays are sized from the fight manager, so this transform needs at least that
        // many children.
        _nutrimetersRangeUI = new Text[fightManager._nutrimeters.Length];
        _nutrimetersUI = new Text[fightManager._nutrimeters.Length];

        for (int nutrimeter = 0; nutrimeter < fightManager._nutrimeters.Length; nutrimeter++)
        {
            

            _nutrimetersUI[nutrimeter] = transform.GetChild(nutrimeter).Find("Image/Text").GetComponent<Text>();
            _nutrimetersRangeUI[nutrimeter] = transform.GetChild(nutrimeter).Find("Background/Text").GetComponent<Text>();
        }
		_showRangeColors = true;

	}

	public void ShowRangeColors(bool show)
	{
		_showRangeColors = show;
	}

    public int numberInRange()
    {
        return _numberInRange;
    }

    /// <summary>
    /// Rounds up to the next half: 3.0 stays 3, 3.2 gives 3.5, 3.5 stays 3.5, 3.7 gives 4.
    /// </summary>
    float Plafond(float f)
    {
        float return_Value;
        float temp = Mathf.Floor(f);
        float decimals = f - temp;

        if (decimals < Mathf.Epsilon)
            decimals = 0;
        else if (decimals > 0.5f)
            decimals = 1;
        else
            decimals = 0.5f;

        return_Value = temp + decimals;

        return return_Value;
    }

    /// <summary>
    /// Rounds down to the previous half: 3.2 gives 3, while 3.5 and 3.7 both give 3.5.
    /// </summary>
    float Plancher(float f)
    {
        float return_Value;
        float temp = Mathf.Floor(f);
        float decimals = f - temp;

        if (decimals >= 0.5f)
            decimals = 0.5f;
        else
            decimals = 0;

        return_Value = temp + decimals;

        return return_Value;
    }

	void Update () {

        _numberInRange = 0;

        for (int i = 0; i < fightManager._nutrimeters.Length; i++)
        {
            _nutrimetersUI[i].text = fightManager._nutrimeters[i].ToString();

            // With recommanded 10, low_value and high_value 2 and agilite 1.3, the raw bounds 7.4
            // and 12.6 become 7.5 and 12.5, so this rounding only ever narrows the range inward.
            float low_recommanded = Plafond(CardDatas.RecommandedRanges[i].recommanded - (CardDatas.RecommandedRanges[i].low_value * fightManager.enemy.datas.agilite));
            float high_recommanded = Plancher(CardDatas.RecommandedRanges[i].recommanded + (CardDatas.RecommandedRanges[i].high_value * fightManager.enemy.datas.agilite));

            _nutrimetersRangeUI[i].text = low_recommanded.ToString() + "<size=8>\nà\n</size>" + high_recommanded.ToString(); 

            // Both bounds are inclusive.
            if (fightManager._nutrimeters[i] >= low_recommanded && fightManager._nutrimeters[i] <= high_recommanded)
            {
                _numberInRange++;
				if (_showRangeColors)
				{
					transform.GetChild(i).Find("Image").GetComponent<Image>().color = myGreen;
				}
				else
				{
					transform.GetChild(i).Find("Image").GetComponent<Image>().color = Color.white;
				}

				

			}
            else
            {
				if (_showRangeColors) {
					transform.GetChild(i).Find("Image").GetComponent<Image>().color = myRed;
				} else
				{
					transform.GetChild(i).Find("Image").GetComponent<Image>().color = Color.white;
				}
            }
            

        }

	}
    
}
