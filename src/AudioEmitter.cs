using UnityEngine;

/// <summary>
/// Plays the object's AudioSource for an effect, with volume and pitch scaled per play.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
    public bool m_PlayAtStart = true;
    float m_BaseVolume = 1.0f;
    float m_BasePitch = 1.0f;
    float m_VolumeScalar = 1.0f;
    float m_PitchScalar = 1.0f;

    void Awake()
    {
        if (null != audio)
        {
            m_BaseVolume = audio.volume;
            m_BasePitch = audio.pitch;
        }
    }

    void Start()
    {
        if (m_PlayAtStart)
        {
            Play();
        }
    }

    public void Play()
    {
        if (null == audio)
        {
            return;
        }
        audio.volume = m_BaseVolume * m_VolumeScalar;
        audio.pitch = m_BasePitch * m_PitchScalar;
        audio.Play();
    }

    /// With OnlyLoops, a one-shot sound plays to its end.
    public void Stop(bool OnlyLoops)
    {
        if (null != audio && (!OnlyLoops || audio.loop))
        {
            audio.Stop();
        }
    }

    public bool GetIsPlaying()
    {
        return null != audio && audio.isPlaying;
    }

    public void SetVolumeScalar(float Scalar)
    {
        m_VolumeScalar = Scalar;
    }

    public void SetPitchScalar(float Scalar)
    {
        m_PitchScalar = Scalar;
    }
}
