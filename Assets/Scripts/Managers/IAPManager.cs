/*
 * Connects to in-app billing through the GoogleIAB plugin and removes ads when the ad-free product
 * is owned or bought. Start copies the bundle id and key from GameManager, initializes billing and
 * queries inventory for the single id bundleId + ".adfree"; results arrive through
 * GoogleIABManager events hooked in OnEnable and unhooked in OnDisable.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;
public class IAPManager : MonoBehaviour {
	public GoogleSkuInfo adfreeProduct;

	public static IAPManager instance;

	public bool canMakePayments = true;
	
	public string bundleId = "com.valvavo.busit";
	private string androidKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
	
	void Awake () {
		instance = this;
	}
	
	string[] productIds;

	
	void Start () {
		// Relies on GameManager.instance having been set in its Awake.
		bundleId = GameManager.instance.IAP_bundleId;
		androidKey = GameManager.instance.IAP_androidkey;
		
		GoogleIAB.init( androidKey );
		
		// canMakePayments starts true, so the query is sent unless it was turned off before Start.
		if(canMakePayments){
			productIds = new string[]{bundleId + ".adfree"};
			GoogleIAB.queryInventory( productIds );
		}
	}
	
	void OnEnable(){
		GoogleIABManager.billingSupportedEvent += billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += queryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent += purchaseSucceededEvent;
	}
	
	void OnDisable(){
		GoogleIABManager.billingSupportedEvent -= billingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent -= billingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent -= queryInventorySucceededEvent;
		GoogleIABManager.purchaseSucceededEvent -= purchaseSucceededEvent;
	}
	
	void billingSupportedEvent(){
		canMakePayments = true;
	}
	
	void billingNotSupportedEvent( string error ){
		canMakePayments = false;
	}
	
	void queryInventorySucceededEvent( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		Debug.Log( string.Format( "queryInventorySucceededEvent. total purchases: {0}, total skus: {1}", purchases.Count, skus.Count ) );
		
		// Keeps the matching sku in adfreeProduct; an existing purchase of that id removes ads, so
		// ownership is restored whenever the inventory query succeeds.
		foreach(GoogleSkuInfo product in skus){
			Debug.Log("sku: " + product.productId);
			if(product.productId == bundleId + ".adfree"){
				adfreeProduct = product;
				break;
			}
		}
		foreach(GooglePurchase purchase in purchases){
			Debug.Log("purchase: " + purchase.productId);
			if(purchase.productId == bundleId + ".adfree"){
				AdMan.instance.RemoveAds ();
				break;
			}
		}
	}
	
	void purchaseSucceededEvent( GooglePurchase purchase ){
		Debug.Log("purchaseSucceededEvent: " + purchase);
		if(purchase.productId == bundleId + ".adfree"){
			AdMan.instance.RemoveAds ();
		}
	}
}
