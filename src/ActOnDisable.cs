using UnityEngine;

/// <summary>
/// Run code on disable.
/// </summary>
public class ActOnDisable : MonoBehaviour
{
    bool m_IsApplicationQuitting = false;
    bool m_IsNewSceneLoaded = false;
    #region INHERITED
    /// <summary>
    /// Called when object is first created.
    /// </summary>
    public virtual void Awake()
    {
    }
    /// <summary>
    /// Used for initialization after data is loaded.
    /// </summary>
    public virtual void Start()
    {
    }
    /// <summary>
    /// Called when the object is enabled.
    /// </summary>
    public virtual void OnEnable()
    {
        Messenger<string>.AddListener(gameObject, "PostSceneLoad", OnPostSceneLoad);
    }
    /// <summary>
    /// OnDisable.
    /// </summary>
    public virtual void OnDisable()
    {
        // OnDisable also runs when a scene is unloaded or the application quits. These flags make
        // OnDisableAction run only for an ordinary disable.
        if(m_IsNewSceneLoaded == false && m_IsApplicationQuitting == false)
        {
            OnDisableAction();
        }
        // Removed on every disable and re-added in OnEnable, so only one registration is live at a
        // time.
        Messenger<string>.RemoveListener(gameObject, "PostSceneLoad", OnPostSceneLoad);
    }
    /// <summary>
    /// Application is quitting.
    /// </summary>
    public void OnApplicationQuit()
    {
        m_IsApplicationQuitting = true;
    }
    /// <summary>
    /// Virtual disable interface.
    /// </summary>
    protected virtual void OnDisableAction()
    {
    }
    /// <summary>
    /// A new scene is being loaded.
    /// </summary>
    void OnPostSceneLoad(ref string LoadingSceneName)
    {
        // This is never cleared, so every later disable of this instance skips OnDisableAction.
        m_IsNewSceneLoaded = true;
    }
    #endregion
}
