using UnityEngine;

//=================================
// RestartableObject.cs - script attached to prefabs that are moved and need to be reset
//	when the player restarts a level.
//=================================
public class RestartableObject : MonoBehaviour {
	
	protected Vector3 m_OrigPos = Vector3.zero;
	protected Quaternion m_OrigRot = Quaternion.identity;
	/// <summary>
	/// A zero value counts as unset. Start fills it from the transform, and a clone receives it
	/// from CloneMe.
	/// </summary>
	protected Vector3 m_OrigScale = Vector3.zero;
	public bool m_InformCamera = false;
	public BasicEffect m_RestartEffect = null;
	public bool m_PlayRestartIfParent = false;
	
	GameObject m_Clone;
	GameObject m_Parent = null;
	Transform m_SuperParent = null;
	
	//====================================================================================
	// Awake() -- Register for the restart message.
	//====================================================================================
	void Awake () 
	{
		// Registered in Awake and removed only in OnDestroy, so the listener stays while the
		// object is deactivated.
		Messenger.AddListener( gameObject, "Restart", OnRestart );
	}
	
	//====================================================================================
	// Start() -- create a clone of this item that we can use to reset it back to this 
	//	spot when the player restarts the level.
	//====================================================================================
	void Start ()
	{
		// The clone has m_Parent set before its Start runs, so it skips cloning while it waits.
		// OnRestart clears m_Parent first, so the activated clone then makes a new spare.
		if( null == m_Parent )
		{
			// An object placed exactly at the world origin, or at identity rotation, counts as
			// unset and takes its current transform.
			if( m_OrigPos == Vector3.zero )
			{
				m_OrigPos = transform.position;
			}
			if( m_OrigRot == Quaternion.identity )
			{
				m_OrigRot = transform.rotation;
			}
			if( m_OrigScale == Vector3.zero )
			{
				m_OrigScale = transform.localScale;
			}
			
			m_SuperParent = transform.parent;
			
			CloneMe();
			
			if(m_InformCamera)
			{
				Transform Me = transform;
				Messenger<Transform>.BroadcastToAllListeners("FollowMe", ref Me);
			}
		}
	}
	
	//====================================================================================
	// CloneMe() -- Create a clone of this object.  Turn it off, pass it our variables,
	//	deal with it's parent, and set all other fields to match ours.
	//====================================================================================
	void CloneMe()
	{
		//Clone ourselves
		m_Clone = Instantiate(gameObject, m_OrigPos, m_OrigRot) as GameObject;
		// Parented before the scale is set, so localScale is relative to the same top parent.
		m_Clone.transform.parent = m_SuperParent;
		m_Clone.transform.localScale = m_OrigScale;
		// The spare stays inactive in the original pose until a restart.
		m_Clone.SetActiveRecursively(false);
		
		//Tell the clone who its parents are
		RestartableObject CloneRO = m_Clone.GetComponent<RestartableObject>();
		// The clone remembers the live object so its OnRestart can destroy it.
		CloneRO.SetParent(gameObject);
		CloneRO.SetSuperParent(m_SuperParent);
		CloneRO.enabled = true;
		
		//Now set the clone up.
		CloneRO.m_OrigRot = m_OrigRot;
		CloneRO.m_OrigPos = m_OrigPos;
		CloneRO.m_OrigScale = m_OrigScale;
	}
	
	//====================================================================================
	// OnDestroy() -- Stop listening for messages.
	//====================================================================================
	void OnDestroy()
	{
		Messenger.RemoveListener( gameObject, "Restart", OnRestart );
	}
	
	//====================================================================================
	// SetParent(gameObject for parent) -- Set the direct parent of this object so it can
	//	be destroyed when this object is restored.
	//
	//	Obj: gameObject to set as parent
	//====================================================================================
	public void SetParent( GameObject Obj )
	{
		m_Parent = Obj;
	}
	
	//====================================================================================
	// SetSuperParent(Transform on top of all) -- Set the topmost world parent so that we
	//	can reattach to it and avoid mod off the parents transform bugs.
	//
	//	Obj: transform to set as the topmost parent
	//====================================================================================	
	public void SetSuperParent( Transform Obj )
	{
		m_SuperParent = Obj;
	}
	
	//====================================================================================
	// OnRestart() -- received the restart message - destroys the parent  if it exists (
	//	does not destroy the parent clone), turns on this object, and parents it - all this
	//	is so that we don't get mod off parent XFORM bugs.  Without this gimmick objects
	//	that are parented and change during their lifetime cannot be properly reset.
	//====================================================================================
	void OnRestart()
	{
		// Only a spare has a parent. True means this copy is replacing a used one.
		bool PlayParentRestart = null != m_Parent;
		if( PlayParentRestart )
		{
			Destroy(m_Parent);
			m_Parent = null;
		}
		
		// The live original is active and skips this. Turning the spare on runs its Start, which
		// leaves one live copy and one fresh spare after each restart.
		if( !gameObject.active )
		{
			RecursiveDeepActivation(transform);
			
			// The effect plays when no parent was destroyed, or for a replacing spare when
			// m_PlayRestartIfParent is set.
			if( (false == PlayParentRestart) || (m_PlayRestartIfParent) )
			{
				if( null != m_RestartEffect )
				{
					BasicEffect.PlayEffect( gameObject, m_RestartEffect );
				}
			}
		}
	}
	
	//====================================================================================
	// RecursiveDeepActivation(transform of object to activate) -- activates all objects
	//	in the hierarchy - used to restore any objects in the scene that were disabled 
	//	as part of scripting functions like frost.
	//
	//	trans: Transform handle so we can go spelunking...
	//====================================================================================
	void RecursiveDeepActivation( Transform trans )
	{
		// Activates every descendant, including ones switched off on purpose.
		trans.gameObject.active = true;
		
		foreach (Transform child in trans)
		{
			RecursiveDeepActivation(child);
		}
	}
}
