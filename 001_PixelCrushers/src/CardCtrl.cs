/*
 * Controls one card view: Awake caches the rig and its Front and Back children and starts face up,
 * then Update watches the orientation each frame and activates the matching face so tweened
 * rotations show the right side. Flip forces a side, MoveFrom tweens the card to a destination
 * with sound, optional rotation and scaling, and clicks go to messageReceiver by SendMessage.
 * Interactable sets raycast blocking, while GlobalInteraction separately gates click forwarding.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

public class CardCtrl : MonoBehaviour, IPointerClickHandler
{
    bool _flipped = false;
    Transform _rig;
    GameObject _front;
    GameObject _back;
    CanvasGroup _canvasGroup;
    /// <summary>
    /// Public, so writing it directly skips the CanvasGroup update that Interactable performs.
    /// </summary>
    [HideInInspector] public bool _interactable = true;
    bool _globalInteraction = true;

    // Rotation spécifie here _____________
    public enum Rotation
    {
        noChange,
        forceFront,
        forceBack
    }

    [HideInInspector] public GameObject messageReceiver;

    void Awake()
    {
        _rig = transform.Find("rig");
        _front = transform.Find("rig/Front").gameObject;
        _back = transform.Find("rig/Back").gameObject;
        _canvasGroup = GetComponent<CanvasGroup>();

        Flip(false);
    }

    // Update is called once per frame
    void Update()
    {
        //Il y avait un problème avec les cartes qui partaient de l'autre côté en cas d'espace écran différent de prévu

        if (_front.GetComponent<Image>().canvas.renderMode == RenderMode.WorldSpace)
        {
            // World-space canvases decide the side by the sign of the dot product between the
            // camera-to-card direction and the card's forward: positive shows the back, negative
            // the front, exactly zero changes nothing.
            float angle = Vector3.Dot((transform.position - Camera.main.transform.position).normalized, transform.forward.normalized);

            if (angle > 0 && !_flipped)
            {
                _flipped = true;
                AdaptHierarchy();
            }
            else if (angle < 0 && _flipped)
            {
                _flipped = false;
                AdaptHierarchy();
            }
        }
        else
        {
            Vector3 _rot = _rig.localRotation.eulerAngles;

            // Screen-space uses the rig's local Y euler angle: 120 lies inside (90, 270) and shows
            // the back, 30 or 300 show the front, and exactly 90 or 270 change nothing.
            if (_rot.y > 90 && _rot.y < 270 && !_flipped)
            {
                _flipped = true;
                AdaptHierarchy();
            }
            else if (_rot.y < 90 || _rot.y > 270)
            {
                if (_flipped)
                {
                    _flipped = false;
                    AdaptHierarchy();
                }
            }
        }

    }

    void AdaptHierarchy()
    {
        if (_flipped)
        {
            _back.SetActive(true);
            _front.SetActive(false);
        }
        else
        {
            _back.SetActive(false);
            _front.SetActive(true);
        }
    }

    // flip the card manually
    public void Flip(bool flip)
    {
        _flipped = flip;

        // Keeps the rig's X and Z angles and snaps only Y to 0 or 180, then switches the face at
        // once instead of waiting for Update.
        if (!_flipped)
        {
            Vector3 _rot = _rig.localRotation.eulerAngles;
            _rot.y = 0;
            _rig.localRotation = Quaternion.Euler(_rot);
            AdaptHierarchy();
        }
        else
        {
            Vector3 _rot = _rig.localRotation.eulerAngles;
            _rot.y = 180;
            _rig.localRotation = Quaternion.Euler(_rot);
            AdaptHierarchy();
        }
    }

    public bool isFlip()
    {
        return _flipped;
    }

    public bool isInteractable()
    {
        return _interactable;
    }

    public void Interactable(bool interactable)
    {
        _interactable = interactable;

        // Only raycast blocking changes; with false the card stops receiving pointer clicks.
        _canvasGroup.blocksRaycasts = _interactable;
    }
    
    public void GlobalInteraction(bool enabled)
    {
        _globalInteraction = enabled;
    }

    public void Rotate(Vector3 eulers)
    {
        _rig.Rotate(eulers, Space.Self);
    }

    public IEnumerator MoveFrom(GameObject destination, Rotation destinationRotation, bool scaleDest, GameObject fromParent, Vector3 fromPosition)
    {
        bool saveState = false;

        // The DragHandler's previous enabled state is saved and restored after the move so
        // dragging stays off during the tween.
        if (this.GetComponent<DragHandler>() != null)
        {
            saveState = GetComponent<DragHandler>().enabled;
            GetComponent<DragHandler>().enabled = false;
        }

        float _duration = 0.1f;
        transform.SetParent(fromParent.transform, true);

        // Vector3.zero means keep the current position, so a move cannot start from the world
        // origin.
        if (fromPosition != Vector3.zero)
        {
            transform.position = fromPosition;
        }

        // Integer Random.Range excludes the upper bound, so one of clips 1 to 14 plays.
        SoundManager.PlaySFX(SoundManager.Load("deal_cards_" + Random.Range(1, 15).ToString()));
        Tween _t = transform.DOMove(destination.transform.position, _duration).OnComplete(() =>
        {
            transform.SetParent(destination.transform, true);
            transform.GetComponent<SimpleScaleToFit>().CalculateAndApplyScaling();
        });

        // Each started tween replaces _t, so the wait below follows only the last: scale if
        // scaleDest, else the forced rotation, else the move; all share 0.1 s.
        if (destinationRotation == Rotation.forceFront)
        {
            _t = transform.Find("rig").DOLocalRotate(new Vector3(0, 0, 0), _duration);
        }
        else if (destinationRotation == Rotation.forceBack)
        {
            _t = transform.Find("rig").DOLocalRotate(new Vector3(0, 180, 0), _duration);
        }

        if (scaleDest)
        {
            _t = transform.DOScale(transform.GetComponent<SimpleScaleToFit>().CalculateScaling(destination), _duration);
        }

        yield return _t.WaitForCompletion();

        transform.position = destination.transform.position;


        if (this.GetComponent<DragHandler>() != null)
        {
            this.GetComponent<DragHandler>().enabled = saveState;
        }
    }

    public IEnumerator Move(GameObject destination, Rotation destinationRotation, bool scale, GameObject fromParent)
    {
        yield return StartCoroutine(MoveFrom(destination, destinationRotation, scale, fromParent, Vector3.zero));
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_globalInteraction == true)
        {
            // messageReceiver must be assigned before clicks arrive while global interaction is
            // on.
            messageReceiver.SendMessage("OnCardClicked", gameObject);
            
        }

     }
}
