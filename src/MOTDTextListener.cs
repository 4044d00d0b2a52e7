/*
 * Shows the current message's subject, body and one-based number in three optional SpriteText
 * fields. It refreshes when enabled and whenever the current message changes, pulling each value
 * from the message handler by ref broadcast.
 */
using UnityEngine;

public class MOTDTextListener : MonoBehaviour {
	public SpriteText _SpriteTextSubject = null;
	public SpriteText _SpriteTextBody = null;
	public SpriteText _SpriteTextMessageNumber = null;
	
	string _MOTDSubject = null;
	string _MOTDBody = null;
	int    _MOTDIndex = 0;
	
	private void OnEnable()
	{
		Messenger.AddListener(gameObject, "CurrentMOTDChanged", OnCurrentMOTDChanged);
		OnCurrentMOTDChanged();
	}
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "CurrentMOTDChanged", OnCurrentMOTDChanged);
	}
	
	/// <summary>
	/// Each value is reset before its query, so an unanswered broadcast leaves null, which becomes
	/// an empty string; text is assigned only when it differs.
	/// </summary>
	private void OnCurrentMOTDChanged()
	{
		_MOTDSubject = null;
		Messenger<string>.BroadcastToAllListeners("GetCurrentMOTDSubject", ref _MOTDSubject);
		if(_MOTDSubject == null)
		{
			_MOTDSubject = string.Empty;	
		}
		
		_MOTDBody = null;
		Messenger<string>.BroadcastToAllListeners("GetCurrentMOTDBody", ref _MOTDBody);
		if(_MOTDBody == null)
		{
			_MOTDBody = string.Empty;
		}
		
		_MOTDIndex = 0;
		Messenger<int>.BroadcastToAllListeners("GetCurrentMOTDIndex", ref _MOTDIndex);
		
		if(null != _SpriteTextSubject && _SpriteTextSubject.Text != _MOTDSubject)
		{
			_SpriteTextSubject.Text = _MOTDSubject;
		}
		
		if(null != _SpriteTextBody && _SpriteTextBody.Text != _MOTDBody)
		{
			_SpriteTextBody.Text = _MOTDBody;
		}
		
		if(null != _SpriteTextMessageNumber)
		{
			// Index 0 displays as 1, and if no handler answers, the index stays 0 and 1 is shown.
			if(_SpriteTextMessageNumber.Text != (_MOTDIndex + 1).ToString())
			{
				_SpriteTextMessageNumber.Text = (_MOTDIndex + 1).ToString();
			}
		}
	}
}
