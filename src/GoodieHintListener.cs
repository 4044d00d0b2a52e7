/*
 * Plays the goodies hint effect once per component instance when the coin total from GetCoins is
 * above CoinsToShowHint, checking shortly after enabling and again after every AddCoins message.
 */
using UnityEngine;

public class GoodieHintListener : MonoBehaviour
{
    public int CoinsToShowHint = 800;
    public BasicEffect m_UseGoodiesHintEffect;

    bool PlayedFXBefore = false;
	void CheckToShowHint()
    {
		    int Coins = 0;
		    Messenger<int>.BroadcastToAllListeners("GetCoins", ref Coins);
		    // The test is strictly greater, so with the default of 800 it takes 801 coins.
		    if ((Coins > CoinsToShowHint) && !PlayedFXBefore && (null != m_UseGoodiesHintEffect))
		    {
		        BasicEffect.PlayEffect(gameObject, m_UseGoodiesHintEffect);
		        PlayedFXBefore = true;
		    }
    }
    
	void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "AddCoins", OnAddCoins);
        Invoke("CheckToShowHint", 0.001f);
	}
 
	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "AddCoins", OnAddCoins);
	}

	void OnAddCoins(ref int Coins)
	{
	    Invoke("CheckToShowHint", 0.001f);
	}
}
