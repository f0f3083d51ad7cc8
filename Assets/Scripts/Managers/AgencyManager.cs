/*
 * Keeps the app's list of regions and transit agencies and drives the agencies the user has
 * loaded. At start it registers every agency, merges agency metadata from a local file and then
 * from a startup server reply, and applies the current menu filter. A coroutine started in Start
 * polls predictions about every 15 seconds and bus positions for each active agency, and it closes
 * or reopens routes after each new batch of buses. Touch handlers turn taps into stop, bus or
 * service selections, and double taps into zooming out. The shared bounds ucsBounds and
 * selectedBounds frame the camera.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;

public class AgencyManager : MonoBehaviour
{	    
	/// <summary>
	/// Singleton reference, set in Awake so other components can reach this manager before Start
	/// runs.
	/// </summary>
	public static AgencyManager instance;
	
	public Region[] regions;
	public Agency[] agencies;
	/// <summary>
	/// Agencies currently loaded into the scene; most polling, selection and bounds work only
	/// iterates this list.
	/// </summary>
	public List<Agency> activeAgencies = new List<Agency>();
	/// <summary>
	/// Agencies loaded automatically once the startup server reply has been processed.
	/// </summary>
	[NonSerialized] public List<Agency> defaultAgencies = new List<Agency>();
	[NonSerialized] public Agency loadingAgency;
	
	private bool useAssetBundle = true;
	/// <summary>
	/// Server timestamp sent with the startup request; it is replaced from PlayerPrefs or from the
	/// server's currentTime.
	/// </summary>
	public string lastServerDate = "2012-01-01 12:00:00";
	/// <summary>
	/// Set the first time an agency without buses is seen while online, so the "no routes running"
	/// messages are shown only once.
	/// </summary>
	[NonSerialized] public bool allRoutesClosed;
	[NonSerialized] public bool allRoutesOpen;
	/// <summary>
	/// Raised by the new-buses event and consumed by the update coroutine, which then runs
	/// CheckForClosed once.
	/// </summary>
	[NonSerialized] public bool queCheckForClosed;
	[NonSerialized] public Vector2 ucsCenter;
	[NonSerialized] public Vector2 ucsMin;
	[NonSerialized] public Vector2 ucsMax;
	/// <summary>
	/// Union of all active agencies' bounds, or an 800 by 800 square at the origin when there are
	/// none.
	/// </summary>
	[NonSerialized] public Bounds ucsBounds;
	[NonSerialized] public Bounds selectedBounds;
 	
	/// <summary>
	/// Force flags: when true, the next update tick fetches predictions or bus locations without
	/// waiting for the timer.
	/// </summary>
	[NonSerialized] public bool getNextbus;
	[NonSerialized] public bool getBusLocations = true;
	/// <summary>
	/// While true, bus location requests are postponed; the bus timer keeps growing until the flag
	/// clears.
	/// </summary>
	[NonSerialized] public bool gettingBusLocations;
	private float updateFrequency = 15.0f;
	/// <summary>
	/// World position of the last tap, read by the touch distance comparers, so it must be set
	/// before sorting.
	/// </summary>
	[NonSerialized] public Vector2 touchPoint;
	/// <summary>
	/// Set by a double tap so that the delayed single-tap check in CheckClick skips selection.
	/// </summary>
	private bool didDoubleClick;
	private float doubleClickStart;
	private float timeDeltaBuses;
	private float timeDeltaStops;
	
	
	void Awake()
	{
		instance = this;
	}
	

	void Start()
	{
		// Each agency is linked to its region, has its preferences loaded, has its child
		// containers expanded and is added to the flat agencies array that filtering uses.
		foreach(Region region in regions) {
			region.showChildren = false;
			foreach(Agency agency in region.agencies) {
				agency.LoadPrefs();
				agency.region = region;
				agency.checkinContainer.showChildren = true;
				agency.tweetContainer.showChildren = true;
				agency.nextBusContainer.showChildren = true;
				AddAgency(agency);				
			}
		}
		
		// Local metadata is merged first so the list is usable offline; the server reply merges
		// again on top of it.
		GetLocalAgencyMetadata();
		
		MakeInitialContactWithBELTAZO();
		
		FilterAgencies(0);
		
		GUIManager.instance.showInstructions = true;

		StartCoroutine(IntermitentUpdate(0.3f));		
	}

	
	void OnEnable()
	{
		// Subscriptions here are paired with the removals in OnDisable, so a disabled manager gets
		// no callbacks.
		GUIManager.onCameraRectChanged += onCameraRectChanged;
		GPSManager.onNewLocation += onNewLocation;
		Agency.onNewBuses += onNewBuses;
	}
	
	
	void OnDisable()
	{
		GUIManager.onCameraRectChanged -= onCameraRectChanged;
		GPSManager.onNewLocation -= onNewLocation;
		Agency.onNewBuses -= onNewBuses;
	}
	

	void onCameraRectChanged (Rect pixelRect)
	{
		// Re-fits the camera heights and view to the existing bounds after the viewport rectangle
		// changes.
		if(activeAgencies.Count > 0) {
			CameraController.instance.SetupHeights(ucsBounds);
			CameraController.instance.SetViewToBounds(selectedBounds,true);	
		}
	}
	
	
	void onNewLocation (Vector2 location, GPSCoordinates coordinates, float accuracy, bool offGrid)
	{
		if(activeAgencies.Count > 0) {
			// A location outside the grid shows a message and stops GPS updates instead of moving
			// the view.
			if(offGrid) {
				GUIManager.instance.ShowMessage("Location outside of service area.", 3.0f);
				GPSManager.instance.StopUpdatingLocation();
			}
			else {
				bool stopsNearby = false;
	
				// The loop stops at the first agency with an active stop or bus; the camera is
				// refocused only when nothing is already active.
				foreach(Agency agency in activeAgencies) {
					if(agency.activeStops.Count > 0) {
						stopsNearby = true;
					}
					if(agency.activeBuses.Count > 0) {
						stopsNearby = true;
					}
					if(stopsNearby) {
						break;
					}
				}
					
				if(!stopsNearby) {
					if(GUIManager.instance.menuInt == 2) {
						// In the nearby menu the stops are refiltered with a view reset and the
						// agency list is resorted by distance.
						FilterStops(GUIManager.instance.menuInt, true);
						FilterAgencies(GUIManager.instance.menuInt);
					}
					else {
						// Passes twice the reported accuracy, so an accuracy of 30 gives 60.
						CameraController.instance.FocusViewToPosition(location, accuracy * 2);
					}
				}
			}
		}
		else {
			// With nothing loaded, a new fix in the nearby menu only re-sorts and refilters the
			// agency list.
			if(GUIManager.instance.menuInt == 2) {
				FilterAgencies(GUIManager.instance.menuInt);
			}
		}
	}
	
	
	
	void onNewBuses (bool didReset)
	{
		queCheckForClosed = true;
	}
	
	
	void OnApplicationPause (bool pause)
	{
		// On resume the force flags make the next update tick refresh predictions and buses
		// immediately.
		if(!pause) {
			if(activeAgencies.Count > 0) {
				getNextbus = true;
				getBusLocations = true;
			}
		}
	}
	

	/// <summary>
	/// Handles taps only when the camera is still, an agency is loaded, exactly one finger is down
	/// and the touch is not on a GUI element.
	/// </summary>
	public void CheckForClick()
	{
		if(!CameraController.instance.isMoving) {
			if(activeAgencies.Count > 0) {
				if(Input.touchCount == 1) {
					
					Touch touch = Input.GetTouch(0);
					if(!GUIManager.instance.TestEvent(touch.position)) {
						if(touch.tapCount == 1) {
							if(touch.phase == TouchPhase.Ended) {
								// A single tap starts a delayed check; a second tap inside the
								// 0.25 second wait in CheckClick sets didDoubleClick and cancels
								// it.
								StartCoroutine(CheckClick(touch.position));		
							}
						}				
						
						if(touch.tapCount == 2) {
							if(touch.phase == TouchPhase.Ended) {
								didDoubleClick = true;
								Vector2 v = touch.position;
								ZoomExtents(v,false);
							}
						}
					}
				}
			}
		}	
	}
	
	
	/// <summary>
	/// Recomputes the selected bounds, collapses child display on all active stops and buses, then
	/// resets the camera height to the selection, or to the whole area when the selection has zero
	/// size.
	/// </summary>
	public void ZoomExtents(Vector2 pos = default(Vector2), bool onlyIfZoomIn = false)
	{
		ResetSelectedBounds();
		
		foreach(Agency agency in activeAgencies) {
			foreach(Stop stop in agency.activeStops) {
				stop.showChildren = false;
			}
			foreach(Bus bus in agency.activeBuses) {
				bus.showChildren = false;
			}
		}
		
		if(selectedBounds.size != Vector3.zero) {
			CameraController.instance.ResetHeight(selectedBounds, pos, false);
		}
		else {
			CameraController.instance.ResetHeight(ucsBounds, pos, false);
		} 
	}
	
	
	/// <summary>
	/// Runs forever, waking every frequency seconds; timers accumulate only while an agency is
	/// active. With 0.3 and updateFrequency 15, a refresh fires on the first tick whose sum passes
	/// 15.
	/// </summary>
	IEnumerator IntermitentUpdate(float frequency)
	{
		yield return new WaitForSeconds(frequency);

		while(true) {
			if(activeAgencies.Count > 0) {
				timeDeltaStops += frequency;
				if(timeDeltaStops > updateFrequency || getNextbus) {
					foreach(Agency agency in activeAgencies) {
						foreach(Service service in agency.activeServices) {
							// Predictions are requested only for running services, unless the game
							// shows closed routes.
							if(service.isRunning || GameManager.showClosed) {
								service.GetPredictions();
							}
						}
					}
					timeDeltaStops = 0;
					getNextbus = false;
				}
				
				timeDeltaBuses += frequency;
				// If a bus request is still in flight, the timer and force flag stay set, so the
				// request fires on the first tick after it finishes.
				if(timeDeltaBuses > updateFrequency || getBusLocations) {
					if(!gettingBusLocations) {
						foreach(Agency agency in activeAgencies) {
							agency.GetBuses();
						}
						timeDeltaBuses = 0;
						getBusLocations = false;
					}
				}
				
				if(queCheckForClosed) {
					CheckForClosed();
				}
			}
			
			yield return new WaitForSeconds(frequency);

		}
	}
	
	
	/// <summary>
	/// Opens routes that have buses and closes running routes that have none, and records in
	/// allRoutesOpen whether every route of every active agency has buses. Bounds and drawings are
	/// rebuilt only when some route changed state.
	/// </summary>
	void CheckForClosed()
	{
		bool didChange = false;
		allRoutesOpen = true;
		
		foreach(Agency agency in activeAgencies) {
			// An agency with no buses at all gets every running route closed and, once while
			// online, a message plus an action that turns on showing closed routes.
			if(agency.hasBuses) {
				List<Route> runningRoutes = new List<Route>();
				
				
				foreach(Bus bus in agency.buses) {
					if(!runningRoutes.Contains(bus.route)) {
						runningRoutes.Add(bus.route);
					}
				}
				
				foreach(Route route in agency.routes) {
					if(!route.hasBuses) allRoutesOpen = false;
					if(route.hasBuses && !route.isRunning) {
						didChange = true;
						route.OpenRoute();
					}
					else if(!route.hasBuses && route.isRunning) {
						allRoutesOpen = false;
						didChange = true;
						route.CloseRoute();
					}
				}
			}
			else {
				allRoutesOpen = false;
				foreach(Route route in agency.routes) {
					if(route.isRunning) {
						didChange = true;
						route.CloseRoute();
					}
				}
				
				if(!allRoutesClosed && GameManager.isOnline) {
					allRoutesClosed = true;
					GUIManager.instance.ShowMessage("No routes appear to be currently running.", 10.0f);
					GUIManager.instance.ShowMessage("Show Closed Routes", () => {
						GameManager.showClosed = true; 
						VectorManager.instance.queRecalcAll = true; 
					}, 10.0f);	
				}
			}
		}
		
		// Route state changes alter the drawn extents, so bounds are recomputed and a full vector
		// redraw is queued.
		if(didChange) {
			ResetUcsBounds();
			VectorManager.instance.queRecalcAll = true;
		}
		queCheckForClosed = false;
	}

	
	/// <summary>
	/// Marks regions and agencies as selected for the agency menu: 0 shows all, 1 shows favorites
	/// and 2 shows the nearest agencies once a location is known. A search term longer than two
	/// characters then keeps only agencies whose own name or region name contains it, ignoring
	/// case.
	/// </summary>
	public void FilterAgencies(int menuInt)
	{
		string searchTerm = GUIManager.instance.searchTerm;
		int count = 0;
		foreach(Region region in regions) {
			region.isSelected = false;
			// Regions are expanded for the full list or during a search; otherwise they start
			// collapsed.
			region.showChildren = menuInt == 0 || searchTerm.Length > 2 ? true : false;
		}
		foreach(Agency agency in agencies) {
			agency.isSelected = false;
			agency.showChildren = agency.isActive ? true : false;
		}
		
		if(menuInt == 2 && GPSManager.instance.locationFound) {
			// Sorting by distance from the user puts the nearest agencies first, so the count
			// limit below keeps the closest ones.
			Array.Sort(agencies, CompareDistanceToLocation);
		}
		
		foreach(Agency agency in agencies) {
			Region region = agency.region;

			bool showAgency = false;
			if(menuInt == 0) {
				showAgency = true;
			}	
			else if(menuInt == 1) {
				if(agency.isFavorite) {
					showAgency = true;
				}
			}
			else if(menuInt == 2 && count < 6 && GPSManager.instance.locationFound) {
				showAgency = true;
			}

			if(showAgency && searchTerm.Length > 2) {
				if(agency.name.ToLower().Contains(searchTerm.ToLower()) || region.name.ToLower().Contains(searchTerm.ToLower())) {
					showAgency = true;
				}
				else {
					showAgency = false;
				}
			}
			
			if(showAgency) {
				// A region becomes selected when any of its agencies is shown.
				region.isSelected = agency.isSelected = true;
				count++;
			}
		}
		
		// An empty favorites list falls back to the full list and filters once more with menu 0,
		// which cannot recurse again.
		if(count == 0 && menuInt == 1) {
			GUIManager.instance.ShowMessage("You have not set any Favorites yet.", 3.0f);
			GUIManager.instance.menuInt = 0;
			FilterAgencies(GUIManager.instance.menuInt);
		}
	}


	/// <summary>
	/// Combines each active agency's own stop filtering with OR, rebuilds the selected bounds and,
	/// if asked and something matched, moves the camera; menu 0 passes true as the second camera
	/// argument.
	/// </summary>
	public void FilterStops(int menuInt, bool resetView)
	{
		bool anySelected = false;
		foreach(Agency agency in activeAgencies) {
			anySelected |= agency.FilterStops(menuInt);
		}
		ResetSelectedBounds();
		if(resetView && anySelected) {
			CameraController.instance.SetViewToBounds(selectedBounds, menuInt == 0);
		}
		// Unlike FilterAgencies, this checks the GUI's current menu rather than the argument, then
		// retries with menu 0.
		if(!anySelected && GUIManager.instance.menuInt == 1) {
			GUIManager.instance.ShowMessage("You have not set any Favorites yet.", 3.0f);
			GUIManager.instance.menuInt = 0;
			FilterStops(GUIManager.instance.menuInt,resetView);
		}
		
		VectorManager.instance.queRecalcAll = true;
	}
	
	
	/// <summary>
	/// Turns a screen tap into a selection for each active agency. A stop near the tap wins over a
	/// bus; when a stop is picked, all nearby stops that qualify are gathered. The camera then
	/// focuses on the last picked position, or the stops are refiltered if nothing was picked.
	/// </summary>
	public void CheckForSelection(Vector2 input)
	{
		touchPoint = CameraController.instance.myCamera.ScreenToWorldPoint(input);
		Vector2 pos = touchPoint;
		
		bool select = false;
		bool viewingChildren = VectorManager.instance.isSelectedMode;
		// Compared against squared distances, so 100 means stops within 10 world units of the
		// chosen stop.
		float selectionRadius = 100; //ucs radius
		// Squared tap tolerance of 24 screen pixels in world units; with 2 meters per pixel and a
		// scale of 1 it is 48 squared, 2304.
		float minMag = Mathf.Pow(24f * (CameraController.instance.metersPerPixel * DeviceDetector.scaleFactor),2);
		
		foreach(Agency agency in activeAgencies) {
			float dist = 0;
			Stop closestStop = null;
			Bus closestBus = null;
			
			bool stopsOver = false;
			
			List<Stop> closeStops = new List<Stop>();
			
			List<Bus> closeBuses = new List<Bus>();
			
			// stopsOver is reset for each agency, so several agencies can each select something
			// from one tap.
			if(!stopsOver && agency.stops.Length > 0) {
				if(viewingChildren || CameraController.instance.currentHeight < CameraController.instance.busZoomHeight) {
					// Sorts the agency's stops in place by distance to touchPoint, so
					// FirstOrDefault returns the nearest stop that passes the tests.
					Array.Sort(agency.stops,compareStopDistanceToTouch);
	
					// A stop qualifies if it is within tolerance, matches the current view or
					// menu, is running or closed routes are shown, and is not already active.
					Stop closestStopSort = agency.stops
						.FirstOrDefault(stp => (stp.position - touchPoint).sqrMagnitude < minMag 
							&& ((viewingChildren && stp.services.Any(s => s.direction.route.isActive)) || (GUIManager.instance.menuInt == 0 && !viewingChildren) || (stp.isSelected && GUIManager.instance.menuInt != 0)) 
							&& (stp.isRunning || GameManager.showClosed)
							&& !stp.isActive
							);
							
					if(closestStopSort != null) {
						closestStop = closestStopSort;
						pos = closestStop.position;
						select = stopsOver = true;
						closeStops = agency.stops
							.Where(stp => (stp.position - closestStop.position).sqrMagnitude < selectionRadius && (GUIManager.instance.menuInt == 0 && !viewingChildren || stp.services.Any(srv => srv.direction.route.isActive || srv.isSelected)))
							.ToList(); 
					}
				}
			}
			
			if(!stopsOver && agency.buses.Count > 0) {
				if(viewingChildren || CameraController.instance.currentHeight < CameraController.instance.busZoomHeight) {
					// Only the nearest bus is tested; it is picked if within tolerance, not
					// already active and, in child view, on an active route.
					agency.buses = agency.buses.OrderBy(s => (s.position - touchPoint).sqrMagnitude).ToList();
					Bus closeBusSort = agency.buses[0];
					dist = (closeBusSort.position - touchPoint).sqrMagnitude;
					if(dist < minMag && !closeBusSort.isActive) {
						if(!viewingChildren || closeBusSort.route.isActive) {
							closestBus = closeBusSort;
							pos = closestBus.position;
							select = stopsOver = true;
							closeBuses = new List<Bus>(new Bus[] { closestBus });
						}
					}
				}
			}
			
			// Active stops, buses and services change only below the bus zoom height; higher up a
			// tap only focuses the camera or refilters.
			if(CameraController.instance.currentHeight < CameraController.instance.busZoomHeight) {
				if(stopsOver) {
					List<Service> closeServices = new List<Service>();
					
					foreach(Stop stop in closeStops) {
						closeServices.AddRange(stop.services
							.Where(s => (viewingChildren && s.direction.route.isActive || (GUIManager.instance.menuInt == 0 && !viewingChildren) || (s.isSelected && GUIManager.instance.menuInt != 0)) && (s.isRunning || GameManager.showClosed))
							.ToList());
					}
					
					agency.ResetActiveAll();
					if(closeBuses.Count > 0) {
						agency.SetActiveBuses(closeBuses);
					}

					if(closeStops.Count > 0) {
						// When the nearby stops share exactly one qualifying service, that service
						// becomes active; otherwise the stops themselves do.
						if(closeServices.Count == 1) {
							agency.SetActiveServices(closeServices);
						}
						else {
							agency.SetActiveStops(closeStops);
						}
					}
				}
				else {
					// A tap that hits nothing for this agency clears its active buses and stops.
					agency.ResetActiveBuses();
					agency.ResetActiveStops();
				}
			}
		}
		
		if(select) {
			CameraController.instance.FocusViewToPosition(pos);
		}
		else {	
			FilterStops(GUIManager.instance.menuInt, false);
		}
	}
	
	
	/// <summary>
	/// The first loaded agency sets the shared GPS origin; every agency's GPS box is converted to
	/// world coordinates relative to that origin. With promptOnOverlap false the agency loads at
	/// once; otherwise the method chooses whether to keep other agencies and calls itself with
	/// false.
	/// </summary>
	public void LoadAgency(Agency agency, bool promptOnOverlap)
	{
		Debug.Log("Loading Agency: "+agency.name);
		loadingAgency = agency;

		if(activeAgencies.Count == 0) {
			GPSManager.instance.gpsCenter = agency.gpsCenter;
		}
		agency.ucsMin = GPSConverter.ConvertGPStoUCS(agency.gpsMin,GPSManager.instance.gpsCenter);
		agency.ucsMax = GPSConverter.ConvertGPStoUCS(agency.gpsMax,GPSManager.instance.gpsCenter);
		
		if(!promptOnOverlap) {
			agency.LoadAgency(useAssetBundle);
		}
		else {
			bool isOverlapping = false;
			// Agencies with the same tag are skipped so an agency is not compared with itself.
			foreach(Agency ac in activeAgencies) {
				if(ac.agencyTag != agency.agencyTag) {
					if(this.isOverlapping(agency.ucsMin,agency.ucsMax,ac.ucsMin,ac.ucsMax)) {
						isOverlapping = true;
						break;
					}
				}
			}

			if(isOverlapping) {
				string message = "Would you like to load\n<b>" + agency.name + "</b>\nin addition to the currently loaded Agencies?";
	
				// One choice unloads the other agencies before loading, the other loads the new
				// agency beside them.
				GUIManager.instance.ShowPopup(new Popup(message,"No","Yes", 
					() => {
					UnloadAllAgencies();
					LoadAgency(agency, false);
				}, 							
					() => {
					LoadAgency(agency, false);
				}));
			}
			else {
				// Without overlap, the other agencies are unloaded so only the new one stays
				// loaded.
				UnloadAllAgencies();
				LoadAgency(agency, false);
			}
		}
	}
	
	
	public void UnloadAllAgencies()
	{
		Debug.Log("Unload All");
		if(activeAgencies.Count > 0) {
			foreach(Agency agency in activeAgencies) {
				DestroyAgency(agency);
			}
			// DestroyAgency does not touch the list, so it is replaced only after the loop
			// finishes.
			activeAgencies = new List<Agency>();
		}
	}
	
	
	/// <summary>
	/// Unloads the agency's data and scene objects, then asks the engine to free unused assets and
	/// runs a garbage collection; it does not remove the agency from activeAgencies.
	/// </summary>
	public void DestroyAgency(Agency agency)
	{
		agency.Unload();
		Destroy(agency.agencyGameObject);
		agency.agencyGameObject = null;
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}

	
	public void UnloadAgency(Agency agency)
	{
		Debug.Log("Unloading: "+agency.name);
		
		// Destruction happens even when the agency is not active; only the list update and view
		// reset depend on membership.
		DestroyAgency(agency);
		
		if(activeAgencies.Contains(agency)) {
			activeAgencies.Remove(agency);
			// If the removed agency defined the shared GPS origin, the first remaining agency
			// becomes the origin and each remaining agency is moved to the new coordinates.
			if(activeAgencies.Count >0 && GPSManager.instance.gpsCenter == agency.gpsCenter) {
				GPSManager.instance.gpsCenter = activeAgencies[0].gpsCenter;
				foreach(Agency ac in activeAgencies) {
					ac.MoveAgency();
				}
			}
			GUIManager.instance.menuInt = 0;
			FilterStops(0,true);
			ResetUcsBounds();
			ResetCamera();
			VectorManager.instance.queRecalcAll = true;
		}
		else {
			Debug.Log ("There is no Active Agency to Unload.");
		}
	}
	
	
	/// <summary>
	/// Returns false only when the box p1 to p2 lies wholly on one side of vMin to vMax. With 0,0
	/// to 10,10 against 20,0 to 30,10, both x values are below 20, so the result is false.
	/// </summary>
	public bool isOverlapping (Vector2 p1, Vector2 p2, Vector2 vMin, Vector2 vMax)
	{
		return !(p1.x < vMin.x && p2.x < vMin.x || p1.x > vMax.x && p2.x > vMax.x || p1.y < vMin.y && p2.y < vMin.y || p1.y > vMax.y && p2.y > vMax.y);
	} 

	
	/// <summary>
	/// Puts the camera at wantedPosition and derives its visible extents; wantedPosition.z is
	/// negative, so its negation is the height. With 0,0,-100 and aspect 1.5, y spans -100 to 100
	/// and x spans -150 to 150.
	/// </summary>
	public void ResetCamera()
	{
		CameraController.instance.currentHeight = -CameraController.instance.wantedPosition.z;
		CameraController.instance.myTransform.position = CameraController.instance.wantedPosition;
		CameraController.instance.aspectRatio = Camera.main.aspect;
		CameraController.instance.vMax.y = CameraController.instance.wantedPosition.y - CameraController.instance.wantedPosition.z;
		CameraController.instance.vMin.y = CameraController.instance.wantedPosition.y + CameraController.instance.wantedPosition.z;
		CameraController.instance.vMax.x = CameraController.instance.wantedPosition.x - CameraController.instance.wantedPosition.z * CameraController.instance.aspectRatio;
		CameraController.instance.vMin.x = CameraController.instance.wantedPosition.x + CameraController.instance.wantedPosition.z * CameraController.instance.aspectRatio;
		
		VectorManager.instance.queRecalcAll = true;
	}
	
	
	/// <summary>
	/// Builds selectedBounds from what is selected: in menus other than 0, the stops of selected
	/// services and active stops, seeded with the user location in the nearby menu; in menu 0, the
	/// active routes' bounds. A center of zero is taken to mean the bounds are not yet started.
	/// </summary>
	public void ResetSelectedBounds()
	{
		selectedBounds = new Bounds();
		if(GUIManager.instance.menuInt == 2 && GPSManager.instance.locationFound) {
			selectedBounds = new Bounds(GPSManager.instance.ucsLocation, Vector3.zero);
		}
		
		foreach(Agency agency in activeAgencies) {
			if(GUIManager.instance.menuInt != 0) {
				foreach(Service service in agency.selectedServices) {
					if(selectedBounds.center != Vector3.zero) {
						selectedBounds.Encapsulate(service.stop.position);
					}
					else {
						selectedBounds = new Bounds(service.stop.position, Vector3.zero);
					}
				}
				foreach(Stop stop in agency.activeStops) {
					if(selectedBounds.center != Vector3.zero) {
						selectedBounds.Encapsulate(stop.position);
					}
					else {
						selectedBounds = new Bounds(stop.position, Vector3.zero);
					}
				}
			}
			else {
				foreach(Route route in agency.activeRoutes) {
					if(selectedBounds.center != Vector3.zero) {
						selectedBounds.Encapsulate(route.ucsBounds);
					}
					else {
						selectedBounds = route.ucsBounds;
					}
				}
			}
		}
		
		// With nothing collected, the selection falls back to the whole area.
		if(selectedBounds.size == Vector3.zero && selectedBounds.center == Vector3.zero) {
			selectedBounds = ucsBounds;
		}
	}
	
	
	/// <summary>
	/// Recomputes ucsBounds as the union of each active agency's refreshed bounds and copies its
	/// center, min and max into the vector fields. Camera heights are set up again only when the
	/// size changed.
	/// </summary>
	public void ResetUcsBounds()
	{
		Bounds oldBounds = ucsBounds;
		
		Bounds newBounds = new Bounds();

		foreach(Agency agency in activeAgencies) {
			agency.ResetUcsBounds();
			if(newBounds.size == Vector3.zero) {
				newBounds = agency.ucsBounds;
			}
			else {
				newBounds.Encapsulate(agency.ucsBounds);
			}
		}

		if(newBounds.size != Vector3.zero) {
			ucsBounds = newBounds;
		}
		else {
			ucsBounds = new Bounds(Vector3.zero,new Vector3(800,800,0));
		}
		
		ucsCenter = ucsBounds.center;
		ucsMax = ucsBounds.max;
		ucsMin = ucsBounds.min;
		
		if(ucsBounds.size != oldBounds.size) {
			CameraController.instance.SetupHeights(ucsBounds);
		}
	}
	
	
	/// <summary>
	/// Waits 0.25 seconds before selecting so that a second tap can turn the gesture into a double
	/// tap; the flag is cleared either way.
	/// </summary>
	public IEnumerator CheckClick(Vector3 input)
	{
		float startTime = Time.time;
		while(Time.time - startTime < 0.25f) {
			yield return null;
		}
		
		if(!didDoubleClick) {
			CheckForSelection(input);
		}

		didDoubleClick = false;
	}
	
	
	/// <summary>
	/// Reads agencies.txt from the persistent data path and merges it as a JSON list; text that is
	/// not a list is ignored.
	/// </summary>
	void GetLocalAgencyMetadata()
	{
		string localPath = Application.persistentDataPath + "/agencies.txt"; 

		FileInfo fileInfo = new FileInfo(localPath);
		if(fileInfo.Exists) {
			
			StreamReader reader2 = fileInfo.OpenText();
			string localMetadata = reader2.ReadToEnd();
			reader2.Close();
			
			Debug.Log ("Updating Agencies from Local: "+localMetadata);
				
			IList agencyList = Json.Deserialize(localMetadata) as IList;
			if(agencyList != null) {
				UpdateAgenciesFromList(agencyList);
			}
		}
		else {
			Debug.Log ("No agencies file found: "+localPath);
			lastServerDate = "2012-01-01 00:00:00";
		}
	}


	/// <summary>
	/// Writes every region's agencies as a JSON array to agencies.txt with the same keys
	/// UpdateAgenciesFromList reads, replacing any existing file. The final two characters, the
	/// trailing comma and space, are removed before the closing bracket.
	/// </summary>
	void SaveAgencies()
	{
		string localPath = Application.persistentDataPath + "/agencies.txt";
		string text = "[";
		foreach(Region region in regions) {
			foreach(Agency agency in region.agencies) {
				text += "{";
				text += "\"tag\":\"" + agency.agencyTag + "\", ";
				text += "\"title\":\"" + agency.name + "\", ";
				text += "\"shortTitle\":\"" + agency.shortTitle + "\", ";
				text += "\"regionTitle\":\"" + region.name + "\", ";
				text += "\"twitter\":\"" + agency.twitterUsername + "\", ";
				text += "\"website\":\"" + agency.website + "\", ";
				// The version is written as a bare number; MiniJSON reads it back as a long, which
				// is why it is cast to long and then to int when loaded.
				text += "\"version\":" + agency.version + ", ";
				text += "\"gpsCenter\":\"" + agency.gpsCenter.latitude + "," + agency.gpsCenter.longitude + "\", ";
				text += "\"gpsMin\":\"" + agency.gpsMin.latitude + "," + agency.gpsMin.longitude + "\", ";
				text += "\"gpsMax\":\"" + agency.gpsMax.latitude + "," + agency.gpsMax.longitude + "\", ";
				text += "\"apiType\":\"" + agency.type.ToString() + "\", ";
				// The boolean is written as text, such as True, which Convert.ToBoolean parses
				// back.
				text += "\"isEnabled\":\"" + agency.isEnabled + "\"";
				text += "}";
				text += ", ";
			}
		}
		text = text.Remove(text.Length - 2, 2);
		text += "]";
		
		Debug.Log ("Saving Agencies to "+localPath);
		if(File.Exists(localPath)) {
			File.Delete(localPath);
		}
		StreamWriter writer = new StreamWriter(localPath);
		writer.WriteLine(text);
		writer.Close();			
	}
	
	
	/// <summary>
	/// Merges each JSON entry into regions and agencies, matching the region by title and the
	/// agency by tag within that region, and creates either when missing. Any exception, such as a
	/// missing tag, regionTitle or version key, stops the remaining entries and is only logged.
	/// </summary>
	void UpdateAgenciesFromList(IList agencyList)
	{
		try {
			Debug.Log ("Updating Agencies from List.");
			foreach(IDictionary agencyUpdate in agencyList) {
				Region updateRegion = null;
				Agency updateAgency = null;
				bool agencyNew = true;
				bool regionNew = true;
				string agencyTag = agencyUpdate["tag"].ToString();
				string regionTitle = agencyUpdate["regionTitle"].ToString();
				int agencyVersion = (int)(long)agencyUpdate["version"];
				
				// This region title is renamed before matching, so such entries join the renamed
				// region.
				if(regionTitle == "California") {
					regionTitle = "California-Northern";
				}
				
				foreach(Region region in regions) {
					if(region.name == regionTitle) {
						regionNew = false;
						updateRegion = region;
						foreach(Agency agency in region.agencies) {
							if(agency.agencyTag == agencyTag) {
								agencyNew = false;
								updateAgency = agency;
								break;
							}
						}
					}
				}
				
				if(regionNew) {
					updateRegion = new Region();
					AddRegion(updateRegion);
					updateRegion.name = regionTitle;
					
					if(!agencyNew && updateAgency != null) {
						updateRegion.AddAgency(updateAgency);
					}
				}
				
				if(agencyNew) {
					updateAgency = new Agency();
					updateAgency.agencyTag = agencyTag;
					updateAgency.LoadPrefs();
					// A new agency is added to both the flat agencies array and its region.
					AddAgency(updateAgency);
					updateRegion.AddAgency(updateAgency);
				}
				
				if(updateAgency != null && updateRegion != null) {
					// Through the IDictionary indexer a missing key yields null, so absent fields
					// leave the current value unchanged.
					if(agencyUpdate["title"] != null) {
						updateAgency.name = agencyUpdate["title"].ToString();
					}
					if(agencyUpdate["shortTitle"] != null) {
						updateAgency.shortTitle = agencyUpdate["shortTitle"].ToString();
					}
					if(agencyUpdate["twitter"] != null) {
						updateAgency.twitterUsername = agencyUpdate["twitter"].ToString();
					}
					if(agencyUpdate["website"] != null) {
						updateAgency.website = agencyUpdate["website"].ToString();
					}
					if(agencyUpdate["gpsCenter"] != null) {
						updateAgency.gpsCenter = new GPSCoordinates(agencyUpdate["gpsCenter"].ToString());
					}
					if(agencyUpdate["gpsMin"] != null) {
						updateAgency.gpsMin = new GPSCoordinates(agencyUpdate["gpsMin"].ToString());
					}
					if(agencyUpdate["gpsMax"] != null) {
						updateAgency.gpsMax = new GPSCoordinates(agencyUpdate["gpsMax"].ToString());
					}
					if(agencyUpdate["apiType"] != null) {
						updateAgency.type = (Agency.Type)Enum.Parse(typeof(Agency.Type),agencyUpdate["apiType"].ToString());
					}
					if(agencyUpdate["isEnabled"] != null) {
						updateAgency.isEnabled = Convert.ToBoolean(agencyUpdate["isEnabled"]);
					}
					if(agencyUpdate["version"] != null) {
						// A loaded agency whose version changed is unloaded, marked not set up and
						// loaded again so it picks up new data.
						if(activeAgencies.Contains(updateAgency) && updateAgency.version != agencyVersion) {
							Debug.Log("Active Agency version has changed. Reloading "+updateAgency.agencyTag);
							updateAgency.version = agencyVersion;
							UnloadAgency(updateAgency);
							updateAgency.isSetup = false;
							LoadAgency(updateAgency,false);
						} 
						else {
							updateAgency.version = agencyVersion;
						}
					}
				}
			}
		}
		catch(Exception e) {
			Debug.Log("Failed to Update Agencies From List: "+e.Message);
		}
	}
	
	
	/// <summary>
	/// Restores the last server time from PlayerPrefs, or a default, then sends a startup request
	/// with the device identifier, escaped model, app version, flags and last time; the reply goes
	/// to the success or failure handler.
	/// </summary>
	public void MakeInitialContactWithBELTAZO()
	{
		if(PlayerPrefs.HasKey("lastServerDate")) {
			lastServerDate = PlayerPrefs.GetString("lastServerDate");			
		}
		else {
			lastServerDate = "2012-01-01 12:00:00";			
		}

		string url = "http://valvavo.com/busit_api/"+GameManager.instance.version+"/set_startup.php?"+"isAndroid="+(GameManager.instance.IsAndroid ? 1 : 0)+"&udid="+SystemInfo.deviceUniqueIdentifier+"&device="+WWW.EscapeURL(SystemInfo.deviceModel)+"&version="+GameManager.instance.version+"&adFree="+(GameManager.adFree ? 1 : 0)+"&isStandAlone="+(GameManager.instance.isStandAlone ? 1 : 0)+"&time="+WWW.EscapeURL(lastServerDate);

		Debug.Log("Contacting BELTAZO at: "+url);
		
		WebManager.instance.DownloadText(url, MakeInitialContactWithBELTAZOSuccess, MakeInitialContactWithBELTAZOFailure, null);
	}


	/// <summary>
	/// Handles the startup reply: a reply of one character or less is ignored and one starting with
	/// "&lt;" is only logged. Otherwise each present section is applied in turn, and the agency
	/// filter is refreshed even when parsing fails.
	/// </summary>
	void MakeInitialContactWithBELTAZOSuccess(string text)
	{
		try {
			if(text.Length > 1) {
				if(text.Substring(0,1) == "<") {
					Debug.Log("Looks like an Error: "+text);
				} else {
					Debug.Log("MakeInitialContactWithBELTAZOSuccess: "+text);
					
					IDictionary parsedJson = (IDictionary)Json.Deserialize(text);
					
					if(parsedJson["currentTime"] != null) {
						lastServerDate = (string)parsedJson["currentTime"];
						PlayerPrefs.SetString("lastServerDate",lastServerDate);
					}
					if(parsedJson["user"] != null) {
						IDictionary userinfo = parsedJson["user"] as IDictionary;
						// Counts arrive as JSON numbers, which MiniJSON gives as long, hence the
						// double cast; tokens are set equal to days used.
						GameManager.launchCount = (int)(long)userinfo["launchCount"];
						PlayerPrefs.SetInt("launchCount",GameManager.launchCount);
						GameManager.daysUsed = (int)(long)userinfo["daysUsed"];
						PlayerPrefs.SetInt("daysUsed",GameManager.daysUsed);
						GameManager.tokens = GameManager.daysUsed;
					}
					if(parsedJson["popup"] != null) {
						Popup popup = new Popup();
						IDictionary popupDictionary = parsedJson["popup"] as IDictionary;
						popup.text = (string)popupDictionary["text"];
						popup.yesText = (string)popupDictionary["yesText"];
						popup.yesMessage = (string)popupDictionary["yesMessage"];
						popup.yesLink = (string)popupDictionary["yesLink"];
						popup.noText = (string)popupDictionary["noText"];
						popup.noMessage = (string)popupDictionary["noMessage"];
						popup.noLink = (string)popupDictionary["noLink"];
						GUIManager.instance.ShowPopup(popup);
					}
					if(parsedJson["agencies"] != null) {
						IList agencyList = parsedJson["agencies"] as IList;
						// Server agencies are merged and then saved, so the next start can load
						// them from the local file.
						UpdateAgenciesFromList(agencyList);
						SaveAgencies();
					}
					if(parsedJson["tileMapping"] != null) {
						IList mapList = parsedJson["tileMapping"] as IList;
						TileManager.instance.UpdateMapId(mapList);
					}
	
					if(parsedJson["settings"] != null) {
						IList settingsList = parsedJson["settings"] as IList;
						// Each settings entry overwrites the link, so the last entry wins.
						foreach(IDictionary settings in settingsList) {
							GameManager.instance.androidLink = (string)settings["androidLink"];
							GameManager.rateIt.linkURL = GameManager.instance.androidLink;
						}
					}
					// Default agencies are loaded only after the agency metadata has been merged.
					if(defaultAgencies.Count > 0) {
						foreach(Agency agency in defaultAgencies) {
							LoadAgency(agency, false);
						}
					}
				}
			}
		}
		catch(Exception e) {
			Debug.Log("Failed to parse JSON from BELTAZO. Error: "+e.Message+"\nText:\n:"+text);
		}
		FilterAgencies(GUIManager.instance.menuInt);
		
	}
	
	
	void MakeInitialContactWithBELTAZOFailure(string error)
	{
		Debug.Log("Seems StartUp Update didn't work. "+error);
	}
	
	
	/// <summary>
	/// Comparers order by squared distance, which keeps the same order as true distance without
	/// square roots.
	/// </summary>
	private int compareStopDistanceToTouch(Stop a, Stop b) 
	{
		float aDist = (a.position - touchPoint).sqrMagnitude;
		float bDist = (b.position - touchPoint).sqrMagnitude;
		return aDist.CompareTo(bDist);
	}
	
	
	private int compareServiceDistanceToTouch(Service a, Service b) 
	{
		float aDist = (a.stop.position - touchPoint).sqrMagnitude;
		float bDist = (b.stop.position - touchPoint).sqrMagnitude;
		return aDist.CompareTo(bDist);
	}
	
	
	private int CompareDistanceToLocation(Stop a, Stop b) 
	{
		float aDist = (a.position - GPSManager.instance.ucsLocation).sqrMagnitude;
		float bDist = (b.position - GPSManager.instance.ucsLocation).sqrMagnitude;
		return aDist.CompareTo(bDist);
	}
	
	
	/// <summary>
	/// Grows the array by one and copies it on each call, or creates a one-element array when it is
	/// null.
	/// </summary>
	public void AddRegion (Region region)
	{
		if(regions != null) {
			Array.Resize(ref regions, regions.Length + 1);
			regions[regions.Length - 1] = region;
		}
		else {
			regions = new Region[] { region };
		}
	}


	public void AddAgency (Agency agency)
	{
		if(agencies != null) {
			Array.Resize(ref agencies, agencies.Length + 1);
			agencies[agencies.Length - 1] = agency;
		}
		else {
			agencies = new Agency[] { agency };
		}
	}
	
	
	/// <summary>
	/// Each comparison converts both agency centers relative to the current GPS origin before
	/// measuring against the user's location.
	/// </summary>
	private int CompareDistanceToLocation(Agency a, Agency b) 
	{
		Vector2 ucsA = GPSConverter.ConvertGPStoUCS(a.gpsCenter, GPSManager.instance.gpsCenter);
		Vector2 ucsB = GPSConverter.ConvertGPStoUCS(b.gpsCenter, GPSManager.instance.gpsCenter);
				
		float aDist = (ucsA - GPSManager.instance.ucsLocation).sqrMagnitude;
		float bDist = (ucsB - GPSManager.instance.ucsLocation).sqrMagnitude;
		return aDist.CompareTo(bDist);
	}

}
