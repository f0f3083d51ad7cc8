/*
 * Holds app-wide settings as static flags, loads them from PlayerPrefs in Awake and builds the
 * settings menu data in Start. Changes go through SetPreference or the per-setting methods, which
 * write the flag, save it as 1 or 0 under the same key and, all but SaveTiles, set VectorManager's
 * queRecalcAll so map content is rebuilt. CheckOnline runs at Start and on resume, forcing offline
 * routes visible while disconnected and restoring the saved choice on reconnection.
 */
using UnityEngine;
public class GameManager : MonoBehaviour {
	public static GameManager instance;
	
	/// <summary>
	/// Fixed at true, with only a getter exposing it.
	/// </summary>
	bool isAndroid = true;
	public bool IsAndroid { get { return isAndroid; } }
	
	public bool isStandAlone;
	public string standAloneAgencyTag;
	
	Agency standAloneAgency;
	
	/// <summary>
	/// Static so other classes read them without an instance; Awake overwrites them only for keys
	/// already saved.
	/// </summary>
	public static bool showClosed;
	public static bool showCheckins;
	public static bool showUsers;
	public static bool showLocation;
	
	/// <summary>
	/// Read by CameraController.SetViewToBounds to decide whether to leave room below the framed
	/// content for a banner.
	/// </summary>
	public static bool adFree;
	
	/// <summary>
	/// Static so other code can reach this entry after Start; its link starts as androidLink.
	/// </summary>
	public static Setting rateIt;
	
	public static bool allRoutesClosed;
	
	public static bool queCheckForClosed;
	
	public static int launchCount;
	
	public static int tokens;
	
	public string IAP_bundleId = "com.valvavo.busit";
	public string IAP_androidkey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
    public int version = 220;
	
	public string iOS7Link = "itms-apps://itunes.apple.com/app/idYOUR_APP_ID";
	public string itunesLink = "https://userpub.itunes.apple.com/WebObjects/MZUserPublishing.woa/wa/addUserReview?id=YOUR_APP_ID&type=Purple+Software";
    public string androidLink = "market://details?id=com.valvavo.busit_transit";
	
	/// <summary>
	/// Defaults used when no value was saved: tiles saved and buses shown, while the other flags
	/// start false.
	/// </summary>
	public static bool saveTiles = true;
	public static bool showBuses = true;
	
	/// <summary>
	/// Last known connectivity; CheckOnline acts only when the new reading differs from it.
	/// </summary>
	public static bool isOnline = true;
	
	public GUIObject settingsContainer = new GUIObject();
	
	public static int daysUsed = 1;
	
	public SettingCategory[] settingCategories;

    void Awake(){
        instance = this;
		
		// Booleans are stored as ints, 1 meaning true; a missing key keeps the field's initial
		// value.
		if(PlayerPrefs.HasKey("daysUsed")){
			daysUsed = PlayerPrefs.GetInt ("daysUsed");
		}
		if(PlayerPrefs.HasKey("launchCount")){
			launchCount = PlayerPrefs.GetInt("launchCount");
		}
		if(PlayerPrefs.HasKey("tokens")){
			tokens = PlayerPrefs.GetInt("tokens");
		}
        if(PlayerPrefs.HasKey("adFree")){
            adFree = PlayerPrefs.GetInt("adFree") == 1;
        }
		
		if(PlayerPrefs.HasKey("saveTiles")){
			saveTiles = PlayerPrefs.GetInt("saveTiles") == 1;
		}
		
		if(PlayerPrefs.HasKey("showBuses")){
			showBuses = PlayerPrefs.GetInt("showBuses") == 1;
		}
		
		if(PlayerPrefs.HasKey("showClosed")){
			showClosed = PlayerPrefs.GetInt("showClosed") == 1;
		}
		if(PlayerPrefs.HasKey("showCheckins")){
			showCheckins = PlayerPrefs.GetInt("showCheckins") == 1;
		}
		if(PlayerPrefs.HasKey("showUsers")){
			showUsers = PlayerPrefs.GetInt("showUsers") == 1;
		}
		
		if(PlayerPrefs.HasKey("showLocation")){
			showLocation = PlayerPrefs.GetInt("showLocation") == 1;
		}
    }
	
