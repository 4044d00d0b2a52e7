/*
 * When pressed, brings in the loading panel and attaches a temporary transition delegate to it,
 * which then brings in the goodies select panel through "Panel-Manager".
 */
using UnityEngine;

public class GoodiesLoader : MonoBehaviour {
	
	private UIPanel m_WaitingPanel;
	
	public string m_PanelLoadingName = "Panel-Loading";
	
	private string m_GoodiesUI = "Goodies-Select-Panel";	
	
	public void LoadSceneDelegate(UIPanelBase panel, EZTransition trans) {
		GameObject panelManager = GameObject.Find("Panel-Manager");
		panelManager.GetComponent<UIPanelManager>().BringIn(m_GoodiesUI);
	}		
	
	private void OnPress() {
		if(null == m_WaitingPanel) {
			m_WaitingPanel = GameObject.Find(m_PanelLoadingName).GetComponent<UIPanel>();
		}
		
		// The delegate is added before BringIn so this transition is the one that triggers it.
		m_WaitingPanel.AddTempTransitionDelegate(LoadSceneDelegate);
		m_WaitingPanel.BringIn();
	}
}
