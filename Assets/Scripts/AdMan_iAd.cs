/*
 * Adapts the AdMan_AdNetwork contract for the iAd network: it marks itself loaded on Initialize,
 * follows AdMan's enabled state and pause event, and passes SDK callbacks on to the success and
 * failure delegates held by the base class. Requests for banners, interstitials and video call the
 * failure delegate, when one is given, whether or not the component is enabled, and never call the
 * success delegate.
 */
using UnityEngine;
using System.Collections;

public class AdMan_iAd : AdMan_AdNetwork
{
	#region MonoBehaviour

	void Start()
	{
		enabled = AdMan.instance.enabled;
		this.name = "iAd";
	}

	void Update()
	{
	}

	void Awake()
	{
		// Subscribing here and unsubscribing in OnDestroy keeps the static event from calling into
		// a destroyed component.
		AdMan.onPauseAds += onPauseAds;
	}

	void OnDestroy()
	{
		AdMan.onPauseAds -= onPauseAds;
	}

	#endregion
	
	public override void Initialize()
	{
		if (!isLoaded){
			isLoaded = true;
		}
	}

	void onPauseAds(bool didPause)
	{
		if (isShowingBanner){
			HideBanner();
		}

		// A pause with true disables this component and a pause with false enables it again, after
		// any showing banner is hidden.
		this.enabled = !didPause;
	}

	#region SDK Delegates
	
	void onBannerWasLoaded()
	{
		Debug.Log("[iAd] onBannerWasLoaded");
		// A loaded banner counts as success only while a banner is meant to be showing; otherwise
		// it is hidden and reported as a failure.
		if (isShowingBanner){
			if (_bannerSuccess != null){
				_bannerSuccess(this);
			}
		} else {
			HideBanner();
			if (_bannerFailure != null){
				_bannerFailure();
			}
		}
	}
	
	void interstitialAdLoaded()
	{
		Debug.Log("[iAd] interstitialAdLoaded");
		if (_interstitialSuccess != null){
			_interstitialSuccess(this);
		}
	}
	
	void interstitialAdFailed(string error)
	{
		Debug.Log("[iAd] interstitialAdFailed: " + error);

		// Failure is reported only if an interstitial was marked showing, and the flag is cleared
		// either way.
		if (isShowingInterstitial && _interstitialFailure != null){
			_interstitialFailure();
		}

		isShowingInterstitial = false;
	}

	#endregion
	
	#region AdMan_AdNetwork implementation
	
	public override void RequestInterstitial (SuccessDelegate<AdMan_AdNetwork> successDelegate,
	                                          FailureDelegate failureDelegate = null)
	{
		Debug.Log("[iAd] RequestingInterstitial");
		if (enabled){
			if (failureDelegate != null) failureDelegate();
		} else {
			if (failureDelegate != null) failureDelegate();
		}
	}
	
	public override void RequestBanner (SuccessDelegate<AdMan_AdNetwork> successDelegate, FailureDelegate failureDelegate = null)
	{
		Debug.Log("[iAd] RequestingBanner");
		if (enabled){
			if (failureDelegate != null) failureDelegate();
		} else {
			if (failureDelegate != null) failureDelegate();
		}
	}
		
	public override void RequestVideo (SuccessDelegate<AdMan_AdNetwork> successDelegate, FailureDelegate failureDelegate = null)
	{
		Debug.Log("[iAd] RequestingVideo");
		if (enabled) {
			if (failureDelegate != null) failureDelegate();
		} else {
			if (failureDelegate != null) failureDelegate();
		}
	}
	
	public override void ShowBanner ()
	{
	}
	
	public override void HideBanner ()
	{
		Debug.Log("[iAd] HideBanner");
		// This only clears the flag, which onBannerWasLoaded and onPauseAds read.
		isShowingBanner = false;
	}
	
	public override void ShowInterstitial ()
	{
		Debug.Log("[iAd] ShowInterstitial");
	}
	
	public override void HideInterstitial ()
	{
		Debug.Log("[iAd] HideInterstitial: There's nothing to do.");
	}

	#endregion
	
	// unused coroutines
	IEnumerator ShowBannerEnum()
	{
		yield break;
	}
	
	IEnumerator ShowInterstitialEnum()
	{
		yield break;
	}
}
