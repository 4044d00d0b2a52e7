/*
 * Shows the coin total in this object's SpriteText, asking for it through GetCoins at Start and
 * again shortly after each AddCoins message.
 */
using UnityEngine;

public class CoinListener : MonoBehaviour
{
    SpriteText m_Coins;

    // Use this for initialization
    void Awake()
    {
        m_Coins = GetComponent<SpriteText>();
    }

    void Start()
    {
        UpdateCoins();
    }

    void UpdateCoins()
    {
        int Coins = 0;
        Messenger<int>.BroadcastToAllListeners("GetCoins", ref Coins);
        m_Coins.Text = Coins.ToString();
    }
    
    void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, "AddCoins", OnAddCoins);
    }
 
    void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, "AddCoins", OnAddCoins);
    }

    void OnAddCoins(ref int Coins)
    {
        // Deferred so the total is read after the AddCoins broadcast has finished, not from inside
        // it.
        Invoke("UpdateCoins", 0.001f);
    }
}
