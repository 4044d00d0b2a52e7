/*
 * Drives a camera in the XY plane with three zoom depths. Start runs an intro that holds the view
 * at the centre of the bounds. After 2.5 seconds or a mouse press, FinishIntro enables following
 * and, for a camera, broadcasts DisplayUI once motion settles. Pan, centre, follow and zoom
 * messages, and FollowTarget each LateUpdate, choose a destination through SetCameraPosition,
 * which clamps it to bounds adjusted for the visible area. The transform is then eased toward that
 * destination.
 */
using UnityEngine;
using System.Collections;

public class FollowXY : MonoBehaviour
{
	public Vector3 m_CameraBoundsMin = new Vector3(-1000.0f, -1000.0f, -350.0f);
	public Vector3 m_CameraBoundsMax = new Vector3(1000.0f, 1000.0f, -170.0f);
	public float m_MovementDamping = 0.3f;
	public Transform m_FollowTarget = null;
	public bool m_SmoothPanning = false;

	private Vector3 m_InitialOffset
	= Vector3.zero;

	private Vector3 m_LastLocation
	= Vector3.zero;

	private bool m_Followed = false;

	protected bool m_Cinematic = false;

	private Vector3 m_CameraDest
	= Vector3.zero;

	private Vector3 m_CameraVelocity = Vector3.zero;

	private bool m_Ready = false;

	protected bool m_IAmACamera = true;

	private float m_InitX;
	private float m_InitY;
	
	private int m_ZoomLevel; 

