/*
 * Shows the game title on this object's SpriteText, fetched once at Awake from GetGameTitle
 * listeners.
 */
using UnityEngine;

public class DisplayLevelName : MonoBehaviour
{
	private SpriteText m_LevelTitleLabel;

	public void Awake()
	{
		m_LevelTitleLabel = GetComponent<SpriteText>();

		if( null != m_LevelTitleLabel )
		{
			string LevelTitle = string.Empty;
			Messenger<string>
				.BroadcastToAllListeners("GetGameTitle", ref LevelTitle);

			m_LevelTitleLabel.Text = LevelTitle;
		}
	}
}
