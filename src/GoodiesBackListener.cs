/*
 * On back, dismisses the waiting panel if one named m_WaitingPanelName is found, then dismisses
 * the tab manager's current panel.
 */
using UnityEngine;

public class GoodiesBackListener : MonoBehaviour
{
    public UIPanel m_GoodiesPanel;
    public UIPanelManager m_TabPanel;
    public string m_WaitingPanelName = "Panel-Loading";

    void OnBack()
    {
        // hide waiting screen if gone back
        GameObject Waiting = GameObject.Find(m_WaitingPanelName);
        // GameObject.Find only returns active objects, so a hidden waiting panel gives null and is
        // skipped.
        UIPanel Panel = null != Waiting ? Waiting.GetComponent<UIPanel>() : null;
        if (null != Panel)
        {
            Panel.Dismiss();
        }
        m_TabPanel.CurrentPanel.Dismiss();
    }
}