	public virtual void Awake()
	{
		m_LastLocation = m_InitialOffset
					   = m_CameraDest
					   = transform.localPosition;

		// Visible world width and height on the z = 0 plane at the starting depth;
		// SetCameraPosition compares later view sizes against them.
		Vector3 Bottom = Camera.main.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, -1.0f * transform.position.z));
		Vector3 Top = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, -1.0f * transform.position.z));

		m_InitX = Top.x - Bottom.x;
		m_InitY = Top.y - Bottom.y;
	}

	private void UpdateZoomLevel()
	{
		Messenger<int>.BroadcastToAllListeners("ZoomLevel", ref m_ZoomLevel);
	}

	public virtual void Start()
	{
		StartCoroutine(ZoomToFollow());
	}
		
	protected virtual IEnumerator ZoomToFollow()
	{
		// Starts at the middle of the XY bounds and the far Z limit; the default bounds give (0,
		// 0, -350).
		Vector3 StartPos = new Vector3(
			  m_CameraBoundsMin.x
			+ (
				  m_CameraBoundsMax.x
				- m_CameraBoundsMin.x
			  ) / 2.0f
			,
			  m_CameraBoundsMin.y
			+ (
				  m_CameraBoundsMax.y
				- m_CameraBoundsMin.y
			  ) / 2.0f
			,
			m_CameraBoundsMin.z);

		m_Cinematic = true;
		m_CameraDest = m_LastLocation = StartPos;
		SetCameraPosition(StartPos, false);

		yield return new WaitForSeconds(2.5f);

		// A click during the wait has already finished the intro.
		if( false == m_Ready )
		{
			StartCoroutine(FinishIntro());
		}
	}

	private IEnumerator FinishIntro()
	{
		// Set first so the mouse check in LateUpdate cannot start a second copy.
		m_Ready = true;
		m_Cinematic = false;

		yield return new WaitForSeconds(0.1f);

		Vector3 CurPos = transform.position;

		yield return null;

		float diff = (CurPos-transform.position).sqrMagnitude;

		// Samples every 0.1 seconds until the camera moves less than one unit between samples,
		// then shows the UI.
		while ( diff > 1.0f )
		{
			CurPos = transform.position;
			yield return new WaitForSeconds(0.1f);

			diff = (CurPos-transform.position).sqrMagnitude;
		}

		bool Show = true;
		if( m_IAmACamera )
		{
			Messenger<bool>.BroadcastToAllListeners("DisplayUI", ref Show);
		}
	}

	public void LateUpdate()
	{
		FollowTarget();

		// skip intro
		if ( false == m_Ready && Input.GetMouseButton(0) )
		{
			StartCoroutine(FinishIntro());
		}
	}

	//
	// UnityEngine.MonoBehaviour overrides
	// 

	public virtual void OnEnable()
	{
		Messenger<Vector3>.AddListener(
			this.gameObject,
			"PanCamera",
			OnPanCamera);

		Messenger<Vector3>.AddListener(
			this.gameObject,
			"CenterCamera",
			OnCenterCamera);

		Messenger<Transform>.AddListener(
			this.gameObject,
			"FollowMe",
			OnFollowMe);

		Messenger.AddListener(
			this.gameObject,
			"Zoom",
			OnZoom);
	}

	public virtual void OnDisable()
	{
		Messenger<Vector3>.RemoveListener(
			this.gameObject,
			"PanCamera",
			OnPanCamera);
		
		Messenger<Vector3>.RemoveListener(
			this.gameObject,
			"CenterCamera",
			OnCenterCamera);

		Messenger<Transform>.RemoveListener(
			this.gameObject,
			"FollowMe",
			OnFollowMe);

		Messenger.RemoveListener(
			this.gameObject,
			"Zoom",
			OnZoom);
	}

	private void OnZoom()
	{
		// Cycles 0, 2, 1, 0: level 2 is the far Z limit, 1 the near limit and 0 the starting
		// depth.
		m_ZoomLevel--;
		if( m_ZoomLevel > 2 ) m_ZoomLevel = 0;
		if( m_ZoomLevel < 0 ) m_ZoomLevel = 2;

		float ZMovement = 0.0f;
		switch (m_ZoomLevel)
		{
		case 0:ZMovement = m_InitialOffset.z;
			break;
		case 1:ZMovement = m_CameraBoundsMax.z;
			break;
		case 2:ZMovement = m_CameraBoundsMin.z;
			break;
		}

		UpdateZoomLevel();
		Vector3 Dest = new Vector3(m_CameraDest.x, m_CameraDest.y, ZMovement);
		SetCameraPosition(Dest, true);
	}

	// 
	// Event handlers
	//

	private void OnFollowMe(ref Transform Follow)
	{
		m_Cinematic = false;
		m_FollowTarget = Follow;
	}

	private void OnPanCamera(ref Vector3 Pan)
	{
		// Pans are ignored while following moved the camera this frame or during a cinematic.
		if( !m_Followed && !m_Cinematic )
		{
			SetCameraPosition(
				new Vector3(
				m_CameraDest.x + Pan.x,
				m_CameraDest.y + Pan.y,
				m_CameraDest.z + Pan.z),
				m_SmoothPanning);
		}
	}

	private void OnCenterCamera(ref Vector3 Pos)
	{
		Vector3 Dest = Pos;

		// A zero position with a target recentres on it at the starting offset and resets zoom;
		// any other position drops the target and blocks panning as a cinematic.
		if( Vector3.zero == Dest && null != m_FollowTarget)
		{
			Dest = m_InitialOffset;
			Dest.x += m_FollowTarget.position.x;
			Dest.y += m_FollowTarget.position.y;

			m_ZoomLevel = 0;
			UpdateZoomLevel();
		} else {
			m_Cinematic = true;
			m_FollowTarget = null;
		}

		SetCameraPosition(Dest, true);
	}

	// 
	// Internals
	// 

	protected virtual void FollowTarget()
	{
		// Nothing moves until the intro is finished.
		if( !m_Ready ) return;

		m_Followed = false;
		if( null != m_FollowTarget )
		{
			Vector3 Dest = m_InitialOffset;
			Dest.x += m_FollowTarget.position.x;
			Dest.y += m_FollowTarget.position.y;

			// Destination and zoom reset only when the target moved, so m_Followed marks the
			// frames where following overrides panning.
			if( Dest != m_LastLocation )
			{
				m_LastLocation = Dest;
				m_Followed = true;
				m_ZoomLevel = 0;
				UpdateZoomLevel();
				SetCameraPosition(Dest, true);
			}
		}

		// Eases toward the destination every frame, with m_MovementDamping as the smoothing time.
		transform.position = Vector3.SmoothDamp(
			transform.position,
			m_CameraDest,
			ref m_CameraVelocity,
			m_MovementDamping);
	}

	private void SetCameraPosition(Vector3 Position, bool Smoothing)
	{

		if ( Position.z < m_CameraBoundsMin.z )
			Position.z = m_CameraBoundsMin.z;

		if ( Position.z > m_CameraBoundsMax.z )
			Position.z = m_CameraBoundsMax.z;			

		// This reduces to -Position.z, the distance from the new depth to the z = 0 plane.
		float ZPerspectiveDiff = (transform.position.z + (Position.z - transform.position.z)) * -1.0f;
		Vector3 Bottom = Camera.main.ViewportToWorldPoint(new Vector3(0.0f, 0.0f, ZPerspectiveDiff));
		Vector3 Top = Camera.main.ViewportToWorldPoint(new Vector3(1.0f, 1.0f, ZPerspectiveDiff));

		float ScreenWidth = (Top.x - Bottom.x);
		float ScreenHeight = (Top.y - Bottom.y); 

		// Equals half the change in view width: with m_InitX 400 and a width of 300, bounds widen
		// by 50 per side, so -1000..1000 becomes -1050..1050; a wider view narrows them.
		float WidthInc = (1.0f - (ScreenWidth / m_InitX))*m_InitX * 0.5f;
		// The full height difference is applied to the lower bound only.
		float HeightInc = (1.0f - (ScreenHeight / m_InitY))*m_InitY;

		Vector3 CameraBoundsMin = m_CameraBoundsMin;
		Vector3 CameraBoundsMax = m_CameraBoundsMax;
		CameraBoundsMin.x -= WidthInc;
		CameraBoundsMax.x += WidthInc;

		CameraBoundsMin.y -= HeightInc;

		Position.x = Mathf.Clamp(Position.x, CameraBoundsMin.x, CameraBoundsMax.x);
		Position.y = Mathf.Clamp(Position.y, CameraBoundsMin.y, CameraBoundsMax.y);

		m_CameraDest = Position;

		// Without smoothing the camera jumps; otherwise FollowTarget eases it there once the intro
		// is done.
		if( !Smoothing )
		{
			transform.position = m_CameraDest;
		}
	}
}
