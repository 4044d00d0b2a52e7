/*
 * Keeps one persistent object that holds the sound and music mute flags, loading them from
 * PlayerPrefs in Awake and writing them back on each toggle. Other code toggles or queries the
 * flags by messages sent to GetGlobalSettingsGameObject(), which creates the object when needed,
 * and queries answer through their ref argument. Sound muting sets the global listener volume,
 * while music muting is passed on to the AudioMixer.
 */
using UnityEngine;

/// <summary>
/// The one settings object, kept across levels: sound and music muting, remembered in PlayerPrefs.
/// </summary>
public class GlobalSettings : MonoBehaviour
{
    static GameObject s_GlobalSettingsGameObject;
    bool m_IsAudioMuted;
    bool m_IsMusicMuted;

    public static void SetUpGlobalGameSettingsGameObject()
    {
        if (null == s_GlobalSettingsGameObject)
        {
            s_GlobalSettingsGameObject = new GameObject("GlobalSettings");
            s_GlobalSettingsGameObject.AddComponent<GlobalSettings>();
            DontDestroyOnLoad(s_GlobalSettingsGameObject);
        }
    }

    public static GameObject GetGlobalSettingsGameObject()
    {
        SetUpGlobalGameSettingsGameObject();
        return s_GlobalSettingsGameObject;
    }

    void Awake()
    {
        // A stored 0, or no entry at all, means not muted.
        m_IsAudioMuted = PlayerPrefs.GetInt("AudioMuted", 0) != 0;
        m_IsMusicMuted = PlayerPrefs.GetInt("MusicMuted", 0) != 0;
        ApplyAudio();
    }

    void OnEnable()
    {
        Messenger.AddListener(gameObject, "ToggleIsAudioMuted", OnToggleIsAudioMuted);
        Messenger.AddListener(gameObject, "ToggleIsMusicMuted", OnToggleIsMusicMuted);
        Messenger<bool>.AddListener(gameObject, "GetIsAudioMuted", OnGetIsAudioMuted);
        Messenger<bool>.AddListener(gameObject, "GetIsMusicMuted", OnGetIsMusicMuted);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "ToggleIsAudioMuted", OnToggleIsAudioMuted);
        Messenger.RemoveListener(gameObject, "ToggleIsMusicMuted", OnToggleIsMusicMuted);
        Messenger<bool>.RemoveListener(gameObject, "GetIsAudioMuted", OnGetIsAudioMuted);
        Messenger<bool>.RemoveListener(gameObject, "GetIsMusicMuted", OnGetIsMusicMuted);
    }

    void OnToggleIsAudioMuted()
    {
        m_IsAudioMuted = !m_IsAudioMuted;
        PlayerPrefs.SetInt("AudioMuted", m_IsAudioMuted ? 1 : 0);
        ApplyAudio();
    }

    void OnToggleIsMusicMuted()
    {
        m_IsMusicMuted = !m_IsMusicMuted;
        PlayerPrefs.SetInt("MusicMuted", m_IsMusicMuted ? 1 : 0);
        // No mixer is created just to hear this; one made later reads the flag through
        // GetIsMusicMuted when it plays.
        if (AudioMixer.Exists())
        {
            Messenger<bool>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "SetMusicMuted", ref m_IsMusicMuted, false);
        }
    }

    void OnGetIsAudioMuted(ref bool Muted)
    {
        Muted = m_IsAudioMuted;
    }

    void OnGetIsMusicMuted(ref bool Muted)
    {
        Muted = m_IsMusicMuted;
    }

    void ApplyAudio()
    {
        // Zero volume on the AudioListener silences every sound at once, music included.
        AudioListener.volume = m_IsAudioMuted ? 0.0f : 1.0f;
    }
}
