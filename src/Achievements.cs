/*
 * Copies the achievement prefab's behaviours onto this level object at Awake, unless an
 * AchievementListener is already present. It also holds the static switch that AchievementListener
 * checks before awarding.
 */
using UnityEngine;
using System.Reflection;

//Sticks achievement component onto the level
[AddComponentMenu("Achievements/Achievements")]
public class Achievements : MonoBehaviour
{
    public enum eID { NO_BLOCKS }

    public GameObject m_AchievementsPrefab;

    public static bool s_Enabled = true;
    public static void EnableAchievements(bool Enabled)
    {
        s_Enabled = Enabled;
    }

    //Add the achievement component to this level
    public void Awake()
    {
        if (null != m_AchievementsPrefab)
        {
            // Skips copying when the listener exists, so the components are not added twice.
            if (null == gameObject.GetComponent<AchievementListener>())
            {
                MonoBehaviour[] Behaviors = m_AchievementsPrefab.GetComponents<MonoBehaviour>();
                
                foreach (MonoBehaviour Behavior in Behaviors)
                {
                    // Each component is added by type, and then its public fields are copied by
                    // reflection. Private fields keep their initial values.
                    Component newComponent = gameObject.AddComponent(Behavior.GetType());
                    FieldInfo[] FieldInfos = Behavior.GetType().GetFields();
                    
                    foreach (FieldInfo FieldInfo in FieldInfos)
                    {
                        FieldInfo.SetValue(newComponent, FieldInfo.GetValue(Behavior));
                    }
                }
            }
        }
    }
}
