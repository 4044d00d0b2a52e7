/*
 * Plays a cinematic with the load button disabled and can record the scene as seen. On the first
 * mouse press, it sets the streaming level name and index from the button's scene and starts the
 * load.
 */
using UnityEngine;

[AddComponentMenu("D2D/Scenes/Cinematic")]
public class CinematicScene : MonoBehaviour
{
    public bool m_MarkAsSeen;
    public UIBtnLoadScene m_LoadingBtn;
    
    private bool m_Skipped;
    
    void Start()
    {
       m_LoadingBtn.controlIsEnabled = false;
       
       if (m_MarkAsSeen)
       {
            PlayerPrefs.SetInt(Application.loadedLevelName, 0);
       }
    }
    
    void Update()
    {
        if (!m_Skipped && Input.GetMouseButton(0))
        {
            // The flag stops a held button from starting the load again on later frames.
            m_Skipped = true;

            StreamingLevels.loadedLevelName = m_LoadingBtn.scene;
            StreamingLevels.loadedLevel = StreamingLevels.GetIndexFromName(StreamingLevels.loadedLevelName);
            m_LoadingBtn.DoExternalLoad();
        }
    }
}
