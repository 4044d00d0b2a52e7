/*
 * On press, asks CenterCamera listeners to center on the world origin.
 */
using UnityEngine;

public class FocusListener : MonoBehaviour
{
    public void OnPress()
    {
        Vector3 Position = Vector3.zero;
        Messenger<Vector3>.BroadcastToAllListeners("CenterCamera", ref Position);
    }
}
