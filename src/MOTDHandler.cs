/*
 * Fetches news messages from a web service once and keeps them in static fields shared by every
 * instance. It answers queries and navigation commands sent through Messenger. Start runs the
 * fetch coroutine, which parses the XML reply, restores which message ids were already read from
 * saved preferences and counts the unread ones. If any are unread, it brings in the message panel
 * at the first unread one. Listeners ask by ref broadcast for the count, the current subject,
 * body, extra text or index, and increment and decrement wrap around the list. Each message shown
 * is marked read, and the set of read ids is saved again as a comma-separated string.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MOTDHandler : MonoBehaviour {

	public string _MotdPanelName  = "MOTD-Panel";
	
	public string _NewsURL        = "http://news.example/BounceServer/UserGetNews";
	
	/// <summary>
	/// One parsed message; read starts false and is set either from the saved id list or when the
	/// message is shown.
	/// </summary>
	private class MOTDComponent {
		public int    id 		= -1;
		public string subject    = null;
		public string body       = null;
		public string extra 	 = null;
		public bool   read  	 = false;
	}
	
	/// <summary>
	/// Empty until the first fetch finishes, so the count and current-message handlers find no
	/// message before then.
	/// </summary>
	static MOTDComponent[] _MOTDs = new MOTDComponent[0];
	/// <summary>
	/// Static, so once one instance has parsed a news list, later instances skip the request; it
	/// stays false when the reply had no parsable news list, so a later run fetches again.
	/// </summary>
	static bool    _fetchedList     = false;
	/// <summary>
	/// Recounted after each fetch and lowered by one each time a message is first marked read.
	/// </summary>
	static private int _unreadMOTDCount = 0;
	
	/// <summary>
	/// Per instance; stops a second concurrent run of the coroutine on this component.
	/// </summary>
	bool           _fetching        = false;
	/// <summary>
	/// Position in the shared _MOTDs array for this instance; the subject, body and extra getters
	/// return null when it is not below the array length.
	/// </summary>
	int            _curIndex        = 0;
	
	private void Start()
	{
		StartCoroutine(FetchMOTDFromWebservice());
	}
	IEnumerator FetchMOTDFromWebservice() {
		if(_fetching == false)
		{
			if( _fetchedList == false ) 
			{
				_fetching = true;	
				// The bundle id goes in the bundleID query parameter, and the coroutine resumes
				// once the request completes.
				WWW DataRequest     = new WWW(_NewsURL + "?bundleID=" + PlatformExtraInfo.GetBundleID());
					
				yield return DataRequest; 
				
				List<MOTDComponent> motdList = new List<MOTDComponent>();
		
				XMLParser        Parser     = new XMLParser();
				XMLNode          RootNode   = Parser.Parse(DataRequest.text);
				if( RootNode != null )
				{
 			 		 XMLNodeList storyList = RootNode.GetNodeList("ArrayOfNews>0>news");
					 if( storyList != null )
					 {
					 	for( int storynum = 0; storynum < storyList.Count; storynum++ )
					 	{
							MOTDComponent newEntry = new MOTDComponent();
							// Convert.ToInt32 parses the id text, so each news node needs an
							// integer id for the saved read list to match it.
							newEntry.id = System.Convert.ToInt32(((XMLNode) storyList[storynum]).GetValue("id>0>_text"));
							newEntry.subject = ((XMLNode) storyList[storynum]).GetValue("subject>0>_text");
							newEntry.body = ((XMLNode) storyList[storynum]).GetValue("body>0>_text");   
							newEntry.extra = ((XMLNode) storyList[storynum]).GetValue("extra>0>_text");   
							newEntry.read = false;
							motdList.Add(newEntry);
					 	}
						_fetchedList = true;
					 }
				}
		
				// Replaced even when parsing failed, so _MOTDs becomes an empty array.
				_MOTDs = motdList.ToArray();
				// Read flags must be restored before counting, otherwise every message would count
				// as unread.
				LoadUpdatedMOTDReadStatus();
				GetUnreadMOTDCount();
				
				_fetching = false;
			}
		    // Runs even when the list was fetched earlier, so a newly started instance still opens
		    // the panel while unread messages remain.
		    if(_unreadMOTDCount > 0)
			{
				_curIndex = GetIndexOfFirstUnreadMail();
				// Bring in the panel; needs to be delayed or the object might be deactivated
				Invoke("BringInUIPanel", 0.001f);
			}
			// Sent on every run, so listeners refresh even when no request was made.
			Messenger.BroadcastToAllListeners("MOTDCountChanged");
			Messenger.BroadcastToAllListeners("UnreadMOTDCountChanged");
			Messenger.BroadcastToAllListeners("CurrentMOTDChanged");
		}
	}
	
	void BringInUIPanel() 
	{
		UIPanelManager UIControl = GetComponent<UIPanelManager>();
		if(null != UIControl && _MotdPanelName != null)
		{
			UIControl.BringIn(_MotdPanelName);
			// Marks the message at _curIndex, set to the first unread one before this was invoked,
			// as read because it is now on screen.
			OnMOTDOpenNotify();
		}
	}
	
	private void OnEnable()
	{
		// Each query handler fills a ref argument supplied by the broadcaster; all are removed
		// again in OnDisable, so a disabled handler answers nothing.
		Messenger<int>.AddListener( gameObject, "GetMOTDCount", OnGetMOTDCount );
		Messenger<int>.AddListener( gameObject, "GetUnreadMOTDCount", OnGetUnreadMOTDCount );
		Messenger<string>.AddListener( gameObject, "GetCurrentMOTDSubject", OnGetCurrentMOTDSubject );
		Messenger<string>.AddListener( gameObject, "GetCurrentMOTDBody", OnGetCurrentMOTDBody );
		Messenger<string>.AddListener( gameObject, "GetCurrentMOTDExtra", OnGetCurrentMOTDExtra );
		Messenger<int>.AddListener( gameObject, "GetCurrentMOTDIndex", OnGetCurrentMOTDIndex );
		Messenger.AddListener( gameObject, "IncrementCurrentMOTD", OnIncrementCurrentMOTD );
		Messenger.AddListener( gameObject, "DecrementCurrentMOTD", OnDecrementCurrentMOTD );
		Messenger.AddListener( gameObject, "MOTDOpenNotify", OnMOTDOpenNotify );
	}
	
    private void OnDisable() 
	{
		Messenger<int >.RemoveListener( gameObject, "GetMOTDCount", OnGetMOTDCount );
		Messenger<int >.RemoveListener( gameObject, "GetUnreadMOTDCount", OnGetUnreadMOTDCount );
		Messenger<string >.RemoveListener( gameObject, "GetCurrentMOTDSubject", OnGetCurrentMOTDSubject );
		Messenger<string >.RemoveListener( gameObject, "GetCurrentMOTDBody", OnGetCurrentMOTDBody );
		Messenger<string >.RemoveListener( gameObject, "GetCurrentMOTDExtra", OnGetCurrentMOTDExtra );
		Messenger<int >.RemoveListener( gameObject, "GetCurrentMOTDIndex", OnGetCurrentMOTDIndex );
		Messenger.RemoveListener( gameObject, "IncrementCurrentMOTD", OnIncrementCurrentMOTD );
		Messenger.RemoveListener( gameObject, "DecrementCurrentMOTD", OnDecrementCurrentMOTD );
		Messenger.RemoveListener( gameObject, "MOTDOpenNotify", OnMOTDOpenNotify );
	}
	/// <summary>
	/// Caller receives the count by ref; it is 0 until a fetch has finished.
	/// </summary>
	private void OnGetMOTDCount( ref int count )
	{
		count = _MOTDs.Length;
	}
	
	private void OnGetUnreadMOTDCount( ref int count )
	{
		count = _unreadMOTDCount;
	}
	
	private void OnGetCurrentMOTDSubject( ref string subject )
	{
		if(_MOTDs.Length > _curIndex)
		{
			subject = _MOTDs[_curIndex].subject;
		} 
		else
		{
			subject = null;
		}
	}
	
	private void OnGetCurrentMOTDBody( ref string body )
	{
		if(_MOTDs.Length > _curIndex)
		{
			body = _MOTDs[_curIndex].body;
		} 
		else
		{
			body = null;
		}
	}
	private void OnGetCurrentMOTDExtra( ref string extra )
	{
		if(_MOTDs.Length > _curIndex)
		{
			extra = _MOTDs[_curIndex].extra;
		} 
		else
		{
			extra = null;
		}
	}
	
	/// <summary>
	/// Zero-based; MOTDTextListener adds one for display.
	/// </summary>
	private void OnGetCurrentMOTDIndex( ref int index )
	{
		index = _curIndex;
	}
	
	/// <summary>
	/// Wraps to the start, so with three messages index 2 goes to 0. It does nothing on an empty
	/// list, and the newly current message is then marked read.
	/// </summary>
	private void OnIncrementCurrentMOTD()
	{
		if(_MOTDs.Length > 0)
		{
			if(_curIndex + 1 >= _MOTDs.Length)
			{
				_curIndex = 0;
			}
			else
			{
				_curIndex += 1;	
			}
			Messenger.BroadcastToAllListeners("CurrentMOTDChanged");
			OnMOTDOpenNotify();
		}
	}
	
	/// <summary>
	/// Wraps to the end, so with three messages index 0 goes to 2.
	/// </summary>
	private void OnDecrementCurrentMOTD()
	{
		if(_MOTDs.Length > 0)
		{
			if(_curIndex == 0)
			{
				_curIndex = _MOTDs.Length - 1;
			}
			else
			{
				_curIndex -= 1;	
			}
			Messenger.BroadcastToAllListeners("CurrentMOTDChanged");
			OnMOTDOpenNotify();
		}
	}
	
	/// <summary>
	/// Returns 0 when every message is read or the list is empty.
	/// </summary>
	private int GetIndexOfFirstUnreadMail()
	{
		for(int i = 0; i < _MOTDs.Length; i++)
		{
			if(_MOTDs[i].read == false)
			{
				return i;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Recounts from scratch over the read flags; four messages, two of them marked read from
	/// storage, give 2.
	/// </summary>
	private void GetUnreadMOTDCount()
	{
		_unreadMOTDCount = 0;
		foreach(MOTDComponent motd in _MOTDs)
		{
			if(!motd.read)
			{
				_unreadMOTDCount += 1;
			}
		}
	}
	
	/// <summary>
	/// Only the first viewing of a message changes state: it sets the flag, saves the whole read
	/// list, lowers the count and notifies unread-count listeners.
	/// </summary>
	private void OnMOTDOpenNotify()
	{
		if(_MOTDs.Length > 0 && _MOTDs[_curIndex].read == false)
		{
			_MOTDs[_curIndex].read = true;
			SaveUpdatedMOTDReadStatus();
			_unreadMOTDCount -= 1;
			Messenger.BroadcastToAllListeners("UnreadMOTDCountChanged");
		}
	}
	
	/// <summary>
	/// Reads the comma-separated id list, for example 3,7, and sets read on the first message whose
	/// id matches each entry. Ids not in the fetched list are ignored, and an empty stored string
	/// leaves all flags false.
	/// </summary>
	private void LoadUpdatedMOTDReadStatus()
	{
		if(PlayerPrefs.HasKey("ReadMOTD"))
		{
			string _isReadMOTD = Utilities.Load<string >("ReadMOTD");
			if(_isReadMOTD.Length > 0)
			{
				string[] idlist = _isReadMOTD.Split(',');
				// find the ID's that we have been read and update the status in the mail list
				foreach(string i in idlist)
				{
					// Each token must be an integer, since Convert.ToInt32 throws on other text.
					int id = System.Convert.ToInt32(i);
					foreach(MOTDComponent motd in _MOTDs)
					{
						if(motd.id == id)
						{
							motd.read = true;
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Rebuilds the list from the current array, so ids of messages missing from the latest fetch
	/// are dropped; ids 3 and 7 read give 3,7.
	/// </summary>
	private void SaveUpdatedMOTDReadStatus()
	{
		string results = string.Empty;
		foreach(MOTDComponent motd in _MOTDs)
		{
			if(motd.read)
			{
				if(results.Length > 0)
				{
					results += ",";
				}
				results += motd.id.ToString();
			}
		}
		Utilities.Save<string >("ReadMOTD", results);
	}
}
