/*
 * Loads the Start-Menu scene as soon as the component starts, provided m_ZoneToLoad holds any
 * text.
 */
using UnityEngine;

public class BurstlyManager : MonoBehaviour
{
   public bool m_BurstlyDisabled = false;
   public string m_PublisherID;
   public string m_ZoneIdIphone;
   public string m_ZoneIdIpad;
   public bool m_Landscape;
   public bool m_ShowOnResume;

   public float m_Delay = 2.5f;
   public string m_Tag = "startup";
   
   public string m_ZoneToLoad = "Start-Menu";
   public int m_OptionToIgnore = -1;

    void Start()
    {
        // An empty m_ZoneToLoad skips the load, and any other text loads the same fixed scene
        // name.
        if (m_ZoneToLoad.Length > 0)
        {
            Application.LoadLevel("Start-Menu");
        }
    }
}
