using UnityEngine;
using System.Collections;

//=================================
// PreviousTrail.cs - script for showing the previous trail when the player gets pushed off course
// (Must be attached to the same GO as the FollowXY script).
//=================================
public class PreviousTrail : FollowXY {

	TrailRenderer m_Trail = null;
	bool m_Follow = false;
	float m_OldTime = 0.0f;
	bool m_Stopped = false;
	
	//====================================================================================
	// Awake() -- Set up the trail before the base class initializes.
	//====================================================================================
	public override void Awake () 
	{
		// Set before base.Awake runs so the base class sees this object as not being a camera.
		m_IAmACamera = false;
		m_Trail = GetComponent<TrailRenderer>();
		// Keeps the inspector trail time so StartFollowing can restore it after zeroing it.
		m_OldTime = m_Trail.time;
		
		base.Awake();
	}
	
	//====================================================================================
	// OnEnable() -- Listen for messages to control tracking
	//====================================================================================
	public override void OnEnable()
	{
		Messenger.AddListener(gameObject, "Fail", OnFail );
		Messenger<Vector3>.AddListener(gameObject, "ShovedOff", OnShovedOff );
		Messenger.AddListener(gameObject, "Success", OnSuccess );
		Messenger.AddListener(gameObject, "Restart", OnRestart );
		
		base.OnEnable();
	}

	//====================================================================================
	// OnDisable() -- Stop listening for messages.
	//====================================================================================
	public override void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "Fail", OnFail );
		Messenger<Vector3>.RemoveListener(gameObject, "ShovedOff", OnShovedOff );
		Messenger.RemoveListener(gameObject, "Success", OnSuccess );
		Messenger.RemoveListener(gameObject, "Restart", OnRestart );
		
		base.OnDisable();
	}
	
	//====================================================================================
	// FollowTarget() -- used to set cinematic so that the player can't interfere.
	//====================================================================================
	protected override void FollowTarget()
	{
		// Cinematic is forced on every call. The base follow runs only while m_Follow is set,
		// which happens only after a shove.
		m_Cinematic = true;
		if( m_Follow )
			base.FollowTarget();	
	}

	//====================================================================================
	// OnFail() -- Pause it.
	//====================================================================================
	void OnFail()
	{
		StartCoroutine(StopFollowing());
	}
	
	//====================================================================================
	// OnRestart() -- show the trail again
	//====================================================================================
	void OnRestart()
	{
		StartCoroutine(StopFollowing());
		// Puts this object's layer back into the main camera's culling mask, undoing
		// StartFollowing. The &31 keeps the shift inside a 32-bit mask: layer 8 gives bit 256.
		Camera.mainCamera.cullingMask |= 1 << (gameObject.layer&31);
		// Replays this object's default animation on every restart.
		animation.Play();
	}

	//====================================================================================
	// OnShovedOff() -- the player got pushed off course.  Start trailing again.
	//
	//		Force: the vector3 direction the player got pushed off course with.
	//====================================================================================
	void OnShovedOff(ref Vector3 Force)
	{
		StartCoroutine(StartFollowing());
	}

	//====================================================================================
	// OnSuccess() -- the player has succeeded, stop trailing at once!
	//====================================================================================
	void OnSuccess()
	{
		StartCoroutine(StopFollowing());
	}

	//====================================================================================
	// StopFollowing() -- wait a frame to let the layers update
	//====================================================================================
	IEnumerator StopFollowing()
	{
		m_Stopped = true;
		m_Follow = false;
		// A very long trail time keeps the trail already drawn from fading while following is
		// stopped.
		m_Trail.time = 9999.0f;
		yield return null;
	}

	//====================================================================================
	// StartFollowing() -- wait a frame to let the layers update then start following
	//====================================================================================
	IEnumerator StartFollowing()
	{
		m_Stopped = false;
		// A zero time clears the old trail before following resumes.
		m_Trail.time = 0.0f;
		// Waits one physics step before hiding the layer and restoring the trail length, unless
		// a stop came in meanwhile.
		yield return new WaitForFixedUpdate();
		if( m_Stopped ) yield break;
		// Removes this object's layer from the main camera's culling mask.
		Camera.mainCamera.cullingMask &= ~(1 << (gameObject.layer&31));
		m_Trail.time = m_OldTime;
		m_Follow = true;
	}
}
