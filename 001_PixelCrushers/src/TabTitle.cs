/*
 * Tab header that switches its first child Image between the normal and active sprite and colour.
 * Clicking an inactive header asks its TabsController to switch to it, so the controller decides
 * when SetActive runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabTitle : MonoBehaviour 
{
    // Attributes
    public TabsController myController;
    public Sprite NormalBackground;
    public Sprite ActiveBackground;
    public Color NormalColor;
    public Color ActiveColor;
    public string TabName;

    private Image _background;
    private bool isActive = false;

    // Use this for initialization
    void Awake()
    {
        _background = GetComponentInChildren<Image>();
        _background.sprite = NormalBackground;
    }

    public void SetActive(bool active)
    {
        if(active)
        {
            if(ActiveBackground != null)
            {
                _background.sprite = ActiveBackground;
            }

            _background.color = ActiveColor;
        }
        else
        {
            // The null check on the active sprite also guards the reset, so with no active sprite
            // the normal sprite from Awake stays and only the colour changes.
            if(ActiveBackground != null)
            {
                _background.sprite = NormalBackground;
            }
            
            _background.color = NormalColor;
        }

        isActive = active;
    }

    public void Click()
    {
        if(!isActive)    
        {
            myController.TabClick(this);
        }
    }
}
