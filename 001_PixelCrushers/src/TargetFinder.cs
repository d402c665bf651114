/*
 * Handles click-to-move input for a character. While the left button is held over no UI element
 * and the character can move, a ray from the main camera picks a point. Ground hits send the
 * character to that point. Clickable hits send it to a stop point in front of the target, turned
 * toward it, and spawn a move effect below. A destination indicator marks the target, follows the
 * nav agent's destination on other frames, and is hidden whenever the static moveFinishedEvent is
 * raised.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TargetFinder : MonoBehaviour
{
    public LayerMask mask;

    private CharacterManager _characterManager;

    public GameObject _destinationIndicator;
    public float distFromClickableWhenStop = 1f;

	// Use this for initialization
	void Start () 
    {
        _characterManager = GetComponent<CharacterManager>();
        CharacterManager.moveFinishedEvent += DestroyDestinationIndicator;
	}

    private bool IsPointerOverUIObject() 
    {
        // Raycasts against all UI raycasters at the mouse position; any hit at all counts as being
        // over UI.
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }
    
    private bool IsLeftClickedOrTouched()
    {
        // GetMouseButton is true on every frame the button is held, so dragging keeps retargeting.
        if(Input.GetMouseButton(0) && !IsPointerOverUIObject())
        {
            return true;
        }

        return false;
    }

	// Update is called once per frame
	void Update () 
    {
        // If the player click somewhere and is allowed to move anywhere then it goes
        if(_characterManager.CanMove() && IsLeftClickedOrTouched()) 
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // Only layers in mask are hit, up to 1000 units away.
            if(Physics.Raycast(ray, out hit, 1000f, mask)) 
            {
                if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Ground") || hit.collider.gameObject.layer == LayerMask.NameToLayer("Clickable"))
                {
                    if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Ground"))
                    {
                        _destinationIndicator.transform.position = hit.point;
                        // The indicator is shown only when MoveTo accepts the move.
                        if(_characterManager.MoveTo(_destinationIndicator.transform))
                        {
                            _destinationIndicator.SetActive(true);
                        }
                    }
                    else
                    {
                        GameObject target = hit.collider.gameObject;

                        float distFromClickable = distFromClickableWhenStop;
                        if(target.GetComponent<DistFromClickable>() != null)
                        {
                            distFromClickable = target.GetComponent<DistFromClickable>().distance;
                        }

                        // Stop point is the target position plus its forward times the distance; a
                        // distance of 2 puts it 2 units in front, and DistFromClickable overrides
                        // the default of 1.
                        _destinationIndicator.transform.position = target.transform.position + target.transform.forward * distFromClickable;

                        if(_characterManager.MoveToAndRotate(_destinationIndicator.transform, target.transform))
                        {
                            _destinationIndicator.SetActive(true);
                        }

                        // Show Move To fx
                        RaycastHit fxHit = new RaycastHit();
                        // Casts straight down from the stop point to place the effect just above
                        // the ground; with no ground below, no effect is shown.
                        if(Physics.Raycast(new Ray(_destinationIndicator.transform.position, -Vector3.up), out fxHit))
                            Object.Instantiate(Resources.Load("Prefabs/Engine/MoveToFx"), fxHit.point + Vector3.up * 0.1f, Quaternion.identity);
                    }
                }
                // Any mask hit returns here, even one on a layer other than the two above, so the
                // resync below is skipped that frame.
                return;
            }
        }

        // On other frames the indicator follows the NavMeshAgent destination, which requires an
        // agent on this GameObject.
        _destinationIndicator.transform.position = GetComponent<UnityEngine.AI.NavMeshAgent>().destination;
	}

    /// <summary>
    /// The indicator is deactivated rather than destroyed, so the next click can reuse it.
    /// </summary>
    public void DestroyDestinationIndicator(object o)
    {
        if(_destinationIndicator != null)
        {
            _destinationIndicator.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // Unsubscribing from the static event stops it from calling into this destroyed component.
        CharacterManager.moveFinishedEvent -= DestroyDestinationIndicator;
    }
}
