using UnityEngine;

/// <summary>
/// Central point for handling animation events.
/// </summary>
[RequireComponent(typeof(Animation))]
public class AnimationEventHandler : MonoBehaviour
{
    #region MEMBERS
    //------------------------------------------------------------
    //---MEMBER FUNCTIONS
    //------------------------------------------------------------
    /// <summary>
    /// Tracks visibility; events are not triggered when off screen.
    /// </summary>
    public void OnBecameVisible()
    {
        m_IsVisible = true;
    }
    /// <summary>
    /// Tracks visibility; events are not triggered when off screen.
    /// </summary>
    public void OnBecameInvisible()
    {
        m_IsVisible = false;
    }
    /// <summary>
    /// Event for playing an effect on the object this script is attached to.
    /// </summary>
    /// <param name="TargetObject"></param>
    public void PlayBasicEffect(Object TargetObject)
    {
        // Events that arrive while off screen are dropped. m_IsVisible starts false, so nothing
        // plays before the first OnBecameVisible.
        if (m_IsVisible == true)
        {
            // An argument that is not a GameObject, or that has no BasicEffect, is ignored without
            // warning.
            GameObject ObjectToPlay = (TargetObject as GameObject);
            if (ObjectToPlay != null)
            {
                BasicEffect Effect = ObjectToPlay.GetComponent<BasicEffect>();
                if (Effect != null)
                {
                    // The effect is played on this object. The target only supplies the
                    // BasicEffect to use.
                    BasicEffect.PlayEffect(gameObject, Effect);
                }
            }
        }
    }
    //------------------------------------------------------------
    //---MEMBER VARIABLES
    //------------------------------------------------------------
    // Flag to indicate the object is on the screen.
    bool m_IsVisible = false;
    #endregion
}
