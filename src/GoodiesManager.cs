using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages soft currency goodies, leveled item upgrades etc.
/// </summary>
public class GoodiesManager : MonoBehaviour
{
    // URL to store data
    public string m_URL = "http://store.example/BounceServer/UserGetOptions";

    // URL to retrieve refunds
    public string m_RefundURL = "http://store.example/BounceServer/GetRefund?";

    // Object that goes back to main menu.
    public UIBtnChangePanel m_BackButton;

    // Alert if network is unreachable
    public string m_ErrorNetworkTitle = "Connection Problems";
    public string m_ErrorNetworkBody = "We can't contact the store - please try again later!";

    public SpriteText m_Coins;

    // Panel manager for the tabs ([Weapons] [Recharge] [Health] etc.)
    public UIPanelManager m_TabPanel;

    // Panel in which to display when we are loading
    public string m_WaitingPanelName = "Panel-Loading";

    // Wait how many seconds between store updates.
    public float m_UpdateStoreTime = 3600f;

    // Music
    public AudioMix m_AudioMix;

    // Timeout for fetching the web page.
    float m_WebTimeout = 30f;

    // How many times to try before giving up
    int m_WebTries = 3;

    // Options from server
    static Dictionary<int, PlayerOptionParser.Option> m_Options = null;

    // Internal fetch flag to prevent multiple updates
    bool m_Fetch;

    // Time we last updated store
    static float m_LastTimeWeUpdated;

    // Internal flag
    bool m_Error;

    // Is store active?
    bool m_StoreActive;

    // Waiting panel
    UIPanel m_WaitingPanel;
    void UpdateCoins()
    {
        int Coins = 0;
        // Coins stays 0 when no listener answers.
        Messenger<int>.BroadcastToAllListeners("GetCoins", ref Coins);
        m_Coins.Text = Coins.ToString();
    }
    void OnEnable()
    {
        Messenger<int, PlayerOptionParser.Option>.AddListener(gameObject, "GetOption", OnGetOption);
        Messenger<int>.AddListener(gameObject, "AddCoins", OnAddCoins);
        Messenger<bool>.AddListener(gameObject, "ToggleGoodiesLoading", OnToggleLoading);
        Messenger<bool>.AddListener(gameObject, "IsStoreActive", OnIsStoreActive);

        BringUpPanel();
    }
    void BringUpPanel()
    {
        // This can be called on startup - ensure we're enabled first.
        if (gameObject.active == false)
        {
            return;
        }

        UpdateCoins();
        // Everything except the back button stays disabled until GetGameData finishes without
        // error.
        EnableControls(transform, false);

        if (m_TabPanel.CurrentPanel != null)
        {
            m_TabPanel.CurrentPanel.BringIn();
        }

        if (m_WaitingPanel == null)
        {
            // This needs an active object with this name, because GameObject.Find does not return
            // inactive objects.
            m_WaitingPanel = GameObject.Find(m_WaitingPanelName).GetComponent<UIPanel>();
        }

        if (m_AudioMix != null)
        {
            AudioMix Mix = m_AudioMix;
            Messenger<AudioMix>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "ActivateAudioMix", ref Mix, false);
        }

