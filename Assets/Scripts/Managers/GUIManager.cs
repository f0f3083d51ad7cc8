/*
 * Draws the app's whole immediate-mode interface around a map camera: a top toolbar, a bottom
 * filter bar, a sliding side panel that shows agencies, routes, alerts or settings, a list of
 * active stops and buses, a sliding message strip, popups and instruction overlays. Each frame,
 * Update rebuilds the screen rectangles in SetupRects and sizes the map camera to the space left
 * over. It then tests touches against those rectangles and passes input to the camera and map only
 * while the busy flag is clear. OnGUI draws the layers in a fixed order and also sets busy when a
 * control uses an event. LockGUI clears busy 0.1 seconds later, so a tap on a control does not
 * also reach the map. Panel changes run through the SetState coroutine, which slides the panel
 * along x, and Awake shrinks the skin on smaller scale factors and caches its custom styles by
 * name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GUIManager : MonoBehaviour {
	
	/// <summary>
	/// Set to this component in Awake; other scripts reach the GUI through this static field.
	/// </summary>
	public static GUIManager instance;
	
	/// <summary>
	/// Raised by SetupRects whenever the map viewport changes. The rectangle is in GUI coordinates,
	/// with y measured down from the top, unlike the flipped rectangle given to the camera itself.
	/// </summary>
	public delegate void cameraHandler(Rect pixelRect);
	public static event cameraHandler onCameraRectChanged;
	
	/// <summary>
	/// Raised by SetupRects when the screen size changes; the argument is true when the width
	/// exceeds the height.
	/// </summary>
	public delegate void orientationHandler(bool isLandscape);
	public static event orientationHandler onOrientationChanged;
	
	public GUISkin mySkin;
	
	/// <summary>
	/// Selected bottom-bar filter: 0 is ALL, 1 is FAVORITES and 2 is NEAREST, matching the label
	/// order in DrawMenuBar. The value is passed straight to FilterStops and FilterAgencies.
	/// </summary>
	public int menuInt = 0;
	
	private Rect _pixelRect = new Rect(0, 0, 0, 0);
	
	/// <summary>
	/// busy is set when a touch lands on the GUI or a control uses an event, and while it is set
	/// Update withholds input from the camera and map. locked stays true while a LockGUI wait is
	/// pending, so OnGUI starts at most one clearing coroutine at a time.
	/// </summary>
	private bool busy;
	private bool locked;
	
	/// <summary>
	/// searchTerm is bound to the search bar, and _searchTerm holds the last term that was applied.
	/// SetupRects refilters only when they differ and the new term is empty or has at least two
	/// characters. For example, typing "m" changes nothing, typing "ma" refilters, and clearing the
	/// box refilters again.
	/// </summary>
	public string searchTerm = string.Empty;
	string _searchTerm = string.Empty;
	
	/// <summary>
	/// Left edge of the sliding panel. The hidden value is -listWidth, which places the panel just
	/// off the left side of the screen, and the shown value is 0. SetState tweens between the two,
	/// and the panel, scroll, active-stops and map rectangles are all derived from it.
	/// </summary>
	private float routeListX;
	private float routeListX_hide;
	private float routeListX_show;
	
	/// <summary>
	/// Top of the message strip. The hidden position equals statusBarHeight, tucked under the
	/// toolbar that DrawNavBar paints over it, and the shown position is just below the toolbar.
	/// The ShowMessage coroutine eases between the two.
	/// </summary>
	private float messageY;
	private float messageY_hide;
	private float messageY_show;
	
	private float routeListHeight;
	
	private Rect pixelRect;
	private Rect bottomRect;
	private Rect topRect;
	private Rect activeStopsRect;
	private Rect scrollInnerRect;
	private Rect scrollOuterRect;
	private Rect panelRect;
	private Rect popupRect;
	private Rect scrollRect;
	private Rect bannerRect;
	
	public Texture2D badgeOuterRing;
	public Texture2D welcomeTopLeft;
	public Texture2D welcomeCenter;
	public Texture2D welcomeBottomLeft;
	public Texture2D welcomeBottomMiddle;
	public Texture2D welcomeBottomRight;
	public Texture2D instructTopLeft;
	public Texture2D instructTopRight;
	public Texture2D instructCenter;
	public Texture2D instructBottomLeft;
	public Texture2D instructBottomMiddle;
	public Texture2D instructBottomRight;
	public Texture2D stop_small_reg;
	public Texture2D stop_small_fav;
	public Texture2D stop_small_bus;
	public Texture2D splashScreen;
	public Texture2D nb_listIconOff;
	public Texture2D nb_favIconOn;
	public Texture2D nb_favIconOff;
	public Texture2D nb_locationIconOn;
	public Texture2D nb_locationIconOff;
	public Texture2D nb_alertsOn;
	public Texture2D nb_alertsOff;
	public Texture2D nb_settingsOn;
	public Texture2D nb_settingsOff;
	public Texture2D nb_helpOn;
	public Texture2D nb_helpOff;
	public Texture2D closeIcon;
	public Texture2D moreInfoIcon;
	
	public Texture2D toggleOnIcon;
	public Texture2D toggleOffIcon;
	
	public Texture2D nb_dropUp;
	public Texture2D nb_dropDown;

	public Texture2D tokenIcon;

	public Texture2D stopShadow;
	public Texture2D stopOuter;
	public Texture2D stopInner;
	public Texture2D stopFavorite;
	public Texture2D zoomExtentsIcon;
	
	public Texture2D busesShow;
	public Texture2D busesHide;
	
	public Texture2D loadIcon;
	public Texture2D unloadIcon;
	
	/// <summary>
	/// Layout metrics kept as public statics so they can be read without the instance. Awake sets
	/// the scaled sizes, and SetupRects refreshes sw, sh, topY and mapHeight every frame.
	/// </summary>
	public static int statusBarHeight;
	
	public static int topY;
	public static int buttonSize;
	public static int barHeight;
	public static int titleSize;
	public static int spacer;
	public static int mapHeight;
	public static int sw;
	public static int sh;
	public static int listWidth;
	public static int bottomSpace;
	
	GUIStyle toolbarStyle;
	GUIStyle flatButtonStyle;
	GUIStyle dividerStyle;
	GUIStyle itemStyle;
	GUIStyle categoryStyle;
	GUIStyle menuBarStyle;
	GUIStyle backStyle;
	GUIStyle labelSmallCenteredStyle;
	GUIStyle boxGrayStyle;
	GUIStyle boxTransStyle;
	GUIStyle vignetteStyle;
	GUIStyle popupTopStyle;
	GUIStyle popupBottomStyle;
	GUIStyle labelSmallWrapStyle;
	GUIStyle labelMediumStyle;
	GUIStyle blankStyle;
	GUIStyle whiteStyle;
	GUIStyle popupTextStyle;
	GUIStyle switchLeftStyle;
	GUIStyle switchRightStyle;
	GUIStyle tokenStyle;
	
	GUIStyle bubbleLeftStyle;
	GUIStyle bubbleRightStyle;
	
	/// <summary>
	/// Set only while DrawActiveStops is drawing, so that TestEvent counts activeStopsRect as GUI
	/// area just when the list is visible.
	/// </summary>
	bool showActiveStops;
	public bool showSearch;
	
	/// <summary>
	/// hideList means the panel is closed; each of the other values selects the panel that OnGUI
	/// draws.
	/// </summary>
	public enum GuiState {
		hideList, 
		showAgencies, 
		showRoutes, 
		showAlerts, 
		showSettings
	}
	
	Agency freeAgency;
	Agency purchaseAgency;
	
	Vector2 touchStartPosition;
	Vector2 scrollStartPosition;
	float touchVelocity;
	
	Rect messageRect;
	public bool showMessage = false;
	public bool showPopup = false;
	public bool showInstructions = false;
	public bool showLoading = false;
	public bool showPurchase = false;
	/// <summary>
	/// Recomputed at the end of every OnGUI pass. It is false while a popup, the loading screen,
	/// the instructions or the purchase overlay is showing.
	/// </summary>
	public bool showAds = true;
	
	Color lineColor;
	
	/// <summary>
	/// Collapsible sections for the settings purchase row and the two alert groups; Start expands
	/// them.
	/// </summary>
	GUIObject generalProducts = new GUIObject();
	GUIObject twitterAlerts = new GUIObject();
	GUIObject nextBusAlerts = new GUIObject();
	GUIObject checkinAlerts = new GUIObject();
	
	
	public Popup popup = new Popup();
	/// <summary>
	/// Each list has its own scroll state so it keeps its own position, and Update polls all five
	/// every frame through CheckForScroll.
	/// </summary>
	GUIScroll listScroll = new GUIScroll();
	GUIScroll agencyScroll = new GUIScroll();
	GUIScroll stopScroll = new GUIScroll();
	GUIScroll alertScroll = new GUIScroll();
	GUIScroll settingScroll = new GUIScroll();
	
	/// <summary>
	/// Queue of message lines shown in the strip below the toolbar.
	/// </summary>
	GUIMessage messageGUI = new GUIMessage();
	
	public GuiState currentState;
	
	/// <summary>
	/// Every size in the layout is a base value multiplied by the integer scaleFactor. At
	/// scaleFactor 2, for example, spacer is 12, titleSize 40, buttonSize 64, barHeight 12*2+64 =
	/// 88 and bottomSpace 100, and the skin is scaled by 0.5.
	/// </summary>
	void Awake() {
		
		instance = this;
		int scaleFactor = (int)DeviceDetector.scaleFactor;
		
		Debug.Log("iOS version: " + SystemInfo.operatingSystem + " : " + DeviceDetector.iOSVersion);
		Debug.Log("GUI Scale: " + scaleFactor / 4.0f);
		
		// The skin is used unchanged at scaleFactor 4 or more and shrunk by scaleFactor/4 below
		// that. UpdateStyle picks smaller texture mips only for scales of 0.5 and 0.25, so at
		// scaleFactor 3 (scale 0.75) the sizes shrink but the textures keep their full resolution.
		if(scaleFactor < 4)
			mySkin = UpdateGUISkin(mySkin, scaleFactor / 4.0f);
		
		
		// Styles are matched by exact name. A name missing from the skin leaves its field null,
		// and if a name appears twice the last match wins.
		foreach(GUIStyle style in mySkin.customStyles) {
			
			if(style.name == "toolbar")
				toolbarStyle = style;
			if(style.name == "flatButton")
				flatButtonStyle = style;
			if(style.name == "divider")
				dividerStyle = style;
			if(style.name == "item")
				itemStyle = style;
			if(style.name == "category")
				categoryStyle = style;
			if(style.name == "menuBar")
				menuBarStyle = style;
			if(style.name == "back")
				backStyle = style;	
			if(style.name == "labelSmallCentered")
				labelSmallCenteredStyle = style;
			if(style.name == "boxGray")
				boxGrayStyle = style;
			if(style.name == "boxTrans")
				boxTransStyle = style;
			if(style.name == "vignette")
				vignetteStyle = style;
			if(style.name == "popupTop")
				popupTopStyle = style;
			if(style.name == "popupBottom")
				popupBottomStyle = style;	
			if(style.name == "labelSmallWrap")
				labelSmallWrapStyle = style;
			if(style.name == "labelMedium")
				labelMediumStyle = style;
			if(style.name == "blank")
				blankStyle = style;
			if(style.name == "white")
				whiteStyle = style;
			if(style.name == "popupText")
				popupTextStyle = style;
			if(style.name == "switchLeft")
				switchLeftStyle = style;
			if(style.name == "switchRight")
				switchRightStyle = style;
			if(style.name == "tokens")
				tokenStyle = style;
			
			if(style.name == "bubbleLeft")
				bubbleLeftStyle = style;
			
			if(style.name == "bubbleRight")
				bubbleRightStyle = style;
				
		}
		
		// With a status-bar height of zero, the toolbar starts at the very top of the screen.
		statusBarHeight = 0;
		spacer = 6 * scaleFactor;
		titleSize = 20 * scaleFactor;
		buttonSize = 32 * scaleFactor;
		barHeight = (spacer * 2) + buttonSize;
		bottomSpace = (50) * scaleFactor;
		// On phones the panel is as wide as the screen's short side, so in portrait it covers the
		// whole width. On tablets it is fixed at 320 units times the scale factor.
		listWidth = DeviceDetector.shortSide;
		if(DeviceDetector.isTablet) {
			listWidth = 320 * scaleFactor;
		}
		
		// The message strip slides down from behind the toolbar to sit directly under it.
		messageY_show = statusBarHeight + barHeight;
		messageY_hide = statusBarHeight;
		
		// The panel starts hidden, one full panel width to the left of the screen.
		routeListX_hide = -listWidth;
		routeListX_show = 0;
		routeListX = routeListX_hide;
		messageY = messageY_hide;
		
	}
	
	// Use this for initialization
	void Start () {
		
		// Starts with the settings and alert sections expanded.
		generalProducts.showChildren = true;
		twitterAlerts.showChildren = true;
		nextBusAlerts.showChildren = true;
		checkinAlerts.showChildren = true;
		
	}
	
	/// <summary>
	/// The GPS failure event is static, so it is subscribed here and removed in OnDisable to keep a
	/// disabled manager from receiving it.
	/// </summary>
	void OnEnable() {
		
		GPSManager.onFailed += onFailed;
		
	}
	
	void OnDisable() {
		
		GPSManager.onFailed -= onFailed;
		
	}
	
	/// <summary>
	/// Handles a failed location request. The message is chosen by priority: a timeout is reported
	/// before missing location services, and any other failure gets the generic text.
	/// </summary>
	void onFailed(bool didTimeOut, bool noGPS) {
		
		//show message here
		string message;
		
		if(didTimeOut)
			message = "Location services timed out.";
		else if(noGPS)
			message = "Location services are not enabled.";
		else
			message = "Unable to determine location.";
		
		// Falls back from NEAREST to the ALL filter, because there is no position to sort by.
		menuInt = 0;
		AgencyManager.instance.FilterStops(menuInt, false);
		ShowMessage(message, 3);
		
	}
	
	// Update is called once per frame
	void Update () {
		
		// The order matters: the camera is set up and the rectangles are rebuilt before touches
		// are tested, so TestEvent checks this frame's layout. The scroll views are polled even
		// while the GUI is busy, so a list can keep scrolling. Then the map gets input, and the
		// camera tween runs last.
		CameraController.instance.SetupCamera();
		
		// Any touch inside a GUI area sets busy. Update never clears it; only LockGUI does.
		SetupRects();
		
		//need to check if gui touch here
		if(Input.touchCount > 0)
			foreach(Touch touch in Input.touches)
				if(TestEvent(touch.position))
					busy = true;
		
		listScroll.CheckForScroll();
		agencyScroll.CheckForScroll();
		stopScroll.CheckForScroll();
		alertScroll.CheckForScroll();
		settingScroll.CheckForScroll();
		
		if(!busy) {
			
			CameraController.instance.CheckForInput();
			
			// A single tap means exactly one touch that ends this frame; multi-touch gestures
			// never count.
			bool isSingleTap = false;
			if (Input.touchCount == 1)
				isSingleTap = (Input.GetTouch(0).phase == TouchPhase.Ended);
			
			// A tap is ignored while the camera is still moving, so the end of a pan is not taken
			// as a selection.
			if(!CameraController.instance.isMoving) {
				// In portrait the open panel sits over the map, so a map tap with agencies loaded
				// closes the panel instead of selecting a stop. In landscape the panel and the map
				// sit side by side, so the tap goes to the map.
				if(isSingleTap && currentState != GuiState.hideList && !DeviceDetector.isLandscape && AgencyManager.instance.activeAgencies.Count > 0)
					SetState(GuiState.hideList);
				else
					AgencyManager.instance.CheckForClick();
			}
			
		}
		
		// Runs even while the GUI is busy, so camera tweens finish during interface interaction.
		CameraController.instance.TweenCamera();
		
		// Unity reports the Android back button as Escape. Each press closes only the topmost
		// layer, in this order: messages, popup, instructions, then the panel. The app quits only
		// when none of them is open.
		if(Input.GetKeyDown(KeyCode.Escape)) {
			
			if(showMessage) {
				
				HideAllMessages();
				
			} else if(showPopup) {
				
				showPopup = !showPopup;
				
			} else if(showInstructions) {
				
				showInstructions = !showInstructions;
				
			} else if(routeListX != routeListX_hide) {
				
				SetState(GuiState.hideList);
				
			} else {
				
				Application.Quit();
				
			}
			
		}
		
	}
	
	void OnGUI () {
		
		GUI.skin = mySkin;
			
		//lock overlay
		if(showPopup || showPurchase || showLoading) {
			
			// While a popup, purchase or loading overlay is up, the toolbars are covered and
			// GUI.enabled is cleared, so every control drawn after this point is inert. The
			// loading box and DrawPopup re-enable the GUI around their own drawing, and the end of
			// OnGUI restores it for the next pass.
			GUI.Box(topRect, string.Empty, whiteStyle);
			GUI.Box(bottomRect, string.Empty, whiteStyle);
			GUI.enabled = false;
			busy = true;
			
		}
		
		// The instructions overlay is one transparent button over the map, so any tap dismisses
		// it. It is dismissible this way only once an agency is loaded; the welcome version stays
		// up until then.
		if(showInstructions && AgencyManager.instance.activeAgencies.Count > 0)
			if(GUI.Button(pixelRect, string.Empty, boxTransStyle))
				showInstructions = false;
			
			
		if(AgencyManager.instance.activeAgencies.Count > 0) {
			GUI.Box(pixelRect, string.Empty, vignetteStyle);
			
			// The floating map buttons are drawn when the panel is closed or when the map area to
			// its right is wider than two buttons plus three spacers. For example, a tablet in
			// landscape at scale 2 with sw 2048 and listWidth 640 leaves 1408 against 164, so the
			// buttons show. A phone in portrait with the panel open leaves 0, so they do not.
			if(currentState == GuiState.hideList || sw - (routeListX + listWidth) > buttonSize * 2 + spacer * 3) {
				GUI.backgroundColor = new Color(0.5f, 0.5f, 0.5f, 0.6f);
				// The location button sits at the bottom left of the visible map. It starts a GPS
				// fix, or stops one if a fix is already in progress, and its icon shows which
				// state is active.
				if(GUI.Button(new Rect(spacer + routeListX + listWidth, sh - barHeight - bottomSpace - spacer - buttonSize, buttonSize, buttonSize), GPSManager.instance.findingLocation ? nb_locationIconOn : nb_locationIconOff, flatButtonStyle)) {
					
					if(!GPSManager.instance.findingLocation) {
						GPSManager.instance.GetGPSLocation();
					} else {
						GPSManager.instance.StopUpdatingLocation();
					}
					
				}
				
				if(GUI.Button(new Rect(sw - buttonSize - spacer, sh - barHeight - bottomSpace - spacer - buttonSize, buttonSize, buttonSize), zoomExtentsIcon, flatButtonStyle)) {
				
					AgencyManager.instance.ZoomExtents();
					
				}
				
				if(GUI.Button(new Rect(spacer + routeListX + listWidth, statusBarHeight + barHeight + spacer, buttonSize, buttonSize), GameManager.showBuses ? busesShow : busesHide, flatButtonStyle)) {
					
					GameManager.instance.ShowBuses(!GameManager.showBuses);
					
				}
				GUI.backgroundColor = Color.white;
			}
			
		} else {
			GUI.DrawTexture(pixelRect, splashScreen, ScaleMode.ScaleAndCrop);
		}
	
		// Shows a strip just below the toolbar with the token count and icon, only while the count
		// is positive.
		if(GameManager.tokens > 0) {
			GUI.contentColor = new Color(1, 1, 1, 0.6f);
			GUI.Box(new Rect(0, (barHeight + statusBarHeight), Screen.width, buttonSize), new GUIContent("<color=#5f5f5f>"+GameManager.tokens+"</color>", tokenIcon), tokenStyle);
			GUI.contentColor = Color.white;
		}
			
		if(AgencyManager.instance.activeAgencies.Count > 0) {
			
			// The active stops and buses list is hidden while the routes panel is open. Otherwise
			// it is drawn when any active agency has an active stop or bus, and showActiveStops is
			// cleared whenever it is not drawn.
			if(currentState != GuiState.showRoutes && AgencyManager.instance.activeAgencies.Any(a => a.activeStops.Count > 0 || a.activeBuses.Count > 0))
				DrawActiveStops();
			else
				showActiveStops = false;
			
		}
		
		// The loading box turns the GUI back on to draw itself and turns it off again afterwards.
		// The progress bar's width is the inner width times the progress fraction. For example, a
		// map 1080 wide with buttonSize 64 gives an inner width of 952, so a progress of 0.5 draws
		// a bar 476 wide.
		if(showLoading) {
			
			GUI.enabled = true;
			
			GUI.backgroundColor = Color.white;
			GUI.BeginGroup(pixelRect);
			GUI.Box(new Rect(0, 0, pixelRect.width, pixelRect.height), "", boxGrayStyle);
			
			if(AgencyManager.instance.loadingAgency.loadingProgress < 1) {
				
				GUI.Box(new Rect(buttonSize, pixelRect.height / 2 - buttonSize/2, pixelRect.width - (buttonSize * 2), buttonSize), "Updating...", popupTextStyle);
				GUI.Box(new Rect(buttonSize, pixelRect.height / 2 + buttonSize/2, (pixelRect.width - (buttonSize * 2)) * (AgencyManager.instance.loadingAgency.loadingProgress), buttonSize), string.Empty, GUI.skin.box);
				
				
			} else
				GUI.Box(new Rect(buttonSize, pixelRect.height / 2 - buttonSize/2, pixelRect.width - (buttonSize * 2), buttonSize), "Loading...", popupTextStyle);
				
			GUI.EndGroup();
			
			GUI.enabled = false;
			
		}
		
		// The toolbar comes first, then the panel content (skipped while loading), then the bottom
		// bar, the instructions and finally the popup. Later layers are drawn on top of earlier
		// ones and take input first.
		DrawNavBar();
		
		if(!showLoading)
			switch(currentState) {
				
			case GuiState.showAgencies:
				DrawAgencies();
				break;
				
			case GuiState.showRoutes:
				DrawRouteList();
				break;
				
			case GuiState.showAlerts:
				DrawAlerts();
				break;
				
			case GuiState.showSettings:
				DrawSettings();
				break;
				
			}
		
		DrawMenuBar();
		
		if(!showLoading && showInstructions)
			DrawInstructions();
			
		if(showPopup)
			DrawPopup();
		
		if(showPopup || showLoading || showInstructions || showPurchase)
			showAds = false;
		else 
			showAds = true;
		
		GUI.enabled = true;

		// OnGUI runs several times per frame, once for each event. If a control has used the
		// current event, busy is set. On a later pass, a single LockGUI is started to clear busy
		// 0.1 seconds afterwards, so the map does not react to the same tap.
		if(Event.current.type == EventType.Used) {
			busy = true;
		} else if(busy && !locked) {
			StartCoroutine(LockGUI());
		}
	}
	
	/// <summary>
	/// The 0.1-second delay lets the rest of a tap finish before the map accepts input again. The
	/// locked flag keeps OnGUI from starting overlapping waits.
	/// </summary>
	IEnumerator LockGUI() {
		locked = true;
		yield return new WaitForSeconds(0.1f);
		locked = false;
		
		busy = false;
	}
	
	/// <summary>
	/// The message strip is drawn before the toolbar, so while it is partly hidden it appears to
	/// slide out from underneath the toolbar.
	/// </summary>
	void DrawNavBar() {
		
		if(showMessage)
			DrawMessage(new Color(1, 1, 1, 0.6f));
		
		GUI.backgroundColor = Color.white;
		GUI.BeginGroup(topRect, toolbarStyle);
		
			// The list button is hidden only when the panel is fully shown. It opens the routes
			// panel once an agency is loaded, and the agency picker otherwise.
			if(routeListX != routeListX_show && GUI.Button(new Rect(spacer, topY, buttonSize * 2, buttonSize), nb_listIconOff, flatButtonStyle)) {
				if(AgencyManager.instance.activeAgencies.Count > 0)
					SetState(GuiState.showRoutes);
				else
					SetState(GuiState.showAgencies);
			}
			
			// The right-hand buttons are skipped when the panel reaches the right edge of the
			// screen, for example on a phone in portrait with the panel open. From the right, the
			// buttons are settings, help and alerts, and each is 1.25 buttons wide.
			if(routeListX + listWidth != sw) {
				
				if(AgencyManager.instance.activeAgencies.Count > 0)
					if(GUI.Button(new Rect(sw - spacer - (buttonSize * 1.25f) * 3, topY, buttonSize * 1.25f, buttonSize), currentState == GuiState.showAlerts ? nb_alertsOn : nb_alertsOff, blankStyle)) {
						// Opening the alerts panel asks each active agency for fresh alerts and
						// tweets; pressing the button again closes the panel.
						if(currentState != GuiState.showAlerts) {
							SetState(GuiState.showAlerts);
							
							foreach(Agency agency in AgencyManager.instance.activeAgencies) {
								agency.GetAlerts();
								agency.GetTweets();
							}
							
						} else {
							SetState(GuiState.hideList);
						}
					}
				
				if(GUI.Button(new Rect(sw - spacer - (buttonSize * 1.25f) * 2, topY, buttonSize * 1.25f, buttonSize), showInstructions ? nb_helpOn : nb_helpOff, blankStyle)) {
					showInstructions = !showInstructions;
				}
					
				if(GUI.Button(new Rect(sw - spacer - (buttonSize * 1.25f) * 1, topY, buttonSize * 1.25f, buttonSize), currentState == GuiState.showSettings ? nb_settingsOn : nb_settingsOff, blankStyle)) {
					if(currentState != GuiState.showSettings) {
						SetState(GuiState.showSettings);
					} else {
						SetState(GuiState.hideList);
					}
				}
				
			}
		GUI.EndGroup();
		
	}
	
	/// <summary>
	/// The panel's own toolbar is drawn at routeListX, so it slides with the panel and covers the
	/// main toolbar beneath it. The Agencies/Routes switch fills the space right of the Back
	/// button.
	/// </summary>
	void DrawPanelNavBar(GUIContent title) {

		GUI.backgroundColor = Color.white;
		GUI.BeginGroup(new Rect(routeListX, topRect.y, listWidth, topRect.height), title, toolbarStyle);
				
			if(GUI.Button(new Rect(spacer, topY, buttonSize * 2, buttonSize), "Back", backStyle)) {
				SetState(GuiState.hideList);
			}
			
			if(currentState == GuiState.showRoutes || currentState == GuiState.showAgencies)
				if(AgencyManager.instance.activeAgencies.Count > 0) {
					// Width of the switch: listWidth minus three spacers and the Back button,
					// which is two buttons wide. For example, 1080 - 36 - 128 = 916, split into
					// two halves of 458 that end one spacer from the right edge.
					float switchW = listWidth - spacer * 3 - buttonSize * 2;
					
					Rect buttonLeft = new Rect(listWidth - spacer - switchW, topY, switchW/2, buttonSize);
					Rect buttonRight = new Rect(listWidth - spacer - switchW/2, topY, switchW/2, buttonSize);
				
					// Invisible buttons take the taps, and the Toggles drawn over them are only
					// visual because their return values are discarded. Either half clears the
					// search term, and the state changes only when the other half is picked.
					if(GUI.Button(buttonLeft, string.Empty, blankStyle)) {
						searchTerm = string.Empty;
						if(currentState == GuiState.showRoutes)
							SetState(GuiState.showAgencies);
					}
					
					if(GUI.Button(buttonRight, string.Empty, blankStyle)) {
						searchTerm = string.Empty;
						if(currentState == GuiState.showAgencies)
							SetState(GuiState.showRoutes);
					}
					
					GUI.Toggle(buttonLeft, currentState == GuiState.showAgencies, "Agencies", switchLeftStyle);
					GUI.Toggle(buttonRight, currentState == GuiState.showRoutes, "Routes", switchRightStyle);
					
				}
			
		
		GUI.EndGroup();	
		
	}
	
	void DrawMenuBar() {
		
		GUI.backgroundColor = Color.white;
		GUI.BeginGroup(bottomRect);
		
		// Three invisible buttons of equal width take the taps. The Toolbar drawn over them
		// afterwards is only visual, so menuInt changes only here.
		float spaceW = bottomRect.width/3;
		
		for(int i = 0; i < 3; i++) {
			if(GUI.Button(new Rect(spaceW * i, 0, spaceW, bottomRect.height), string.Empty, blankStyle)) {
					
					// The previous filter is kept so that tapping the same filter twice zooms the
					// map to its extents.
					int lastMenu = menuInt;
					
					menuInt = i;
					
					// The list scrolls back to the top on every filter tap.
					listScroll.TweenPosition(Vector2.zero);
					
					
					// With an agency loaded and the agency picker closed, the filters apply to
					// stops; otherwise they apply to the agency list. NEAREST first asks for a GPS
					// fix, and filtering runs immediately only if a fix is already in progress.
					if(AgencyManager.instance.activeAgencies.Count > 0 && currentState != GuiState.showAgencies) {
						
						if(menuInt == 2 && !GPSManager.instance.findingLocation)
							GPSManager.instance.GetGPSLocation();
						else
							AgencyManager.instance.FilterStops(menuInt, true);
						
						if(lastMenu == menuInt)
							AgencyManager.instance.ZoomExtents();
						
					} else {
						
						// ALL collapses every region; the other filters expand them.
						foreach(Region region in AgencyManager.instance.regions)
							region.showChildren = menuInt == 0 ? false : true;
						
						if(menuInt == 2 && !GPSManager.instance.findingLocation)
							GPSManager.instance.GetGPSLocation();
						else
							AgencyManager.instance.FilterAgencies(menuInt);
						
						SetState(GuiState.showAgencies);
						
					}
					
			}
		}
		
		GUI.EndGroup();
		
		GUI.Box(bottomRect, string.Empty, menuBarStyle);
		// The labels name stops while stops are being filtered, and the first label is plain ALL
		// in the agency picker.
		string[] menuStrings = (AgencyManager.instance.activeAgencies.Count > 0 && currentState != GuiState.showAgencies) ? new string[] {"ALL STOPS", "FAVORITES", "NEAREST"} : new string[] {"ALL", "FAVORITES", "NEAREST"};
		GUI.Toolbar(bottomRect, menuInt, menuStrings, menuBarStyle);
		
	}
	
	void DrawActiveStops() {
		
		// This flag tells TestEvent that the list's rectangle counts as GUI area for this frame.
		showActiveStops = true;
		
		stopScroll.BeginScroll(activeStopsRect, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, spacer);
		
		foreach(Agency agency in AgencyManager.instance.activeAgencies) {
			if(agency.activeBuses.Count > 0) {
				Color bgc = new Color(1, 1, 1, 0.6f);
				Color textColor = ColorConverter.RBGToContrast(bgc);
				
				// Only the first active bus of each agency gets a row.
				Bus bus = agency.activeBuses[0];
				
				bus.BeginGUI(stopScroll, itemStyle, bgc, spacer);
				
					if(!string.IsNullOrEmpty(bus.direction.name)) {
						// "towards " is added unless the direction already starts with "towards "
						// or "to ". The speed is multiplied by 2.236936, the metres-per-second to
						// miles-per-hour factor, and truncated; for example, a speed of 10 shows
						// as 22mph.
						string towards = bus.direction.name.ToLower().StartsWith("towards ") || bus.direction.name.ToLower().StartsWith("to ") ? string.Empty : "towards ";
						DrawTitle(bus, bus.route.color, textColor, "#" + bus.name + " " + bus.route.ShortName + " " + towards + bus.direction.name + " @ " + ((int)(bus.speed * 2.236936f)) + "mph", GUI.skin.label, new GUIContent(stop_small_bus), true);
					} else {
						DrawTitle(bus, bus.route.color, textColor, "#" + bus.name + " " + bus.route.name, GUI.skin.label, new GUIContent(stop_small_bus), true);
					}
				
					if(bus.showChildren)
						DrawBusDetails(bus);
				
				bus.EndGUI();
				
			}
			
			if(agency.activeStops.Count > 0) {
				foreach(Stop stop in agency.activeStops) {
					
					Color bgc = new Color(1, 1, 1, 0.6f);
					Color textColor = ColorConverter.RBGToContrast(bgc);
					
					
					stop.BeginGUI(stopScroll, itemStyle, bgc, 0);
					
					stop.Spacer(spacer);
					DrawTitle(stop, bgc, textColor, stop.Name, GUI.skin.label, null, true, spacer);
					
					if(stop.showChildren == false) {
						stop.Spacer(spacer);
					} else {
						stop.Spacer(spacer);
						
						foreach(Service service in stop.services) {
							
							if(service.isRunning || GameManager.showClosed) {
								
								string to = string.Empty;
								
								if(!string.IsNullOrEmpty(service.direction.name))
									to = service.direction.name.ToLower().StartsWith("towards") || service.direction.name.ToLower().StartsWith("to ")  || service.direction.name.ToLower().StartsWith("clockwise") || service.direction.name.ToLower().StartsWith("counter") ? string.Empty : "towards ";
								
								// DrawService returns true when the service row is toggled. The
								// agency's current lists of active buses and stops are read before
								// ResetActiveAll and passed back afterwards, so only the service
								// selection is reset. The tapped service becomes the active one
								// unless it already was.
								if(DrawService(service, stop, service.direction.route.ShortName + " " + to + service.direction.name)) {
									
									List<Bus> lastBuses = agency.activeBuses;
									List<Stop> lastStops = agency.activeStops;
									
									bool lastState = service.isActive;
									
									agency.ResetActiveAll();
									
									agency.SetActiveBuses(lastBuses);
									agency.SetActiveStops(lastStops);
									
									if(!lastState)
										agency.SetActiveServices(new List<Service>(){service});
									
									CameraController.instance.FocusViewToPosition(service.stop.position);
									
								}
								
							}
							
						}
						
					}
					stop.EndGUI();
				}
			}
		}
		
		// Bottom padding is added only once the list is tall enough to reach the bottomSpace
		// strip, which is zero when the app is ad-free.
		if(stopScroll.scrollRect.height >= mapHeight - bottomSpace)
			stopScroll.Spacer(bottomSpace);
		
		stopScroll.EndScroll();
		
	}
	
	void DrawRouteList() {

		Color contrast = ColorConverter.RBGToContrast(Color.white);
		
		GUI.backgroundColor = Color.white;
		
		GUI.Box(panelRect, string.Empty, DeviceDetector.isLandscape ? boxGrayStyle : boxTransStyle);
		
		listScroll.BeginScroll(scrollOuterRect, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, spacer);
		
		// The search bar appears only when some active agency has selected services.
		if(AgencyManager.instance.activeAgencies.Any(a => a.selectedServices.Count > 0)) {
		
			listScroll.BeginRow();
			searchTerm = listScroll.SearchBar(searchTerm, GUI.skin.textField, Color.white, buttonSize, 0, GUIObject.Justification.left);	
			listScroll.EndRow();
			
			listScroll.Spacer(spacer);
			
		}
		
		Setting setting = new Setting();
		setting.name = "Show Offline Routes";
		setting.description = "Toggle the visibility of routes with no buses.";
		setting.isPref = true;
		setting.prefName = "showClosed";
		
		// The "Show Offline Routes" row uses a temporary Setting built each frame and is shown
		// only when some route is not running. Tapping either the icon or the name flips the
		// stored preference.
		if(!AgencyManager.instance.allRoutesOpen) {
			listScroll.BeginRow();
			listScroll.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.right);
			listScroll.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.left);
			
			if(setting.isPref)
				if(listScroll.Button(new GUIContent(GameManager.GetPreference(setting.prefName) ? toggleOnIcon : toggleOffIcon), blankStyle, Color.white, Color.white, buttonSize, buttonSize, GUIObject.Justification.right) || listScroll.Button(new GUIContent(setting.name), labelMediumStyle, Color.white, contrast, buttonSize, 0, GUIObject.Justification.left)) {
					GameManager.SetPreference(setting.prefName, !GameManager.GetPreference(setting.prefName));
				}
				
			listScroll.EndRow();
		
			listScroll.Spacer(spacer);
		}
		
		foreach(Agency agency in AgencyManager.instance.activeAgencies) {

			// Agency headings are drawn only when more than one agency is loaded.
			if(AgencyManager.instance.activeAgencies.Count > 1) {
				listScroll.BeginRow();
				listScroll.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer * 2, GUIObject.Justification.right);
				listScroll.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer * 2, GUIObject.Justification.left);
				listScroll.Label(new GUIContent(agency.Name), labelMediumStyle, ColorConverter.RBGToContrast(Color.white), buttonSize *0.75f, 0, GUIObject.Justification.left);
				listScroll.EndRow();
			}
			
			foreach(Route route in agency.selectedRoutes) {
				
				// A route is listed when it is selected and is either running or offline routes
				// are shown.
				if(route.isSelected)
					if(route.isRunning || GameManager.showClosed) {
						
						Color bgc = route.color;
						Color textColor = ColorConverter.RBGToContrast(bgc);
						bgc.a = 0.6f;
						
						route.BeginGUI(listScroll, categoryStyle, bgc, spacer);
						
						if(DrawTitle(route, bgc, textColor, route.name, GUI.skin.label, null, true, spacer)) {
						
							// Tapping the title of the active route clears every selection and
							// zooms the camera out to ucsBounds. Tapping any other route makes it
							// the only active route and frames its bounds.
							if(route.isActive) {
								
								agency.ResetActiveAll();
								AgencyManager.instance.ResetSelectedBounds();
								CameraController.instance.SetViewToBounds(AgencyManager.instance.ucsBounds);
								
							} else {
								
								// Scroll offset that brings the tapped route to the top of the
								// list. It starts with one search-bar row plus two spacers, then
								// adds one buttonSize for each agency heading and each visible
								// route above it. For example, with buttonSize 64 and spacer 12,
								// and two agencies where the first has 4 visible routes and the
								// route is third in the second agency, the offset is 88 + 64 + 256
								// + 64 + 128 = 600.
								Vector2 position = Vector2.zero;
								position.y += buttonSize + (spacer * 2);
								
								bool isDone = false;
								
								foreach(Agency activeAgency in AgencyManager.instance.activeAgencies) {
									
									if(AgencyManager.instance.activeAgencies.Count > 1)
										position.y += buttonSize;
									
									
									foreach(Route otherRoute in activeAgency.selectedRoutes) {
										if(otherRoute.isSelected)
											if(otherRoute.isRunning || GameManager.showClosed)
												if(otherRoute != route)
													position.y += buttonSize;
										
										if(otherRoute == route) {
											isDone = true;
											break;
										}
									}
									
									if(isDone)
										break;
									
								}
								
								listScroll.TweenPosition(position);
								
								agency.SetActiveRoutes(new List<Route>(){route});
								
								AgencyManager.instance.ResetSelectedBounds();
								CameraController.instance.SetViewToBounds(AgencyManager.instance.selectedBounds);
							}
						}
						
						// The directions and their selected services are shown only inside the
						// active route.
						if(route.isActive)
							foreach(Direction direction in route.directions) {
								if(direction.isSelected) {
											
										bgc = new Color(1, 1, 1, 0.6f);
										textColor = ColorConverter.RBGToContrast(bgc);
										
										route.Spacer(spacer);
										direction.BeginGUI(route, itemStyle, bgc, 0);
										
										if(!string.IsNullOrEmpty(direction.name)) {
											direction.BeginRow();
											
											
											direction.Label(new GUIContent(string.Empty), blankStyle, 
												Color.white, buttonSize, spacer, GUIObject.Justification.left);
												
											direction.Label(new GUIContent("Direction: " + direction.name), GUI.skin.label,
												textColor, buttonSize, 0, GUIObject.Justification.left);
												
											direction.EndRow();
											
											
										}
										
										foreach(Service service in direction.services) {
											if(service.isSelected)
												if(DrawService(service, direction, service.stop.Name)) {
													
													// Tapping a service that is already active brings
													// back the whole route and its bounds. Tapping any
													// other service makes it the only active service and
													// centres the camera on its stop.
													if(service.isActive) {
														
														agency.SetActiveRoutes(new List<Route>(){route});
														
														AgencyManager.instance.ResetSelectedBounds();
														CameraController.instance.SetViewToBounds(AgencyManager.instance.selectedBounds);
													
													} else {
														
														agency.ResetActiveAll();
														agency.SetActiveServices(new List<Service>(){service});
														
														CameraController.instance.FocusViewToPosition(service.stop.position);
														
													}
									
												}
										}
										
										direction.EndGUI();
										
								}
									
							}
						
						route.EndGUI();
						
					}
			}
		}
		
		listScroll.Spacer(bottomSpace);
		
		listScroll.EndScroll();
		
		// The panel's toolbar is drawn after the list, so rows that scroll upward pass beneath it.
		DrawPanelNavBar(new GUIContent(string.Empty));
		
	}
	
	void DrawBusDetails(Bus bus) {
		
		Color bgc = bus.route.color;
		Color textColor = ColorConverter.RBGToContrast(bgc);
		
		bus.Spacer(spacer);
		bus.busDetails.BeginGUI(bus, flatButtonStyle, bgc, spacer);
		bus.busDetails.BeginRow();
			
		// The age shown is the age at the time of the report plus the local time since the report
		// arrived. For example, 20 reported seconds, received at time 100 and shown at time 115,
		// displays 35 seconds.
		bus.busDetails.Label(new GUIContent((int)(bus.secsSinceReport + (Time.time - bus.timeOfReport)) + " seconds since last report."), labelMediumStyle, textColor, buttonSize, 0, GUIObject.Justification.left);
	
		bus.busDetails.EndRow();
		bus.busDetails.EndGUI();
		
	}
	
	/// <summary>
	/// Returns true only when the service's title row was toggled. The details row, with a
	/// favourite toggle and the next-bus text, is drawn while the service is expanded or active.
	/// </summary>
	bool DrawService(Service service, GUIObject parent, string title) {
		
		bool result = false;
		
		Color bgc = new Color(1, 1, 1, 0.6f);
		Color textColor = ColorConverter.RBGToContrast(bgc);
		
		service.BeginGUI(parent, dividerStyle, Color.white, spacer);
		
			if(DrawTitle(service, service.direction.route.color, textColor, title, GUI.skin.label, new GUIContent(service.isFavorite ? stop_small_fav : stop_small_reg), true))
				result = true;
			
			if(service.showChildren || service.isActive) {
				
				service.Spacer(spacer);
				
				bgc = service.direction.route.color;
				textColor = ColorConverter.RBGToContrast(bgc);
				
				service.serviceDetails.BeginGUI(service, flatButtonStyle, service.direction.route.color, spacer);
				service.serviceDetails.BeginRow();
			
				if(service.serviceDetails.Button(new GUIContent(service.isFavorite ? nb_favIconOn : nb_favIconOff), GUI.skin.button, Color.white, Color.white, buttonSize, buttonSize, GUIObject.Justification.right))
					service.MakeFavorite(!service.isFavorite);
			
				service.serviceDetails.Label(new GUIContent(service.nextBusMssg), labelMediumStyle, textColor, buttonSize, 0, GUIObject.Justification.left);
				service.serviceDetails.EndRow();
				service.serviceDetails.EndGUI();
				
			}
			
		service.EndGUI();
		
		return result;
		
	}
	
	void DrawCheckin(GUIObject obj, Color textColor) {
		
	}
	
	/// <summary>
	/// Lists the regions that contain at least one enabled agency; within each expanded region,
	/// only agencies that are both selected and enabled are shown.
	/// </summary>
	void DrawAgencies() {
		
		Color contrast = ColorConverter.RBGToContrast(Color.white);
		
		GUI.backgroundColor = Color.white;
		
		GUI.Box(panelRect, string.Empty, DeviceDetector.isLandscape ? boxGrayStyle : boxTransStyle);
		
		agencyScroll.BeginScroll(scrollOuterRect, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, spacer);
		
		if(AgencyManager.instance.agencies.Any(agency => agency.isSelected)) {
		
			agencyScroll.BeginRow();
			searchTerm = agencyScroll.SearchBar(searchTerm, GUI.skin.textField, Color.white, buttonSize, 0, GUIObject.Justification.left);	
			agencyScroll.EndRow();
		}
		
		foreach(Region region in AgencyManager.instance.regions) {
			
			if(region.isSelected)
				if(region.agencies.Any(a => a.isEnabled)) {
					
					agencyScroll.Spacer(spacer);
					region.BeginGUI(agencyScroll, categoryStyle, Color.white, spacer);
					
						DrawTitle(region, Color.white, contrast, region.name, labelMediumStyle, null, true, spacer);
						
						if(region.showChildren)
							foreach(Agency agency in region.agencies) {
								
								if(agency.isSelected && agency.isEnabled) {
									
									region.Spacer(spacer);
									DrawAgency(agency);
								}
							}
					
					region.EndGUI();
					
				}
			
		}
		
		agencyScroll.Spacer(bottomSpace);
		
		agencyScroll.EndScroll();
		
		DrawPanelNavBar(new GUIContent(string.Empty));
		
	}
	
	/// <summary>
	/// Each agency row has a title and, while expanded or active, a row of two half-width buttons:
	/// Favorite, and either load/unload or get.
	/// </summary>
	void DrawAgency(Agency agency) {
		
		Color bgc = Color.white;
		Color textColor = ColorConverter.RBGToContrast(bgc);
		bgc.a = 0.6f;
		
		agency.BeginGUI(agency.region, itemStyle, bgc, spacer);
			
			DrawTitle(agency, Color.black, textColor, agency.Name, GUI.skin.label, new GUIContent(agency.isFavorite ? stop_small_fav : stop_small_reg));
	
			if(agency.showChildren || agency.isActive) {
				
				agency.Spacer(spacer);
				
				agency.BeginRow();
				
				if(agency.Button(new GUIContent("Favorite", agency.isFavorite ? nb_favIconOn : nb_favIconOff), GUI.skin.button, Color.white, Color.white, buttonSize, agency.innerRect.width/2, GUIObject.Justification.left))
					agency.MakeFavorite(!agency.isFavorite);
				
				#pragma warning disable 429
				// In a standalone build, the agency bundled with the build shows "Loaded" and
				// simply closes the panel. Any other agency opens an external store listing
				// through Application.OpenURL.
				if(GameManager.instance.isStandAlone) {
					
					if(agency.Button(new GUIContent(agency.agencyTag == GameManager.instance.standAloneAgencyTag ? "Loaded" : "Get", agency.agencyTag == GameManager.instance.standAloneAgencyTag ? unloadIcon : loadIcon), GUI.skin.button, Color.white, Color.white, buttonSize, agency.innerRect.width/2, GUIObject.Justification.left)) {
						
						if(agency.agencyTag == GameManager.instance.standAloneAgencyTag) {
							
							SetState(GuiState.hideList);
							
						} else {
							
							string appString = string.Empty;
							
							appString = "market://details?id=com.example.busit_transit";
							
							Debug.Log("Loading: " + appString);
							Application.OpenURL(appString);
							
						}
					}
					
				} else if(agency.Button(new GUIContent(agency.isActive ? "Unload" : "Load", agency.isActive ? unloadIcon : loadIcon), GUI.skin.button, Color.white, Color.white, buttonSize, agency.innerRect.width/2, GUIObject.Justification.left)) {
					// Loading turns on the loading overlay, which OnGUI draws from the loading
					// agency's progress; unloading needs no overlay.
					if(agency.isActive) {
						AgencyManager.instance.UnloadAgency(agency);
					} else {
						showLoading = true;
						AgencyManager.instance.LoadAgency(agency, true);
					}
				}
				#pragma warning restore 429
				
				agency.EndRow();
	
			}
			
		agency.EndGUI();
		
	}
	
	void DrawAlerts() {

		Color contrast = ColorConverter.RBGToContrast(Color.white);
		
		GUI.backgroundColor = Color.white;
		
		GUI.Box(panelRect, string.Empty, DeviceDetector.isLandscape ? boxGrayStyle : boxTransStyle);
		
		alertScroll.BeginScroll(scrollOuterRect, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, spacer);
		twitterAlerts.BeginGUI(alertScroll, categoryStyle, spacer);
			DrawTitle(twitterAlerts, Color.white, contrast, "From Twitter", GUI.skin.label, null, true, spacer);
			
			if(twitterAlerts.showChildren) {
				foreach(Agency agency in AgencyManager.instance.activeAgencies) {
					// Bubbles alternate between the left and right styles, and the alternation
					// restarts on the left for each agency.
					bool leftSide = true;
					twitterAlerts.Spacer(spacer);
					agency.tweetContainer.BeginGUI(twitterAlerts, itemStyle, spacer);
					DrawTitle(agency.tweetContainer, Color.white, contrast, agency.twitterUsername, GUI.skin.label, null, true);
					
					if(agency.tweetContainer.showChildren) {
						
						if(agency.tweets.Length > 0) {
							agency.tweetContainer.Spacer(spacer);
							
							foreach(Tweet tweet in agency.tweets) {
								tweet.BeginGUI(agency.tweetContainer, leftSide ? bubbleLeftStyle : bubbleRightStyle, spacer);
								tweet.BeginRow();
								// A tweet opens its link only when it has one.
								if(tweet.Button(new GUIContent("<color=#5f5f5f>"+tweet.created_at+"</color>\n<color=#2a2a2a>"+tweet.text+"</color>"), labelSmallWrapStyle, Color.white, Color.white, 0, 0, GUIObject.Justification.left))
									if(tweet.link != null)
										Application.OpenURL(tweet.link);
								tweet.EndRow();
								tweet.EndGUI();
								agency.tweetContainer.Spacer(spacer);
								leftSide = !leftSide;
							}
						}
						
					}
					agency.tweetContainer.EndGUI();
					
				}
			}
			
		twitterAlerts.EndGUI();
		
		nextBusAlerts.BeginGUI(alertScroll, categoryStyle, spacer);
			DrawTitle(nextBusAlerts, Color.white, contrast, "From The Agency", GUI.skin.label, null, true, spacer);
			
			if(nextBusAlerts.showChildren) {
				foreach(Agency agency in AgencyManager.instance.activeAgencies) {
					bool leftSide = true;
					nextBusAlerts.Spacer(spacer);
					agency.nextBusContainer.BeginGUI(nextBusAlerts, itemStyle, spacer);
					DrawTitle(agency.nextBusContainer, Color.white, contrast, agency.Name, GUI.skin.label, null, true);
					
					if(agency.nextBusContainer.showChildren) {
						
						if(agency.alerts.Length > 0) {
							agency.nextBusContainer.Spacer(spacer);
							
							foreach(Alert alert in agency.alerts) {
								alert.BeginGUI(agency.nextBusContainer, leftSide ? bubbleLeftStyle : bubbleRightStyle, spacer);
								alert.BeginRow();
								alert.Label(new GUIContent("<color=#2a2a2a>"+alert.text+"</color>"), labelSmallWrapStyle, Color.white, 0, 0, GUIObject.Justification.left);
								alert.EndRow();
								alert.EndGUI();
								agency.nextBusContainer.Spacer(spacer);
								leftSide = !leftSide;
							}
						}
						
					}
					agency.nextBusContainer.EndGUI();
					
				}
			}
			
		nextBusAlerts.EndGUI();
		
		
		alertScroll.Spacer(bottomSpace);
		
		alertScroll.EndScroll();
		
		DrawPanelNavBar(new GUIContent("Social"));
		
	}
	
	void DrawSettings() {

		Color contrast = ColorConverter.RBGToContrast(Color.white);
		
		GUI.backgroundColor = Color.white; 
		
		GUI.Box(panelRect, string.Empty, DeviceDetector.isLandscape ? boxGrayStyle : boxTransStyle);
		
		settingScroll.BeginScroll(scrollOuterRect, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar, 0);
		
		GUIObject settings = GameManager.instance.settingsContainer;
		
		settings.BeginGUI(settingScroll, categoryStyle, spacer);
		
		// The remove-ads row appears only when the app is not ad-free and the product details are
		// available. The price button starts the purchase with that product's id through the
		// in-app billing plugin.
		if(!GameManager.adFree && IAPManager.instance.adfreeProduct != null) {
			
			Prime31.GoogleSkuInfo product = IAPManager.instance.adfreeProduct;
			
			generalProducts.BeginGUI(settings, itemStyle, spacer);
			
				generalProducts.BeginRow();
				
					if(generalProducts.Button(new GUIContent(product.price), GUI.skin.button, Color.white, Color.white, buttonSize, buttonSize * 2, GUIObject.Justification.right)) {
						
						Prime31.GoogleIAB.purchaseProduct(product.productId);
						
					}
					
					generalProducts.Label(new GUIContent("Remove All Ads!"), labelMediumStyle, contrast, buttonSize, 0, GUIObject.Justification.left);
				
				generalProducts.EndRow();
				
				generalProducts.BeginRow();
				
					generalProducts.Label(new GUIContent("Did you know that Busit! was made by just one guy?  It's true, I made busit because of I wanted to improve the experience of riding public transit for myself and others. By buying this in-app purchase you not only get rid of those pesky ads but you also help support this poor developer to improve Busit and the dream of more accessible public transit."), labelSmallWrapStyle, contrast, 0, 0, GUIObject.Justification.left);

				
				generalProducts.EndRow();
				generalProducts.EndGUI();
				
		}
		
		foreach(SettingCategory category in GameManager.instance.settingCategories) {
			
			settings.Spacer(spacer);
			
			category.BeginGUI(settings, itemStyle, 0);
				category.Spacer(spacer);
				DrawTitle(category, Color.white, contrast, category.name, GUI.skin.label, null, true, spacer);
				category.Spacer(spacer);
				
				if(category.showChildren) {
					
					foreach(Setting setting in category.settings) {
						setting.BeginGUI(category, dividerStyle, 0);
							setting.BeginRow();
								setting.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.right);
								setting.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.left);
							
								// Preference settings flip a stored boolean from either the icon
								// or the name. Link settings call a method by name through
								// SendMessage if one is set, or otherwise open a URL. Any other
								// setting is a plain label.
								if(setting.isPref) {
									
									if(setting.Button(new GUIContent(GameManager.GetPreference(setting.prefName) ? toggleOnIcon : toggleOffIcon), blankStyle, Color.white, Color.white, buttonSize, buttonSize, GUIObject.Justification.right) ||
										setting.Button(new GUIContent(setting.name), labelMediumStyle, Color.white, contrast, buttonSize, 0, GUIObject.Justification.left)) {
										GameManager.SetPreference(setting.prefName, !GameManager.GetPreference(setting.prefName));
									}
									
								} else if(setting.isLink) {
									
									if(setting.Button(new GUIContent(moreInfoIcon), blankStyle, Color.white, Color.white, buttonSize, buttonSize, GUIObject.Justification.right) ||
										setting.Button(new GUIContent(setting.name), labelMediumStyle, Color.white, contrast, buttonSize, 0, GUIObject.Justification.left)) {
										
										// SendMessage calls the named method on every script
										// attached to this GameObject.
										if(!string.IsNullOrEmpty(setting.sendMessage))
											SendMessage(setting.sendMessage);
										else if(!String.IsNullOrEmpty(setting.linkURL))
											Application.OpenURL(setting.linkURL);
										
									}
									
								} else {
									setting.Label(new GUIContent(setting.name), labelMediumStyle, contrast, buttonSize, 0, GUIObject.Justification.left);
								}
								
							setting.EndRow();
							setting.BeginRow();
							setting.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.right);
							setting.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, spacer, GUIObject.Justification.left);
							setting.Label(new GUIContent(setting.description), labelSmallWrapStyle, Color.gray, 0, 0, GUIObject.Justification.left);
							setting.EndRow();
							
							setting.Spacer(spacer);
							setting.EndGUI();
						
					}
					
				}
			
			category.EndGUI();
			
		}
		
		settings.EndGUI();
		
		settingScroll.Spacer(bottomSpace);
		
		settingScroll.EndScroll();
		
		DrawPanelNavBar(new GUIContent("Settings"));
		
	}
	
	void DrawInstructions() {

		GUI.backgroundColor = Color.white;
		
		// The instruction images are tiles of listWidth by listWidth/2, placed in the corners and
		// the centre. For example, with sh 1920 and size 1080 the tiles are 540 high, so the
		// centre tile's top is at (1920 - 540) / 2 = 690.
		float size = listWidth;
		
		Rect drawRectTopLeft = new Rect(0, statusBarHeight, size, size/2);
		Rect drawRectTopRight = new Rect(sw - size, statusBarHeight, size, size/2);
		Rect drawRectBottomLeft = new Rect(0, sh - size/2, size, size/2);
		Rect drawRectBottomMiddle = new Rect((sw-size)/2, sh - size/2, size, size/2);
		Rect drawRectBottomRight = new Rect(sw - size, sh - size/2, size, size/2);
		Rect drawRectCenter = new Rect((sw-size)/2, (sh - size/2)/2, size, size/2);
		
		if(AgencyManager.instance.activeAgencies.Count > 0) {
			GUI.DrawTexture(drawRectTopLeft, instructTopLeft, ScaleMode.StretchToFill);
			GUI.DrawTexture(drawRectTopRight, instructTopRight, ScaleMode.StretchToFill);
			GUI.DrawTexture(drawRectBottomLeft, instructBottomLeft, ScaleMode.StretchToFill);
			GUI.DrawTexture(drawRectBottomMiddle, instructBottomMiddle, ScaleMode.StretchToFill);
			GUI.DrawTexture(drawRectBottomRight, instructBottomRight, ScaleMode.StretchToFill);
			
			// In landscape on phones the centre tile is left out, and the welcome screen's bottom
			// tiles are left out as well.
			if(!DeviceDetector.isLandscape || DeviceDetector.isTablet)
				GUI.DrawTexture(drawRectCenter, instructCenter, ScaleMode.StretchToFill);
			
		} else {
			GUI.DrawTexture(drawRectTopLeft, welcomeTopLeft, ScaleMode.StretchToFill);
			if(!DeviceDetector.isLandscape || DeviceDetector.isTablet) {
				GUI.DrawTexture(drawRectBottomLeft, welcomeBottomLeft, ScaleMode.StretchToFill);
				GUI.DrawTexture(drawRectBottomMiddle, welcomeBottomMiddle, ScaleMode.StretchToFill);
				GUI.DrawTexture(drawRectBottomRight, welcomeBottomRight, ScaleMode.StretchToFill);
			}
			
		}
		
	}
	
	bool DrawTitle(GUIObject obj, Color backgroundColor, Color textColor, string title, GUIStyle style, GUIContent badge = null, bool canColapse = true, int padding = 0) {
		
		bool result = false;
		
		// Builds one title row: optional padding at both ends, an optional badge, a collapse arrow
		// on the right and the title text. Returns true when either the arrow or the row itself
		// toggles showChildren.
		obj.BeginRow();
		
			if(padding > 0) {
				obj.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, padding, GUIObject.Justification.right);
				obj.Label(new GUIContent(string.Empty), blankStyle, Color.white, 0, padding, GUIObject.Justification.left);
			}
		
			if(badge != null)
				obj.Badge(new GUIContent(badgeOuterRing), badge, blankStyle, backgroundColor, buttonSize - (spacer*2), buttonSize - (spacer*2), GUIObject.Justification.left);
			
			if(obj.Button(new GUIContent(obj.showChildren ? nb_dropUp : nb_dropDown), flatButtonStyle, Color.white, Color.white, buttonSize - (spacer*2), buttonSize, GUIObject.Justification.right)) {
				obj.showChildren = !obj.showChildren;
				result = true;
			}
		
			obj.Label(new GUIContent(title), style, textColor, buttonSize - (spacer*2), 0, GUIObject.Justification.left);
			
		Rect areaRect = obj.EndRow();
		
		// After the row is laid out, a transparent button covering the row plus one spacer on each
		// side makes the whole row clickable. It is tested only while the row is on screen, and it
		// ignores taps while the list is scrolling or tweening, so a drag does not toggle the row.
		if(obj.isOnScreen) {
			
			areaRect.xMin -= spacer;
			areaRect.yMin -= spacer;
			areaRect.xMax += spacer;
			areaRect.yMax += spacer;
			
			if(GUI.Button(areaRect, string.Empty, blankStyle)) {
				if(!obj.scrolling && !obj.guiTweening) {
					obj.showChildren = !obj.showChildren;
					result = true;
				}
			}
		}

		return result;
		
	}
	
	void DrawPopup() {
		
		// The popup keeps busy set for as long as it is drawn. It re-enables the GUI for its own
		// buttons, then disables it again at the end so the controls after it stay inert.
		busy = true;
		
		GUI.backgroundColor = Color.white;
		GUI.enabled = true;
		
		GUI.Box(new Rect(0, 0, sw, sh), string.Empty, boxTransStyle);
		
		GUILayout.BeginArea(popupRect);
		
		GUILayout.BeginHorizontal();
		
		GUILayout.Space(spacer * 2);
		
		GUILayout.BeginVertical();
		
		// The flexible spaces above and below centre the popup vertically inside popupRect.
		GUILayout.FlexibleSpace();  
		
		GUILayout.Label (popup.text, popupTopStyle);
		
		GUILayout.BeginVertical(popupBottomStyle);
		
		GUILayout.BeginHorizontal(GUILayout.Height(buttonSize));
		
		if(string.IsNullOrEmpty(popup.noText))
			GUILayout.FlexibleSpace();
		
		if(!string.IsNullOrEmpty(popup.noText)) {
		
			if(GUILayout.Button("<color=#2a2a2a>" + popup.noText + "</color>", GUILayout.MinWidth(listWidth/3), GUILayout.MaxWidth(listWidth/2))) {
				showPopup = false;
				
				// After a button is pressed, the popup closes and LockGUI runs so the same tap
				// does not reach the map. Then the first handler that is set runs: a link, then a
				// method name for SendMessage, then the delegate.
				StartCoroutine(LockGUI());
				
				if(!string.IsNullOrEmpty(popup.noLink))
					Application.OpenURL(popup.noLink);
				else if(!string.IsNullOrEmpty(popup.noMessage))
					SendMessage(popup.noMessage);
				else if(popup.noAction != null) {
					popup.noAction();
				}
				
			}
			
			GUILayout.Space(spacer * 2);
			
		}
		
		// Only the confirm button is tinted yellow; the colour is reset straight after.
		GUI.backgroundColor = Color.yellow;
		
		if (GUILayout.Button("<color=#2a2a2a>" + popup.yesText + "</color>", GUILayout.MinWidth(listWidth/3), GUILayout.MaxWidth(listWidth/2))) {
			
			showPopup = false;
			
			StartCoroutine(LockGUI());
			
			if(!string.IsNullOrEmpty(popup.yesLink))
				Application.OpenURL(popup.yesLink);
			else if(!string.IsNullOrEmpty(popup.yesMessage))
				SendMessage(popup.yesMessage);
			else if(popup.yesAction != null) {
				popup.yesAction();
			}
			
		}
		
		GUI.backgroundColor = Color.white;
		
		if(string.IsNullOrEmpty(popup.noText))
			GUILayout.FlexibleSpace();
		
		GUILayout.EndHorizontal();
		GUILayout.EndVertical();
		
		GUILayout.FlexibleSpace();  
		
		GUILayout.EndVertical();
		GUILayout.Space(spacer * 2);
		GUILayout.EndHorizontal();
		
		GUILayout.EndArea();
		
		GUI.enabled = false;
		
	}
	
	/// <summary>
	/// Replaces any popup already showing and hides the purchase overlay.
	/// </summary>
	public void ShowPopup(Popup p) {
		showPurchase = false;
		popup = p;
		showPopup = true;
	}
	
	public void SpreadTheWord() {
		
		Debug.Log("spread the word");
		
	}
	
	void DrawMessage(Color color) {
		
		GUI.backgroundColor = color;
		
		messageGUI.BeginMessage(messageRect, toolbarStyle);
		
		messageGUI.Spacer(spacer);
		
		for(int i = 0; i < messageGUI.messages.Count; i++) {
			
			GUIMessageLine message = messageGUI.messages[i];
			
			message.BeginGUI(messageGUI, blankStyle, 0);
			
				message.BeginRow();
			
				if(message.Button(new GUIContent(closeIcon), blankStyle, Color.white, Color.white, buttonSize, buttonSize, GUIObject.Justification.right)) {
					// The loop breaks after removing a line because the list has just changed
					// during iteration; the remaining lines are drawn on the next pass.
					messageGUI.messages.Remove(message);
					break;
				}
				
				message.Label(new GUIContent(string.Empty), blankStyle, Color.white, buttonSize, buttonSize, GUIObject.Justification.left);
				
				if(!string.IsNullOrEmpty(message.buttonText))
					if(message.Button(new GUIContent(message.buttonText), GUI.skin.button, Color.white, Color.white, buttonSize, 0, GUIObject.Justification.left)) {
						// A line's button runs its action, and the line is then removed.
						message.buttonAction();
						messageGUI.messages.Remove(message);
						break;
					}
				
				if(!string.IsNullOrEmpty(message.text))
					message.Label(new GUIContent(message.text), labelSmallCenteredStyle, new Color(0.2f, 0.2f, 0.2f, 1), buttonSize, 0, GUIObject.Justification.left);
				
				message.EndRow();
				
			message.EndGUI();
			
		}

		messageGUI.Spacer(spacer);
		messageGUI.EndMessage();
		
		GUI.backgroundColor = Color.white;
		
	}
	
	/// <summary>
	/// Clearing the flag makes the ShowMessage coroutine stop waiting and slide the strip back up.
	/// </summary>
	public void HideMessage() {
		showMessage = false;
	}
	
	/// <summary>
	/// Both overloads queue a line, and they start the slide-in coroutine only if the strip is not
	/// already showing, so only one coroutine runs the strip at a time.
	/// </summary>
	public GUIMessageLine ShowMessage(string buttonText, Action buttonAction, float duration) {
		
		GUIMessageLine message = messageGUI.AddMessage(buttonText, buttonAction, duration);
		
		if(!showMessage)
			StartCoroutine(ShowMessage());
		
		return message;
		
	}
	
	public GUIMessageLine ShowMessage(string message, float duration) {
		
		GUIMessageLine m = messageGUI.AddMessage(message, duration);
		
		if(!showMessage)
			StartCoroutine(ShowMessage());
		
		return m;
		
	}
	
	public void HideAllMessages() {
		
		// Walking backwards keeps the remaining indexes valid if HideMessage removes the line from
		// the list.
		for(int i = messageGUI.messages.Count - 1; i >= 0; i--) {
			GUIMessageLine message = messageGUI.messages[i];
			messageGUI.HideMessage(message);
		}
		
	}
	
	/// <summary>
	/// Slides the strip down over 0.3 seconds with ease-out, waits while there are messages and
	/// showMessage stays set, then slides the strip back up and clears the flag. The slide-in stops
	/// early if showMessage is cleared. The slide-out does not check the flag, so it always
	/// completes.
	/// </summary>
	IEnumerator ShowMessage() {
		
		showMessage = true;
		
		if(messageY != messageY_show) {
			
			float messageY_start = messageY;
			
			float startTime = Time.time;
			
			while(Time.time - startTime < 0.3f && showMessage) {
				
				messageY = Mathf.Lerp(messageY_start, messageY_show, Easing.easeOutQuad(Time.time - startTime, 0, 1, 0.3f));
				
				yield return null;
				
			}
			messageY = messageY_show;
		}
		
		
		while(messageGUI.messages.Count > 0 && showMessage)
			yield return null;
		
		if(messageY != messageY_hide) {
			
			float messageY_start = messageY;
				
			float startTime = Time.time;
			
			while(Time.time - startTime < 0.3f) {
				messageY = Mathf.Lerp(messageY_start, messageY_hide, Easing.easeOutQuad(Time.time - startTime, 0, 1, 0.3f));
				yield return null;
			}
			messageY = messageY_hide;
		
		}
		
		showMessage = false;
		
	}
	
	void SetupRects() {
		
		Screen.fullScreen = false;
		
		// The orientation event fires on any change in screen size, which also covers the first
		// frame.
		if(Screen.width != sw || Screen.height != sh) {
			
			sw = Screen.width;
			sh = Screen.height;
			
			if(onOrientationChanged != null)
				onOrientationChanged(sw > sh);
				
		}
		
		// Without ads there is no space to keep free at the bottom of the lists.
		if(GameManager.adFree)
			bottomSpace = 0;
		
		if(searchTerm != _searchTerm)
			if(searchTerm.Length > 1 || searchTerm == string.Empty) {
			
				listScroll.TweenPosition(Vector2.zero);
				
				// In stop mode, clearing the search collapses every route under ALL and expands
				// them under the other filters, then the stops are refiltered. In the agency
				// picker, regions get the same treatment before the agencies are filtered.
				if(AgencyManager.instance.activeAgencies.Count > 0 && currentState != GuiState.showAgencies) {
					
					foreach(Agency agency in AgencyManager.instance.activeAgencies) {
						if(searchTerm == string.Empty) {
							foreach(Route route in agency.routes)
								route.showChildren = menuInt == 0 ? false : true;
						}
					}
					
					AgencyManager.instance.FilterStops(menuInt, true);
					
				} else {
					
					if(searchTerm == string.Empty)
						foreach(Region region in AgencyManager.instance.regions)
							region.showChildren = menuInt == 0 ? false : true;
					
					AgencyManager.instance.FilterAgencies(menuInt);
					
				}
				
				_searchTerm = searchTerm;
			}
		
		// The map height is the screen minus two bars. For example, sh 1920 with barHeight 88
		// gives 1744.
		mapHeight = sh - statusBarHeight - barHeight - barHeight;
		topRect = new Rect(0, statusBarHeight, sw, barHeight);
		panelRect = new Rect(routeListX, statusBarHeight, listWidth, mapHeight + barHeight);
		topY = spacer;
		bottomRect = new Rect(0, sh - barHeight, sw, barHeight);
		scrollOuterRect = new Rect(routeListX, statusBarHeight + barHeight, listWidth, mapHeight);
		// The active-stops list sits right of the panel, starting under the message strip, with
		// its top clamped between the toolbar's bottom and the screen height. Its height is its
		// content height, capped at mapHeight minus messageY. It reads messageRect before that is
		// rebuilt on the next line, so it follows the strip's position from the previous call.
		activeStopsRect = new Rect(routeListX + listWidth, Mathf.Clamp(messageRect.height + messageRect.y, barHeight + statusBarHeight, sh), sw - (routeListX + listWidth), mapHeight - messageY > stopScroll.guiHeight ? stopScroll.guiHeight : mapHeight - messageY);
		messageRect = new Rect(0, messageY, sw, messageGUI.guiHeight);
		popupRect = new Rect((sw - listWidth)/2, statusBarHeight + barHeight, listWidth, mapHeight);
		
		// In landscape the map viewport starts at the panel's right edge; in portrait it spans the
		// full width and the panel draws over it.
		if(DeviceDetector.isLandscape)
			pixelRect = new Rect(routeListX + listWidth, barHeight + statusBarHeight, sw - (routeListX + listWidth), mapHeight);
		else
			pixelRect = new Rect(0, barHeight + statusBarHeight, sw, mapHeight);
		
		if(pixelRect != _pixelRect) {
			
			// The camera's pixelRect counts y from the bottom of the screen, so it is flipped. For
			// example, sh 1920, y 88 and height 1744 give 1920 - 1832 = 88.
			CameraController.instance.myCamera.pixelRect = new Rect(pixelRect.x, Screen.height - (pixelRect.height + pixelRect.y), pixelRect.width, pixelRect.height);
			
			if(onCameraRectChanged != null)
				onCameraRectChanged(pixelRect);
				
		}
			
		_pixelRect = pixelRect;
	}
	
	/// <summary>
	/// Every call starts a 0.3-second slide.
	/// </summary>
	public void SetState(GuiState wantedState) {
		
		StartCoroutine(SetState(wantedState, 0.3f));
		
	}
	
	/// <summary>
	/// When a panel is being shown, currentState switches at the start of the slide, so the new
	/// content slides in. When the panel is being hidden, currentState changes only after the
	/// slide, so the old content stays visible while it leaves. Hiding with no agency loaded brings
	/// back the welcome instructions.
	/// </summary>
	private IEnumerator SetState(GuiState wantedState, float duration) {
		
		showInstructions = false;
		
		float routeListX_start = routeListX;
		
		float startTime = Time.time;
		
		// If a panel was open, its list scrolls back to the top.
		if(currentState != GuiState.hideList)
			listScroll.TweenPosition(Vector2.zero);
		
		while(Time.time - startTime < duration) {
			if(wantedState != GuiState.hideList) {
				currentState = wantedState;
				routeListX = Mathf.Lerp(routeListX_start, routeListX_show, Easing.easeOutQuart(Time.time - startTime, 0, 1, duration));
			} else {
				routeListX = Mathf.Lerp(routeListX_start, routeListX_hide, Easing.easeOutQuart(Time.time - startTime, 0, 1, duration));
			}
			yield return null;
		}
		
		if(wantedState != GuiState.hideList) {
			routeListX = routeListX_show;
		} else {
			routeListX = routeListX_hide;
			
			if(AgencyManager.instance.activeAgencies.Count == 0)
				showInstructions = true;
			
		}
		
		currentState = wantedState;
		
	}
	
	/// <summary>
	/// Applies the same touch test as Update for other scripts to use. It sets busy only on a hit
	/// and never clears it.
	/// </summary>
	public bool CheckForGUITouch() {
		
		bool result = false;
		
		if(Input.touchCount > 0)
			foreach(Touch touch in Input.touches)
				if(TestEvent(touch.position))
					result = true;
		
		if(result)
			busy = result;
		
		return result;
		
	}

	public bool TestEvent(Vector2 eventLocation) {
		
		// The touch position is converted with VALVAVO.ScreenToGUIPoint before it is tested
		// against the GUI-space rectangles.
		Vector2 p = VALVAVO.ScreenToGUIPoint(eventLocation);
		
		// The toolbar and the bottom bar always count as GUI area. The panel counts only while it
		// is open, and the active-stops list and message strip only while they are visible. While
		// instructions or a popup are showing, every touch counts.
		if(topRect.Contains(p) || bottomRect.Contains(p) || (currentState != GuiState.hideList && scrollOuterRect.Contains(p)) || (showActiveStops && activeStopsRect.Contains(p)) || (showMessage && messageRect.Contains(p)))
			return true;
		else if(showInstructions || showPopup)
			return true;
		else
			return false;
			
	}

	/// <summary>
	/// The original skin is cloned first, so the asset passed in is left untouched. The 20 built-in
	/// styles and then every custom style are gathered into one array and scaled in place.
	/// </summary>
	public static GUISkin UpdateGUISkin(GUISkin orig, float scale) {
		GUISkin skin = CloneSkin(orig);
		
		GUIStyle[] list = new GUIStyle[20 + skin.customStyles.Length];
		
		list[0] = skin.box;
		list[1] = skin.button;
		list[2] = skin.toggle;
		list[3] = skin.label;
		list[4] = skin.textField;
		list[5] = skin.textArea;
		list[6] = skin.window;
		list[7] = skin.horizontalSlider;
        list[8] = skin.horizontalSliderThumb;
		list[9] = skin.verticalSlider;
		list[10] = skin.verticalSliderThumb;
		list[11] = skin.horizontalScrollbar;
		list[12] = skin.horizontalScrollbarThumb;
		list[13] = skin.horizontalScrollbarLeftButton;
		list[14] = skin.horizontalScrollbarRightButton;
		list[15] = skin.verticalScrollbar;
		list[16] = skin.verticalScrollbarThumb;
		list[17] = skin.verticalScrollbarUpButton;
		list[18] = skin.verticalScrollbarDownButton;
		list[19] = skin.scrollView;
		for(int i = 0; i < skin.customStyles.Length; i++) {
			list[20 + i] = skin.customStyles[i];
		}
		
		
		foreach(GUIStyle style in list) {
			UpdateStyle(style, scale);
		}
		
		return skin;
	}
	static GUISkin CloneSkin(GUISkin orig) {
		GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
		skin.name = orig.name;
		skin.font = orig.font;
		skin.box = new GUIStyle(orig.box);
		skin.button = new GUIStyle(orig.button);
		skin.toggle = new GUIStyle(orig.toggle);
		skin.label = new GUIStyle(orig.label);
		skin.textField = new GUIStyle(orig.textField);
		skin.textArea = new GUIStyle(orig.textArea);
		skin.window = new GUIStyle(orig.window);
		skin.horizontalSlider = new GUIStyle(orig.horizontalSlider);
		skin.horizontalSliderThumb = new GUIStyle(orig.horizontalSliderThumb);
		skin.verticalSlider = new GUIStyle(orig.verticalSlider);
		skin.verticalSliderThumb = new GUIStyle(orig.verticalSliderThumb);
		skin.horizontalScrollbar = new GUIStyle(orig.horizontalScrollbar);
		skin.horizontalScrollbarThumb = new GUIStyle(orig.horizontalScrollbarThumb);
		skin.horizontalScrollbarLeftButton = new GUIStyle(orig.horizontalScrollbarLeftButton);
		skin.horizontalScrollbarRightButton = new GUIStyle(orig.horizontalScrollbarRightButton);
		skin.verticalScrollbar = new GUIStyle(orig.verticalScrollbar);
		skin.verticalScrollbarThumb = new GUIStyle(orig.verticalScrollbarThumb);
		skin.verticalScrollbarUpButton = new GUIStyle(orig.verticalScrollbarUpButton);
		skin.verticalScrollbarDownButton = new GUIStyle(orig.verticalScrollbarDownButton);
		skin.scrollView = new GUIStyle(orig.scrollView);
		// Custom styles are copied in their original order, so the lookups by name in Awake still
		// find them; the font is shared with the original rather than scaled.
		skin.customStyles = new GUIStyle[orig.customStyles.Length];
		for(int i = 0; i < orig.customStyles.Length; i++) {
			skin.customStyles[i] = new GUIStyle(orig.customStyles[i]);
		}
		return skin;
	}
	static void UpdateStyle(GUIStyle style, float scale) {
		
		#pragma warning disable 420
		
		// The texture mip level is 1 for a scale of 0.5 and 2 for 0.25; any other scale keeps
		// level 0, which copies the textures at full size. Every state background is replaced by a
		// new texture.
		int miplevel = 0;
		
		if (scale == 0.5f) {
			miplevel = 1;
		} else if (scale == 0.25f) {
			miplevel = 2;
		}
		// Convert the background textures
		style.normal.background = halfTexture2D(style.normal.background, miplevel);
		style.hover.background = halfTexture2D(style.hover.background, miplevel);
		style.active.background = halfTexture2D(style.active.background, miplevel);
		style.focused.background = halfTexture2D(style.focused.background, miplevel);
		style.onNormal.background = halfTexture2D(style.onNormal.background, miplevel);
		style.onHover.background = halfTexture2D(style.onHover.background, miplevel);
		style.onActive.background = halfTexture2D(style.onActive.background, miplevel);
		style.onFocused.background = halfTexture2D(style.onFocused.background, miplevel);
		// Convert the rectoffset properties
		UpdateRectOffset(style.border, scale);
		UpdateRectOffset(style.margin, scale);
		UpdateRectOffset(style.padding, scale);
		UpdateRectOffset(style.overflow, scale);
		// Sizes are multiplied and truncated. For example, a font size of 30 becomes 15 at scale
		// 0.5 and 22 at scale 0.75.
		style.fontSize = (int)((float)style.fontSize * scale);
		style.contentOffset *= scale;
		style.fixedWidth *= scale;
		style.fixedHeight *= scale;
	}
	static Texture2D halfTexture2D(Texture2D originalTexture, int miplevel) {
		if (originalTexture != null) {
			// Each mip level halves the size, so a 256x128 texture at mip level 1 becomes 128x64.
			// GetPixels needs the source texture to be readable and to have the requested mip
			// level. A null texture gives null.
			Texture2D halfSizeTexture = new Texture2D(originalTexture.width >> miplevel, originalTexture.height >> miplevel);
			halfSizeTexture.SetPixels(originalTexture.GetPixels(miplevel));
			halfSizeTexture.Apply();
			return halfSizeTexture;
		}
		return null;
	}
	/// <summary>
	/// Changes the offsets in place and truncates them, so a border of 5 at scale 0.5 becomes 2;
	/// the return value is not needed by the caller.
	/// </summary>
	static RectOffset UpdateRectOffset(RectOffset rect, float scale) {
		rect.left = (int)((float)rect.left * scale);
		rect.right = (int)((float)rect.right * scale);
		rect.top = (int)((float)rect.top * scale);
		rect.bottom = (int)((float)rect.bottom * scale);
		return rect;
	}
}
