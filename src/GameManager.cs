/*
 * Tracks the current level and the set of activated extras, and loads the UI scenes additively
 * over the level. Awake parses the world and level numbers from the loaded level name into a "W-L"
 * prefix, logs a StartLevel metric and starts preloading. The async path loads the UI scene, then
 * the goodies scene only if it is not yet listed among the loaded singletons. It then unloads
 * unused assets and broadcasts DoneLoading. Listeners answer queries for the next level index, the
 * level prefix and whether an extra has been activated.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class GameManager : MonoBehaviour
{
    public string m_UIScene;
    public string m_UIGoodiesScene = "Goodies-UI";
    private string m_CurLevel;
    /// <summary>
    /// A set, so activating the same extra twice records it once; nothing here removes entries.
    /// </summary>
    private HashSet<int> m_Extras = new HashSet<int>();
    AsyncOperation m_BGLoad;

    void Awake() {
        string s = StreamingLevels.loadedLevelName;
        // If the name has no match, both stay 0 and the prefix is "0-0"; a name containing
        // "w2-l10" gives "2-10", since the match ignores case.
        int W = 0, L = 0;
        string pattern = @"W(\d+)-L(\d+)";
        Regex rx = new Regex(pattern, RegexOptions.IgnoreCase);
        Match m = rx.Match(s);
        if (m.Success) {
            W = System.Convert.ToInt32(m.Groups[1].Value);
            L = System.Convert.ToInt32(m.Groups[2].Value);
        }
        m_CurLevel = string.Format("{0}-{1}",W,L);
        
        StartCoroutine(PreloadScenes());

        RenderSettings.fog = false;
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Level",m_CurLevel);
        MetricsInterface.logEventWithParameters("StartLevel",parameters);
    }

    public void OnEnable() {
        Messenger<int>.AddListener(gameObject, "GetNextLevel", OnGetNextLevel);
        Messenger<string>.AddListener(gameObject, "GetLevelPrefix", OnGetLevelPrefix);
        Messenger<int>.AddListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<int,bool>.AddListener(gameObject, "HasExtra", OnHasExtra);
    }

    public void OnDisable() {
        Messenger<int>.RemoveListener(gameObject, "GetNextLevel", OnGetNextLevel);
        Messenger<string>.RemoveListener(gameObject, "GetLevelPrefix", OnGetLevelPrefix);
        Messenger<int>.RemoveListener(gameObject, "ActivateExtra", OnActivateExtra);
        Messenger<int,bool>.RemoveListener(gameObject, "HasExtra", OnHasExtra);
    }

    public void OnActivateExtra( ref int Extra ) {
        m_Extras.Add(Extra);
    }

    public void OnHasExtra(ref int Extra, ref bool Activated) {
        Activated = m_Extras.Contains(Extra);
    }

    public void OnGetNextLevel( ref int NextLevel ) {
        NextLevel = StreamingLevels.GetNextLevelIndex();
    }

    void OnGetLevelPrefix( ref string LevelPrefix ) {
        LevelPrefix = m_CurLevel;
    }

    IEnumerator PreloadScenes() {
        // AsyncLoad is true here, so the else branch hands off to CheckLoad(true).
        bool AsyncLoad = true;

        if( !AsyncLoad ) {
            Application.LoadLevelAdditive(m_UIScene);
            yield return null;
            // The synchronous path waits a frame for the UI scene to exist, then lets the loading
            // panel's transition call LoadSceneDelegate, which continues in CheckLoad(false).
            UIPanel WaitingPanel = GameObject.Find("Panel-Loading").GetComponent<UIPanel>();
            WaitingPanel.AddTempTransitionDelegate( LoadSceneDelegate );
            WaitingPanel.BringIn();
        }
        else {
            StartCoroutine(CheckLoad(AsyncLoad));
            yield return null;
        }
    }

    IEnumerator CheckLoad(bool AsyncLoad)
    {
        // Read before any loading starts, so it reflects the singletons present on entry.
        bool LoadGoodies = !MakeSingleton._LoadedSingletons.Contains(m_UIGoodiesScene);

        if( AsyncLoad )
        {
            m_BGLoad = Application.LoadLevelAdditiveAsync(m_UIScene);
            // Polling every 0.25 s means completion is noticed up to a quarter second late.
            while (!m_BGLoad.isDone) {
                yield return new WaitForSeconds(0.25f);
            }
        }
        else if( LoadGoodies ) {
            Application.LoadLevelAdditive(m_UIGoodiesScene);
        }

        if( AsyncLoad && LoadGoodies )
        {
            m_BGLoad = Application.LoadLevelAdditiveAsync(m_UIGoodiesScene);
            // Waiting also ends once Application.isLoadingLevel reports false.
            while (!m_BGLoad.isDone && Application.isLoadingLevel) {
                yield return new WaitForSeconds(0.25f);
            }            
        }    

        yield return null;

        if( !AsyncLoad ) {
            UIPanel WaitingPanel = GameObject.Find("Panel-Loading").GetComponent<UIPanel>();
            WaitingPanel.Dismiss();
        }

        // m_BGLoad is reused for the unload, and DoneLoading waits for it to finish.
        m_BGLoad = Resources.UnloadUnusedAssets();

        while (!m_BGLoad.isDone) {
            yield return new WaitForSeconds(0.25f);
        }

        // Blocking assets are loaded
        Messenger.BroadcastToAllListeners("DoneLoading");
    }

    public void LoadSceneDelegate( UIPanelBase panel, EZTransition trans ) {
        StartCoroutine(CheckLoad(false));
    }
}
