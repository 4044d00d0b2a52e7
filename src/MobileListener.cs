using UnityEngine;

/// <summary>
/// Polls the mobile Back (Escape) and Menu keys every frame.
/// </summary>
public class MobileListener : MonoBehaviour {

	// Update is called once per frame
	void Update () {
		// IOS/Android don't have the same buttons as the PC, so we also
		// need to handle back, menu where appropriate.
		DoMobileUpdate();
	}
	
	void DoMobileUpdate()
	{
		// Back
		if(Input.GetKeyDown (KeyCode.Escape)) 
		{
		}
		// Menu
		if(Input.GetKeyDown (KeyCode.Menu)) 
		{
		}
	}
}
