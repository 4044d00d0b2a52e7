/*
 * Broadcasts Restart, then brings in the in-game panel through the UIPanelManager on the root
 * object.
 */
using UnityEngine;

public class PlayAgainListener : MonoBehaviour {
	public void OnRestart()
	{
		Messenger.BroadcastToAllListeners("Restart");
		UIPanelManager PanelManager = transform.root.gameObject.GetComponent<UIPanelManager>();
		PanelManager.BringIn("In-Game-UI-Panel", UIPanelManager.MENU_DIRECTION.UNSPECIFIED);
	}
}
