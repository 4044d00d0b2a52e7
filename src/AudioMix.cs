using UnityEngine;

/// <summary>
/// A music mix: the clip the mixer plays while the mix is the newest active one.
/// </summary>
public class AudioMix : MonoBehaviour
{
    public AudioClip m_Music;
    public float m_Volume = 1.0f;
    public bool m_Loop = true;
    /// Seconds the music takes to fade when the mix is deactivated with a fade.
    public float m_FadeOutTime = 1.0f;
}