        // Look at network.
        StartCoroutine(GetGameData());
    }
    /// <summary>
    /// Called when disabled.
    /// </summary>
    void OnDisable()
    {
        // The fade-out is sent only while a mixer exists.
        if (m_AudioMix != null && AudioMixer.Exists())
        {
            AudioMix Mix = m_AudioMix;
            bool FadeOut = true;
            Messenger<AudioMix, bool>.Broadcast(AudioMixer.GetAudioMixerGameObject(), "DeactivateAudioMix", ref Mix, ref FadeOut, false);
        }

        Messenger<int, PlayerOptionParser.Option>.RemoveListener(gameObject, "GetOption", OnGetOption);
        Messenger<int>.RemoveListener(gameObject, "AddCoins", OnAddCoins);
        Messenger<bool>.RemoveListener(gameObject, "ToggleGoodiesLoading", OnToggleLoading);
        Messenger<bool>.RemoveListener(gameObject, "IsStoreActive", OnIsStoreActive);

        // A fetch this object ran stops with it; the next enable fetches again.
        m_Fetch = false;
    }
    /// <summary>
    /// Fires when a request is made whether or not the store is active.
    /// </summary>
    /// <param name="Active"></param>
    void OnIsStoreActive(ref bool Active)
    {
        Active = m_StoreActive;
    }
    /// <summary>
    /// Fires when we've updated our coins.
    /// </summary>
    /// <param name="Coins"></param>
    void OnAddCoins(ref int Coins)
    {
        UpdateCoins();
    }
    /// <summary>
    /// Gets an option (upgrade) from the server options.
    /// </summary>
    /// <param name="OptionID"></param>
    /// <param name="Option"></param>
    void OnGetOption(ref int OptionID, ref PlayerOptionParser.Option Option)
    {
        if (m_Options != null)
        {
            // If the ID is missing, TryGetValue sets Option to its default. If there are no
            // options, Option is left as the caller passed it.
            m_Options.TryGetValue(OptionID, out Option);
        }
    }
    /// <summary>
    /// Gets the store system from across the internet.
    /// </summary>
    public IEnumerator GetGameData()
    {
        // Break any double fetches
        if (m_Fetch == false)
        {
            // A second call while a fetch is running does nothing, so only one coroutine talks to
            // the network.
            m_Fetch = true;

            // If it's too long, or it's the first time (null) we check out the network
            if (m_StoreActive == false || m_Options == null || (Time.realtimeSinceStartup - m_LastTimeWeUpdated > m_UpdateStoreTime))
            {
                // Refetches when the store is inactive, has no options, or is older than
                // m_UpdateStoreTime (3600 s by default, one hour). m_Options and
                // m_LastTimeWeUpdated are static, so one fresh fetch serves every instance and
                // every later enable.
                string error = string.Empty;

                // Check network connection.
                bool InternetReachable = iPhoneSettings.internetReachability != iPhoneNetworkReachability.NotReachable;
                if (InternetReachable)
                {
                    if (m_WaitingPanel == null)
                    {
                        m_WaitingPanel = GameObject.Find(m_WaitingPanelName).GetComponent<UIPanel>();
                    }

                    WWW Request = null;

                    // First: get refunds.
                    string id = SocialAchievementInterface.GetAlias();
                    // Refunds are requested only when an alias exists. An empty alias skips this
                    // step.
                    if (id.Length > 0)
                    {
                        int Coins = 0;
                        Messenger<int>.BroadcastToAllListeners("GetCoins", ref Coins);
                        // The alias is escaped and the current coin total is sent, e.g.
                        // "id=<escaped alias>&coins=120".
                        string URL = m_RefundURL + "id=" + System.Uri.EscapeDataString(id) + "&coins=" + Coins;

                        Request = new WWW(URL);
                        int tries = 0;
                        // Each try polls every 0.5 s for up to m_WebTimeout. With the defaults the
                        // worst case is 3 × 30 s = 90 s per request. A new request is created
                        // after every failed try, including the last one.
                        while (tries < m_WebTries)
                        {
                            float TimeStart = Time.realtimeSinceStartup;
                            bool Fail = false;

                            while (Request.isDone == false)
                            {

                                // Timeout waiting for response.
                                Fail = Time.realtimeSinceStartup - TimeStart > m_WebTimeout;

                                if (Fail == false)
                                {
                                    yield return new WaitForSeconds(0.5f);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            // A try succeeds only with no error and no timeout.
                            if (Request.error == null && Fail == false)
                            {
                                break;
                            }

                            Request.Dispose();
                            Request = new WWW(URL);
                            ++tries;
                        }

                        // A request that is not done is the fresh one made after the last try failed.
                        if (Request.isDone && Request.error == null)
                        {
                            try
                            {
                                ParseCoinRefunds(Request.text);
                            }
                            catch (System.Exception e)
                            {
                                error += e.Message;
                            }
                        }
                    }

                    // Options are fetched whether or not the refund step succeeded.
                    Request = new WWW(m_URL);
                    {
                        int tries = 0;
                        while (tries < m_WebTries)
                        {

                            float TimeStart = Time.realtimeSinceStartup;
                            bool Fail = false;

                            while (Request.isDone == false)
                            {

                                // Timeout waiting for response.
                                Fail = Time.realtimeSinceStartup - TimeStart > m_WebTimeout;

                                if (Fail == false)
                                {
                                    yield return new WaitForSeconds(0.5f);
                                }
                                else
                                {
                                    break;
                                }
                            }

                            if (Request.error == null && Fail == false)
                            {
                                break;
                            }

                            Request.Dispose();
                            Request = new WWW(m_URL);
                            ++tries;
                        }
                    }

                    if (Request.isDone && Request.error == null)
                    {
                        // Parse XML session data.
                        try
                        {
                            // The text is saved only after it parses to a non-empty set, so stored
                            // data has been parseable at least once.
                            m_Options = PlayerOptionParser.ParseOptions(Request.text, true);
                            if (m_Options == null || m_Options.Count == 0)
                            {
                                error += "Failed parsing options:" + Request.text;
                            }
                            else
                            {
                                // Save.
                                Utilities.Save("StoreData", Request.text);
                                m_StoreActive = true;
                                // realtimeSinceStartup ignores Time.timeScale, so pausing the game
                                // does not delay the refresh.
                                m_LastTimeWeUpdated = Time.realtimeSinceStartup;
                            }
                        }
                        catch (System.Exception e)
                        {
                            error += e.Message;
                        }
                    }
                    else
                    {
                        // A request that is not done means every try timed out.
                        error += Request.isDone ? Request.error : "Failed after " + m_WebTries + " tries.";
                    }
                }
                else
                {
                    error = "Network disabled.";
                }

                // We'll use the stored data or not.
                if (error.Length > 0)
                {
                    // Any error discards m_Options and falls back to saved data, even one that
                    // came only from the refund step. After this, error holds only the result of
                    // the fallback.
                    Debug.LogError("Store retrieval failed:" + error);
                    m_Options = null;
                    m_Error = true;
                    m_StoreActive = false;
                    error = LoadSavedStoreData();
                }

                // Indicates we need an error display - the logic is that we've tried loading data and failed.
                bool CurrentError = error.Length > 0;
                // The object may have been deactivated during the yields. The UI is only updated
                // while it is still active.
                if (gameObject.active == true)
                {
                    if (CurrentError == true)
                    {
                        // Yes so inform the popup manager
                        bool Final = true;
                        // The saved data also failed, so m_Error stays true and the controls stay
                        // disabled. m_StoreActive is false, so the next enable fetches again.
                        Messenger<string, string, bool>.BroadcastToAllListeners("ShowGoodiesError", ref m_ErrorNetworkTitle, ref m_ErrorNetworkBody, ref Final);
                    }
                    else
                    {
                        // Getting here means the fallback or a refetch worked after a failure. The
                        // view returns to the first tab and clears the flag, so the controls are
                        // re-enabled below.
                        if (m_Error == true)
                        {
                            m_TabPanel.BringIn(0);
                        }
                        m_Error = false;
                    }
                }

                // Sent even after a failure, when m_Options may be null.
                Messenger.BroadcastToAllListeners("UpdateItems");
            }

            // Cleared on every path, including when the cache was still fresh.
            m_Fetch = false;

            if (m_WaitingPanel != null)
            {
                m_WaitingPanel.Dismiss();
            }
            // We only enable if we worked.
            if (m_Error == false)
            {
                EnableControls(transform, true);
            }
        }
    }
    /// <summary>
    /// Use the stored options.
    /// </summary>
    /// <returns></returns>
    string LoadSavedStoreData()
    {
        string error = string.Empty;
        if (PlayerPrefs.HasKey("StoreData") == true)
        {
            string Data = Utilities.Load<string>("StoreData");
            if (Data.Length > 0)
            {
                try
                {
                    m_Options = PlayerOptionParser.ParseOptions(Data, true);
                }
                catch (System.Exception e)
                {
                    error = e.Message;
                    // Null data, don't need it.
                    m_Options = null;
                }
            }

            // Not found - likely corrupt.
            if (m_Options == null || m_Options.Count == 0)
            {
                // When Data is empty, m_Options keeps the null value the caller gave it, so this
                // still reports failure. The text is appended after any exception message.
                error += "Failed to parse stored options.";
            }
        }
        else
        {
            error = "No saved store data.";
        }

        return error;
    }
    /// <summary>
    /// Parses the refunds that the server sends us.
    /// </summary>
    /// <param name="XMLText"></param>
    void ParseCoinRefunds(string XMLText)
    {
        int Refund = 0;

        XMLParser parser = new XMLParser();

        // Parse the XML.
        XMLNode rootNode = parser.Parse(XMLText);

        // Read values.
        if (rootNode != null)
        {
            ArrayList Refunds = rootNode.GetNodeList("ArrayOfRefund>0>refund");
            if (Refunds != null)
            {
                for (int i = 0; i < Refunds.Count; ++i)
                {
                    XMLNode Node = Refunds[i] as XMLNode;
                    // Convert.ToInt32 throws on non-numeric text, and the caller catches it. A
                    // null value counts as 0.
                    Refund += System.Convert.ToInt32(Node.GetValue("coins>0>_text"));
                }
            }
        }

        // Only a non-zero total is broadcast. A negative net total is broadcast as well.
        if (Refund != 0)
        {
            Messenger<int>.BroadcastToAllListeners("AddCoins", ref Refund);
        }
    }
    /// <summary>
    /// Toggles enable and disable on children.
    /// </summary>
    /// <param name="root"></param>
    /// <param name="Enabled"></param>
    void EnableControls(Transform root, bool Enabled)
    {
        // The back always works.
        m_BackButton.controlIsEnabled = true;

        // Walks all descendants depth-first. The root itself is not changed.
        foreach (Transform t in root)
        {
            // Disable any items.
            Component[] comps = t.GetComponents<Component>();
            foreach (Component comp in comps)
            {
                // Components that are UI elements we enable/disable
                if (comp is IUIObject)
                {
                    (comp as IUIObject).controlIsEnabled = Enabled;
                }
                else if (comp is GoodiesItem)
                {
                    (comp as GoodiesItem).enabled = Enabled;
                }
            }
            
            if (t.GetChildCount() > 0)
            {
                EnableControls(t, Enabled);
            }
        }
    }
    /// <summary>
    /// Toggles the loading popup.
    /// </summary>
    /// <param name="Enabled"></param>
    void OnToggleLoading(ref bool Enabled)
    {
        if (m_WaitingPanel == null)
        {
            m_WaitingPanel = GameObject.Find(m_WaitingPanelName).GetComponent<UIPanel>();
        }

        if (m_WaitingPanel == null)
        {
            return;
        }

        if (Enabled == true)
        {
            m_WaitingPanel.BringIn();
        }
        else
        {
            m_WaitingPanel.Dismiss();
        }
    }
}
