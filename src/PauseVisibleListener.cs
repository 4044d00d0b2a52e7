/*
 * Hides this object and its children on ShovedOff and shows them again on Restart.
 */
using UnityEngine;

public class PauseVisibleListener : MonoBehaviour {
	void Awake()
	{
		// Registered in Awake and removed only in OnDestroy, so Restart still reaches the object
		// while it is inactive.
		Messenger.AddListener( gameObject, "Restart", OnRestart );	
	}
	private void OnEnable()
	{
		Messenger<Vector3>.AddListener( gameObject, "ShovedOff", OnShovedOff );	
	}
	private void OnDestroy()
	{
		Messenger.RemoveListener( gameObject, "Restart", OnRestart );	
	}
    private void OnDisable()
	{
		Messenger<Vector3 >.RemoveListener( gameObject, "ShovedOff", OnShovedOff );	
	}
    private void OnShovedOff(ref Vector3 Force)
	{
		gameObject.SetActiveRecursively(false);
	}
	private void OnRestart()
	{
		gameObject.SetActiveRecursively(true);
	}
}
