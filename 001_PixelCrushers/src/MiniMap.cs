/*
 * Runs the HUD mini map. At start it gives the small and fullscreen maps the current level's full
 * name and a sprite chosen by level, then fades the mini map in. OpenMap and CloseMap show and
 * hide the fullscreen map container with short fades and keep fullscreenMapIsOpen in step with it.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class MiniMap : MonoBehaviour
{
    private CanvasGroup miniMapCanvasGroup;

    public CanvasGroup mapContainer;
    public Image map;
    public Text mapName;
    public Image bigMap;
    public Text bigMapName;

    [HideInInspector]
    public bool fullscreenMapIsOpen = false;

    public Sprite coeur;
    public Sprite grotte;
    public Sprite forest;
    public Sprite montagne;
    public Sprite archipel;

    void Start()
    {
        miniMapCanvasGroup = GetComponent<CanvasGroup>();

        mapName.text = GameManager.Instance.LevelManager.FullLevelName;
        bigMapName.text = GameManager.Instance.LevelManager.FullLevelName;

        // Level names are matched exactly against five cases; any other level keeps whatever
        // sprites the two Image components already had.
        switch (GameManager.Instance.LevelManager.LevelName)
        {
            case "CoeurNutriland_v3":
                map.sprite = coeur;
                bigMap.sprite = coeur;
                break;
            case "ForetCouleurs_v1":
                map.sprite = forest;
                bigMap.sprite = forest;
                break;
            case "GrotteChasseur_v1":
                map.sprite = grotte;
                bigMap.sprite = grotte;
                break;
            case "MontagneBlanche_v1":
                map.sprite = montagne;
                bigMap.sprite = montagne;
                break;
            case "ArchipelAbondant_v1":
                map.sprite = archipel;
                bigMap.sprite = archipel;
                break;
        }

        miniMapCanvasGroup.DOFadeExtended(1, 0.5f);

        // Fondu d'ouverture de la minimap
        miniMapCanvasGroup.DOFadeExtended(1, 0.5f);
    }

    public void OpenMap()
    {
        GameManager.BroadcastGameEvent(new GameEvent("CancelMoveEvent"), this);
        // The flag is set before the fade starts, while CloseMap clears it only when its fade
        // completes, so the map counts as open during both transitions.
        fullscreenMapIsOpen = true;
        mapContainer.gameObject.SetActive(true);
        mapContainer.DOFadeExtended(1, 0.2f);
        // Movement is cancelled first; then the opening is announced with this GameObject as
        // sender.
        GameManager.BroadcastGameEvent(new GameEvent("OpenMap"), gameObject);
    }

    public void CloseMap()
    {
        mapContainer.DOFadeExtended(0, 0.2f).OnComplete(() =>
        {
            fullscreenMapIsOpen = false;
            mapContainer.gameObject.SetActive(false);
        });
    }
}
