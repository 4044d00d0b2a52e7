/*
 * Turns mouse or touch input into the player's tools: drawing new bubbles paid for with fuel,
 * pinching or dragging existing bubbles, tapping to deflate them, pulling a springboard to launch,
 * and panning the camera. Update runs only after the DisplayUI message and when not paused, sends
 * input to DoMultitouchInput or DoMouseInput, then runs DoPanning and KickOff every frame. A
 * gesture spreads over many frames through shared fields: m_TemporaryBubble is a bubble being
 * sized, m_MovingBubble a bubble being dragged, and m_Launching and m_KickingOff track the
 * springboard. StoppedTouching ends each gesture: it commits the bubble or puts it back at its
 * last good place and size, and its result tells callers whether the release was a plain tap.
 * Fuel, pause, camera moves and the shove-off are all handled through Messenger broadcasts.
 */
using UnityEngine;


public class PlayerInput : MonoBehaviour {
	
	/// <summary>
	/// State shown on the bubble being dragged or sized. ShowBubbleColor stores the current state
	/// in m_CurrentBallState and ignores a request for the state it already shows.
	/// </summary>
	enum EBubbleState
	{
		NORMAL = 0,
		BAD = 1,
		SELECTED = 2,
	}
	
	/// <summary>
	/// Sent with the "Launching" broadcast. Minimum and Maximum are chosen only when the pull time
	/// exactly equals m_LaunchMinPoint or m_LaunchHalfway.
	/// </summary>
	public enum ELaunchMode
	{
		Minimum = 0,
		Normal = 1,
		Maximum = 2,
	}
	
	/// <summary>
	/// World z plane that screen points are projected onto. ScreenToWorldPoint takes a distance
	/// from the camera, so callers pass WORLDDEPTH minus the camera z.
	/// </summary>
	public float WORLDDEPTH = -1f;
	public GameObject	m_BubblePrefab;
	/// <summary>
	/// Multiplied by m_LaunchScalar in KickOff. A full pull sends this force unchanged.
	/// </summary>
	public Vector3		m_ShoveOffForce = new Vector3(10, 10, 0);
	public GameObject	m_SpringBoard;
	public bool			m_DisableToolsOnShoveOff = true;
	public bool			m_UseSpringBoardAsClickTarget = true;
	/// <summary>
	/// Normalized clip time at which KickOff sends the shove during the release animation.
	/// </summary>
	public float		m_LaunchAnimPoint = 0.7f;
	/// <summary>
	/// World drag distance that maps to a full pull (m_LaunchHalfway) in CheckShoveOff.
	/// </summary>
	public float		m_LaunchScale = 30;
	/// <summary>
	/// The pull uses clip time from 0 to this value, and the release plays the rest of the clip.
	/// </summary>
	public float		m_LaunchHalfway = 0.5f;
	/// <summary>
	/// Lower limit on a drawn bubble's size. A single tap creates a bubble twice this size.
	/// </summary>
	float		m_MinBubbleSize = 5f;
	
	/// <summary>
	/// Real seconds a grabbed bubble must be held before WasMoving reports a drag.
	/// </summary>
	float		m_DragDelay = .1f;
	
	/// <summary>
	/// Subtracted from the two-finger world distance after scaling by zoom. GetAdjustedFingerFudge
	/// sets it to zero on large screens.
	/// </summary>
	float		m_FingerFudge = 15;
	
	PlayerInput.EBubbleState					m_CurrentBallState;
	
	public BasicEffect 	m_EffectNoFuel;
	public BasicEffect	m_EffectBubbleError;
	public BasicEffect	m_EffectBubbleErrorCorrected;
	public BasicEffect  m_EffectUndo;
	public BasicEffect	m_EffectPullLauncher;
	/// <summary>
	/// Set by KickOff and cleared by Restart. It stops panning and, when m_DisableToolsOnShoveOff
	/// is set, also stops the other tools.
	/// </summary>
	bool				m_ShovedOff = false;
	
	/// <summary>
	/// Vector3.zero in both pan fields means no pan is in progress.
	/// </summary>
	Vector3		m_PanPosition = Vector3.zero;
	Vector3		m_PanStartPosition = Vector3.zero;
	GameObject	m_MovingBubble;
	/// <summary>
	/// The bubble that Undo moves back to m_PreviousBubbleMovedPosition. It is cleared once the
	/// undo is used.
	/// </summary>
	GameObject	m_LastMovedBubble;
	float		m_TimeStartedMoving;
	Vector3		m_StartPos;
	
	/// <summary>
	/// Set by RecordStart and cleared by StoppedTouching. While it is set, mouse drags resize a new
	/// bubble, and one-finger presses are ignored.
	/// </summary>
	bool		m_ButtonDown;
	
	/// <summary>
	/// Pull time of the latest launch, reused when a later pull is too small. The two fields after
	/// it keep the earlier pull time and ghosted rotation for Undo.
	/// </summary>
	float		m_LastShoveOff = 0;
	float		m_PreviousLastShoveOff = 0;
	float		m_PreviousGhostedRotation = 0;
	
