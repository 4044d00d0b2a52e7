/*
 * Keeps this object alive across scene loads and, on Awake, marks each SpriteText, UIProgressBar
 * and UIButton found on it or its active children as persistent.
 */
using UnityEngine;

public class Persistent : MonoBehaviour
{
    public void Awake()
	{
		DontDestroyOnLoad(gameObject);
		SpriteText[] stxts = GetComponentsInChildren<SpriteText>();
		foreach(SpriteText st in stxts)
		{
			st.Persistent = true;
		}
		
		var uiProgressBar = GetComponentsInChildren<UIProgressBar>();
        foreach (var bar in uiProgressBar)
        {
            bar.persistent = true;
        }
        
        var uiButton = GetComponentsInChildren<UIButton>();
        foreach (UIButton ut in uiButton)
        {
            ut.persistent = true;
        }
	}
}
