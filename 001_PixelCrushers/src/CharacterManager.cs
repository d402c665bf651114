using UnityEngine;
using UnityEngine.AI;
using PixelCrushers.DialogueSystem;

/// <summary>
/// A generic character manager.
/// </summary>
[RequireComponent(typeof(Tooltip))]
public class CharacterManager : MonoBehaviour
{
    /// <summary>
    /// The conversation when clicked on.
    /// </summary>
    public string conversation;
    /// <summary>
    /// The foot dust particle system.
    /// </summary>
    public ParticleSystem footDust;           // An instance of the ParticleSystem prefab to be made at the point of the hit.
    public GameObject inHandObject;           // The grimoire object to use to match with the player hand.
    /// <summary>
    /// The rotation speed.
    /// </summary>
    public float rotationSpeed = 2.0f;

    private Transform _rotationTarget;         //  rotation target to reach.
    private bool _needToRotateAfterMove;

    private NavMeshAgent      _navMeshAgent;           // agent.
    private Animator          _animator;               // Animator component.
    private float             _turnAmount;              // Turning amount.
    private float             _forwardAmount;           // Forward amount.
    private bool              _movementAsked;               // Movement asked.
	private bool              _isPlayer;                   // To know if player or not...
    private Tooltip _tooltip;                   // The tooltip to display.
    private ParticleSystem _footdust;           // An instance of the ParticleSystem prefab to be made at the point of the hit.
    /// <summary>
    /// The moving turn speed.
    /// </summary>
    public float movingTurnSpeed = 360;
    /// <summary>
    /// The stationary turn speed.
    /// </summary>
    public float stationaryTurnSpeed = 180;
    public delegate void DestinationReachedEventHandler(object Sender);
    /// <summary>
    /// Occurs when destination reached event.
    /// </summary>
    public static event DestinationReachedEventHandler destinationReachedEvent;

    public delegate void MoveFinishedEventHandler(object Sender);
    /// <summary>
    /// Occurs when move finished event.
    /// </summary>
    public static event MoveFinishedEventHandler moveFinishedEvent;

    private AudioSource _soundRun;               // Running sound source.
    private AudioSource _soundWalk;               // Walking sound source.
  
    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // Caches the agent and animator once; Move and UpdateAnimator call them every frame
        // without a null check, so both components must be present.
        _navMeshAgent  = GetComponent<NavMeshAgent>();
        _animator      = GetComponent<Animator>();
		// The tag is read only once here, so retagging the object later does not change whether it
		// gets the cancel handler, the footstep sounds or the grimoire check.
		_isPlayer      = (gameObject.tag == "Player");

