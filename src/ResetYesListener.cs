using UnityEngine;
using System.Collections;

public class ResetYesListener : MonoBehaviour {
	
	public UIPanel ConfirmPanel;
	public UIPanel OptionsPanel;
	public UIPanel LoadingPanel;
	
	/// <summary>
	/// Dismisses both menus and shows the loading panel before starting the reset.
	/// </summary>
	public void OnReset()
	{
		ConfirmPanel.Dismiss();
		OptionsPanel.Dismiss();
		LoadingPanel.BringIn();
		StartCoroutine(Reset());
	}
	
	IEnumerator Reset()
	{
		// Reset is destructive and deletes our startup version.
		// So, we save it before resetting the game and then
		// set it back afterwards.
		string PlayerData = PlayerPrefs.GetString("PlayerData");
		int Version       = PlayerPrefs.GetInt("CurrentVersion");
		// DeleteAll wipes every key, including read-news ids and saved stats; only the two saved
		// above are restored.
		PlayerPrefs.DeleteAll();
		PlayerPrefs.SetString("PlayerData", PlayerData);
		PlayerPrefs.SetInt("CurrentVersion", Version);
		
		// Reloading the current scene rebuilds the game from the now-empty prefs.
		Application.LoadLevelAsync(Application.loadedLevel);
		
		yield break;
	}
}
