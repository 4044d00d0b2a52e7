using UnityEngine;

//=================================
// ShowGhostedPosition.cs - show/hide the ghosted position when needed.
//	Used for presenting alternative options on launch choice and for replay systems.
//=================================
public class ShowGhostedPosition : MonoBehaviour {
	bool m_ShouldShow = false;
	/// <summary>
	/// Identity means no rotation has been captured yet. LateUpdate leaves the transform alone
	/// until then.
	/// </summary>
	Quaternion m_ParentRotation = Quaternion.identity;
	
	//===================================
	// Start() -- show or hide myself based on my visibility variable
	//===================================
	void Start () 
	{
		renderer.enabled = m_ShouldShow;
	}
	
	//====================================================================================
	// OnEnable() - listen for messages
	//====================================================================================
	void OnEnable()
	{
		Messenger<PlayerInput.ELaunchMode>.AddListener( gameObject, "Launching", OnLaunching );
		Messenger<float>.AddListener( gameObject, "SetGhostedRotation", OnSetGhostedRotation );
		Messenger<float>.AddListener( gameObject, "GetGhostedRotation", OnGetGhostedRotation );
	}
	
	//====================================================================================
	// OnDisable() - remove listening for messages.
	//====================================================================================
	void OnDisable()
	{
		Messenger<PlayerInput.ELaunchMode>.RemoveListener( gameObject, "Launching", OnLaunching );
		Messenger<float>.RemoveListener( gameObject, "SetGhostedRotation", OnSetGhostedRotation );
		Messenger<float>.RemoveListener( gameObject, "GetGhostedRotation", OnGetGhostedRotation );
	}
	
	//===================================
	// OnLaunching(ignored launch mode) - when the player is launching set me to visible again.
	//		The ignored variable is here 'just in case' we want to do something different based
	//		on the launch mode.
	//===================================
	void OnLaunching( ref PlayerInput.ELaunchMode Mode )
	{
		renderer.enabled = true;
		// Captures the parent's world rotation at launch. LateUpdate then holds the ghost there
		// while the parent keeps turning.
		m_ParentRotation  = transform.parent.rotation;
	}
	
	//===================================
	// LateUpdate() -- keep the parent rotation on track.
	//===================================
	void LateUpdate()
	{
		// A captured rotation of exactly identity is treated as none, and the ghost then turns
		// with its parent.
		if( Quaternion.identity != m_ParentRotation )
		{
			transform.rotation = m_ParentRotation;
		}
	}
	
	//===================================
	// OnGetGhostedRotation(Rotation direction) -- send back my rotation in Z.
	//===================================
	void OnGetGhostedRotation( ref float GhostedRotation )
	{
		if( renderer.enabled )
		{
			GhostedRotation = transform.rotation.eulerAngles.z;
		}
		else
		{
			// Zero is reported when the ghost is hidden, so a real rotation of 0 degrees reads the
			// same as hidden.
			GhostedRotation = 0.0f;
		}
	}
	
	//===================================
	// OnSetGhostedRotation( Rotation direction ) -- used by the replay manager, show and
	//	rotate me to the new position from my parent's world rotation.
	//===================================
	void OnSetGhostedRotation( ref float GhostedRotation )
	{
		// Zero is ignored, so a value of 0 from OnGetGhostedRotation leaves the ghost hidden and
		// unchanged.
		if( 0.0f != GhostedRotation )
		{
			m_ShouldShow = true;
			Quaternion TargetRot = Quaternion.Euler(new Vector3( 0.0f, 0.0f, GhostedRotation ) );
			// The signed turn from the parent's world z to the target. For example, a parent at 30
			// and a target at 90 give 60, and the ghost is set to the parent rotation turned by 60.
			float RotAngles = Mathf.DeltaAngle( transform.parent.rotation.eulerAngles.z, TargetRot.eulerAngles.z );
			transform.rotation = transform.parent.rotation;
			transform.Rotate( new Vector3( 0, 0, RotAngles ) );
			// Stored so LateUpdate keeps holding this rotation.
			m_ParentRotation = transform.rotation;
			renderer.enabled = m_ShouldShow;
		}
	}
}