	// Use this for initialization
	void Start () {
		CheckOnline ();

		// Preference entries carry isPref and a prefName that must match a key handled by
		// GetPreference and SetPreference; link entries carry isLink and a linkURL instead.
		SettingCategory appPreferences = new SettingCategory();
		appPreferences.name = "Preferences";
		appPreferences.showChildren = true;
		
		Setting saveTilesSetting = new Setting ();
		saveTilesSetting.name = "Save Map Tiles";
		saveTilesSetting.description = "Save maps for quicker loading next time.";
		saveTilesSetting.isPref = true;
		saveTilesSetting.prefName = "saveTiles";
		
		Setting showBusesSetting = new Setting ();
		showBusesSetting.name = "Show Buses";
		showBusesSetting.description = "Toggle the visibility of buses.";
		showBusesSetting.isPref = true;
		showBusesSetting.prefName = "showBuses";
		
		Setting showClosedSetting = new Setting ();
		showClosedSetting.name = "Show Offline Routes";
		showClosedSetting.description = "Toggle the visibility of routes with no buses.";
		showClosedSetting.isPref = true;
		showClosedSetting.prefName = "showClosed";
		// The order in each array is the order the entries are exposed within their category.
		appPreferences.settings = new Setting[]{saveTilesSetting, showBusesSetting, showClosedSetting};

		SettingCategory appFeedback = new SettingCategory();
		appFeedback.name = "Feedback";
		appFeedback.showChildren = true;
		
		Setting likeFacebookSetting = new Setting ();
		likeFacebookSetting.name = "Like Bus it! on Facebook";
		likeFacebookSetting.description = "Help spread the work about Bus it!.";
		likeFacebookSetting.isLink = true;
		likeFacebookSetting.linkURL = "fb://profile/YOUR_FACEBOOK_PAGE_ID";

		Setting emailSetting = new Setting ();
		emailSetting.name = "Comments & Questions";
		emailSetting.description = "Email Brightway Apps LLC, the Makers of Bus it!.";
		emailSetting.isLink = true;
		emailSetting.linkURL = "mailto:support@brightway-apps.example?subject=Busit";
		
		rateIt = new Setting();
		rateIt.name = "Rate Bus it!";
		rateIt.description = "Let the world know what you think of Bus it!.";
		rateIt.isLink = true;
		rateIt.linkURL = androidLink;
		
		appFeedback.settings = new Setting[]{likeFacebookSetting, emailSetting, rateIt};
		
		SettingCategory appLinks = new SettingCategory();
		appLinks.name = "Links";
		appLinks.showChildren = true;
		
		Setting makerWebLink = new Setting ();
		makerWebLink.name = "Brightway Apps";
		makerWebLink.description = "Bus it! © 2014 Brightway Apps LLC";
		makerWebLink.isLink = true;
		makerWebLink.linkURL = "http://brightway-apps.example";
		
		Setting nexbusWebLink = new Setting ();
		nexbusWebLink.name = "Nextbus";
		nexbusWebLink.description = "Prediction Data © 2014 NBIS";
		nexbusWebLink.isLink = true;
		nexbusWebLink.linkURL = "http://www.nextbus.com/homepage/";
		
		Setting osmWebLink = new Setting ();
		osmWebLink.name = "Open Street Map";
		osmWebLink.description = "Map Data © OpenStreetMap, CC-BY-SA";
		osmWebLink.isLink = true;
		osmWebLink.linkURL = "http://www.openstreetmap.org/";
		
		Setting mbWebLink = new Setting ();
		mbWebLink.name = "Mapbox";
		mbWebLink.description = "Map Style © 2014 Mapbox";
		mbWebLink.isLink = true;
		mbWebLink.linkURL = "http://www.mapbox.com";
		
		appLinks.settings = new Setting[]{makerWebLink, nexbusWebLink, osmWebLink, mbWebLink};


		SettingCategory appLegal = new SettingCategory();
		appLegal.name = "Legal";
		appLegal.showChildren = true;
		
		Setting disclaimer = new Setting ();
		disclaimer.name = "Disclaimer";
		disclaimer.description = "The prediction data is provided by nextbus Incorporated through there public xml feed. The feed is provided \"AS IS\" with all faults. Except as required by law, nextbus and brightway apps llc will not be liable for any indirect, special, incidental, consequential or exemplary damages arising out of the use of or inability to use the application, including unlimited damages claims for loss of goodwill, work stoppage, lost profits, loss of data, and computer failure or malfunction, even if advised of the possibility of such damages and regardless of the theory (contract, tort or otherwise) upon which such claim is based. In summary, don't sue Brightway Apps or nextbus if you miss the bus.";
		appLegal.settings = new Setting[]{disclaimer};
		
		
		// The category order here is the order other code receives through settingCategories.
		settingCategories = new SettingCategory[]{appPreferences, appFeedback, appLinks, appLegal};
	}
	