	/// <summary>
	/// Smallest pull time a launch goes ahead with.
	/// </summary>
	float		m_LaunchMinPoint = .1f;
	/// <summary>
	/// Step that pull times are rounded to. A pull below one step counts as a tap that repeats the
	/// last launch.
	/// </summary>
	float		m_LaunchSteps = .02f;
	bool		m_Launching = false;
	AnimationState	m_LaunchAnimation;
	Vector3		m_LaunchPos = Vector3.zero;
	/// <summary>
	/// Launch sets this from the pull: 0.24/0.5 gives 0.48. KickOff multiplies the force by it.
	/// </summary>
	float		m_LaunchScalar;
	/// <summary>
	/// True while the release animation plays. CheckShoveOff returns true without work, and Launch
	/// does nothing.
	/// </summary>
	bool		m_KickingOff = false;
	/// <summary>
	/// Result of the last overlap test. Callers compare it before and after the test to find
	/// changes.
	/// </summary>
	bool		m_BadBubblePosition = false;
	Vector3		m_LastGoodPosition = Vector3.zero;
	Vector3		m_PreviousBubbleMovedPosition = Vector3.zero;
	/// <summary>
	/// Zero means the temporary bubble never had a size without overlap. StoppedTouching then
	/// destroys the bubble rather than shrinking it.
	/// </summary>
	float		m_LastGoodScale;
	/// <summary>
	/// Material restored when the bubble goes back to NORMAL. It is saved only when leaving NORMAL.
	/// </summary>
	Material	m_LastGoodMaterial;
	bool		m_WasPanning = false;
	int			m_PlayerLayer;
	Color		m_BootColor;
	
	/// <summary>
	/// Set when a pan or zoom passes its threshold. It blocks tap-to-create and new one-finger
	/// presses until the gesture ends.
	/// </summary>
	bool		m_DontDoSimpleCreate = false;
	
	
	bool		m_Zoom = false;
	float		m_ZoomStart = 0f;
	float		m_ZoomTimeout = 0;
	float		m_ZoomFudge = 10f;
	
	float		m_PanDetect = 50;  //This number is sqrMag between the finger and the nonmoved translated touchpoint.  Once it reaches this amount we know player wants to pan.
	float		m_InitialZoom = 0;
	/// <summary>
	/// Camera z at Start. The ratio of the current camera z to this value scales finger distances
	/// when zoomed.
	/// </summary>
	float		m_InitialZ;
	
	/// <summary>
	/// Update does nothing until a DisplayUI message sets this.
	/// </summary>
	bool		m_Ready;
	/// <summary>
	/// Bubble being drawn or pinched. On release StoppedTouching commits it or reverts it, then
	/// clears this field.
	/// </summary>
	GameObject	m_TemporaryBubble;
	/// <summary>
	/// Pinch span minus the pinched bubble's scale, so that resizing starts from the bubble's
	/// current size.
	/// </summary>
	float		m_RadiusOffset;
	/// <summary>
	/// Offset from the touch point to the bubble centre, used by drags and pinches. It is reset on
	/// release.
	/// </summary>
	Vector3		m_PositionOffset;
	
	void Start()
	{
		// The springboard colour read here is put back by KickOff after it turns green during a
		// pull.
		m_InitialZ = Camera.main.transform.position.z;
		m_PlayerLayer = LayerMask.NameToLayer("Player");
		m_BootColor = m_SpringBoard.renderer.material.GetColor("_Color");
		
		UpdateBubblePrefab();
	}
	
	float GetRayLength()
	{
		// Absolute camera z plus 100, so rays reach past the z 0 plane at any camera distance.
		return Mathf.Abs(Camera.main.transform.position.z) + 100;
	}
	
	#region Message Receivers
	
