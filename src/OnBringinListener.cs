/*
 * While enabled, pauses the world and requests a game-state save, and disabling unpauses it. With
 * m_DismissOnExtras set, activating an extra moves the panel manager back a step.
 */
using UnityEngine;

public class OnBringinListener : MonoBehaviour {

    public bool m_DismissOnExtras = false; // Overlay

	void OnEnable()
    {
		bool bTrue = true;
        Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref bTrue);
		Messenger.BroadcastToAllListeners("SaveGameState");
        // The flag is read again in OnDisable, so it should stay unchanged while enabled for the
        // removal to match the add.
        if( m_DismissOnExtras )
        {
            Messenger<int>.AddListener(gameObject, "ActivateExtra", OnActivateExtra);
        }
    }
	void OnDisable()
    {
		bool bFalse = false;
        Messenger<bool>.BroadcastToAllListeners("PauseWorld", ref bFalse);
        if( m_DismissOnExtras )
        {
            Messenger<int>.RemoveListener(gameObject, "ActivateExtra", OnActivateExtra);
        }
    }
    void OnActivateExtra(ref int Extra)
    {
        // Delayed by 0.01 seconds instead of moving back inside the broadcast.
        Invoke("DismissPanel", 0.01f);
    }
    void DismissPanel()
    {
        // Acts only when the parent holds a UIPanel and an object named Panel-Manager exists.
        if( null != transform.parent )
        {
            UIPanel panel = transform.parent.gameObject.GetComponent<UIPanel>();
            if( null != panel )
            {
                GameObject o = GameObject.Find("Panel-Manager");
                if( null != o ) 
                {
                    UIPanelManager PanelControl = o.GetComponent<UIPanelManager>();
                    PanelControl.MoveBack();
                }
            }
        }
    }
}
