/*
 * Writes the player's card count, card limit, nutrixperience and strength into optional text
 * fields and a slider; each field is skipped when unassigned, so a screen can show any subset.
 */
using UnityEngine;
using UnityEngine.UI;


public class IntroDataFiller : MonoBehaviour
{
   
    public Text     _nbCardOwnedByPlayer;
    public Text     _nbCardMax;
    public Text     _playerNutrixperience;
    public Text     _playerStrength;
    public Slider   _nbCardSlider;

    /// <summary>
    /// Update content of cards's nb and slider and stats
    /// </summary>
    /// <param name="nbCard"></param>
    /// <param name="nbCardMax"></param>
    public void FillPlayerInfo(int nbCard, int nbCardMax, int nutrixperience, int strength)
    {
        if(_nbCardOwnedByPlayer != null)
        {
            _nbCardOwnedByPlayer.text = nbCard.ToString();
        }

        if (_nbCardMax != null)
        {
            // For a limit of 30 this shows "/30", meant to sit after the owned count.
            _nbCardMax.text = "/" + nbCardMax;
        }
        
        if(_playerNutrixperience != null)
        {
            _playerNutrixperience.text = nutrixperience.ToString();
        }

        if (_playerStrength != null)
        {
            _playerStrength.text = strength.ToString();
        }
        

        if (_nbCardSlider != null)
        {
            // The slider spans 0 to the limit, so 12 of 30 cards fills it to 40%.
            _nbCardSlider.maxValue = nbCardMax;
            _nbCardSlider.minValue = 0;
            _nbCardSlider.value = nbCard;
        }
    }
}
