/*
 * Drives a level-select button. After a one-frame delay it loads the saved stats for its level,
 * then decides whether it is locked from the previous level's button. LoadState sets m_Ready and
 * m_Played, which the next button in the chain polls through GetReady and GetPlayed. LoadLevel
 * builds the scene name from the title and starts loading it, or plays the locked sound.
 */
using UnityEngine;
using System;
using System.Collections;

public class LvlButton : MonoBehaviour {

	public SpriteText m_Score;
	public SpriteText m_LvlName;
	public PackedSprite m_Lock;
	public LvlButton m_PreviousLevel;
	public Color m_UnlockColor = new Color(0,1,0);
	public Color m_UnplayedColor = new Color(1,0.59f,0);
	public Color m_LockedColor = new Color(0.41f,0.41f,0.41f);
	public AudioSource m_AudioOnLoad;
	public AudioSource m_AudioOnLocked;
	public SuccessListener.SuperStars[] m_Stars;
	public string m_LevelTitle;
	public bool m_HasIntro = false;
	
	private bool m_Locked = true;
	private bool m_Ready = false;
	private bool m_Played = false;

    IEnumerator Start()
    {
        // Wait a frame to always occur after SuccessListener
        yield return null;

        // Disable stars first
		foreach (SuccessListener.SuperStars Star in m_Stars)
		{
			// Stars are hidden before the stats load, so unearned ones stay off.
			if (null != Star.m_Star) Star.m_Star.active = false;
		}

        LoadState();
        CheckLockState();
    }

    public bool GetPlayed()
    {
        return m_Played;
    }

    public bool GetReady()
    {
        return m_Ready;
    }

	public void CheckLockState()
	{
        // Waits for the previous button to load its state, retrying every 0.01 seconds until it is
        // ready.
        if (null != m_PreviousLevel && !m_PreviousLevel.GetReady())
        {
            Invoke("CheckLockState", 0.01f);
            return;
        }

        bool AllLevelsUnlocked = false;
        // A listener can set this to unlock every level.
        Messenger<bool>.BroadcastToAllListeners("GetAllLevelsUnlocked", ref AllLevelsUnlocked);

		// The level is unlocked when there is no previous level, the previous one has saved stats,
		// or all levels are unlocked. Played levels get the unlock colour and the rest get the
		// unplayed colour.
		if (null == m_PreviousLevel || m_PreviousLevel.GetPlayed() || AllLevelsUnlocked)
		{
			m_Locked = false;
			m_Score.gameObject.active = true;
			m_Lock.gameObject.active = false;
			if (m_Played) GetComponent<UIButton>().SetColor(m_UnlockColor);
			else GetComponent<UIButton>().SetColor(m_UnplayedColor);
		}
		else
		{
			m_Score.gameObject.active = false;
			m_Locked = true;
			m_Lock.gameObject.active = true;
			GetComponent<UIButton>().SetColor(m_LockedColor);
		}
	}

	public void LoadLevel()
	{
		if (!m_Locked)
		{
            if (null != m_AudioOnLoad)
            {
                m_AudioOnLoad.Play();
            }

            // The title must contain a dash. Example: "2-5" gives world "2", level "5" and scene
            // "W2-L5".
            int DashIndex = m_LevelTitle.IndexOf("-");
            string WorldNum = m_LevelTitle.Substring(0, DashIndex);
            string LvlNum = m_LevelTitle.Substring(DashIndex + 1, m_LevelTitle.Length - DashIndex - 1);

            string LevelName = "W" + WorldNum + "-L" + LvlNum;

            if (m_HasIntro)
            {
                string IntroName = LevelName + "intro";
                // If the level has an intro and no PlayerPrefs key "W2-L5intro" exists, the intro
                // scene loads instead.
                if (!PlayerPrefs.HasKey(IntroName))
                {
                    LevelName = IntroName;
                }
            }

			GetComponent<UIBtnLoadScene>().scene = LevelName;

            // StreamingLevels is given the chosen scene's index and name.
            StreamingLevels.loadedLevel = StreamingLevels.GetIndexFromName(LevelName);
            StreamingLevels.loadedLevelName = LevelName;

            StartCoroutine(LoadScene());

		}
		else{
            if (null != m_AudioOnLocked)
            {
                m_AudioOnLocked.Play();
            }
        }
	}

    private IEnumerator LoadScene()
    {
        GetComponent<UIBtnLoadScene>().DoExternalLoad();
        yield break;
    }

    public void LoadState()
    {
        if (null != m_LvlName)
        {
            int DashIndex = m_LevelTitle.IndexOf("-");
            m_LvlName.Text = m_LevelTitle.Substring(DashIndex + 1, m_LevelTitle.Length - DashIndex - 1);
        }

        // Stats are stored under "lvl" plus the title, such as "lvl2-5", and null means the level
        // was never played.
        string Name = "lvl" + m_LevelTitle;
        GameModeStrategy.TrackedStats Data = Utilities.Load<GameModeStrategy.TrackedStats>(Name);

        if (null != Data)
        {
            m_Played = true;
            m_Score.Text = Data.Score.ToString();

            int SuperStarPercentage = Data.GetPercentageSuperStars();
            foreach (SuccessListener.SuperStars Star in m_Stars)
            {
                if (null != Star.m_Star)
                {
                    // A star shows once the super-star percentage reaches its threshold.
                    if (SuperStarPercentage >= Star.m_ScorePercentage) Star.m_Star.active = true;
                    else Star.m_Star.active = false;
                }
            }
        }
        else
        {
            m_Score.Text = string.Empty;
        }

        // This is set even when no stats were found, so later buttons stop waiting.
        m_Ready = true; 
    }
}
