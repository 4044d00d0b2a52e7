/*
 * Waits for a DisplayUI message, then after 0.1 seconds brings in the help panel on the scene's
 * Panel-Manager and, 0.5 seconds later, activates the hints object; disabling it calls Dismiss on
 * any manager it found.
 */
using UnityEngine;

public class AutoDisplayHelp : MonoBehaviour
{
    public int m_HelpPanelIndex = 4;
    public GameObject m_HintsObject;

    UIPanelManager m_ManagerComp = null;

    void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, "DisplayUI", OnDisplayUI);
    }
 
    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, "DisplayUI", OnDisplayUI);
        if (null != m_ManagerComp)
        {
            m_ManagerComp.Dismiss();
        }
    }
    
    /// <summary>
    /// Show is ignored; Invoke finds DisplayHelpPanel by its name, so renaming that method stops it
    /// from being called.
    /// </summary>
    void OnDisplayUI(ref bool Show)
    {
        Invoke("DisplayHelpPanel", 0.1f);
    }

    void DisplayHelpPanel()
    {
        GameObject Manager = GameObject.Find("Panel-Manager");
        if (null != Manager)
        {
            m_ManagerComp = Manager.GetComponent<UIPanelManager>();
            m_ManagerComp.BringIn(m_HelpPanelIndex);
        }
        if (null != m_HintsObject)
        {
            Invoke("UnhideHints", 0.5f);
        }
    }

    void UnhideHints()
    {
        m_HintsObject.SetActiveRecursively(true);
    }
};
