using UnityEngine;

public class GoodiesBackListener : MonoBehaviour
{
    public UIPanel m_GoodiesPanel;
    public UIPanelManager m_TabPanel;
    public string m_WaitingPanelName = "Panel-Loading";

    void OnBack()
    {
        // hide waiting screen if gone back
        UIPanel Panel = GameObject.Find(m_WaitingPanelName).GetComponent<UIPanel>();
        if (null != Panel)
        {
            Panel.Dismiss();
        }
        m_TabPanel.CurrentPanel.Dismiss();
    }
}
