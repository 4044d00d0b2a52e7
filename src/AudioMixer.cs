/*
 * Keeps a single persistent music player that plays whichever active AudioMix was activated most
 * recently. Mixes arrive and leave through messages sent to the mixer's own object, which
 * GetAudioMixerGameObject creates on first use. Each change ends in Apply, which restarts the
 * source with the newest mix, asking GlobalSettings whether music is muted. Deactivating the
 * playing mix with a fade lowers its volume in Update before Apply switches.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The one music player, kept across levels. The newest active mix plays; deactivating or
/// destroying it goes back to the one before.
/// </summary>
public class AudioMixer : MonoBehaviour
{
    static GameObject s_AudioMixerGameObject;
    List<AudioMix> m_ActiveMixes = new List<AudioMix>();
    AudioMix m_Playing;
    float m_FadeOutLeft;
    float m_FadeOutTime;

    public static bool Exists()
    {
        return null != s_AudioMixerGameObject;
    }

    public static GameObject GetAudioMixerGameObject()
    {
        if (!Exists())
        {
            s_AudioMixerGameObject = new GameObject("AudioMixer");
            s_AudioMixerGameObject.AddComponent<AudioSource>();
            s_AudioMixerGameObject.AddComponent<AudioMixer>();
            DontDestroyOnLoad(s_AudioMixerGameObject);
        }
        return s_AudioMixerGameObject;
    }

    void OnEnable()
    {
        // Listeners are keyed on this object, so these messages must be broadcast to
        // GetAudioMixerGameObject().
        Messenger<AudioMix>.AddListener(gameObject, "ActivateAudioMix", OnActivateAudioMix);
        Messenger<AudioMix, bool>.AddListener(gameObject, "DeactivateAudioMix", OnDeactivateAudioMix);
        Messenger<bool>.AddListener(gameObject, "SetMusicMuted", OnSetMusicMuted);
    }

    void OnDisable()
    {
        Messenger<AudioMix>.RemoveListener(gameObject, "ActivateAudioMix", OnActivateAudioMix);
        Messenger<AudioMix, bool>.RemoveListener(gameObject, "DeactivateAudioMix", OnDeactivateAudioMix);
        Messenger<bool>.RemoveListener(gameObject, "SetMusicMuted", OnSetMusicMuted);
    }

    void OnActivateAudioMix(ref AudioMix Mix)
    {
        // Removing first moves a reactivated mix to the end, so the list never holds it twice.
        m_ActiveMixes.Remove(Mix);
        m_ActiveMixes.Add(Mix);
        Apply();
    }

    void OnDeactivateAudioMix(ref AudioMix Mix, ref bool FadeOut)
    {
        m_ActiveMixes.Remove(Mix);
        // Only the playing mix fades; removing any other mix changes nothing audible until the
        // next Apply.
        if (FadeOut && Mix == m_Playing && Mix.m_FadeOutTime > 0.0f)
        {
            m_FadeOutTime = m_FadeOutLeft = Mix.m_FadeOutTime;
        }
        else if (Mix == m_Playing)
        {
            Apply();
        }
    }

    void OnSetMusicMuted(ref bool Muted)
    {
        audio.mute = Muted;
    }

    void Update()
    {
        // A destroyed mix is no longer active. A running fade is left to end.
        if (m_ActiveMixes.RemoveAll(Mix => !Mix) > 0 && m_FadeOutLeft <= 0.0f)
        {
            Apply();
        }
        if (m_FadeOutLeft > 0.0f)
        {
            m_FadeOutLeft -= Time.deltaTime;
            // With m_Volume 0.8, a fade time of 1 and 0.25 left, the volume is 0.8 × 0.25 = 0.2.
            audio.volume = m_Playing.m_Volume * Mathf.Max(0.0f, m_FadeOutLeft / m_FadeOutTime);
            if (m_FadeOutLeft <= 0.0f)
            {
                Apply();
            }
        }
    }

    /// Plays the newest active mix, or nothing.
    void Apply()
    {
        m_FadeOutLeft = 0.0f;
        AudioMix Newest = m_ActiveMixes.Count > 0 ? m_ActiveMixes[m_ActiveMixes.Count - 1] : null;
        if (null != Newest && Newest == m_Playing && audio.isPlaying)
        {
            // A mix activated again while it fades out keeps playing at its own volume.
            audio.volume = Newest.m_Volume;
            return;
        }
        m_Playing = Newest;
        audio.Stop();
        if (null != Newest)
        {
            bool Muted = false;
            // Muted stays false if nothing answers the message.
            Messenger<bool>.Broadcast(GlobalSettings.GetGlobalSettingsGameObject(), "GetIsMusicMuted", ref Muted, false);
            audio.mute = Muted;
            audio.clip = Newest.m_Music;
            audio.volume = Newest.m_Volume;
            audio.loop = Newest.m_Loop;
            audio.Play();
        }
    }
}
