/*
 * Quits the application when its OnQuit method is called.
 */
using UnityEngine;

public class QuitListener : MonoBehaviour {
	public void OnQuit()
	{
		Application.Quit();
	}
}
