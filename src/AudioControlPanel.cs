using UnityEngine;

public class AudioControlPanel : MonoBehaviour
{
    #region MEMBERS
    public UIStateToggleBtn m_MuteAudioToggleButton;
    public UIStateToggleBtn m_MuteMusicToggleButton;
    public SpriteText m_MuteMusicSpriteText;
    /// <summary>
    /// Awake enables objects - this should happen first before other objects awake.
    /// </summary>
    public void Awake()
    {
        // Creates the settings object before Start, whose broadcasts need it as their target.
        GlobalSettings.SetUpGlobalGameSettingsGameObject();
    }
    /// <summary>
    /// Start is called on the frame when a script is enabled just before any of the Update methods is called the first time.
    /// </summary>
    public void Start()
    {
        RefreshControls();
    }
    void ToggleAudioMute()
    {
        Messenger.Broadcast(GlobalSettings.GetGlobalSettingsGameObject(), "ToggleIsAudioMuted");
        // Reads the state back after toggling, so the buttons show what the settings object holds.
        RefreshControls();
    }
    void ToggleMusicMute()
    {
        Messenger.Broadcast(GlobalSettings.GetGlobalSettingsGameObject(), "ToggleIsMusicMuted");
        RefreshControls();
    }
    void RefreshControls()
    {
        bool Mute = false;
        // Mute stays false if nothing answers, so the buttons then show the unmuted state.
        Messenger<bool>.Broadcast(GlobalSettings.GetGlobalSettingsGameObject(), "GetIsAudioMuted", ref Mute, false);

        if (m_MuteAudioToggleButton != null)
        {
            // Toggle state 0 shows muted and 1 shows unmuted.
            m_MuteAudioToggleButton.SetToggleState(Mute ? 0 : 1);
        }
        // Music controls are shown only while overall audio is unmuted.
        HideMusicControls(Mute);
        if (m_MuteMusicToggleButton != null)
        {
            // Reset so that the music query cannot reuse the audio answer when nothing replies.
            Mute = false;
            Messenger<bool>.Broadcast(GlobalSettings.GetGlobalSettingsGameObject(), "GetIsMusicMuted", ref Mute, false);
            m_MuteMusicToggleButton.SetToggleState(Mute ? 0 : 1);
        }
    }
    void HideMusicControls(bool DoHide)
    {
        if (m_MuteMusicToggleButton != null)
        {
            m_MuteMusicToggleButton.Hide(DoHide);
        }
        if (m_MuteMusicSpriteText != null)
        {
            m_MuteMusicSpriteText.Hide(DoHide);
        }
    }
    #endregion
}
