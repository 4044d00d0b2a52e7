/*
 * Reacts to Fail by broadcasting SaveGameState at once and then, after m_FailDelay seconds, either
 * pausing the world and showing this object's UIPanel through the root's UIPanelManager, or
 * returning that manager to panel 0 and broadcasting Restart.
 */
using UnityEngine;

public class FailListener : MonoBehaviour
{
    public bool m_ShowPanel = false;
    public float m_FailDelay = 1.0f;

    void OnEnable()
    {
        Messenger.AddListener(gameObject, "Fail", OnFail);
    }
 
    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "Fail", OnFail);
    }

    void OnFail()
    {
        Messenger.BroadcastToAllListeners("SaveGameState");
        Invoke("ShowFailPanel", m_FailDelay);
    }

    void ShowFailPanel()
    {
        if (m_ShowPanel)
        {
            bool Pause = true;
            Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref Pause);
            UIPanel ShowPanel = GetComponent<UIPanel>();
            UIPanelManager manager = transform.root.gameObject.GetComponent<UIPanelManager>();
            manager.BringIn(ShowPanel.index);
        }
        else
        {
            UIPanelManager manager = transform.root.gameObject.GetComponent<UIPanelManager>();
            // BringIn is skipped when panel 0 is already current, so it is not brought in a second
            // time before the restart.
            if (manager.CurrentPanel.index != 0)
            {
                manager.BringIn(0);
            }
            Messenger.BroadcastToAllListeners("Restart");
        }
    }
}
