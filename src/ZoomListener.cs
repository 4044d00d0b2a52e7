/*
 * Zoom toggle button. Pressing it broadcasts "Zoom", and "ZoomLevel" sets its toggle state. A
 * shove-off hides and disables it until "Restart". "Restart" is handled from Awake to OnDestroy,
 * so it is heard while inactive, and m_Enabled is reapplied in OnEnable.
 */
using UnityEngine;

public class ZoomListener : MonoBehaviour
{
	UIStateToggleBtn				m_Btn;
	bool							m_Enabled = true;

	void Awake()
	{
		m_Btn = GetComponent<UIStateToggleBtn>();
		Messenger.AddListener(this.gameObject, "Restart", OnRestart);
	}
	
	void OnPress() 
	{
		Messenger.BroadcastToAllListeners("Zoom");
  	}
	
	void OnDestroy()
	{
		Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);
	}

	public void OnEnable()
	{
		Messenger<Vector3>.AddListener(this.gameObject, "ShovedOff", OnShovedOff);
		Messenger<int>.AddListener(this.gameObject, "ZoomLevel", OnZoomLevel);
		EnableButton(m_Btn, m_Enabled);
	}

	public void OnDisable()
	{
		Messenger<Vector3>.RemoveListener(this.gameObject, "ShovedOff", OnShovedOff);
		Messenger<int>.RemoveListener(this.gameObject, "ZoomLevel", OnZoomLevel);
	}

	void OnZoomLevel(ref int ZoomLevel)
	{
		// The received level is used directly as the toggle's state index.
		m_Btn.SetToggleState(ZoomLevel);
	}

	void OnShovedOff(ref Vector3 Force)
	{
		m_Enabled = false;
		EnableButton(m_Btn, m_Enabled);
	}

	void OnRestart()
	{
		m_Enabled = true;
		EnableButton(m_Btn, m_Enabled);
	}

	void EnableButton(UIStateToggleBtn Btn, bool Enabled)
	{
		Btn.renderer.enabled = Enabled;
		Btn.controlIsEnabled = Enabled;
	}
}
