/*
 * Hides and disables its button when a level ends in success or failure. It restores the button on
 * restart or whenever the object is enabled.
 */
using UnityEngine;

public class SuccessHideListener : MonoBehaviour {

	UIButton m_Btn;

	void Awake()
    {
		m_Btn = GetComponent<UIButton>();
    }

	private void OnEnable()
    {
        Messenger.AddListener(gameObject, "Success", OnSuccess);
        // Fail goes to the same handler as Success, since both hide the button.
        Messenger.AddListener(gameObject, "Fail",    OnSuccess);
        Messenger.AddListener(gameObject, "Restart", OnRestart);
        // Enabling always starts the button visible and clickable, whatever state it had when
        // disabled.
        m_Btn.controlIsEnabled = true;
        renderer.enabled = true;
    }
    private void OnDisable()
	{
		Messenger.RemoveListener( gameObject, "Success", OnSuccess );
		Messenger.RemoveListener( gameObject, "Fail",    OnSuccess );
		Messenger.RemoveListener( gameObject, "Restart", OnRestart );
	}

	private void OnSuccess()
    {
        m_Btn.controlIsEnabled = false;
        renderer.enabled = false;
    }
    private void OnRestart()
	{
        m_Btn.controlIsEnabled = true;
        renderer.enabled = true;
	}
}
