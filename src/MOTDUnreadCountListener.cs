/*
 * Shows a badge with the unread message count, asking for the count on enable and on each
 * unread-count change. When the count is zero it hides the renderers and disables the button.
 */
using UnityEngine;

public class MOTDUnreadCountListener : MonoBehaviour {
	public SpriteText _SpriteTextUnreadCount = null;
	
	MeshRenderer[] _render = null;
	UIButton       _button = null;
	
	void Awake()
		{
			// Passing true includes inactive children, so renderers under inactive objects are
			// toggled too.
			_render = GetComponentsInChildren<MeshRenderer>(true);
			_button = GetComponent<UIButton>();
		}
	
	private void OnEnable()
	{
		Messenger.AddListener(gameObject, "UnreadMOTDCountChanged", CheckForMOTDStatus);
		CheckForMOTDStatus();
	}
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "UnreadMOTDCountChanged", CheckForMOTDStatus);
	}
	
	private void CheckForMOTDStatus()
	{
		int _UnreadMOTDCount = 0;
		Messenger<int>.BroadcastToAllListeners("GetUnreadMOTDCount", ref _UnreadMOTDCount);
		if(_UnreadMOTDCount > 0)
		{
			ShowSelf();	
			if(null != _SpriteTextUnreadCount)
			{
				// Assigns only when the text differs, so a count of 3 writes 3 once.
				if(_SpriteTextUnreadCount.Text != _UnreadMOTDCount.ToString())
				{
					_SpriteTextUnreadCount.Text = _UnreadMOTDCount.ToString();
				}
			}
		}
		else
		{
			// remove the read update from the mail
			HideSelf();
		}
	}
	
	private void ShowSelf()
	{
		foreach(MeshRenderer mr in _render)
		{
			mr.enabled = true;	
		}
		if(null != _button)
		{
			_button.controlIsEnabled = true;
		}
	}
	
	private void HideSelf()
	{
		foreach(MeshRenderer mr in _render)
		{
			mr.enabled = false;	
		}
		if(null != _button)
		{
			_button.controlIsEnabled = false;
		}
	}
}
