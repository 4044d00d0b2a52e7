using UnityEngine;
using System.Collections.Generic;

//=================================
// PlayerSelector.cs - script to create the current character
//=================================
public class PlayerSelector : MonoBehaviour {

	/// <summary>
	/// Used only when no listener supplies a prefab through the GetCharacterPrefab broadcast.
	/// </summary>
	public GameObject m_DefaultPrefab;
	
	//=================================
	// Start() -- creates the selected character prefab
	//=================================
	void Start () {
		// Spawns through GetCharacterPrefab, so a skin chosen elsewhere applies from the very
		// first spawn.
		Instantiate( GetCharacterPrefab(), transform.position, transform.rotation );
	}
	
	//====================================================================================
	// OnEnable() -- listen for messages to change the character prefab to spawn
	//====================================================================================	
	void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, "SetSkin", OnSetSkin );	
		Messenger.AddListener( gameObject, "Restart", OnRestart );
	}
	
	//====================================================================================
	// OnDisable() -- Stop listening for messages.
	//====================================================================================	
	void OnDisable()
	{	
		Messenger<int>.RemoveListener( gameObject, "SetSkin", OnSetSkin );
		Messenger.RemoveListener( gameObject, "Restart", OnRestart );
	}
	
	//====================================================================================
	// OnRestart() -- Receives the restart message and switches the prefab if a skin
	//	change is pending.
	//====================================================================================	
	void OnRestart()
	{
		if( m_SwitchSkin )
		{
			// Invoke runs the switch on a later frame, after the other Restart listeners have
			// handled this message.
			Invoke("SwitchToNewPrefab", 0.01f );
			// Cleared so a later restart with no new skin keeps the current character.
			m_SwitchSkin = false;
		}
	}

	//====================================================================================
	// GetCharacterPrefab() -- Broadcast to see if anything else is listening that wants to
	//	change the player's prefab.  If nobody sends a response message back to change prefab
	//	use our default.
	//
	//	Returns: a global player character prefab to spawn.
	//====================================================================================
	GameObject GetCharacterPrefab()
	{
		GameObject PlayerPrefab = null;
		// Any listener may fill PlayerPrefab through the ref. If it is still null afterwards,
		// nobody answered.
		Messenger<GameObject>.BroadcastToAllListeners("GetCharacterPrefab", ref PlayerPrefab );
		if( null == PlayerPrefab )
		{
			PlayerPrefab = m_DefaultPrefab;
			Debug.LogWarning("Using default prefab for player");
		}
				
		return( PlayerPrefab );
	}
	
	/// <summary>
	/// Set while a skin change waits for the player to stop being alive. OnRestart uses it and
	/// clears it.
	/// </summary>
	bool m_SwitchSkin = false;
	
	//====================================================================================
	// OnSetSkin(prefab skin number to change to) -- receive a message from the menu to 
	//	change the player's prefab.  If the player is alive, wait until they die so we
	//	don't break the game, otherwise switch immediately
	//====================================================================================
	void OnSetSkin( ref int Skin )
	{
		bool IsAlive = false;
		// IsAlive stays false when no listener answers, so the switch then happens at once.
		Messenger<bool>.BroadcastToAllListeners( "IsSuccessActive", ref IsAlive );
		if( IsAlive )
		{	
			// Held until the next Restart so the live character is not replaced mid-run.
			m_SwitchSkin = true;
		}	
		else
		{
			Invoke("SwitchToNewPrefab", 0.01f );
		}
	}
		
	//====================================================================================
	// SwitchToNewPrefab() -- Destroy the current player object, and create a new one with
	//	the new prefab - match the details of the old one.
	//====================================================================================
	void SwitchToNewPrefab()
	{	
		//Gather up any objects that need to be destroyed
		List<GameObject> KillList = new List<GameObject>();
		// Listeners add the objects of the current character. All of them are destroyed before the
		// new one spawns at this object's position and rotation.
		Messenger< List<GameObject> >.BroadcastToAllListeners( "GatherForDestroy", ref KillList );
		//Destroy them all.
		foreach( GameObject Killable in KillList )
		{
			Destroy(Killable);
		}
		
		Instantiate( GetCharacterPrefab(), transform.position, transform.rotation );
	}
	
	//====================================================================================
	// OnDrawGizmosSelected() -- Draw a helpful sphere around origin in the editor 
	//====================================================================================
	void OnDrawGizmosSelected()
	{
		Gizmos.DrawSphere( transform.position, 3.0f );
	}
}
