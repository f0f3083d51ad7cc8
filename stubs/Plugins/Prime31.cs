// Stands in for Prime31's Google in-app billing plug-in for Android (GoogleIAB, GoogleIABManager,
// GoogleSkuInfo, GooglePurchase): only the calls and events the scripts use. There is no store here,
// so it answers unpaid, at once: init raises billingSupportedEvent; queryInventory raises
// queryInventorySucceededEvent with the asked skus (plain price) and no purchases; purchaseProduct
// raises purchaseFailedEvent. Only a test's own call, GoogleIAB.TestApprovePurchases(true), makes
// purchases succeed; no key, setting or start option does.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class GoogleIAB
	{
		public const string TestPrice = "$0.99";

		static bool approvePurchases;
		static readonly List<GooglePurchase> purchases = new List<GooglePurchase>();

		/// <summary>For tests only: true makes the following purchases succeed (they are then owned and
		/// listed by queryInventory); false goes back to unpaid and forgets those purchases.</summary>
		public static void TestApprovePurchases(bool approve)
		{
			approvePurchases = approve;
			if (!approve) purchases.Clear();
		}

		public static void init(string publicKey)
		{
			GoogleIABManager.RaiseBillingSupported();
		}

		public static void queryInventory(string[] skus)
		{
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			foreach (string sku in skus ?? new string[0])
				infos.Add(new GoogleSkuInfo { productId = sku, title = sku, description = sku, price = TestPrice, priceCurrencyCode = "USD", type = "inapp" });
			GoogleIABManager.RaiseQueryInventorySucceeded(purchases.FindAll(p => Array.IndexOf(skus ?? new string[0], p.productId) >= 0), infos);
		}

		public static void purchaseProduct(string sku)
		{
			purchaseProduct(sku, "");
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!approvePurchases)
			{
				GoogleIABManager.RaisePurchaseFailed("Purchase not made: the billing stand-in answers unpaid", 1);
				return;
			}
			GooglePurchase purchase = new GooglePurchase
			{
				orderId = "TEST." + (purchases.Count + 1), productId = sku, developerPayload = developerPayload,
				purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
				purchaseToken = "test-token-" + sku, type = "inapp"
			};
			purchases.Add(purchase);
			GoogleIABManager.RaisePurchaseSucceeded(purchase);
		}
	}

	public static class GoogleIABManager
	{
#pragma warning disable 0067 // not raised by this stand-in
		public static event Action billingSupportedEvent;
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
		public static event Action<string, int> purchaseFailedEvent;
#pragma warning restore 0067

		internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }

		internal static void RaiseQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(purchases, skus);
		}

		internal static void RaisePurchaseSucceeded(GooglePurchase purchase) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(purchase); }

		internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	}

	public class GoogleSkuInfo
	{
		public string title { get; set; }
		public string price { get; set; }
		public string type { get; set; }
		public string description { get; set; }
		public string productId { get; set; }
		public string priceCurrencyCode { get; set; }

		public override string ToString()
		{
			return string.Format("<GoogleSkuInfo> title: {0}, price: {1}, type: {2}, description: {3}, productId: {4}, priceCurrencyCode: {5}",
				title, price, type, description, productId, priceCurrencyCode);
		}
	}

	public class GooglePurchase
	{
		public enum GooglePurchaseState { Purchased, Canceled, Refunded }

		public string orderId { get; set; }
		public string productId { get; set; }
		public string developerPayload { get; set; }
		public string type { get; set; }
		public long purchaseTime { get; set; }
		public GooglePurchaseState purchaseState { get; set; }
		public string purchaseToken { get; set; }

		public override string ToString()
		{
			return string.Format("<GooglePurchase> orderId: {0}, productId: {1}, purchaseTime: {2}, purchaseState: {3}, purchaseToken: {4}, developerPayload: {5}, type: {6}",
				orderId, productId, purchaseTime, purchaseState, purchaseToken, developerPayload, type);
		}
	}
}
