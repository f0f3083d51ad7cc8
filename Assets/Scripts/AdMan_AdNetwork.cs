/*
 * Sets the contract each ad network component implements for AdMan. Request methods report back
 * through a success delegate, which receives the network itself, or through an optional failure
 * delegate. The show and hide methods act on the loaded ad. A priority of -1 keeps a network out
 * of that ad kind's list.
 */
using UnityEngine;

public abstract class AdMan_AdNetwork : MonoBehaviour
{

	public delegate void FailureDelegate();
	public delegate void SuccessDelegate<T>(T data);

	/// <summary>
	/// Hides the inherited object name; AdMan uses this field for PlayerPrefs keys and for
	/// configuration matching.
	/// </summary>
	public string name;
	public int bannerPriority = -1;
	public int interstitialPriority = -1;
	public int videoPriority = -1;
	
	protected bool isLoaded;
	protected bool isShowingBanner;
	protected SuccessDelegate<AdMan_AdNetwork> _bannerSuccess;
	protected FailureDelegate _bannerFailure;
	protected bool isShowingInterstitial;
	protected SuccessDelegate<AdMan_AdNetwork> _interstitialSuccess;
	protected FailureDelegate _interstitialFailure;
	protected bool isShowingVideo;
	protected SuccessDelegate<AdMan_AdNetwork> _videoSuccess;
	protected FailureDelegate _videoFailure;
	
	public abstract void Initialize();
	
	public abstract void RequestInterstitial(SuccessDelegate<AdMan_AdNetwork> successDelegate, FailureDelegate failureDelegate = null);
	
	public abstract void RequestBanner(SuccessDelegate<AdMan_AdNetwork> successDelegate, FailureDelegate failureDelegate = null);
	
	public abstract void RequestVideo(SuccessDelegate<AdMan_AdNetwork> successDelegate, FailureDelegate failureDelegate = null);
	
	public abstract void ShowBanner();
	
	public abstract void HideBanner();
	
	public abstract void ShowInterstitial();
	
	public abstract void HideInterstitial();

	public virtual bool IsVideoAvailable
	{ get {return false;} }


}
