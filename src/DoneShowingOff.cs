/*
 * Brings in m_StartPanel on this object's UIPanelManager whenever a DisplayUI message arrives,
 * whatever its Show value.
 */
using UnityEngine;

public class DoneShowingOff : MonoBehaviour
{

    public UIPanel m_StartPanel;

    UIPanelManager m_PanelManager;

    // Use this for initialization
    void Awake()
    {
        m_PanelManager = GetComponent<UIPanelManager>();
    }

    void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "DisplayUI", OnDisplayUI);
    }
 
    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "DisplayUI", OnDisplayUI);
    }
    
    void OnDisplayUI(ref bool Show)
    {
        // Needs m_StartPanel assigned and a UIPanelManager on the same object.
        m_PanelManager.BringIn(m_StartPanel.index);
    }

}
