/*
 * Schedules banner, interstitial and video ad requests across the ad network components on this
 * GameObject, and falls back to the next network when one fails. At start-up it restores settings
 * and per-network priorities from PlayerPrefs, then downloads a JSON configuration. The success
 * handler applies that configuration, sorts the networks into one priority array per ad kind,
 * saves it and sets isUpdated, which gates all scheduling in Update. Update advances per-kind
 * timers and fires a request when one reaches its frequency. Network callbacks then either show
 * the ad or try the next network.
 */
using UnityEngine;
using System.Collections;
using System;
using Prime31;
using System.Linq;

public class AdMan : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, so it points to the most recently awakened AdMan.
	/// </summary>
	public static AdMan instance;
	/// <summary>
	/// Raised with true by PauseAds, by RemoveAds and by Update once ad-free; raised with false by
	/// StartAds.
	/// </summary>
	public static event adHandler onPauseAds;
	public delegate void adHandler(bool didPause);
	
	/// <summary>
	/// Mirrors the application pause state; while it is true, Update does not advance the timers.
	/// </summary>
	public bool isPaused;
	public bool testMode = true;
	/// <summary>
	/// Becomes true only in the download success handler; until then Update schedules nothing.
	/// </summary>
	public bool isUpdated;
	public int bannerPeriodicFrequency = 30;
	public int interstitialPeriodicFrequency = 30;
	public int videoPeriodicFrequency = 30;
	/// <summary>
	/// Interstitial and video timers only advance when GameManager.daysUsed is strictly greater
	/// than this; with 0 they start once daysUsed reaches 1.
	/// </summary>
	public int daysBeforeAds = 0;

	/// <summary>
	/// Networks with a non-negative priority for each kind, ordered ascending. They are filled only
	/// by SortNetworks, so they stay empty until a configuration is applied.
	/// </summary>
	private AdMan_AdNetwork[] bannerAdPriority = new AdMan_AdNetwork[0];
	private AdMan_AdNetwork[] interstitialAdPriority = new AdMan_AdNetwork[0];
	private AdMan_AdNetwork[] videoAdPriority = new AdMan_AdNetwork[0];
	public AdMan_AdNetwork[] adNetworks;

	/// <summary>
	/// Index into the matching priority array. At -1 with cycling on, the first request moves it to
	/// 0.
	/// </summary>
	private int bannerPriority = -1;
	private int interstitialPriority = -1;
	private int videoPriority = -1;
	public bool loadBannerOnStartUp;
	public bool refreshBannerPeriodically;
	public bool cycleThroughBannerNetworks;
	
	public bool loadInterstitialOnStartUp;
	public bool loadInterstitialPeriodically;
	public bool cycleThroughInterstitialNetworks;
	
	public bool loadVideoOnStartUp;
	public bool loadVideoPeriodically;
	public bool cycleThroughVideoNetworks;

	/// <summary>
	/// Count the networks tried for the current request. Failure handlers stop once a count reaches
	/// its array length, so each network gets at most one try per request.
	/// </summary>
	private int requestBannerAttempts;
	private int requestInterstitialAttempts;
	private int requestVideoAttempts;
	
	/// <summary>
	/// True while a request chain is active; failure handlers only fall back while it is set.
	/// </summary>
	private bool requestedBanner;
	private bool requestedInterstitial;
	private bool requestedVideo;
	
	/// <summary>
	/// Seconds accumulated toward the next periodic request. Setting one to its frequency makes the
	/// next Update fire that request at once.
	/// </summary>
	private float bannerTimeCounter;
	private float interstitialTimeCounter;
	private float videoTimeCounter;

	/// <summary>
	/// Set on resume so that the first Update afterwards adds no time, keeping the frame that spans
	/// the pause out of the timers.
	/// </summary>
	private bool didUnpause;

	/// <summary>
	/// Keeps the countdown warning and purchase offer to one showing per interstitial cycle;
	/// cleared whenever an interstitial or video request fires.
	/// </summary>
	private bool warnedPendingAd;
	private GUIMessageLine warningMessage;
	
	public bool IsVideoAvailable
	{ get {
			// False when the video list is empty; otherwise true if any listed network reports a
			// video ready.
			return videoAdPriority.Any(adNetwork => adNetwork.IsVideoAvailable);
		} }
	
	/// <summary>
	/// Networks whose ads are currently shown; a success handler hides the previous ad when a
	/// different network wins.
	/// </summary>
	private AdMan_AdNetwork bannerNetwork;
	private AdMan_AdNetwork interstitialNetwork;
	
	
	void OnEnable()
	{
		GUIManager.onOrientationChanged += onOrientationChanged;
		
	}
	
	void OnDisable()
	{
		GUIManager.onOrientationChanged -= onOrientationChanged;
	}
	
	void Awake()
	{
		instance = this;
		// Collects every AdMan_AdNetwork subclass component on this GameObject, then restores the
		// priorities that UpdateNetworks saved under network name plus kind.
		adNetworks = gameObject.GetComponents<AdMan_AdNetwork>();
		foreach (var network in adNetworks)
		{
			if(PlayerPrefs.HasKey(network.name + "bannerPriority")) network.bannerPriority = PlayerPrefs.GetInt(network.name + "bannerPriority");
			if(PlayerPrefs.HasKey(network.name + "interstitialPriority")) network.interstitialPriority = PlayerPrefs.GetInt(network.name + "interstitialPriority");
			if(PlayerPrefs.HasKey(network.name + "videoPriority")) network.videoPriority = PlayerPrefs.GetInt(network.name + "videoPriority");
		}
	}
	
	void Start()
	{
		LoadSettings();
		if(GameManager.adFree || (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer))
		{
			// Disabling stops Update, but the configuration is still requested below, so its
			// handler still applies and saves settings.
			enabled = false;
		}

		GetNetworksFromBELTAZO();

	}
	
	
	void Update()
	{
		if(GameManager.adFree)
		{
			if(enabled)
			{
				if(bannerNetwork != null) bannerNetwork.HideBanner();
				if(interstitialNetwork != null) interstitialNetwork.HideInterstitial();
				if(onPauseAds != null)
				{
					onPauseAds(true);	
				} 
				enabled = false;
			}
		}
		else if(isUpdated)
		{
			// Skipping one frame after resume keeps that frame's deltaTime, which covers the
			// pause, out of the timers.
			if(didUnpause)
			{
				didUnpause = false;
			}
			else
			{
				if(!isPaused)
				{
					if(refreshBannerPeriodically)
						bannerTimeCounter += Time.deltaTime;
					if(loadInterstitialPeriodically && GameManager.daysUsed > daysBeforeAds)
						interstitialTimeCounter += Time.deltaTime;
					if(loadVideoPeriodically && GameManager.daysUsed > daysBeforeAds)
						videoTimeCounter += Time.deltaTime;
				}
			}
			// The warning window is the last ten seconds before an interstitial. Example: with a
			// frequency of 30 and a counter of 22.4, the counter lies in [20, 30) and the text
			// reads "7 seconds", because (int) truncates 7.6.
			if(interstitialTimeCounter >= interstitialPeriodicFrequency - 10 && interstitialTimeCounter < interstitialPeriodicFrequency && GameManager.daysUsed > daysBeforeAds)
			{
				if(!warnedPendingAd)
				{
					warnedPendingAd = true;
					warningMessage = GUIManager.instance.ShowMessage("Fullscreen Ad will begin in " + (int)(interstitialPeriodicFrequency - interstitialTimeCounter) +
					                              " seconds", 10F);

					// If an ad-free product is known, a second message offers it. Tapping it
					// restarts the interstitial countdown from zero, closes all messages and
					// starts the purchase.
					if(IAPManager.instance.adfreeProduct != null)
					{
					
						GoogleSkuInfo googleSkuInfo = IAPManager.instance.adfreeProduct;

						GUIManager.instance.ShowMessage("Stop all Ads for just " + googleSkuInfo.price + "!",
						                                () => { 
							                                interstitialTimeCounter = 0;
							                                requestInterstitialAttempts = 0;
	                    									warnedPendingAd = false;
	                    									requestedInterstitial = true;
															GUIManager.instance.HideAllMessages();
															GoogleIAB.purchaseProduct(googleSkuInfo.productId);
						                                }, 10F);
					}
				}

				// Rewriting the text every frame makes the seconds count down.
				if(warningMessage != null) // a pending video may have taken the warning before one was shown
					warningMessage.text = "Fullscreen Ad will begin in " + (int)(interstitialPeriodicFrequency - interstitialTimeCounter) +
						                              " seconds";
			}

			if(videoTimeCounter >= videoPeriodicFrequency - 10 && videoTimeCounter < videoPeriodicFrequency && GameManager.daysUsed > daysBeforeAds && !warnedPendingAd)
			{
				warnedPendingAd = true;
			} 

			// A due timer is reset, the attempt count cleared and the starting index chosen. With
			// cycling on and three banner networks, the index goes -1, 0, 1, 2, 0 over successive
			// refreshes; with cycling off it is always 0.
			if (bannerTimeCounter >= bannerPeriodicFrequency)
			{
				bannerTimeCounter = 0;
				requestBannerAttempts = 0;
				requestedBanner = true;
				bannerPriority = cycleThroughBannerNetworks && bannerPriority < bannerAdPriority.Length - 1 ? bannerPriority+1 : 0;
				RequestBanner();
			}
			if (interstitialTimeCounter >= interstitialPeriodicFrequency && GameManager.daysUsed > daysBeforeAds)
			{
				interstitialTimeCounter = 0;
				requestInterstitialAttempts = 0;
				warnedPendingAd = false;
				requestedInterstitial = true;
				interstitialPriority = cycleThroughInterstitialNetworks && interstitialPriority < interstitialAdPriority.Length - 1 ? interstitialPriority+1 : 0;
				RequestInterstitial();
			}
			if (videoTimeCounter >= videoPeriodicFrequency && GameManager.daysUsed > daysBeforeAds)
			{
				videoTimeCounter = 0;
				requestVideoAttempts = 0;
				warnedPendingAd = false;
				requestedVideo = true;
				// The video index is chosen inside RequestVideo, not here.
				RequestVideo();
			}
		}
	}

	void OnGUI()
	{
	}

	void OnApplicationPause(bool pauseStatus)
	{
		// A resume sets didUnpause, so the next Update adds no time to the timers.
		didUnpause = !pauseStatus;
		isPaused = pauseStatus;
		bannerTimeCounter += Time.deltaTime;
		interstitialTimeCounter += Time.deltaTime;
	}

	void onOrientationChanged(bool isLandscape)
	{
		Debug.Log ("onOrientationChanged: isLandscape: " + isLandscape);
	}
	
	public void GetNetworksFromBELTAZO()
	{
		// Builds the query from the app version, a platform flag, the device identifier and the
		// escaped device model. WebManager hands the result to one of the two handlers below.
		string url = "http://ads.example/busit_api/"
			+ GameManager.instance.version 
				+ "/get_networks.php?isAndroid=" 
				+ (GameManager.instance.IsAndroid ? "1" : "0") 
				+ "&udid=" 
				+ SystemInfo.deviceUniqueIdentifier
				+ "&device=" 
				+ WWW.EscapeURL(SystemInfo.deviceModel);
		
		Debug.Log("Contacting BELTAZO for AdNetworks at: " + url);
		WebManager.instance.DownloadText(url, GetNetworksFromBELTAZOSuccess, GetNetworksFromBELTAZOFailure, null);
	}

	void GetNetworksFromBELTAZOSuccess(string text)
	{
		if(text.Length > 1)
		{
			// Responses of length 0 or 1, and those starting with "<", are not parsed, but the
			// code after this block still runs.
			if(text.Substring(0, 1) == "<")
			{
				Debug.Log ("Looks like an Error: " + text);
			}
			else
			{
				Debug.Log ("GetNetworksFromBELTAZOSuccess: " + text);
				// Expects a JSON object. "adMan" holds a list of settings objects applied in turn,
				// so the last one wins; "adNetworks" holds per-network priorities.
				var deserialized = (IDictionary)MiniJSON.Json.Deserialize(text);
				if(deserialized["adMan"] != null)
				{
					var result = deserialized["adMan"] as IList;
					foreach(IDictionary data in result)
					{
						UpdateAdman(data);
					}
				}

				if(deserialized["adNetworks"] != null)
				{
					var result = deserialized["adNetworks"] as IList;
					UpdateNetworks(result);

				}
			}
		}

		// Runs whether or not parsing succeeded. Filling the timers makes the first scheduling
		// Update fire the start-up requests at once.
		if(!GameManager.adFree)
		{
			if(loadBannerOnStartUp)
			{
				bannerTimeCounter = bannerPeriodicFrequency;
			}
			if(loadInterstitialOnStartUp)
			{
				interstitialTimeCounter = interstitialPeriodicFrequency;
			}
			if(loadVideoOnStartUp)
			{
				videoTimeCounter = videoPeriodicFrequency;
			}
		}

		SaveSettings();
		isUpdated = true;
	}
	
	void GetNetworksFromBELTAZOFailure(string error)
	{
		Debug.Log ("Seems GetNetworksFromBELTAZOFailure Update didn't work. " + error);
		// Scheduling stays off; nothing here retries the download.
		isUpdated = false;
	}


	// REQUEST VIDEO
	public void RequestVideo()
	{
		// Starts a new video chain with the same start-index rule as Update. Example: with cycling
		// on, two networks and index 1, the index wraps to 0.
		requestVideoAttempts = 0;
		requestedVideo = true;
		videoPriority = cycleThroughVideoNetworks && videoPriority < videoAdPriority.Length - 1 ? videoPriority+1 : 0;
		GetNextVideo();
	}

	void GetNextVideo()
	{
		requestVideoAttempts++;
		
		Debug.Log("[AdMan] RequestVideo. Attempt: " + requestVideoAttempts);
		// An empty list or an out-of-range index resets the index and ends the chain without
		// calling any network.
		if(videoAdPriority.Length > 0 && videoPriority < videoAdPriority.Length)
		{

			AdMan_AdNetwork network = videoAdPriority[videoPriority];
			network.RequestVideo(RequestVideoSuccess, RequestVideoFailure);
		}
		else
		{
			videoPriority = 0;
			requestedVideo = false;
		}
	}

	void RequestVideoSuccess(AdMan_AdNetwork network)
	{
		// A video success shows nothing. With cycling on, it only initializes the network after
		// the current one, wrapping to index 0 after the last.
		Debug.Log("[AdMan] RequestVideoSuccess");
		requestedVideo = false;
		if(cycleThroughVideoNetworks)
		{
			int nextVideoPriority = videoPriority < videoAdPriority.Length - 1 ? videoPriority+1 : 0;
			AdMan_AdNetwork nextNetwork = videoAdPriority[nextVideoPriority];
			nextNetwork.Initialize();
		}
	}

	void RequestVideoFailure()
	{
		Debug.Log("[AdMan] RequestVideoFailure");
		// Moves to the next network, wrapping, until attempts reach the list length. Example:
		// three networks starting at index 1 are tried as 1, 2, 0, and the third failure ends the
		// chain.
		if(enabled && requestedVideo && videoPriority < videoAdPriority.Length )
		{
			if(requestVideoAttempts >= videoAdPriority.Length)
			{
				requestedVideo = false;
			}
			else
			{
				videoPriority = videoPriority < videoAdPriority.Length - 1 ? videoPriority+1 : 0;
				GetNextVideo();
			}
		}
	}

	// REQUEST INTERSTITIAL
	public void RequestInterstitial()
	{
		// Increments the attempt count itself, so callers reset the count and set the index first;
		// the failure handler calls this again to fall back.
		requestInterstitialAttempts++;
		
		Debug.Log("[AdMan] RequestInterstitial. Attempt: " + requestInterstitialAttempts);
		if(interstitialAdPriority.Length > 0 && interstitialPriority < interstitialAdPriority.Length)
		{
			AdMan_AdNetwork network = interstitialAdPriority[interstitialPriority];
			network.RequestInterstitial(RequestInterstitialSuccess, RequestInterstitialFailure);
		}
		else
		{
			interstitialPriority = 0;
			requestedInterstitial = false;
		}
	}
	
	void RequestInterstitialSuccess(AdMan_AdNetwork network)
	{
		Debug.Log("[AdMan] RequestInterstitialSuccess");
		requestedInterstitial = false;
		// Only an interstitial from a different network is hidden. The winner's is shown, and with
		// cycling on the next network in order is initialized.
		if (interstitialNetwork != null && interstitialNetwork != network) 
		{
			interstitialNetwork.HideInterstitial();
		}
		interstitialNetwork = network;		
		interstitialNetwork.ShowInterstitial();
		if(cycleThroughInterstitialNetworks)
		{
			int nextInterstitialPriority = interstitialPriority < interstitialAdPriority.Length - 1 ? interstitialPriority+1 : 0;
			AdMan_AdNetwork nextNetwork = interstitialAdPriority[nextInterstitialPriority];
			nextNetwork.Initialize();
		}
	}
	
	void RequestInterstitialFailure()
	{
		Debug.Log("[AdMan] RequestInterstitialFailure");
		// Any shown interstitial is hidden and forgotten before falling back.
		if(interstitialNetwork != null)
		{
			interstitialNetwork.HideInterstitial();
		}
		
		interstitialNetwork = null;
		if(enabled && requestedInterstitial && interstitialPriority < interstitialAdPriority.Length )
		{
			if(requestInterstitialAttempts >= interstitialAdPriority.Length)
			{
				requestedInterstitial = false;
			}
			else
			{
				interstitialPriority = interstitialPriority < interstitialAdPriority.Length - 1 ? interstitialPriority+1 : 0;
				RequestInterstitial();
			}
		}
	}
	
	// REQUEST BANNER
	public void RequestBanner()
	{
		requestBannerAttempts++;
		
		Debug.Log("[AdMan] RequestBanner. Attempt: " + requestBannerAttempts);
		if(bannerAdPriority.Length > 0 && bannerPriority < bannerAdPriority.Length)
		{
			AdMan_AdNetwork network = bannerAdPriority[bannerPriority];
			// If the chosen network already shows the banner, no request is made and neither
			// callback fires, so the current banner stays.
			if(bannerNetwork == null || network != bannerNetwork)
			{
				network.RequestBanner(RequestBannerSuccess, RequestBannerFailure);
			}
		}
		else
		{
			bannerPriority = 0;
			requestedBanner = false;
		}
	}
	
	void RequestBannerSuccess(AdMan_AdNetwork network)
	{
		Debug.Log("[AdMan] RequestBannerSuccess");
		// Unlike the other kinds, this success does not clear requestedBanner.
		if (bannerNetwork != null && bannerNetwork != network) 
		{
			bannerNetwork.HideBanner();
		}
		bannerNetwork = network;		
		bannerNetwork.ShowBanner();
	}
	
	void RequestBannerFailure()
	{
		Debug.Log("[AdMan] RequestBannerFailure");
		if(bannerNetwork != null)
		{
			bannerNetwork.HideBanner();
		}
		
		bannerNetwork = null;

		// The same fallback as for interstitials: the next network is tried, wrapping, until each
		// has had one try.
		if(enabled && requestedBanner && bannerPriority < bannerAdPriority.Length)
		{
			if(requestBannerAttempts >= bannerAdPriority.Length)
			{
				requestedBanner = false;
			}
			else
			{
				bannerPriority = bannerPriority < bannerAdPriority.Length - 1 ? bannerPriority+1 : 0;
				RequestBanner();
			}
		}
	}
	
	// process JSON
	public void UpdateAdman(IDictionary adManSettings)
	{
		Debug.Log("Updating AdMan");
		// Every key must be present with an integer value boxed as long for these casts to work; 1
		// means true and any other number false.
		loadBannerOnStartUp = (int)((long)adManSettings["loadBannerOnStartUp"]) == 1;
		refreshBannerPeriodically = (int)((long)adManSettings["refreshBannerPeriodically"]) == 1;
		cycleThroughBannerNetworks = (int)((long)adManSettings["cycleThroughBannerNetworks"]) == 1;
		bannerPeriodicFrequency = (int)((long)adManSettings["bannerPeriodicFrequency"]);
		
		loadInterstitialOnStartUp = (int)((long)adManSettings["loadInterstitialOnStartUp"]) == 1;
		loadInterstitialPeriodically = (int)((long)adManSettings["loadInterstitialPeriodically"]) == 1;
		cycleThroughInterstitialNetworks = (int)((long)adManSettings["cycleThroughInterstitialNetworks"]) == 1;
		interstitialPeriodicFrequency = (int)((long)adManSettings["interstitialPeriodicFrequency"]);
		
		loadVideoOnStartUp = (int)((long)adManSettings["loadVideoOnStartUp"]) == 1;
		loadVideoPeriodically = (int)((long)adManSettings["loadVideoPeriodically"]) == 1;
		cycleThroughVideoNetworks = (int)((long)adManSettings["cycleThroughVideoNetworks"]) == 1;
		videoPeriodicFrequency = (int)((long)adManSettings["videoPeriodicFrequency"]);

		daysBeforeAds = (int)((long)adManSettings["daysBeforeAds"]);
	}
	
	public void UpdateNetworks(IList adNetworkList)
	{
		Debug.Log("Updating AdNetworks");
		// Matches entries to components by case-insensitive name, and the last matching component
		// wins; entries with unknown names are ignored. The saved priorities are the ones Awake
		// restores.
		foreach (IDictionary network in adNetworkList)
		{
			AdMan_AdNetwork adNetwork = null;
			var name = (string)network["name"];
			foreach(var item in adNetworks)
			{
				if(item.name.ToLower() == name.ToLower())
				{
					adNetwork = item;
				}
			}
			
			if(adNetwork != null)
			{
				Debug.Log("Updating " + adNetwork.name);
				
				adNetwork.bannerPriority = (int)((long)network["bannerPriority"]);
				adNetwork.interstitialPriority = (int)((long)network["interstitialPriority"]);
				adNetwork.videoPriority = (int)((long)network["videoPriority"]);
				
				PlayerPrefs.SetInt(adNetwork.name + "bannerPriority", adNetwork.bannerPriority);
				PlayerPrefs.SetInt(adNetwork.name + "interstitialPriority", adNetwork.interstitialPriority);
				PlayerPrefs.SetInt(adNetwork.name + "videoPriority", adNetwork.videoPriority);
			}
			
		}
		
		// at this point, we know what adNetworks priority is before sorting
		
		SortNetworks();
	}
	
	public void SortNetworks()
	{
		Debug.Log("Sorting AdNetworks");
		if(adNetworks != null)
		{
			AdMan_AdNetwork[] sortedArray;
			
			// BANNER
			sortedArray = new AdMan_AdNetwork[adNetworks.Count(n => n.bannerPriority > -1)];
			if(sortedArray.Length > 0)
			{   
				sortedArray = adNetworks.Where (n => n.bannerPriority > -1).ToArray();
				sortedArray = sortedArray.OrderBy(n => n.bannerPriority).ToArray();
				bannerAdPriority = sortedArray;
			}
			
			// Interstitial
			sortedArray = new AdMan_AdNetwork[adNetworks.Count(n => n.interstitialPriority > -1)];
			if(sortedArray.Length > 0)
			{   
				sortedArray = adNetworks.Where (n => n.interstitialPriority > -1).ToArray();
				sortedArray = sortedArray.OrderBy(n => n.interstitialPriority).ToArray();
				interstitialAdPriority = sortedArray;
			}

			// Video
			sortedArray = new AdMan_AdNetwork[adNetworks.Count(n => n.videoPriority > -1)];
			if(sortedArray.Length > 0)
			{  
				sortedArray = adNetworks.Where (n => n.videoPriority > -1).ToArray();
				sortedArray = sortedArray.OrderBy(n => n.videoPriority).ToArray();
				videoAdPriority = sortedArray;
			}
		}
	}

	public void HideBanner()
	{
		// Only affects the network that last won a banner request.
		if(bannerNetwork != null) bannerNetwork.HideBanner();
	}
	
	public void ShowBanner()
	{
		if(bannerNetwork != null) bannerNetwork.ShowBanner();
	}
	
	public void QueVideo()
	{
		// Initializes the network the next RequestVideo would start at, using the same index rule,
		// without requesting a video.
		int nextVideoPriority = cycleThroughVideoNetworks && videoPriority < videoAdPriority.Length - 1 ? videoPriority+1 : 0;
		if(videoAdPriority.Length > 0 && nextVideoPriority < videoAdPriority.Length )
		{
			AdMan_AdNetwork nextNetwork = videoAdPriority[nextVideoPriority];
			nextNetwork.Initialize();
		}
	}
	
	public void StartAds()
	{
		// Has no effect once ad-free; the timers resume from their current values.
		if(!GameManager.adFree)
		{
			enabled = true;
			if(onPauseAds != null)
			{
				onPauseAds(false);	
			}
		} 
	}
	
	public void PauseAds()
	{
		// Disabling stops Update. Clearing the two flags stops banner and interstitial fallback,
		// while video requests are left as they are.
		enabled = false;
		requestedBanner = false;
		requestedInterstitial = false;
		if(onPauseAds != null)
		{
			onPauseAds(true);	
		} 
	}
	
	public void RemoveAds() 
	{
		// Stores the ad-free choice under "adFree" and hides the current ads.
		GameManager.adFree = true;
		PlayerPrefs.SetInt("adFree", 1);
		if(bannerNetwork != null) bannerNetwork.HideBanner();
		if(interstitialNetwork != null) interstitialNetwork.HideInterstitial();
		if(onPauseAds != null)
		{
			onPauseAds(true);	
		} 
		enabled = false;
	}
	
	public void LoadSettings()
	{
		// Only keys that exist overwrite the current values; these are the same keys SaveSettings
		// writes.
		if(PlayerPrefs.HasKey("loadBannerOnStartUp")) loadBannerOnStartUp = PlayerPrefs.GetInt("loadBannerOnStartUp") == 1;
		if(PlayerPrefs.HasKey("refreshBannerPeriodically")) refreshBannerPeriodically = PlayerPrefs.GetInt("refreshBannerPeriodically") == 1;
		if(PlayerPrefs.HasKey("cycleThroughBannerNetworks")) cycleThroughBannerNetworks = PlayerPrefs.GetInt("cycleThroughBannerNetworks") == 1;
		if(PlayerPrefs.HasKey("bannerPeriodicFrequency")) bannerPeriodicFrequency = PlayerPrefs.GetInt("bannerPeriodicFrequency");
		
		if(PlayerPrefs.HasKey("loadInterstitialOnStartUp")) loadInterstitialOnStartUp = PlayerPrefs.GetInt("loadInterstitialOnStartUp") == 1;
		if(PlayerPrefs.HasKey("loadInterstitialPeriodically")) loadInterstitialPeriodically = PlayerPrefs.GetInt("loadInterstitialPeriodically") == 1;
		if(PlayerPrefs.HasKey("cycleThroughInterstitialNetworks")) cycleThroughInterstitialNetworks = PlayerPrefs.GetInt("cycleThroughInterstitialNetworks") == 1;
		if(PlayerPrefs.HasKey("interstitialPeriodicFrequency")) interstitialPeriodicFrequency = PlayerPrefs.GetInt("interstitialPeriodicFrequency");
		
		if(PlayerPrefs.HasKey("loadVideoOnStartUp")) loadVideoOnStartUp = PlayerPrefs.GetInt("loadVideoOnStartUp") == 1;
		if(PlayerPrefs.HasKey("loadVideoPeriodically")) loadVideoPeriodically = PlayerPrefs.GetInt("loadVideoPeriodically") == 1;
		if(PlayerPrefs.HasKey("cycleThroughVideoNetworks")) cycleThroughVideoNetworks = PlayerPrefs.GetInt("cycleThroughVideoNetworks") == 1;
		if(PlayerPrefs.HasKey("videoPeriodicFrequency")) videoPeriodicFrequency = PlayerPrefs.GetInt("videoPeriodicFrequency");

		if(PlayerPrefs.HasKey("daysBeforeAds")) daysBeforeAds = PlayerPrefs.GetInt("daysBeforeAds");
	}
	
	public void SaveSettings()
	{
		// Booleans are stored as 1 or 0, which LoadSettings reads back.
		PlayerPrefs.SetInt("loadBannerOnStartUp", loadBannerOnStartUp ? 1 : 0);
		PlayerPrefs.SetInt("refreshBannerPeriodically", refreshBannerPeriodically ? 1 : 0);
		PlayerPrefs.SetInt("cycleThroughBannerNetworks", cycleThroughBannerNetworks ? 1 : 0);
		PlayerPrefs.SetInt("bannerPeriodicFrequency", bannerPeriodicFrequency);
		
		PlayerPrefs.SetInt("loadInterstitialOnStartUp", loadInterstitialOnStartUp ? 1 : 0);
		PlayerPrefs.SetInt("loadInterstitialPeriodically", loadInterstitialPeriodically ? 1 : 0);
		PlayerPrefs.SetInt("cycleThroughInterstitialNetworks", cycleThroughInterstitialNetworks ? 1 : 0);
		PlayerPrefs.SetInt("interstitialPeriodicFrequency", interstitialPeriodicFrequency);
		
		PlayerPrefs.SetInt("loadVideoOnStartUp", loadVideoOnStartUp ? 1 : 0);
		PlayerPrefs.SetInt("loadVideoPeriodically", loadVideoPeriodically ? 1 : 0);
		PlayerPrefs.SetInt("cycleThroughVideoNetworks", cycleThroughVideoNetworks ? 1 : 0);
		PlayerPrefs.SetInt("videoPeriodicFrequency", videoPeriodicFrequency);
		
		PlayerPrefs.SetInt("daysBeforeAds", daysBeforeAds);

	}
}
