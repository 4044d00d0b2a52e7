// Stand-in for the Android in-app billing plugin (IABAndroid, IABAndroidManager), written from the game's calls.
// Billing is not supported and no purchase succeeds unless a test calls IABAndroid.TestSetBillingSupported(true).
using System;
using System.Collections.Generic;

public static class IABAndroid
{
	private static bool s_BillingSupported;

	// Products bought while billing was supported; restoreTransactions reports them again. Tests may fill or clear it.
	public static readonly List<string> ownedProducts = new List<string>();

	static IABAndroid() { UnityEngine.Engine.Resetting += () => { s_BillingSupported = false; ownedProducts.Clear(); }; }

	// Test switch: sets whether billing is supported and answers the pending availability check with it.
	public static void TestSetBillingSupported(bool supported)
	{
		s_BillingSupported = supported;
		IABAndroidManager.RaiseBillingSupported(supported);
	}

	public static void init(string publicKey)
	{
		IABAndroidManager.RaiseBillingSupported(s_BillingSupported);
	}

	public static void startCheckBillingAvailableRequest()
	{
		IABAndroidManager.RaiseBillingSupported(s_BillingSupported);
	}

	public static void purchaseProduct(string productId)
	{
		if (!s_BillingSupported)
		{
			IABAndroidManager.RaisePurchaseFailed("Billing is not supported.");
			return;
		}
		ownedProducts.Add(productId);
		IABAndroidManager.RaisePurchaseSucceeded(productId);
	}

	public static void restoreTransactions()
	{
		if (!s_BillingSupported)
		{
			IABAndroidManager.RaiseTransactionRestoreFailed("Billing is not supported.");
			return;
		}
		foreach (string productId in ownedProducts.ToArray())
		{
			IABAndroidManager.RaisePurchaseSucceeded(productId);
		}
		IABAndroidManager.RaiseTransactionsRestored();
	}
}

public static class IABAndroidManager
{
	public delegate void IABAndroidPurchaseDelegate(string productId);

	public delegate void IABAndroidErrorDelegate(string error);

	public delegate void IABAndroidEmptyDelegate();

	public static event Action<bool> billingSupportedEvent;

	public static event IABAndroidPurchaseDelegate purchaseSucceededEvent;

	public static event IABAndroidPurchaseDelegate purchaseFailedEvent;

	public static event IABAndroidPurchaseDelegate purchaseCancelledEvent;

	public static event IABAndroidEmptyDelegate transactionsRestoredEvent;

	public static event IABAndroidErrorDelegate transactionRestoreFailedEvent;

	// Engine.Reset: the game hears that billing is not supported, then its handlers are dropped, as a new run of the app would.
	static IABAndroidManager() { UnityEngine.Engine.Resetting += () => { RaiseBillingSupported(false); billingSupportedEvent = null; purchaseSucceededEvent = purchaseFailedEvent = purchaseCancelledEvent = null; transactionsRestoredEvent = null; transactionRestoreFailedEvent = null; }; }

	internal static void RaiseBillingSupported(bool supported) { billingSupportedEvent?.Invoke(supported); }

	internal static void RaisePurchaseSucceeded(string productId) { purchaseSucceededEvent?.Invoke(productId); }

	internal static void RaisePurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }

	internal static void RaiseTransactionsRestored() { transactionsRestoredEvent?.Invoke(); }

	internal static void RaiseTransactionRestoreFailed(string error) { transactionRestoreFailedEvent?.Invoke(error); }
}
