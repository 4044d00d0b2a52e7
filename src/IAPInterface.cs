/*
 * Wraps in-app billing behind static calls. On Android, when IsAmazonStore() is false, Awake
 * subscribes to billingSupportedEvent and starts IABAndroid with m_Key, and OnBillingSupported
 * stores the answer that canMakePayments returns. purchaseProduct and requestPreviousPurchases
 * convert the caller's callbacks with CastDelegate and attach them to IABAndroidManager events,
 * and clearListeners detaches them again, so callers must pass clearListeners the same delegates
 * they attached. The static flags are shared by every instance and caller: _Restoring makes
 * canMakePayments report false while a restore runs and decides which failure event clearListeners
 * detaches from.
 */
using System;
using UnityEngine;

public class IAPInterface : MonoBehaviour
{
	public string m_Key;

	public delegate void IAPFinishedDelegate();

	public delegate void IAPFailOrCancelDelegate(string error);

	public delegate void IAPPurchaseSucccessDelegate(string ID);

	/// <summary>
	/// True while a billing-support answer is pending, so canMakePayments does not start a second
	/// check.
	/// </summary>
	private static bool _CheckingStatus;

	private static bool _BillingEnabled = false;

	/// <summary>
	/// Set by requestPreviousPurchases and cleared only by clearListeners; while set, purchases
	/// report billing as unavailable.
	/// </summary>
	private static bool _Restoring;

	private static event IAPPurchaseSucccessDelegate _purchaseSucceededEvent;

	private void Awake()
	{
		if (Application.platform == RuntimePlatform.Android && !PlatformExtraInfo.IsAmazonStore())
		{
			IABAndroidManager.billingSupportedEvent += OnBillingSupported;
			IABAndroid.init(m_Key);
			_CheckingStatus = true;
		}
	}

	private void OnBillingSupported(bool enabled)
	{
		_BillingEnabled = enabled;
		_CheckingStatus = false;
	}

	public static bool canMakePayments()
	{
		if (_Restoring)
		{
			return false;
		}
		// A new availability check starts only when billing is off, no check is pending and
		// IsAmazonStore() is false. The answer arrives later through OnBillingSupported, so this
		// call still returns false.
		if (!_BillingEnabled && !_CheckingStatus && !PlatformExtraInfo.IsAmazonStore())
		{
			IABAndroid.startCheckBillingAvailableRequest();
			_CheckingStatus = true;
		}
		return _BillingEnabled;
	}

	/// <summary>
	/// CastDelegate builds a new delegate from the same targets and methods, and delegates of one
	/// type with equal targets and methods compare equal, so the -= finds the earlier subscription.
	/// Null arguments are skipped.
	/// </summary>
	public static void clearListeners(IAPPurchaseSucccessDelegate OnSuccess, IAPFailOrCancelDelegate OnFail, IAPFailOrCancelDelegate OnCancelled, StoreKitManager.ProductListReceivedEventHandler OnProductData, IAPFinishedDelegate OnDone)
	{
		if (OnSuccess != null)
		{
			IABAndroidManager.purchaseSucceededEvent -= CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnSuccess);
		}
		if (OnFail != null)
		{
			// During a restore the failure callback is on a different event, so _Restoring must
			// still hold its value here; it is cleared only at the end.
			if (!_Restoring)
			{
				IABAndroidManager.purchaseFailedEvent -= CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnFail);
			}
			else
			{
				IABAndroidManager.transactionRestoreFailedEvent -= CastDelegate<IABAndroidManager.IABAndroidErrorDelegate>(OnFail);
			}
		}
		if (OnDone != null)
		{
			IABAndroidManager.transactionsRestoredEvent -= CastDelegate<IABAndroidManager.IABAndroidEmptyDelegate>(OnDone);
		}
		if (OnCancelled != null)
		{
			IABAndroidManager.purchaseCancelledEvent -= CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnCancelled);
		}
		_Restoring = false;
	}

	public static void requestProductData(string ID, StoreKitManager.ProductListReceivedEventHandler Callback)
	{
		// Only logs a warning; Callback is never invoked.
		Debug.LogWarning("Unsupported: requestProductData");
	}

	public static void requestPreviousPurchases(IAPPurchaseSucccessDelegate OnRestoreItem, IAPFinishedDelegate OnDone, IAPFailOrCancelDelegate OnFailed)
	{
		if (!canMakePayments())
		{
			// The failure is reported synchronously through OnFailed, and no events are attached.
			OnFailed("Billing is not available.");
		}
		else
		{
			_Restoring = true;
			IABAndroidManager.purchaseSucceededEvent += CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnRestoreItem);
			IABAndroidManager.transactionsRestoredEvent += CastDelegate<IABAndroidManager.IABAndroidEmptyDelegate>(OnDone);
			IABAndroidManager.transactionRestoreFailedEvent += CastDelegate<IABAndroidManager.IABAndroidErrorDelegate>(OnFailed);
			IABAndroid.restoreTransactions();
		}
	}

	public static void purchaseProduct(string ID, IAPPurchaseSucccessDelegate OnSuccess, IAPFailOrCancelDelegate OnFail, IAPFailOrCancelDelegate OnCancelled)
	{
		// In the editor the availability check is skipped. On a player other than Android the
		// purchase is simulated: it succeeds when Random.value exceeds 0.5 and otherwise fails.
		if (!Application.isEditor && !canMakePayments())
		{
			OnFail("Billing is not available.");
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			IABAndroidManager.purchaseSucceededEvent += CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnSuccess);
			IABAndroidManager.purchaseFailedEvent += CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnFail);
			IABAndroidManager.purchaseCancelledEvent += CastDelegate<IABAndroidManager.IABAndroidPurchaseDelegate>(OnCancelled);
			IABAndroid.purchaseProduct(ID);
		}
		else if (UnityEngine.Random.value > 0.5f)
		{
			OnSuccess(ID);
		}
		else
		{
			OnFail("Random debug test fail:" + ID);
		}
	}

	private static void OnStoreKitPurchaseSuccess(string productIdentifier, string receipt, int quantity)
	{
		if (IAPInterface._purchaseSucceededEvent != null)
		{
			IAPInterface._purchaseSucceededEvent(productIdentifier);
		}
	}

	/// <summary>
	/// Rebuilds a delegate as type T from the target and method of each entry in its invocation
	/// list, so a callback of one delegate type can be attached to an event of another type with a
	/// compatible signature. Null gives null, and a single entry is converted directly. With
	/// several entries each one is converted and the array is recombined, so a two-method source
	/// yields a two-entry T. Delegate.CreateDelegate throws when a method cannot bind to T.
	/// </summary>
	public static T CastDelegate<T>(Delegate source) where T : class
	{
		if (source == null)
		{
			return (T)(object)null;
		}
		Delegate[] invocationList = source.GetInvocationList();
		if (invocationList.Length == 1)
		{
			return Delegate.CreateDelegate(typeof(T), invocationList[0].Target, invocationList[0].Method) as T;
		}
		for (int i = 0; i < invocationList.Length; i++)
		{
			invocationList[i] = Delegate.CreateDelegate(typeof(T), invocationList[i].Target, invocationList[i].Method);
		}
		return Delegate.Combine(invocationList) as T;
	}
}