	/// <summary>
	/// Listeners are tied to this gameObject. OnDisable must remove exactly the same set.
	/// </summary>
	void OnEnable()
	{
		Messenger.AddListener(gameObject, "Restart", OnRestart);
		Messenger.AddListener(gameObject, "Undo", OnUndo);
		Messenger<float>.AddListener(gameObject, "GetLastShoveOff", OnGetLastShoveOff);
		Messenger<float>.AddListener(gameObject, "SetLastShoveOff", OnSetLastShoveOff);
		Messenger<int>.AddListener( gameObject, "SetBubbleSkin", OnSetBubbleSkin );
		Messenger<bool>.AddListener(gameObject, "IsShovedOff", OnIsShovedOff);
		Messenger<bool>.AddListener( gameObject, "DisplayUI", OnDisplayUI );
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "Restart", OnRestart);
		Messenger.RemoveListener(gameObject, "Undo", OnUndo);
		Messenger<float>.RemoveListener(gameObject, "GetLastShoveOff", OnGetLastShoveOff);
		Messenger<float>.RemoveListener(gameObject, "SetLastShoveOff", OnSetLastShoveOff);
		Messenger<int>.RemoveListener( gameObject, "SetBubbleSkin", OnSetBubbleSkin );
		Messenger<bool>.RemoveListener(gameObject, "IsShovedOff", OnIsShovedOff);
		Messenger<bool>.RemoveListener( gameObject, "DisplayUI", OnDisplayUI );
	}
	
	/// <summary>
	/// Ignores its argument. Receiving the message is enough to let Update start handling input.
	/// </summary>
	void OnDisplayUI( ref bool Ready )
	{
		m_Ready = true;
	}
	
	/// <summary>
	/// Answers a query by writing into the caller's ref value.
	/// </summary>
	void OnIsShovedOff(ref bool ShovedOff)
	{
		ShovedOff = m_ShovedOff;
	}
	
	void OnSetBubbleSkin( ref int Skin )
	{
		// Invoke delays the prefab query by 0.01 s, so it runs after this broadcast has returned.
		Invoke( "UpdateBubblePrefab", .01f );
	}
	
	/// <summary>
	/// If no listener supplies a prefab, the prefab assigned in the inspector is kept.
	/// </summary>
	void UpdateBubblePrefab()
	{
		GameObject BubblePrefab = null;
		Messenger<GameObject>.BroadcastToAllListeners("GetBubblePrefab", ref BubblePrefab);
		if( null != BubblePrefab )
		{
			m_BubblePrefab = BubblePrefab;
		}
		else
		{
			Debug.LogWarning( "Using default prefab for bubbles" );
		}
	}
	
	void OnRestart()
	{
		m_ShovedOff = false;
	}
	
	/// <summary>
	/// A pending bubble move is undone before a launch. Each undo record is used once, because the
	/// field is cleared or zeroed afterwards.
	/// </summary>
	void OnUndo()
	{
		if(null != m_LastMovedBubble)
		{
			PlayUndoEffect(m_LastMovedBubble);
			m_LastMovedBubble.transform.position = m_PreviousBubbleMovedPosition; 
			m_LastMovedBubble = null;
		}
		else if(m_PreviousLastShoveOff > 0)
		{
			PlayUndoEffect(m_SpringBoard);
			// Restores the earlier pull, so the next tap-launch repeats it, and broadcasts the
			// earlier ghosted rotation.
			m_LastShoveOff = m_PreviousLastShoveOff;
			Messenger<float>.BroadcastToAllListeners("SetGhostedRotation", ref m_PreviousGhostedRotation);
			m_PreviousLastShoveOff = 0;
		}
	}
	
	void PlayUndoEffect(GameObject AtObject)
	{
		if(null != m_EffectUndo && null != AtObject)
		{
			BasicEffect.PlayEffect( AtObject, m_EffectUndo );
		}
	}
	
	#endregion
	
	/// <summary>
	/// Returns false when no listener answers.
	/// </summary>
	bool IsPaused()
	{
		bool Paused = false; 
		Messenger<bool>.BroadcastToAllListeners("IsPaused", ref Paused);
		return Paused;
	}
	
	/// <summary>
	/// Input is skipped while a pan is active, while the pointer is over UI, when no UIManager
	/// exists, or after a shove-off if tools are disabled. Panning and kick-off still run
	/// afterwards; KickOff runs even while paused.
	/// </summary>
	void Update()
	{
		if(!m_Ready)
		{
			return;
		}
		
		if(!IsPaused())
		{
			if(!m_ShovedOff || !m_DisableToolsOnShoveOff)
			{
				if(!m_WasPanning)
				{
					if(UIManager.Exists() &&
					   !UIManager.instance.DidPointerHitUI(0))
					{
						if(Input.multiTouchEnabled)
						{
							DoMultitouchInput();
						}
						else
						{
							DoMouseInput();
						}
					}
				}
			}
			
		}
		DoPanning();
		KickOff();
	}
	
	/// <summary>
	/// Uses real time, so Time.timeScale does not change the drag delay.
	/// </summary>
	bool WasMoving()
	{
		if(null != m_MovingBubble)
		{
			if(Time.realtimeSinceStartup-m_TimeStartedMoving >= m_DragDelay)
				return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Uses the first AnimationState of the springboard's Animation as the launch clip. Returns
	/// null and leaves m_LaunchAnimation as it was when there is no springboard.
	/// </summary>
	Animation SetupLaunchAnimationState()
	{
		if(null != m_SpringBoard)
		{
			Animation Animation = m_SpringBoard.GetComponent<Animation>();
			foreach(AnimationState State in Animation)
			{
				m_LaunchAnimation = State;
				break;
			}
			return Animation;
		}
		return null;
	}
	
	
	/// <summary>
	/// The first press casts a ray at the springboard or the Player layer. A hit starts a pull: the
	/// springboard turns green, the clip is frozen at time 0, and the press point is stored in
	/// world space. Later calls map the drag distance to clip time. It returns true while pulling
	/// or kicking off, so callers skip the other tools.
	/// </summary>
	bool CheckShoveOff( Vector3 position )
	{
		if(m_KickingOff)
			return true;
		
		if(!m_Launching)
		{
			Ray ray = Camera.main.ScreenPointToRay (position);
			RaycastHit hit = new RaycastHit();
			int layerMask = 0;
			if(m_UseSpringBoardAsClickTarget)
			{
				layerMask = 1 << m_SpringBoard.layer;
			}
			else
			{
				layerMask = (1 << m_PlayerLayer);
			}
			
			if (Physics.Raycast (ray, out hit, GetRayLength(), layerMask)) {     
				BasicEffect.PlayEffect( m_SpringBoard, m_EffectPullLauncher );
				m_Launching = true;
				m_SpringBoard.renderer.material.SetColor("_Color", Color.green);
				Animation Animation = SetupLaunchAnimationState();
				Vector3 newPosition = new Vector3( position.x, position.y , WORLDDEPTH - Camera.main.transform.position.z);
				m_LaunchPos = Camera.main.ScreenToWorldPoint(newPosition);
				m_LaunchAnimation.normalizedTime = 0f;
				m_LaunchAnimation.speed = 0f;
				if(null != Animation)
					Animation.Play();
				
				return true;
			}
		}
		else
		{
			Vector3 newPosition = new Vector3( position.x, position.y , WORLDDEPTH - Camera.main.transform.position.z);
			Vector3 worldPos = Camera.main.ScreenToWorldPoint(newPosition);
			// Only the distance matters, so a drag in any direction pulls the same amount.
			Vector3 delta = m_LaunchPos - worldPos;
			// The drag length is turned into a time on the first half of the clip, rounded to
			// whole m_LaunchSteps and clamped to [0, m_LaunchHalfway]. With the defaults, a drag
			// of 15 world units gives 15/30 = 0.5, times 0.5 = 0.25, which is 12.5 steps.
			// Mathf.Round turns that into 12 steps, so the time is 0.24. Launch compares this time
			// with == against m_LaunchHalfway and m_LaunchMinPoint, so the rounding here decides
			// which launch mode is reported.
			float magnitude = delta.magnitude;
			
			float slideScalar = magnitude/m_LaunchScale;

			slideScalar = slideScalar*m_LaunchHalfway;

			int steps = (int)Mathf.Round(slideScalar/m_LaunchSteps);
			slideScalar = steps*m_LaunchSteps;

			m_LaunchAnimation.normalizedTime = Mathf.Clamp(slideScalar, 0, m_LaunchHalfway);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// z is set to 0, so the drawn bubble and the distance checks lie in the z 0 plane.
	/// </summary>
	void RecordStart(Vector3 worldPos)
	{
		m_ButtonDown = true;
		m_StartPos = worldPos;
		m_StartPos.z = 0;
	}
	
	/// <summary>
	/// Screen-space overload. It projects the point to WORLDDEPTH before recording it.
	/// </summary>
	void RecordStart( Vector2 position )
	{
		Vector3 newPosition = new Vector3( position.x, position.y , WORLDDEPTH - Camera.main.transform.position.z);
		RecordStart(Camera.main.ScreenToWorldPoint(newPosition));
	}
	
	/// <summary>
	/// The size is halved before the sphere test, so a size of 10 tests a sphere of radius 5. Only
	/// the Player and springboard layers count. The error effect plays only when the state changes
	/// from good to bad.
	/// </summary>
	bool CheckForOverlapping( GameObject bubbleGameObject, Vector3 position, float Radius )
	{
		Radius *= .5f;
		
		bool overlapping = Physics.CheckSphere(position, Radius, (1 << m_PlayerLayer) | (1 << m_SpringBoard.layer) );
		
		bool WasBad = m_BadBubblePosition;
		m_BadBubblePosition = overlapping;
		if(!WasBad && m_BadBubblePosition)
		{
			BasicEffect.PlayEffect(bubbleGameObject, m_EffectBubbleError);
		}
		return m_BadBubblePosition;
	}
	
	/// <summary>
	/// Acts on the dragged bubble first, or else on the temporary bubble. Because of the break, the
	/// loop body runs at most once, so the saved material and the colour fallbacks use only the
	/// first Renderer. If there is no bubble, m_CurrentBallState stays unchanged.
	/// </summary>
	void ShowBubbleColor(EBubbleState State)
	{
		if( State == m_CurrentBallState )
		{
			return;
		}
		
		Renderer[] dirtySkin = null;
		GameObject dirtyBubble = null;
		
		if( null != m_MovingBubble )
		{
			dirtyBubble = m_MovingBubble;
		}
		else if( null != m_TemporaryBubble )
		{
			dirtyBubble = m_TemporaryBubble;
		}
		
		if( null == dirtyBubble )
		{
			return;
		}
		
		dirtySkin = dirtyBubble.GetComponentsInChildren<Renderer>();
		BubbleBounce bounceScript = dirtyBubble.GetComponent<BubbleBounce>();
		
		foreach(Renderer r in dirtySkin)
		{
			switch(State)
			{
			case EBubbleState.BAD:
				if( null != bounceScript.m_InvalidBallMaterial )
				{
					// Saving only when leaving NORMAL keeps a switch between BAD and SELECTED from
					// replacing the good material with a highlight.
					if( EBubbleState.NORMAL == m_CurrentBallState )
					{
						m_LastGoodMaterial = r.material;
					}
					bounceScript.UpdateMaterial( bounceScript.m_InvalidBallMaterial, false );
				}
				else
				{
					r.material.color = new Color(1,0,0,.2f);
				}
				break;
			case EBubbleState.SELECTED:
				if( EBubbleState.NORMAL == m_CurrentBallState )
				{
					m_LastGoodMaterial = r.material;
				}
				if( null != bounceScript.m_MovingBallMaterial )
				{
					bounceScript.UpdateMaterial( bounceScript.m_MovingBallMaterial, false );
				}
				else
				{
					r.material.color = new Color(1,1,0,.2f);
				}
				break;
			case EBubbleState.NORMAL:
				if( null != m_LastGoodMaterial )
				{
					bounceScript.UpdateMaterial( m_LastGoodMaterial, false );
				}
				else
				{
					r.material.color = new Color(1,1,1,1);
				}
				break;
			}
			m_CurrentBallState = State;
			break;
		}
	}
	
	/// <summary>
	/// Asks listeners for the fuel, removes the pinch offset and enforces the minimum size. If the
	/// size fits within the fuel, it creates or resizes the trigger bubble. The "Scale" message
	/// reports the time added, and that time is taken off the displayed fuel as a preview. UseFuel
	/// is sent only on release.
	/// </summary>
	void DrawBubble( float Radius )
	{
		float fuel = 0;
		Messenger<float>.BroadcastToAllListeners("GetFuel", ref fuel );
		{
			Radius -= m_RadiusOffset;
		}
		
		// Raises sizes below the minimum: a size of 3 becomes 5, and larger sizes are unchanged.
		Radius = Mathf.Clamp(Radius, m_MinBubbleSize, Radius);
		
		// A size of 12 with fuel 10 plays the no-fuel effect and leaves any temporary bubble at
		// its last size.
		if(Radius <= fuel)
		{
			if(null == m_TemporaryBubble)
			{
				m_TemporaryBubble = Utilities.InstantiatePrefab(m_BubblePrefab, m_StartPos, Quaternion.identity);
				m_TemporaryBubble.SendMessage("SetTrigger", true);
				Messenger.Broadcast(m_TemporaryBubble, "OnInflate");
				// Zero marks that no size has been checked as valid yet.
				m_LastGoodScale = 0;
				ShowBubbleColor(EBubbleState.SELECTED);
			}
			
			float addedTime = 0;
			Messenger<float, float>.Broadcast(m_TemporaryBubble, "Scale", ref Radius, ref addedTime, false);
			
			float newFuel = fuel-addedTime;
			Messenger<float>.BroadcastToAllListeners("CurrentFuel", ref newFuel);
			
			// m_PositionOffset is zero for new bubbles and keeps a pinched bubble in place
			// relative to the fingers.
			m_TemporaryBubble.transform.position = m_StartPos + m_PositionOffset;
		
			bool WasBad = m_BadBubblePosition;
			if(!CheckForOverlapping(m_TemporaryBubble, m_TemporaryBubble.transform.position, Radius))
			{
				m_LastGoodScale = Radius;
				m_LastGoodPosition = m_TemporaryBubble.transform.position;
			}
			
			if(WasBad != m_BadBubblePosition)
			{
				ShowBubbleColor(m_BadBubblePosition?EBubbleState.BAD:EBubbleState.SELECTED);
			}
			
		}
		else
		{
			// no fuel
			if(null != m_EffectNoFuel)
			{
				BasicEffect.PlayEffect( gameObject, m_EffectNoFuel );
			}
		}
	}
	
	/// <summary>
	/// Each frame it waits until the release clip reaches m_LaunchAnimPoint or the animation is
	/// disabled. It then sends the scaled force once and resets the pull state. For example, a
	/// scalar of 0.5 with the default force sends (5,5,0).
	/// </summary>
	void KickOff()
	{
		if(null != m_LaunchAnimation && m_Launching)
		{
			if(m_LaunchAnimation.normalizedTime >= m_LaunchAnimPoint || m_LaunchAnimation.enabled == false)
			{
				Vector3 Force = m_LaunchScalar*m_ShoveOffForce;
				Messenger<Vector3>.BroadcastToAllListeners("ShovedOff", ref Force);
				m_ShovedOff = true;
				m_Launching = false;
				m_SpringBoard.renderer.material.SetColor("_Color", m_BootColor);
				m_KickingOff = false;
			}
		}
	}
	
	/// <summary>
	/// Runs on release while pulling. A pull below m_LaunchMinPoint is replaced, and the method
	/// runs again through Invoke. Otherwise it records undo data, reports the mode, sets the force
	/// scalar, and plays the clip from the mirrored time.
	/// </summary>
	bool Launch()
	{
		if(m_Launching && !m_KickingOff)
		{
			if(m_LaunchAnimation.normalizedTime < m_LaunchMinPoint)
			{
				// A pull under one step, after an earlier launch, repeats that launch's pull time.
				// Any other short pull is raised to m_LaunchMinPoint.
				if( (m_LaunchAnimation.normalizedTime < m_LaunchSteps) && m_LastShoveOff > 0f )
				{
					m_LaunchAnimation.normalizedTime = m_LastShoveOff;
				}
				else
				{
					m_LaunchAnimation.normalizedTime = m_LaunchMinPoint;
				}
				// wait 1 frame and go again.
				Invoke("Launch", .001f);
				
				return true;
			}
			
			// were no longer in undo range.
			m_PreviousLastShoveOff = m_LastShoveOff;
			
			m_LastShoveOff = m_LaunchAnimation.normalizedTime;
			Messenger<float>.BroadcastToAllListeners("GetGhostedRotation", ref m_PreviousGhostedRotation);
			
	
			ELaunchMode launchMode = ELaunchMode.Normal;
			if(m_LaunchAnimation.normalizedTime == m_LaunchHalfway)
			{
				launchMode = ELaunchMode.Maximum;
			}
			else if(m_LaunchAnimation.normalizedTime == m_LaunchMinPoint)
			{
				launchMode = ELaunchMode.Minimum;
			}
			
			Messenger<ELaunchMode>.BroadcastToAllListeners("Launching", ref launchMode);
			
			// This equals pull/halfway. For a pull of 0.24: 1 - 0.26*2 = 0.48. It is capped at 1.
			m_LaunchScalar = 1f-(m_LaunchHalfway-m_LaunchAnimation.normalizedTime)*(1f/m_LaunchHalfway);
			if(m_LaunchScalar > 1)
				m_LaunchScalar = 1;
			// Mirrors the pull around the halfway point: 0.24 becomes 0.76, which is already past
			// the default kick point of 0.7, so KickOff fires on the next frame. A full pull of
			// 0.5 plays from 0.5 up to 0.7.
			m_LaunchAnimation.normalizedTime = m_LaunchHalfway+(m_LaunchHalfway-m_LaunchAnimation.normalizedTime);
			
			m_LaunchAnimation.speed = 1;
			
			Animation Animation = m_SpringBoard.GetComponent<Animation>();
			
			Animation.Play();
			
			m_KickingOff = true;
			
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Clears the gesture state and restores the bubble's normal look. The release is then handled
	/// by the first case that applies: a launch, a temporary bubble, or a finished drag. It returns
	/// false only for a plain tap, which callers turn into a deflate or a new bubble.
	/// </summary>
	bool StoppedTouching()
	{
		m_Zoom = false;
		m_ButtonDown = false;
		m_ZoomStart = 0;
		m_ZoomTimeout = 0;
		
		m_RadiusOffset = 0;
		m_PositionOffset = Vector3.zero;
		m_DontDoSimpleCreate = false;
		
		ShowBubbleColor(EBubbleState.NORMAL);
		
		if(Launch())
		{
			return true;
		}
		
		if(null != m_TemporaryBubble)
		{
			if(m_BadBubblePosition)
			{
				BasicEffect.PlayEffect(m_TemporaryBubble, m_EffectBubbleErrorCorrected);
				m_BadBubblePosition = false;
				// The bubble never had a valid size, so it is removed. Re-sending the real fuel
				// cancels the preview shown by DrawBubble.
				if(m_LastGoodScale == 0)
				{
					UnityEngine.Object.Destroy(m_TemporaryBubble);
					m_TemporaryBubble = null;

					float fuel = 0;
					Messenger<float>.BroadcastToAllListeners("GetFuel", ref fuel);
					Messenger<float>.BroadcastToAllListeners("CurrentFuel", ref fuel);
				}
				else
				{
					float AddedTime = 0;
					
					// Shrinks the bubble back to the last size that did not overlap.
					Messenger<float, float>.Broadcast(m_TemporaryBubble, "Scale", ref m_LastGoodScale, ref AddedTime, false);
				}
				if(null != m_TemporaryBubble)
				{
					m_TemporaryBubble.transform.position = m_LastGoodPosition;
				}
				
			}
			if(null != m_TemporaryBubble)
			{
				m_TemporaryBubble.SendMessage("SetTrigger", false);
				// The fuel spent equals the bubble's x scale. A pinched bubble had its old scale
				// refunded, so only the change in size is spent.
				float fuelDelta = m_TemporaryBubble.transform.localScale.x;
				Messenger<float>.BroadcastToAllListeners("UseFuel", ref fuelDelta);
				m_TemporaryBubble = null;
			}
			return true;
		}
		
		// Only drags held past the delay count here. A bubble left in a bad spot goes back to its
		// last good position.
		if(WasMoving())
		{
			if(m_BadBubblePosition)
			{
				// correct bad position.
				if(null != m_MovingBubble)
				{
					BasicEffect.PlayEffect(m_MovingBubble, m_EffectBubbleErrorCorrected);
					m_MovingBubble.transform.position = m_LastGoodPosition;
				}
				m_BadBubblePosition = false;
			}
			m_MovingBubble = null;
			return true;
		}
		// A tap released before the drag delay lets go of the bubble as well.
		m_MovingBubble = null;
		return false;
	}
	
	/// <summary>
	/// Casts a ray on the bubble prefab's layer and sends Deflate to the collider it hits.
	/// </summary>
	bool CheckDeflate(Vector3 Position)
	{
		Ray ray = Camera.main.ScreenPointToRay(Position);
		RaycastHit hit = new RaycastHit();
		int layerMask = 1 << m_BubblePrefab.layer;
		if (Physics.Raycast (ray, out hit, GetRayLength(), layerMask))
		{     
			Messenger.Broadcast(hit.collider.gameObject, "Deflate");
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Casts a ray from finger B to finger A on the bubble layer and picks the hit whose transform
	/// is closest to the midpoint. If nothing is hit, 0.5-radius spheres at both fingers must share
	/// their first collider. The bubble found becomes the temporary bubble, and its scale is
	/// refunded as fuel.
	/// </summary>
	bool CheckShrinkBubble(Vector3 TouchA, Vector3 TouchB, float Radius)
	{
		Vector3 touchDelta = TouchA-TouchB;
		Vector3 direction = touchDelta;
		Vector3 midPoint = TouchA-touchDelta*.5f;
		midPoint.z = 0;
		
		direction.Normalize();
		Ray ray = new Ray(TouchB, direction);
		
		int layerMask = 1 << m_BubblePrefab.layer;
		GameObject hitObject = null;
		RaycastHit[] hits = Physics.RaycastAll(ray, touchDelta.magnitude, layerMask);
		if(hits.Length > 0)
		{
			// sort by closest distance to mid point
			float SqrMagnitude = float.MaxValue;
			
			foreach(RaycastHit Hit in hits)
			{
				Vector3 distance = Hit.transform.position-midPoint;
				float CurSqrMagnitude = distance.sqrMagnitude;
				
				if(CurSqrMagnitude < SqrMagnitude)
				{
					SqrMagnitude = CurSqrMagnitude;
					hitObject = Hit.collider.gameObject;
				}
			}
		}
		else
		{
			// try again with an overlap check
			Collider[] OverlapA = Physics.OverlapSphere(TouchA, .5f, layerMask);
			if(OverlapA.Length > 0)
			{
				Collider[] OverlapB = Physics.OverlapSphere(TouchB, .5f, layerMask);
				if(OverlapB.Length > 0 && OverlapB[0].gameObject == OverlapA[0].collider.gameObject)
				{
					hitObject = OverlapB[0].gameObject;
				}
			}
		}
		
		if(null != hitObject)
		{
			m_TemporaryBubble = hitObject;	
			RecordStart(midPoint);
			// Example: a span of 12 on a bubble of scale 8 gives an offset of 4. A later span of
			// 14 then draws size 10.
			m_RadiusOffset = Radius - m_TemporaryBubble.transform.localScale.x;
			m_PositionOffset = hitObject.transform.position - midPoint;
			ShowBubbleColor(EBubbleState.SELECTED);
			
			float fuelDelta = m_TemporaryBubble.transform.localScale.x * -1;
			Messenger<float>.BroadcastToAllListeners("UseFuel", ref fuelDelta);
			return true;
		}
		return false;
		
	}
	/// <summary>
	/// The first call grabs the bubble under the pointer and stores its undo position and grab
	/// offset. Later calls move it only after the drag delay. Holding a bubble returns true even
	/// before the delay, so the other tools stay off.
	/// </summary>
	bool CheckMoveBubble( Vector3 Position )
	{
		if(null == m_MovingBubble)
		{
			Ray ray = Camera.main.ScreenPointToRay (Position);
			RaycastHit hit = new RaycastHit();
			int layerMask = 1 << m_BubblePrefab.layer;
			if (Physics.Raycast (ray, out hit, GetRayLength(), layerMask)) {     
				m_MovingBubble = hit.transform.gameObject;
				m_LastMovedBubble = m_MovingBubble;
				m_TimeStartedMoving = Time.realtimeSinceStartup;
				
				m_LastGoodPosition = m_PreviousBubbleMovedPosition = m_MovingBubble.transform.position;
				
				Vector3 touchWorldPos = Camera.main.ScreenToWorldPoint(new Vector3(Position.x, Position.y, WORLDDEPTH - Camera.main.transform.position.z));
				touchWorldPos.z = m_LastGoodPosition.z;
				// Keeps the grab point under the finger instead of snapping the bubble's centre to
				// it; the offset has no depth, so the bubble goes to WORLDDEPTH.
				m_PositionOffset = m_LastGoodPosition - touchWorldPos;
			}
		}
		if(null != m_MovingBubble)
		{
			if(WasMoving())
			{
				if(EBubbleState.NORMAL == m_CurrentBallState)
				{
					ShowBubbleColor(EBubbleState.SELECTED);
					m_MovingBubble.GetComponent<BubbleBounce>().Wobble();
				}
				
				Vector3 newPosition = new Vector3( Position.x, Position.y , WORLDDEPTH - Camera.main.transform.position.z);
				Vector3 worldPos = Camera.main.ScreenToWorldPoint(newPosition);
				worldPos.z = WORLDDEPTH;
				bool WasBad = m_BadBubblePosition;
				
				worldPos += m_PositionOffset;
				
				// Overlap is tested at the target before the move. The bubble still moves into a
				// bad spot, but m_LastGoodPosition is updated only when the spot is clear.
				CheckForOverlapping( m_MovingBubble, worldPos, m_MovingBubble.transform.localScale.x );
				
				m_MovingBubble.transform.position = worldPos;
				if(WasBad != m_BadBubblePosition)
				{
					ShowBubbleColor(m_BadBubblePosition?EBubbleState.BAD:EBubbleState.SELECTED);
				}
				if(false == m_BadBubblePosition)
				{
					m_LastGoodPosition = m_MovingBubble.transform.position;
				}
			}
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// True when every touch has ended or been cancelled, and also when there are no touches.
	/// </summary>
	bool CheckStoppedTouching()
	{
		for(int i = 0; i < Input.touchCount; i++)
		{
			if(Input.touches[i].phase != TouchPhase.Canceled && Input.touches[i].phase != TouchPhase.Ended)
			{
				return false;
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Screens over 1000 pixels in either dimension use no fudge.
	/// </summary>
	float GetAdjustedFingerFudge()
	{
		float ret = m_FingerFudge;
		if(Screen.width > 1000 || Screen.height > 1000)
		{
			ret = 0f;
		}
		return ret;
	}
	
	/// <summary>
	/// With one finger, a release that StoppedTouching does not consume becomes a tap: it deflates
	/// a bubble, or else creates one of the minimum size. A held finger pulls the springboard or
	/// drags a bubble. With two fingers, the finger span draws or pinches a bubble, or zooms the
	/// camera.
	/// </summary>
	void DoMultitouchInput()
	{
		#region One Finger Touch
		if(1 == Input.touchCount)
		{
			if( CheckStoppedTouching() )
			{
				// Copied before StoppedTouching clears the flag.
				bool DoNotDoSimpleCreate = m_DontDoSimpleCreate;
				
				if(!StoppedTouching() && !DoNotDoSimpleCreate && false == m_KickingOff)
				{
					if(!CheckDeflate( new Vector3( Input.touches[0].position.x, Input.touches[0].position.y, 0 ) ))
					{
						RecordStart(Input.touches[0].position);
						DrawBubble(m_MinBubbleSize*2);
						// The second StoppedTouching commits the tap-created bubble at once and
						// spends its fuel.
						StoppedTouching();
					}
				}
			}
			else
			{
		
				if( Input.GetMouseButton (0) && !m_ButtonDown && !m_DontDoSimpleCreate)
				{
					Vector3 touchPos = new Vector3( Input.touches[0].position.x, Input.touches[0].position.y, 0 );
					
					if( null == m_MovingBubble && !m_ShovedOff )
					{
						if(CheckShoveOff( touchPos ) )
						{
							return;
						}
					}
					
					// Grabbing needs a stationary finger, so a moving finger pans instead. A
					// bubble that is already grabbed keeps following the finger.
					if(null != m_MovingBubble || Input.touches[0].phase == TouchPhase.Stationary )
					{
						// dont do generic drag unless we stop moving for a while
						CheckMoveBubble( touchPos );
					}
				}
			}
		} // end 1 finger touch
		#endregion
		else if(2 == Input.touchCount)
		{
			// Two-finger input is ignored during a pull.
			if(m_Launching)
			{
				return;
			}
			
			if( CheckStoppedTouching() )
			{
				StoppedTouching();
			}
			else
			{
				Vector2 touchDelta = Input.touches[0].position - Input.touches[1].position;
				Vector2 touchMid = Input.touches[0].position - touchDelta/2;
				
				Vector3 posA = Camera.main.ScreenToWorldPoint(new Vector3( Input.touches[0].position.x, Input.touches[0].position.y, WORLDDEPTH - Camera.main.transform.position.z));
				Vector3 posB = Camera.main.ScreenToWorldPoint(new Vector3( Input.touches[1].position.x, Input.touches[1].position.y, WORLDDEPTH - Camera.main.transform.position.z));
				
				Vector3 testDiff = posA - posB;
				
				// With the camera moved from -10 to -20 this gives 2, so a fudge of 15 becomes 30
				// world units.
				float zoomfactor = Camera.main.transform.position.z/m_InitialZ;
				float touchDiff = GetAdjustedFingerFudge() * zoomfactor;
				
				float thisdist = testDiff.magnitude-touchDiff;
				
				if(m_Zoom == false)
				{
					// A temporary bubble that already exists keeps being resized. Otherwise, when
					// no bubble is being dragged, a pinch is tried first and a new bubble is drawn
					// only if it fails.
					if(null != m_TemporaryBubble || (null == m_MovingBubble && !CheckShrinkBubble(posA, posB, thisdist) )  )
					{
						// Recorded every frame, so the bubble stays centred between the fingers.
						RecordStart(touchMid);
						DrawBubble(thisdist);
					}
				}
				else
				{
					// Zoom uses the screen distance between the fingers. Each change is sent as a
					// z pan.
					thisdist = touchDelta.magnitude;
					if(m_ZoomStart == 0)
					{
						m_ZoomTimeout = Time.realtimeSinceStartup;
						m_ZoomStart = thisdist;
						m_InitialZoom = thisdist;
					}
					else
					{
						Vector3 delta = new Vector3(0,0, thisdist-m_ZoomStart);
						Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref delta);
						m_ZoomStart = thisdist;
						
						if(Mathf.Abs(thisdist - m_InitialZoom) > m_ZoomFudge*zoomfactor)
						{
							// Once the spread moves past the fudge, the timeout is pushed to the
							// maximum so zoom stays active, and tap-create is suppressed.
							m_ZoomTimeout = float.MaxValue;
							m_DontDoSimpleCreate = true;
						}
						
						if(Time.realtimeSinceStartup - m_ZoomTimeout > .15f)
						{
							m_Zoom = false;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// A press first tries the springboard, then a bubble grab, and otherwise records the start of
	/// a new bubble. Pulls and drags never set m_ButtonDown, so each held frame returns to the
	/// first branch and keeps updating them.
	/// </summary>
	void DoMouseInput()
	{
		if( m_Zoom )
		{
			float Axis = Input.GetAxis("Mouse ScrollWheel");
			if(Axis != 0.0f)
			{
				Vector3 delta = new Vector3(0,0,Axis*100);
				
				Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref delta);
			}
		}
		
		if( Input.GetMouseButton (0))
		{
			if( !m_ButtonDown )
			{
				if( null == m_MovingBubble && !m_ShovedOff )
				{
					if(CheckShoveOff( Input.mousePosition) )
					{
						return;
					}
				}
				
				if(!CheckMoveBubble( Input.mousePosition) && null == m_MovingBubble )
				{
					RecordStart( new Vector2( Input.mousePosition.x, Input.mousePosition.y ) );
				}
			}
			else
			{
				Vector3 newPosition = new Vector3( Input.mousePosition.x, Input.mousePosition.y , WORLDDEPTH - Camera.main.transform.position.z);
				Vector3 worldPos = Camera.main.ScreenToWorldPoint(newPosition);
				worldPos.z = 0;
				Vector3 diff = (worldPos-m_StartPos);

				// The bubble size is twice the drag distance: a 3-unit drag draws size 6.
				float radius = diff.magnitude*2;
				
				DrawBubble(radius);
			}	
		}
		else
		{
			// StoppedTouching runs on every frame the button is up. A deflate is tried only on the
			// release frame, and only if the release was a plain tap.
			if(!StoppedTouching())
			{
				if(Input.GetMouseButtonUp(0))
				{
					CheckDeflate( Input.mousePosition );	
				}
			}
		}
	}
	
	/// <summary>
	/// Pans with one finger on touch devices or the right mouse button on desktop. Panning is
	/// blocked during drags, bubble sizing, zoom and pulls. The camera follows the pointer from the
	/// second frame. Passing m_PanDetect only marks the gesture as a pan, which blocks other input
	/// and drops any grabbed bubble.
	/// </summary>
	void DoPanning()
	{
		if( m_ShovedOff || IsPaused() )
		{
			return;
		}
		
		bool pan = false;
		if(Input.multiTouchEnabled)
		{
			pan = Input.GetMouseButton(0) && Input.touchCount == 1;
		}
		else
		{
			//Desktop edition
			pan = Input.GetMouseButton(1);
		}
		
		if(m_WasPanning && !pan)
		{
			m_WasPanning = false;
			m_DontDoSimpleCreate = false;
		}
		
		if( pan && !WasMoving() && !m_ButtonDown && 0 == m_ZoomStart && !m_Launching)
		{
			if(m_PanPosition == Vector3.zero)
			{
				m_PanStartPosition = m_PanPosition = Input.mousePosition;
				return;
			}
			
			Vector3 delta = Input.mousePosition - m_PanStartPosition;

			
			if(delta.sqrMagnitude > m_PanDetect)
			{
				m_WasPanning = true;
				m_DontDoSimpleCreate = true;
				
				//Forfeit whatever bubble we were doing
				ShowBubbleColor(EBubbleState.NORMAL);
				m_MovingBubble = null;
			}
			
			Vector3 sourcePoint = m_PanPosition;
			sourcePoint.z = WORLDDEPTH - Camera.main.transform.position.z;
			
			Vector3 destPoint = Input.mousePosition;
			destPoint.z = WORLDDEPTH - Camera.main.transform.position.z;
			
			sourcePoint = Camera.main.ScreenToWorldPoint(sourcePoint);
			destPoint = Camera.main.ScreenToWorldPoint(destPoint);
			
			// Both screen points are projected to the WORLDDEPTH plane, and their difference is
			// flattened to z 0. This keeps the world point under the pointer.
			Vector3 panDelta = sourcePoint - destPoint;
			panDelta.z = 0;

			Messenger<Vector3>.BroadcastToAllListeners("PanCamera", ref panDelta);
			
			m_PanPosition = Input.mousePosition;
		}
		else
		{
			m_PanPosition = m_PanStartPosition = Vector3.zero;
		}
	}
	
	/// <summary>
	/// Answers a query with the stored pull time by writing into the ref value.
	/// </summary>
	void OnGetLastShoveOff(ref float LastShoveOff)
	{
		LastShoveOff = m_LastShoveOff;
	}
	
	/// <summary>
	/// Lets other code replace the stored pull time used by tap-launches.
	/// </summary>
	void OnSetLastShoveOff(ref float LastShoveOff)
	{
		m_LastShoveOff = LastShoveOff;
	}
}