	void OnApplicationPause( bool pause ) {
		// Resuming (pause false) rechecks connectivity, which may have changed while the app was
		// in the background.
		if(!pause){
			CheckOnline ();
		}
	}
	
	public void CheckOnline(){
		bool onlineNow = Application.internetReachability != NetworkReachability.NotReachable;
		// Going offline forces offline routes visible in memory only, without saving, so the
		// stored preference survives and can be reloaded when the connection returns. Both
		// transitions queue a full recalculation so the map reflects the change.
		if(!onlineNow && isOnline){
			GUIManager.instance.ShowMessage("No Internet Connection.", 10);
			showClosed = true;
			VectorManager.instance.queRecalcAll = true;
		} else if(onlineNow && !isOnline){
			// Back online: restore the saved choice, or false when none was ever saved.
			if(PlayerPrefs.HasKey("showClosed")){
				showClosed = PlayerPrefs.GetInt("showClosed") == 1;
			} else {
				showClosed = false;
			}
			VectorManager.instance.queRecalcAll = true;
		}
		isOnline = onlineNow;
	}

	
	/// <summary>
	/// Maps a Setting's prefName to the matching static flag; an unknown name returns false.
	/// </summary>
	public static bool GetPreference(string prefName){
		switch (prefName) {
			case "saveTiles":
				return saveTiles;
			case "showBuses":
				return showBuses;
			case "showClosed":
				return showClosed;
			case "showCheckins":
				return showCheckins;
			case "showUsers":
				return showUsers;
			case "showLocation":
				return showLocation;
			default:
				return false;
		}
	}
	
	/// <summary>
	/// Each case updates the static and saves it under the same key; an unknown name changes
	/// nothing but still queues a recalculation.
	/// </summary>
	public static void SetPreference(string prefName, bool prefValue){
		switch (prefName) {
			case "saveTiles":
				saveTiles = prefValue;
				PlayerPrefs.SetInt("saveTiles", saveTiles ? 1 : 0);
				// Turning tile saving off offers a popup whose callback calls
				// TileManager.DeleteCache, leaving the cache untouched unless that callback runs.
				if(!saveTiles){
					GUIManager.instance.ShowPopup(
						new Popup("Delete Previously Cached Map Tiles?", "No", "Yes", null, () => { TileManager.instance.DeleteCache (); })
					);
				}
				break;
			case "showBuses":
				showBuses = prefValue;
				PlayerPrefs.SetInt("showBuses", showBuses ? 1 : 0);
				break;
			case "showClosed":
				showClosed = prefValue;
				PlayerPrefs.SetInt("showClosed", showClosed ? 1 : 0);
				break;
			case "showCheckins":
				showCheckins = prefValue;
				PlayerPrefs.SetInt("showCheckins", showCheckins ? 1 : 0);
				break;
			case "showUsers":
				showUsers = prefValue;
				PlayerPrefs.SetInt("showUsers", showUsers ? 1 : 0);
				break;
			case "showLocation":
				showLocation = prefValue;
				PlayerPrefs.SetInt("showLocation", showLocation ? 1 : 0);
				break;
			default:

				break;
		}
		// Runs for every name, saveTiles included, flagging all vector content for recalculation.
		VectorManager.instance.queRecalcAll = true;
	}
	
	/// <summary>
	/// Unlike SetPreference, saves the flag without the cache popup and without queuing a
	/// recalculation.
	/// </summary>
	public void SaveTiles(bool shouldSave){
		saveTiles = shouldSave;
		PlayerPrefs.SetInt ("saveTiles", saveTiles ? 1 : 0);
	}
	
	public void ShowBuses(bool shouldShow){
		showBuses = shouldShow;
		PlayerPrefs.SetInt ("showBuses", showBuses ? 1 : 0);
		VectorManager.instance.queRecalcAll = true;
	}
	
	public void ShowClosed(bool shouldShow){
		showClosed = shouldShow;
		PlayerPrefs.SetInt ("showClosed", showClosed ? 1 : 0);
		VectorManager.instance.queRecalcAll = true;
	}
	
	public void ShowCheckins(bool shouldShow){
		showCheckins = shouldShow;
		PlayerPrefs.SetInt ("showCheckins", showCheckins ? 1 : 0);
		VectorManager.instance.queRecalcAll = true;
	}
	
	public void ShowUsers(bool shouldShow){
		showUsers = shouldShow;
		PlayerPrefs.SetInt ("showUsers", showUsers ? 1 : 0);
		VectorManager.instance.queRecalcAll = true;
	}
}
