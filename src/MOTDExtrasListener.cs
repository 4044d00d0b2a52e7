/*
 * Shows this object's child renderers and its button only while the current message has a
 * non-empty extra string from "GetCurrentMOTDExtra". The string is fetched again on every
 * "CurrentMOTDChanged" message. ProcessMOTDExtra opens the stored extra as a URL.
 */
using UnityEngine;

public class MOTDExtrasListener : MonoBehaviour
{
	private MeshRenderer[]  _render;	
	private UIButton     	_button;
	private string			_MOTDExtra;
	
	private void Awake() {
		// Passing true also collects renderers on inactive children, so they are toggled as well.
		_render = GetComponentsInChildren<MeshRenderer>(true);
		_button = GetComponent<UIButton>();
	}
	
	private void OnEnable() {
		Messenger.AddListener(gameObject, "CurrentMOTDChanged", OnCurrentMOTDChanged);	
		OnCurrentMOTDChanged();
	}
	
	private void OnDisable() {
		Messenger.RemoveListener(gameObject, "CurrentMOTDChanged", OnCurrentMOTDChanged);		
	}
	
	private void OnCurrentMOTDChanged()
	{
		// Resetting to null first keeps a stale extra from surviving a query that returns nothing.
		_MOTDExtra = null;
		Messenger<string>.BroadcastToAllListeners("GetCurrentMOTDExtra", ref _MOTDExtra);
		
		if(!string.IsNullOrEmpty(_MOTDExtra)) {
			ShowSelf();
		} else{
			HideSelf();
		}
	}
	
	private void ProcessMOTDExtra() {
		// After ShowSelf has split a "label|target" string, this opens only the part after the
		// bar.
		Application.OpenURL(_MOTDExtra);	
	}
	
	private void ShowSelf() {
		foreach(MeshRenderer mr in _render) {
			mr.enabled = true;
		}
		if(null != _button) {
			// The more interesting bit - one can configure the text per MOTD!
			if(_MOTDExtra.Contains("|")) {
				// For example, "Read more|target" sets the button text to "Read more" and keeps
				// "target"; any pieces after the second one are dropped.
				string[] arr = _MOTDExtra.Split('|');
				_MOTDExtra = arr[1];
				_button.Text = arr[0];
			}
			_button.controlIsEnabled = true;
		}
	}
	
	private void HideSelf() {
		foreach(MeshRenderer mr in _render) {
			mr.enabled = false;
		}
		if(null != _button) {
			_button.controlIsEnabled = false;
		}
	}
}
