/*
 * Shows or hides this object's renderer and button depending on whether the count returned by
 * "GetMOTDCount" reaches _requiredCountForVisible. The count is checked once on enable and again
 * on every "MOTDCountChanged" message. The remaining methods only broadcast increment, decrement
 * and open messages.
 */
using UnityEngine;

public class MOTDCountListener : MonoBehaviour 
{
	private MeshRenderer _render;	
	private UIButton     _button;
	
	/// <summary>
	/// The threshold is inclusive: with the default of 1, a count of 0 hides the object and a count
	/// of 1 or more shows it.
	/// </summary>
	public int _requiredCountForVisible = 1;
	
	private void Awake() {
		_render = GetComponent<MeshRenderer>();
		_button = GetComponent<UIButton>();
	}
	
	private void OnEnable() {
		Messenger.AddListener(gameObject, "MOTDCountChanged", OnMOTDCountChanged);	
		// Checking right away sets the correct state without waiting for the next change message.
		OnMOTDCountChanged();
	}
	
	private void OnDisable() {
		Messenger.RemoveListener(gameObject, "MOTDCountChanged", OnMOTDCountChanged);		
	}
	
	private void OnMOTDCountChanged()
	{
		int count = 0;
		Messenger<int>.BroadcastToAllListeners("GetMOTDCount", ref count);
		
		if(count >= _requiredCountForVisible) {
			ShowSelf();
		} else{
			HideSelf();
		}
	}
	
	private void ShowSelf() {
		// Either component may be absent, so each one is toggled only if it was found in Awake.
		if(null != _render) {
			_render.enabled = true;
		}
		if(null != _button) {
			_button.controlIsEnabled = true;
		}
	}
	
	private void HideSelf() {
		if(null != _render) {
			_render.enabled = false;
		}
		if(null != _button) {
			_button.controlIsEnabled = false;
		}
	}
	
	private void IncrementMOTD()
	{
		Messenger.BroadcastToAllListeners("IncrementCurrentMOTD");
	}
	
	private void DecrementMOTD()
	{
		Messenger.BroadcastToAllListeners("DecrementCurrentMOTD");	
	}
	
	private void SendMOTDOpenNotify()
	{
		Messenger.BroadcastToAllListeners("MOTDOpenNotify");
	}
}
