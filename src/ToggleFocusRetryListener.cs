/*
 * Swaps a focus button for a retry button. "ShovedOff" plays the animation and swaps them halfway
 * through, "Restart" swaps them back, and "Success" or "Fail" hide both. m_Showing remembers which
 * button should show, so OnEnable restores it without animating. "Restart" is registered in Awake
 * and removed in OnDestroy, so it is heard even while the object is inactive.
 */
using UnityEngine;
using System.Collections;

public class ToggleFocusRetryListener : MonoBehaviour
{
	public UIButton	m_FocusBtn;
	public UIButton	m_RetryBtn;

	bool			m_Showing = true;

	void Awake()
	{
		Messenger.AddListener(this.gameObject, "Restart", OnRestart);
	}

	// Use this for initialization
	void OnEnable()
	{
		Messenger<Vector3>.AddListener(this.gameObject, "ShovedOff", OnShovedOff);
		Messenger.AddListener(this.gameObject, "Success", OnSuccess);
		Messenger.AddListener(this.gameObject, "Fail", OnFail);
		EnableButton(m_RetryBtn, false);
		if (!m_Showing)
		{
			StartCoroutine(ShowFocus( false, true ));
		}
		else
		{
			EnableButton(m_FocusBtn, true);
		}
	}

	void OnDestroy()
	{
		Messenger.RemoveListener(this.gameObject, "Restart", OnRestart);
	}

	void OnDisable()
	{
		Messenger<Vector3>.RemoveListener(this.gameObject, "ShovedOff", OnShovedOff);
		Messenger.RemoveListener(this.gameObject, "Success", OnSuccess);
		Messenger.RemoveListener(this.gameObject, "Fail", OnFail);
	}

	void OnShovedOff(ref Vector3 Force)
	{
		StartCoroutine(ShowFocus(false, false));
	}

	void OnSuccess()
	{
		ShowButtons(false);
	}

	void OnFail()
	{
		ShowButtons(false);
	}

	void OnRestart()
	{
		if (gameObject.active)
		{
			StartCoroutine(ShowFocus(true, false));
		}
		else
		{
			m_Showing = true;
		}
	}

	IEnumerator ShowFocus(bool Show, bool SkipAnim)
	{
		// The state is set before the animation wait, so a disable during the wait still leaves
		// the right state for OnEnable.
		m_Showing = Show;

		if (!SkipAnim)
		{
			animation.Play();
			// Waiting half the clip swaps the buttons at the animation's midpoint.
			yield return new WaitForSeconds(animation.clip.length / 2.0f);
		}

		EnableButton(m_FocusBtn, Show);
		EnableButton(m_RetryBtn, !Show);

		yield return null;
	}

	void ShowButtons(bool Show)
	{
		EnableButton(m_FocusBtn, Show);
		EnableButton(m_RetryBtn, false);
	}

	/// <summary>
	/// Both hides the button and disables its input.
	/// </summary>
	void EnableButton(UIButton Btn, bool Enabled)
	{
		Btn.gameObject.active = Enabled;
		Btn.controlIsEnabled = Enabled;
	}
}
