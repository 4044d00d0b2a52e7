// Stand-in for the iOS StoreKit plugin (StoreKitManager, StoreKitProduct), written from the game's calls: plain data.
using System.Collections.Generic;

public static class StoreKitManager
{
	public delegate void ProductListReceivedEventHandler(List<StoreKitProduct> productList);
}

public class StoreKitProduct
{
	public string productIdentifier;

	public string currencySymbol;

	public string price;
}
