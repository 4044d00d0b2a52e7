using UnityEngine;

public class NextLevelListener : MonoBehaviour {
	
	public void LoadLevel()
	{
		// The load is deferred by a short delay instead of running inside the button callback.
		Invoke("LoadLevelSecond", 0.01f);
	}
	
	public void LoadLevelSecond()
	{
		int next = 0;
		Messenger<int>.BroadcastToAllListeners("GetNextLevel", ref next);
	
		// Yuck. If this returns an empty string, 
		// Unity will try to dig up the level named "" to error on.
		if(next > 0)
		{
			string levelName = StreamingLevels.GetNameFromIndex(next);
			if(levelName.Length > 0 )
			{
				// A scene name takes precedence over the index whenever it is non-empty.
				GetComponent<UIBtnLoadScene>().scene = levelName;
			}
		}
		// Falls back to a numeric index when no name was set. The index is 0 when no handler
		// answered.
		if(GetComponent<UIBtnLoadScene>().scene.Length == 0)
		{
			GetComponent<UIBtnLoadScene>().sceneIndex = next;
		}
		StreamingLevels.loadedLevel     = next;
		StreamingLevels.loadedLevelName = StreamingLevels.GetNameFromIndex(next);
		GetComponent<UIBtnLoadScene>().DoExternalLoad();
	}
}
