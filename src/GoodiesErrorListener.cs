/*
 * Shows an error panel whenever a "ShowGoodiesError" message arrives while this component is
 * enabled, using the UIPanelManager on the same GameObject. OnError remembers which panel was
 * showing, brings in m_ErrorPanel, and fills it with the title and body. OnGotoPreviousPanel
 * dismisses the error panel and returns to the remembered panel.
 */
using UnityEngine;

public class GoodiesErrorListener : MonoBehaviour {
	
	public UIPanel m_ErrorPanel;
	
	private UIPanelManager m_MyPanelManager = null;
	/// <summary>
	/// -1 means no panel is remembered; it is set again after each return.
	/// </summary>
	private int m_PreviousPanelIndex = -1;
	
	private void Awake() {
		m_MyPanelManager  = gameObject.GetComponent<UIPanelManager>();
	}
	
	private void OnEnable() {
		Messenger<string,string,bool>.AddListener(gameObject, "ShowGoodiesError", OnError);		
	}
	
	private void OnDisable() {
		Messenger<string,string,bool>.RemoveListener(gameObject, "ShowGoodiesError", OnError);			
	}
	
	public void OnGotoPreviousPanel() {
		if(null != m_MyPanelManager) {
			m_MyPanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
			m_MyPanelManager.BringIn(m_PreviousPanelIndex);
			m_PreviousPanelIndex = -1;
		}
	}

	public void OnError(ref string Title, ref string Body, ref bool Final) {
		
		if(null != m_MyPanelManager) {
			// Save the current panel so we can get back to it later (not the error panel already shown).
			if(m_ErrorPanel != m_MyPanelManager.CurrentPanel) {
				m_PreviousPanelIndex = m_MyPanelManager.CurrentPanel.index;
			}
			
			// Show the error
			m_MyPanelManager.BringIn(m_ErrorPanel.index);

			SpriteText[] textFields = m_ErrorPanel.GetComponentsInChildren<SpriteText>();
			// Relies on the child order GetComponentsInChildren returns: the first SpriteText
			// takes the title and the second takes the body.
			textFields[0].Text = Title;
			textFields[1].Text = Body;

			UIButton btn = m_ErrorPanel.GetComponentInChildren<UIButton>();
			// A final error hides and disables the panel's first UIButton, so it can't be pressed.
			btn.renderer.enabled = !Final;
			btn.controlIsEnabled = !Final;
		}
	}
}
