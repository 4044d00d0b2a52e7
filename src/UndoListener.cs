/*
 * Undo button that is usable only while the player is not shoved off. Pressing it broadcasts
 * "Undo" and returns to the in-game panel.
 */
using UnityEngine;

public class UndoListener : MonoBehaviour
{
	UIButton					m_Btn;

	void Awake()
	{
		m_Btn = GetComponent<UIButton>();
	}

	public void OnEnable()
	{
		EnableStuff();
	}

	public void OnUndo()
	{
		Messenger.BroadcastToAllListeners("Undo");
		UIPanelManager Panel = this.transform.root.gameObject.GetComponent<UIPanelManager>();
		Panel.BringIn("In-Game-UI-Panel", UIPanelManager.MENU_DIRECTION.Forwards);
	}

	void EnableStuff()
	{
		// Queried on each enable, so the button updates whenever its panel reappears.
		bool isShovedOff = false;
		Messenger<bool>.BroadcastToAllListeners("IsShovedOff", ref isShovedOff);
		m_Btn.controlIsEnabled = !isShovedOff;
		renderer.enabled = !isShovedOff;

	}
}
