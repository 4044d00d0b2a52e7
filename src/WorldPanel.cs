/*
 * Shows a world's saved score and star rating from the "world" plus number record that
 * SuccessListener.SaveGame writes. It shows zeros when no record exists.
 */
using UnityEngine;
using U = Utilities;

public class WorldPanel : MonoBehaviour
{
	public int			m_WorldNo;
	public SpriteText	m_Score;
	public SpriteText	m_Stars;
	public int			m_MaxStars = 45;

	// Use this for initialization
	public void Start()
	{
		m_Score.Text = "0";
		m_Stars.Text = " 0/" + m_MaxStars.ToString();
		LoadState();
	}

	public void LoadState()
	{
		string WorldName = "world" + m_WorldNo.ToString();
		GameModeStrategy.TrackedStats Stats = U.Load<GameModeStrategy.TrackedStats>(WorldName);
		if( null != Stats )
		{
			// "N0" adds group separators and drops decimals.
			m_Score.Text = Stats.Score.ToString("N0");
			m_Stars.Text = Stats.SuperStars.ToString() + "/" + m_MaxStars.ToString();
		}
	}
}
