using UnityEngine;
using System.Collections;

public class GotoLevelSelect : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives scene loads: the first Start does nothing, and later ones jump
	/// straight to the button's panel.
	/// </summary>
	public static bool m_BeenHereDoneThat = false;

	private UIBtnChangePanel m_Btn;
	
	private IEnumerator Start()
	{
		// Get sprite object
		m_Btn = GetComponent<UIBtnChangePanel>();
		
		// Fixes some weird texture sizing error, wait for one frame.
		yield return null;

		if(!m_BeenHereDoneThat) {
			m_BeenHereDoneThat = true;
		} else {
			m_Btn.panelManager.BringIn(m_Btn.panel, UIPanelManager.MENU_DIRECTION.Forwards);
		}
	}
}
