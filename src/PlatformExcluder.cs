/*
 * Removes its own game object during Awake when the exclusion list matches. A UNITY_ANDROID entry
 * matches whenever present, while AMAZON and UNITY_ANDROID_NON_AMAZON match depending on
 * PlatformExtraInfo.IsAmazonStore(). Objects in a scroll list are removed through that list, and
 * removal is retried on a 0.1 second timer until the list is reachable.
 */
using UnityEngine;

public class PlatformExcluder : MonoBehaviour
{
    public enum Platforms
    {
        UNITY_EDITOR,
        UNITY_STANDALONE_OSX ,
        UNITY_DASHBOARD_WIDGET ,
        UNITY_STANDALONE_WIN ,
        UNITY_WEBPLAYER ,
        UNITY_WII,
        UNITY_IPHONE,
        UNITY_ANDROID,
        UNITY_PS3,
        UNITY_XBOX360,
        AMAZON,
        UNITY_ANDROID_NON_AMAZON
    }

    public Platforms[] m_ExcludeFromPlatforms;
    public void Awake ()
	{
        if(null != m_ExcludeFromPlatforms)
        {
		foreach(Platforms platform in m_ExcludeFromPlatforms)
		{
			if(platform == Platforms.UNITY_ANDROID)
			{
				RemoveMe();
				// Stopping at the first match keeps RemoveMe, and any Invoke it schedules, from
				// running more than once.
				break;
			}
			else if(platform == Platforms.UNITY_ANDROID_NON_AMAZON)
			{
				// on potentional non-amazon...
				if (PlatformExtraInfo.IsAmazonStore() == false)
                {
					RemoveMe();
					break;
				}
			}
			else if(platform == Platforms.AMAZON)
			{
				if (PlatformExtraInfo.IsAmazonStore())
				{
					RemoveMe();
					break;
				}
			}
		}
        }
    }

	private void RemoveMe()
	{
		// need to wait until UIListItems are done Awaking...
		UIListItem listItem = GetComponent<UIListItem>();
		if ( null == listItem ) {
			RemoveMeDelayed();
		} else {
			Invoke("RemoveMeDelayed", 0.1f);
		}
	}

	/// <summary>
	/// Objects without an IUIListObject are destroyed outright; list objects must go through
	/// UIScrollList.RemoveItem.
	/// </summary>
	private void RemoveMeDelayed()
	{
		IUIListObject listObject = (IUIListObject)GetComponent( typeof(IUIListObject) );
		if ( null == listObject ) {
			Destroy(gameObject);
		} else {
			UIScrollList scrollList = listObject.GetScrollList();
			if (null != scrollList)
			{
				scrollList.RemoveItem(listObject, true);
			} else {
				// The object is not attached to a scroll list yet, so check again in 0.1 seconds;
				// this repeats until GetScrollList returns a list.
				Invoke("RemoveMeDelayed", 0.1f);
			}
		}
	}
}