		// In case of player, add events.
		//
		if (_isPlayer == true)
		{
			// Only the player listens for cancel requests, and OnDestroy detaches the same handler
			// under the same flag, so a destroyed player is not left on the static event.
			GameManager.gameEventHandler += new GameManager.GameEventHandler(CancelMoveHandler);
		}
	}
	
	/// <summary>
    /// A cancel move handler.
    /// </summary>
    /// <param name="evt">Evt.</param>
    /// <param name="sender">Sender.</param>
    public void CancelMoveHandler(GameEvent evt, object sender)
    {
        if (evt.eventName == "CancelMoveEvent")
        {
            // Clearing the flag before resetting the path keeps Update from also raising
            // destinationReachedEvent for a cancelled move; listeners get only moveFinishedEvent.
            _movementAsked = false;
            _navMeshAgent.ResetPath();
            _needToRotateAfterMove = false;

            if (moveFinishedEvent != null) 
            { 
                moveFinishedEvent(gameObject);
            }
        }
    }
    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
		// Remove events.
		//
		if (_isPlayer == true)
		{
			GameManager.gameEventHandler -= new GameManager.GameEventHandler(CancelMoveHandler);
		}
	}
    /// <summary>
    /// Determines whether this instance can move.
    /// </summary>
    /// <returns><c>true</c> if this instance can move; otherwise, <c>false</c>.</returns>
    public bool CanMove()
	{
        if (_isPlayer == true)
        {
            // The player may move only when movement is enabled and no conversation is running;
            // other characters can always move.
            return (Singleton<GameManager>.Instance.movementEnabled && !Singleton<GameManager>.Instance.conversationRunning);
        }

        return true;
	}
	
	/// <summary>
    /// Moves to a given transform.
    /// </summary>
    /// <returns><c>true</c>, if to was moved, <c>false</c> otherwise.</returns>
    /// <param name="t">T.</param>
    public bool MoveTo(Transform t)
	{
		// SetDestination returning false leaves the previous move flags unchanged, so a rejected
		// target does not cancel a move already under way.
		if (_navMeshAgent.SetDestination(t.position) == true)
		{
			_movementAsked = true;
			// A plain move drops any pending end rotation; MoveToAndRotate sets it again only
			// after this returns true.
			_needToRotateAfterMove = false;

			RotationController rotController = GetComponent<RotationController>();
			
			if (rotController)
			{
				// Removes a rotation still running from an earlier move so it does not fight the
				// new path, and the handler waiting for its end.
				Destroy(rotController);
				RotationController.rotationReachedEvent -= new RotationController.RotationReachedEventHandler(RotationFinished);
			}
			
			return true;
		}
		
		return false;
	}

    /// <summary>
    /// Moves to and rotate with a given transform.
    /// </summary>
    /// <returns><c>true</c>, if to was moved, <c>false</c> otherwise.</returns>
    /// <param name="t">Target position.</param>
    /// <param name="lookAt">Look at target.</param>
    public bool MoveToAndRotate(Transform t, Transform lookAt)
    {
        // The look target is stored before moving; it is only used if MoveTo succeeds and sets the
        // rotation flag.
        _rotationTarget = lookAt;

        if (MoveTo(t) == true)
        {
            _needToRotateAfterMove = true;
            return true;
        }

        return false;
    }

	/// <summary>
    /// Warp the specified position and rotation.
    /// </summary>
    /// <param name="position">Position.</param>
    /// <param name="rotation">Rotation.</param>
    public void Warp(Vector3 position, Quaternion rotation)
	{
		// Pause particle system.
		//
		if (footDust != null)
		{
			// The dust is paused over the teleport so the jump does not emit a trail of particles
			// between the two points.
			footDust.Pause();
		}
		
		// Warp.
		//
		_navMeshAgent.Warp(position);
		// NavMeshAgent.Warp moves the agent only; rotation has to be set on the transform
		// separately.
		transform.rotation = rotation;
		
		// Play particle system.
		//
		if (footDust != null)
		{
			footDust.Play();
		}

		if (gameObject.tag == "Player")
        {
            // Save current location and rotation.
            //
            Singleton<DatasManager>.Instance.returningPlayerPosition = position;
            // Any warp of the player, including loading a save, becomes the returning position, so
            // a later level change without a load comes back here.
            Singleton<DatasManager>.Instance.returningPlayerRotation = rotation;
            Singleton<DatasManager>.Instance.returningLevel = Singleton<GameManager>.Instance.LevelManager.LevelName;

            // Reset the camera offset.
            //
            GameObject.FindGameObjectWithTag("MainCamera").transform.parent.GetComponent<CameraSystem>().DefaultCameraOffsetFromTarget();
        }
    }
	

    /// <summary>
    /// Determines whether this instance has a collision.
    /// </summary>
    /// <returns><c>true</c> if this instance has a collision; otherwise, <c>false</c>.</returns>
    private bool CheckCollision()
    {
        // Raycast to check for collision.
        //
        Vector3 offset = GetComponent<CapsuleCollider>().center; 
        // Cast straight ahead from the collider centre.
        Ray ray = new Ray(transform.position + offset, transform.forward);
        float dist = 1f;

        RaycastHit[] hits = Physics.RaycastAll(ray, dist);

        // Any solid hit counts, whichever order RaycastAll returns them in; triggers never block.
        foreach (RaycastHit hit in hits)
        {
            if (!hit.collider.isTrigger)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Update this instance.
    /// </summary>
    void Update()
	{
		if (_navMeshAgent.pathPending == false)
		{
			// The agent steers through Move rather than moving the transform directly, so the
			// animator and turn rate follow desiredVelocity.
			Move(_navMeshAgent.desiredVelocity);

            // An obstacle within one unit ends the move just as a finished, partial or stale path
            // does.
            bool collision = CheckCollision();

			// Check for final move.
			//
			if (_navMeshAgent.hasPath == false || _navMeshAgent.pathStatus != NavMeshPathStatus.PathComplete || _navMeshAgent.isPathStale == true || collision == true)
			{
            	// Warn that the destination have been reached.
                //
                if (_movementAsked == true)
				{
                    // If we need to rotate after move, do it.
                    //
                    if (_navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete && 
                        _navMeshAgent.isPathStale == false && collision == false &&
                        _needToRotateAfterMove == true)
                    {
                        // The end rotation is queued only for a complete, fresh, unblocked path,
                        // so a blocked or partial move never turns toward the target.
                        _needToRotateAfterMove = false;

                        RotationController rotController = gameObject.AddComponent<RotationController>();
                        rotController.Target = _rotationTarget;
                        rotController.RotationSpeed = rotationSpeed;

                        // Subscribed here and removed in RotationFinished, or in MoveTo when a new
                        // move drops the rotation; a subscription is added on every rotated arrival.
                        RotationController.rotationReachedEvent += new RotationController.RotationReachedEventHandler(RotationFinished);
                    }
                    
                    // The flag makes the end-of-move events fire once per request; later frames
                    // with no path skip this block.
                    _movementAsked = false;
					_navMeshAgent.ResetPath();

					if (destinationReachedEvent != null) 
					{ 
						destinationReachedEvent(gameObject);
					}

					if (moveFinishedEvent != null) 
					{ 
						moveFinishedEvent(gameObject);
					}
				}
			}
        }

        if (_isPlayer == true)
        {
            // Runs every frame for the player, so the grimoire follows ownership without another
            // event.
            inHandObject.SetActive(Singleton<DatasManager>.Instance.player._ownGrimoire == true);
        }
    }
    public void RotationFinished(object t)
    {
        // The static event is shared by every RotationController, so the handler is removed at the
        // first one that reports.
        RotationController.rotationReachedEvent -= new RotationController.RotationReachedEventHandler(RotationFinished);
        Transform tr = t as Transform;
        // The sender is taken as the reached Transform; OnUse goes to it without needing a
        // receiver.
        tr.SendMessage("OnUse", tr, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Move the specified move.
    /// </summary>
    /// <param name="move">Move.</param>
    public void Move(Vector3 move)
	{
		// Velocity >1 if diagonal.
		//
		if (move.magnitude > 1f)
		{
			// Keeps the input at no more than unit length so the forward and turn amounts stay in
			// -1..1.
			move.Normalize();
		}
		
		// Transform to local.
		//
		move = transform.InverseTransformDirection(move);
		
		// Turn.
		//
		_turnAmount = Mathf.Atan2(move.x, move.z);
		
		// Forward.
		//
		_forwardAmount = move.z;

		// Turn.
		//
		ApplyExtraTurnRotation();

		// Update animator.
		//
		UpdateAnimator(move);
	}

	/// <summary>
	/// Updates the animator.
	/// </summary>
	/// <param name="move">Move.</param>
	void UpdateAnimator(Vector3 move)
	{
		// update animator ("Speed" MUST be available - NavMesh is always faster than animation).
		//
		_animator.SetFloat("speed", _navMeshAgent.velocity.magnitude / 4f);

        // Running above 1.5 units per second, walking above 0.1, silence below that; each branch
        // stops the other loop so they never play together.
        if (_isPlayer == true)
        {
            if (_navMeshAgent.velocity.magnitude >= 1.5f)
            {
                if (_soundWalk)
                {
                    _soundWalk.Stop();
                }

                if (!_soundRun || _soundRun.isPlaying == false)
                {
                    // A new source is asked for only when the old one is missing or has ended,
                    // which prevents starting a sound again every frame.
                    _soundRun = SoundManager.PlayCappedSFX("RunGrass", "Run", float.MaxValue, float.MaxValue, new Vector3());
                }
            }
            else
            {
                if (_navMeshAgent.velocity.magnitude > 0.1f)
                {
                    if (_soundRun)
                    {
                        _soundRun.Stop();
                    }

                    if (!_soundWalk || _soundWalk.isPlaying == false)
                    {
                        _soundWalk = SoundManager.PlayCappedSFX("WalkGrass", "Walk", float.MaxValue, float.MaxValue, new Vector3());
                    }
                }
                else
                {
                    if (_soundRun != null && _soundRun.isPlaying == true)
                    {
                        _soundRun.Stop();
                    }
                    if (_soundWalk != null && _soundWalk.isPlaying == true)
                    {
                        _soundWalk.Stop();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Applies the extra turn rotation.
    /// </summary>
    void ApplyExtraTurnRotation()
	{
		// Help the character stay on its simulated path and to update its positioning.
		//
		float turnSpeed = Mathf.Lerp(stationaryTurnSpeed, movingTurnSpeed, _forwardAmount);
		// With stationaryTurnSpeed 180, movingTurnSpeed 360 and forward 0.5 the speed is 270, so a
		// turn of 0.5 rad rotates 135 degrees per second. Lerp clamps, so a backward forwardAmount
		// uses the stationary speed.
		transform.Rotate(0, _turnAmount * turnSpeed * Time.deltaTime, 0);
	}
	
	/// <summary>
    /// Raises the draw gizmos event.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 offset = GetComponent<CapsuleCollider>().center;
        // Draws the same forward unit that CheckCollision casts along, starting from the collider
        // centre.
        Gizmos.DrawLine(transform.position + offset, transform.position + transform.forward + offset);
    }

    public void OnRecordPersistentData()
    {
        Vector3 myPosition = transform.position;
        Quaternion myRotation = transform.rotation;

        // Change infos if controlled by move to.
        //
        MoveTo moveTo = GetComponent<MoveTo>();

        // A character moving under MoveTo or MoveToRotate is saved at its destination, so loading
        // a game puts it where it was heading.
        if (moveTo != null)
        {
            myPosition = moveTo.destination.position;
        }

        MoveToRotate moveToRotate = GetComponent<MoveToRotate>();

        if (moveToRotate != null)
        {
            myPosition = moveToRotate.destination.position;
            myRotation = moveToRotate.destination.rotation;
        }

        if (gameObject.tag == "Player")
        {
            // Save current location and rotation.
            //
            Singleton<DatasManager>.Instance.returningPlayerPosition = new Vector3(myPosition.x, myPosition.y, myPosition.z);
            // The player keys have no level prefix, so one player position is shared across all
            // levels.
            Singleton<DatasManager>.Instance.returningPlayerRotation = new Quaternion(myRotation.x, myRotation.y, myRotation.z, myRotation.w);
            Singleton<DatasManager>.Instance.returningLevel = Singleton<GameManager>.Instance.LevelManager.LevelName;

            DialogueLua.SetVariable(gameObject.name + "Saved", true);
            // The values are written with float.ToString and read back with float.Parse, both in
            // the current culture, so saves and loads must use the same culture.
            DialogueLua.SetVariable(gameObject.name + "PosX", myPosition.x.ToString());
            DialogueLua.SetVariable(gameObject.name + "PosY", myPosition.y.ToString());
            DialogueLua.SetVariable(gameObject.name + "PosZ", myPosition.z.ToString());

            DialogueLua.SetVariable(gameObject.name + "RotX", myRotation.x.ToString());
            DialogueLua.SetVariable(gameObject.name + "RotY", myRotation.y.ToString());
            DialogueLua.SetVariable(gameObject.name + "RotZ", myRotation.z.ToString());
            DialogueLua.SetVariable(gameObject.name + "RotW", myRotation.w.ToString());
        }
        else
        {
            // Non-player keys are prefixed with the level name, so objects with the same name in
            // different levels keep separate entries.
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "Saved", true);
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosX", myPosition.x.ToString());
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosY", myPosition.y.ToString());
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosZ", myPosition.z.ToString());

            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotX", myRotation.x.ToString());
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotY", myRotation.y.ToString());
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotZ", myRotation.z.ToString());
            DialogueLua.SetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotW", myRotation.w.ToString());
        }
    }

    public void OnApplyPersistentData()
    {
        if (gameObject.tag == "Player")
        {
            // A load restores the stored values, while a plain level change uses the returning
            // position kept in DatasManager.
            if (Singleton<GameManager>.Instance.SaveManager.isLoading)
            {
                Vector3 position = new Vector3();
                // Unlike the non-player branch, this does not check the Saved flag, so every
                // player key must already be present.
                position.x = float.Parse(DialogueLua.GetVariable(gameObject.name + "PosX").AsString);
                position.y = float.Parse(DialogueLua.GetVariable(gameObject.name + "PosY").AsString);
                position.z = float.Parse(DialogueLua.GetVariable(gameObject.name + "PosZ").AsString);
                    
                Quaternion rotation = new Quaternion();
                rotation.x = float.Parse(DialogueLua.GetVariable(gameObject.name + "RotX").AsString);
                rotation.y = float.Parse(DialogueLua.GetVariable(gameObject.name + "RotY").AsString);
                rotation.z = float.Parse(DialogueLua.GetVariable(gameObject.name + "RotZ").AsString);
                rotation.w = float.Parse(DialogueLua.GetVariable(gameObject.name + "RotW").AsString);

                Warp(position, rotation);
            }
            else
            {
                Warp(Singleton<DatasManager>.Instance.returningPlayerPosition, Singleton<DatasManager>.Instance.returningPlayerRotation);
            }
        }
        else
        {
            // Characters with no saved entry for this level stay where the scene placed them.
            if (DialogueLua.DoesVariableExist(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "Saved"))
            {
                Vector3 position = new Vector3();
                position.x = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosX").AsString);
                position.y = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosY").AsString);
                position.z = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "PosZ").AsString);

                Quaternion rotation = new Quaternion();
                rotation.x = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotX").AsString);
                rotation.y = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotY").AsString);
                rotation.z = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotZ").AsString);
                rotation.w = float.Parse(DialogueLua.GetVariable(Singleton<GameManager>.Instance.LevelManager.LevelName + gameObject.name + "RotW").AsString);

                Warp(position, rotation);
            }
        }
    }
}
