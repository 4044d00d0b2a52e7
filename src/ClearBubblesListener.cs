/*
 * On press, broadcasts Restart and Deflate, moves the root's UIPanelManager forwards to
 * In-Game-UI-Panel, and only then broadcasts ClearLevel.
 */
using UnityEngine;

public class ClearBubblesListener : MonoBehaviour
{
    void OnPress()
    {
        Messenger.BroadcastToAllListeners("Restart");
        Messenger.BroadcastToAllListeners("Deflate");
        UIPanelManager Manager = transform.root.gameObject.GetComponent<UIPanelManager>();
        Manager.BringIn("In-Game-UI-Panel", UIPanelManager.MENU_DIRECTION.Forwards);
        Messenger.BroadcastToAllListeners("ClearLevel");
    }
}
