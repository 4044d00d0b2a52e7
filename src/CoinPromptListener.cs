/*
 * Runs a coin purchase prompt on this object's UIPanelManager: PromptToBuyCoins stores the current
 * panel's index and brings in the prompt panel, from which the player can return to the stored
 * panel or go on to the coins panel with the coins tab selected.
 */
using UnityEngine;

public class CoinPromptListener : MonoBehaviour
{
    public int m_CoinPanelIndex = 2;
    public int m_CoinPromptPanelIndex = 4;
    public UIPanelTab m_CoinsTab;
    public UIPanelTab m_CharactersTab;
    public UIPanelTab m_ExtrasTab;

    UIPanelManager m_MyPanelManager;
    /// <summary>
    /// Panel to return to; it is -1 until a prompt stores one and goes back to -1 after returning,
    /// so OnGotoPreviousPanel expects a prompt to have run first.
    /// </summary>
    int m_PreviousPanelIndex = -1;

	// Use this for initialization
    void Awake()
    {
        m_MyPanelManager = GetComponent<UIPanelManager>();
	}

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "PromptToBuyCoins", OnPromptToBuyCoins);
	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "PromptToBuyCoins", OnPromptToBuyCoins);
	}

	public void OnGotoPreviousPanel()
	{
	    if (null != m_MyPanelManager)
	    {
	        m_MyPanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
	        m_MyPanelManager.BringIn(m_PreviousPanelIndex);
            m_PreviousPanelIndex = -1;
	    }
    }
    
	public void OnGotoCoinsPanel()
	{
	    if (null != m_MyPanelManager)
	    {
	        m_MyPanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
	        m_MyPanelManager.BringIn(m_CoinPanelIndex);
            if (null != m_CoinsTab)
            {
                m_CoinsTab.Value = true;
            }
	    }
    }

    public void OnPromptToBuyCoins()
    {
        if (null != m_MyPanelManager)
        {
            m_PreviousPanelIndex = m_MyPanelManager.CurrentPanel.index;
            m_MyPanelManager.BringIn(m_CoinPromptPanelIndex);
        }
    }
}
