/*
 * Draws the transit map overlay: point sprites for stops, buses, selected and favorite stops, the
 * active item and the GPS position, plus the style of each route line. Event handlers and outside
 * callers only set queRecalc flags; each Update rebuilds the point and color arrays of the flagged
 * layers once, then every frame sets widths, alpha and animation from the camera height.
 * RecalcBuses numbers each drawn bus so PositionBusEnum can write into the bus arrays while it
 * animates. GPS fixes from GPSManager move the position marker and resize a translucent accuracy
 * circle through tween coroutines. Agency state and camera heights are read through their static
 * instances.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System;

public class VectorManager : MonoBehaviour
{
	public static VectorManager instance;
	public Material closedLineMaterial;
	public Material lineMaterial_low;
	public Material lineMaterial_high;
	[System.NonSerialized]
	public Material lineMaterial;
	public Material stopMaterial_low;
	public Material stopMaterial_high;
	private Material stopMaterial;
	public Material busMaterial_low;
	public Material busMaterial_high;
	private Material busMaterial;
	public Material selectedLineMaterial_low;
	public Material selectedLineMaterial_medium;
	public Material selectedLineMaterial_high;
	private Material selectedLineMaterial;
	public Material selectedStopMaterial;
	public Material favoriteStopMaterial;
	public Material radiusGpsMaterial;
	public Material orbGpsMaterial;
	public GameObject radiusGO;
	public Texture2D thinLine;
	public Texture2D thinLineWithArrow;
	[System.NonSerialized]
	public bool queRedrawAll = true;
	[System.NonSerialized]
	public bool queRecalcAll = true;
	/// <summary>
	/// Recomputed at the start of every Update: true when any active agency is in selected mode,
	/// which dims unrelated routes and hides unrelated stops and buses.
	/// </summary>
	[System.NonSerialized]
	public bool isSelectedMode;
	/// <summary>
	/// Base sprite sizes for this frame, eased between the min and max below by camera height.
	/// </summary>
	float currentSize;
	float selectedSize;
	float maxCurrentSize = 12;
	float minCurrentSize = 2;
	float maxSelectedSize = 12;
	float minSelectedSize = 2;
	[System.NonSerialized]
	public bool queRecalcBuses = false;
	[System.NonSerialized]
	public bool queRecalcStops = false;
	[System.NonSerialized]
	public bool queRecalcSelected = false;
	[System.NonSerialized]
	public bool queRecalcSelectedLine = false;
	[System.NonSerialized]
	public bool queRecalcCheckins = false;
	[System.NonSerialized]
	public bool queRecalcUsers = false;
	[System.NonSerialized]
	public bool queRecalcActive = false;
	[System.NonSerialized]
	public bool queRecalcRoutes = false;
	/// <summary>
	/// One point-sprite layer per marker type, each parented to this object and stacked by the
	/// depth set in Awake.
	/// </summary>
	LineWork busVP;
	LineWork stopVP;
	LineWork selectedVP;
	LineWork favoriteVP;
	LineWork activeVP;
	LineWork gpsVP;
	/// <summary>
	/// Backing arrays that are replaced on each recalc; the one-element defaults only give each
	/// layer something to be built with.
	/// </summary>
	Vector2[] busPoints = new Vector2[1];
	Color[] busColors = new Color[1];
	float[] busRotations = new float[1];
	Vector2[] stopPoints = new Vector2[1];
	Color[] stopColors = new Color[1];
	Vector2[]  selectedPoints = new Vector2[1];
	Color[] selectedColors = new Color[1];
	Vector2[]  favoritePoints = new Vector2[1];
	Color[] favoriteColors = new Color[1];
	Vector2[] activePoints = new Vector2[1];
	Color[] activeColors = new Color[1];
	/// <summary>
	/// Texture scroll shared by all active route lines, which makes their arrow pattern move.
	/// </summary>
	Vector2 offset = Vector2.zero;
	/// <summary>
	/// Current world-space diameter of the GPS accuracy circle, set from tweens and applied while
	/// the search pulses.
	/// </summary>
	float radiusSize;
	float bounceTime = 0.5f;
	Vector2[] gpsPoint = new Vector2[1];
	Coroutine gpsTween;
	float colorTimeDelta;
	/// <summary>
	/// Active-marker color cycling moves from activeColors[currColorIdx] to
	/// activeColors[nextColorIdx] over one second.
	/// </summary>
	int currColorIdx;
	int nextColorIdx;
	float percentage;
	Transform myTransform;
	void  Awake()
	{
		instance = this;
		myTransform = transform;
		// Sets a fixed render queue for the accuracy circle, which draws with a transparent fade.
		radiusGpsMaterial.renderQueue = 3007;

		// Size limits are multiplied by the device scale so markers keep a similar on-screen size
		// across screen densities.
		maxCurrentSize *= DeviceDetector.scaleFactor;
		minCurrentSize *= DeviceDetector.scaleFactor;
		maxSelectedSize *= DeviceDetector.scaleFactor;
		minSelectedSize *= DeviceDetector.scaleFactor;

		// Medium devices use the high-quality line, stop and bus materials and only a medium
		// selected-route material. A level not listed leaves these materials null.
		switch (DeviceDetector.preformanceLevel)
		{
		case DeviceDetector.PerformanceLevel.high:			
			lineMaterial = lineMaterial_high;	
			stopMaterial = stopMaterial_high;
			busMaterial = busMaterial_high;			
			selectedLineMaterial = selectedLineMaterial_high;			
			break;
		case DeviceDetector.PerformanceLevel.medium:			
			lineMaterial = lineMaterial_high;	
			stopMaterial = stopMaterial_high;
			busMaterial = busMaterial_high;				
			selectedLineMaterial = selectedLineMaterial_medium;			
			break;
		case DeviceDetector.PerformanceLevel.low:		
			lineMaterial = lineMaterial_low;	
			stopMaterial = stopMaterial_low;
			busMaterial = busMaterial_low;				
			selectedLineMaterial = selectedLineMaterial_low;			
			break;
		}

		// Every layer starts hidden and is shown only after a recalc gives it points; higher depth
		// draws on top, so GPS (13) sits above the active marker (10), favorites (9), selections
		// (8), buses (4) and stops (3).
		stopVP = new LineWork("Stops", stopPoints, Color.white, stopMaterial);
		stopVP.active = false;
		stopVP.parent = myTransform;
		stopVP.depth = 3;

		busVP = new LineWork("Buses", busPoints, Color.white, busMaterial);
		busVP.active = false;
		busVP.parent = myTransform;
		busVP.depth = 4;

		selectedVP = new LineWork("SelectedStops", selectedPoints, Color.white, selectedStopMaterial);
		selectedVP.active = false;	
		selectedVP.parent = myTransform;
		selectedVP.depth = 8;

		favoriteVP = new LineWork("FavoriteStops", favoritePoints, Color.white, favoriteStopMaterial);
		favoriteVP.active = false;	
		favoriteVP.parent = myTransform;
		favoriteVP.depth = 9;
	
		activeVP = new LineWork("ActiveStops", activePoints, Color.white, selectedStopMaterial);
		activeVP.active = false;	
		activeVP.parent = myTransform;
		activeVP.depth = 10;
			
		gpsVP = new LineWork("gpsLocation", gpsPoint, Color.white, orbGpsMaterial);
		gpsVP.active = false;	
		gpsVP.parent = myTransform;
		gpsVP.depth = 13;

		radiusGO.GetComponent<Renderer>().enabled = false;
	}

	void  Update()
	{
		isSelectedMode = false;
		foreach (Agency a in AgencyManager.instance.activeAgencies)
		{
			if (a.isSelectedMode)
			{
				isSelectedMode = true;
			}
		}
		// Zoom factor from 0 at routeZoomHeight to 1 at minZoomHeight, raised to the fourth power
		// so markers grow mostly near full zoom. Example with routeZoomHeight 1000, minZoomHeight
		// 200 and height 600: 400/800 = 0.5, 0.5^4 = 0.0625, so currentSize = 0.0625 * (12 - 2) +
		// 2 = 2.625 before device scaling.
		percentage = Mathf.Clamp((CameraController.instance.routeZoomHeight - CameraController.instance.currentHeight) / (CameraController.instance.routeZoomHeight - CameraController.instance.minZoomHeight), 0, 1);
		percentage = percentage * percentage * percentage * percentage;
		currentSize = percentage * (maxCurrentSize - minCurrentSize) + minCurrentSize;
		selectedSize = percentage * (maxSelectedSize - minSelectedSize) + minSelectedSize;
		
		// Recalcs run before the per-frame updates so this frame's sizes and colors apply to fresh
		// arrays.
		if (queRecalcAll || queRecalcActive)
		{
			RecalcActive();
		}
		if (queRecalcAll || queRecalcBuses)
		{
			RecalcBuses();
		}
		if (queRecalcAll || queRecalcStops)
		{
			RecalcStops();
		}
		if (queRecalcAll || queRecalcRoutes)
		{
			RecalcRoutes();
		}
		if (queRecalcAll || queRecalcSelected)
		{
			RecalcSelected();
		}
		// Favorites share the selection flag; RecalcSelected leaves queRecalcSelected set and
		// RecalcFavorite clears it, so these two calls must stay in this order.
		if (queRecalcAll || queRecalcSelected)
		{
			RecalcFavorite();
		}		
		if (queRecalcAll)
		{
			queRedrawAll = true;			
		}
		// Cleared only after every recalc above has seen it.
		queRecalcAll = false;
		
		UpdateActive();
		UpdateBuses();
		UpdateStops();
		UpdateRoutes();
		UpdateSelected();
		UpdateFavorite();
		UpdateGps();
	}
	
	void  OnEnable()
	{		
		GUIManager.onCameraRectChanged += onCameraRectChanged;
		GUIManager.onOrientationChanged += onOrientationChanged;
		GPSManager.onNewLocation += onNewLocation;
		Agency.onNewActive += onNewActive;
		Agency.onNewSelection += onNewSelection;
		Agency.onNewBuses += onNewBuses;
	}
	
	void  OnDisable()
	{
		GUIManager.onCameraRectChanged -= onCameraRectChanged;
		GUIManager.onOrientationChanged -= onOrientationChanged;
		GPSManager.onNewLocation -= onNewLocation;
		Agency.onNewActive -= onNewActive;
		Agency.onNewSelection -= onNewSelection;
		Agency.onNewBuses -= onNewBuses;
	}

	void  onCameraRectChanged(Rect pixelRect)
	{
		if (AgencyManager.instance.activeAgencies.Count > 0)
		{
			queRedrawAll = true;
		}
	}
	
	void  onOrientationChanged(bool isLandscape)
	{
		
	}

	/// <summary>
	/// Off-grid fixes and fixes arriving with no active agency are ignored. The first fix places
	/// the marker directly; later fixes glide there over 2 seconds, and any glide still running is
	/// stopped first so two tweens never write gpsPoint.
	/// </summary>
	void  onNewLocation(Vector2 location, GPSCoordinates coordinates, float accuracy, bool offGrid)
	{
		if (!offGrid && AgencyManager.instance.activeAgencies.Count > 0)
		{
			if (!gpsVP.active)
			{
				gpsPoint[0] = location;
				gpsVP.SetPoints(gpsPoint);
			}
			else
			{			
				if (gpsTween != null) StopCoroutine(gpsTween);
				gpsTween = StartCoroutine(TweenGpsPosition(gpsPoint[0], location, 2));
			}
			// A coarse fix over 100 m shows the accuracy circle, which fades in to half opacity
			// and starts at the accuracy as its diameter; a better fix fades the circle out from
			// its current opacity.
			if (accuracy > 100)
			{
				if (!radiusGO.GetComponent<Renderer>().enabled)
				{
					radiusGO.transform.position = new Vector3(location.x, location.y, -10);
					radiusGO.GetComponent<Renderer>().enabled = true;
					StartCoroutine(TweenGpsAlpha(radiusGpsMaterial, 0, 0.5f, 1));
					radiusGO.transform.localScale = new Vector3(accuracy, accuracy, 1);
					radiusSize = accuracy;
				}
				else
				{			
					StartCoroutine(TweenGpsScale(radiusSize, accuracy, 1));
				}
			}
			else
			{
				StartCoroutine(TweenGpsAlpha(radiusGpsMaterial, radiusGpsMaterial.GetFloat("_GlobalFade"), 0, 1));
			}
			// Set after the first SetPoints so the first fix is placed, not tweened.
			gpsVP.active = true;
		} 
	}
	
	void  onNewActive(bool didReset)
	{
		queRecalcAll = true;
	}
	
	void  onNewSelection(bool didReset)
	{
		queRecalcAll = true;
	}
	
	/// <summary>
	/// New bus data only rebuilds the bus layer, while active or selection changes rebuild
	/// everything because they change isSelectedMode filtering and route styling.
	/// </summary>
	void  onNewBuses(bool didReset)
	{
		queRecalcBuses = true;
	}

	void  OnApplicationPause(bool pause)
	{
		// On resume every layer is rebuilt, since state may have changed while paused.
		if (!pause)
		{
			queRecalcAll = true;
		}
	}
	
	#region UPDATE
	void  UpdateActive()
	{
		if (activeVP.active)
		{
			// Every second the color pair moves one step, wrapping at the end. With three colors:
			// 0 to 1, then 1 to 2, then 2 back to 0, with a linear blend inside each second.
			colorTimeDelta += Time.deltaTime;
			if (colorTimeDelta >= 1f)
			{
				colorTimeDelta = 0f;
				currColorIdx = nextColorIdx;
				nextColorIdx = (nextColorIdx < activeColors.Length - 1) ? nextColorIdx + 1 : 0;
			}
			Color c = (activeColors.Length > 1) ? Color.Lerp(activeColors[currColorIdx], activeColors[nextColorIdx], colorTimeDelta) : activeColors[currColorIdx];
			activeVP.color = c;
			
			// PingPong over 0.5 s gives a 0 to 1 to 0 wave, so the marker pulses between one and
			// two times its base width of 2 * selectedSize.
			float bounce = Mathf.PingPong(Time.time, bounceTime)/bounceTime;
			float bounceScale = Mathf.Lerp(1f, 2f, bounce);
			activeVP.width = selectedSize * 2 * bounceScale;
		}
	}
	
	void  UpdateBuses()
	{
		if (busVP.active)
		{
			float camHeight = CameraController.instance.currentHeight;
			float closeHeight = CameraController.instance.stopZoomHeight;
			float farHeight = CameraController.instance.busZoomHeight;
			// Linear shrink factor between the stop zoom height (1) and the bus zoom height (0).
			// Example with close 500, far 1500 and camera at 1000: delta = 500/1000 = 0.5, so
			// buses draw at half of 1.75 * size. Above the far height they are hidden.
			float delta = ((farHeight - camHeight)/(farHeight - closeHeight));
			
			if (camHeight <= closeHeight)
			{
				busVP.alpha = 1;
				busVP.width = (isSelectedMode) ? selectedSize * 1.75f : currentSize * 1.75f;
			}
			else if (camHeight > closeHeight && camHeight <= farHeight)
			{
				busVP.alpha = 1;	
				busVP.width = (isSelectedMode) ? selectedSize * 1.75f * delta : currentSize * 1.75f * delta;
			}
			else if (camHeight > farHeight)
			{
				busVP.alpha = 0;
				busVP.width = 0;
			}
		}
	}
	
	void  UpdateStops()
	{
		if (stopVP.active)
		{
			float camHeight = CameraController.instance.currentHeight;
			float closeHeight = CameraController.instance.stopZoomHeight;
			float farHeight = CameraController.instance.busZoomHeight;
			// Same fade band as buses, but stops use the plain size instead of 1.75 times it.
			float delta = ((farHeight - camHeight)/(farHeight - closeHeight));
			
			if (camHeight <= closeHeight)
			{
				stopVP.alpha = 1;
				stopVP.width = (isSelectedMode) ? selectedSize : currentSize;
			}
			else if (camHeight > closeHeight && camHeight <= farHeight)
			{
				stopVP.alpha = 1;	
				stopVP.width = (isSelectedMode) ? selectedSize * delta : currentSize * delta;
			}
			else if (camHeight > farHeight)
			{
				stopVP.alpha = 0;
				stopVP.width = 0;
			}
		}
	}
	
	void  UpdateRoutes()
	{
		// Scrolls left at 0.2 texture widths per second and wraps back into the -1 to 0 range.
		offset.x -= Time.deltaTime * 0.2f;
		if (offset.x < -1.0f)
		{
			offset.x = offset.x + 1.0f;
		}
		
		foreach (Agency agency in AgencyManager.instance.activeAgencies)
		{
			foreach (Route r in agency.routes)
			{
				if (r.routeLines != null)
				{
					// Width tiers in priority order: closed routes (when closed routes are hidden)
					// 0.3, the active route 0.9 of the selected size with the animated top
					// texture, other routes in selected mode 0.4, and all others 0.6.
					if (!r.isRunning && !GameManager.showClosed)
					{
						r.routeLines.width = currentSize * 0.3f;
					}
					else if (r.isActive)
					{
						r.routeLines.width = selectedSize * 0.9f;
						// The arrow texture is used only while the camera allows animation.
						r.routeLines.material.SetTexture("_TopTex", (CameraController.instance.canAnimate) ? thinLineWithArrow : thinLine);
						r.routeLines.material.SetTextureOffset("_TopTex", offset);
					}
					else if (isSelectedMode)
					{
						r.routeLines.width = currentSize * 0.4f;
					} 
					else
					{
						r.routeLines.width = currentSize * 0.6f;
					}
				}
			}
		}
	}
	
	void  UpdateSelected()
	{
		if (selectedVP.active)
		{
			selectedVP.width = selectedSize * 2;
		}
	}
	
	void  UpdateFavorite()
	{
		if (favoriteVP.active)
		{
			favoriteVP.width = selectedSize * 2;
		}
	}
	
	void  UpdateGps()
	{
		if (gpsVP.active)
		{
			gpsVP.width = currentSize * 2;
			
			// The circle pulses between 1 and 1.2 times radiusSize only while a search is running
			// with accuracy worse than 200 m; in any other case its renderer is hidden, even after
			// a fix of 100 to 200 m.
			if (GPSManager.instance.findingLocation && GPSManager.instance.accuracy > 200)
			{
				float bounce = Mathf.PingPong(Time.time, bounceTime)/bounceTime;
				float bounceScale = Mathf.Lerp(1f, 1.2f, bounce);
				float r = radiusSize * bounceScale;
				radiusGO.transform.localScale = new Vector3(r, r, 1);
			}
			else
			{
				radiusGO.GetComponent<Renderer>().enabled = false;
			}
		}
	}
	#endregion
		
	#region RECALC
	/// <summary>
	/// Each agency contributes its first active stop if it has one, otherwise its first active bus.
	/// Only the first collected position is drawn, while colors are gathered from every active
	/// service of every active stop across agencies. The material set by the last contributing
	/// agency wins: favorite or selected stop material, or the bus material.
	/// </summary>
	void  RecalcActive()
	{
		List<Vector2> vlist = new List<Vector2>();
		List<Color> clist = new List<Color>();
		List<float> anilist = new List<float>();

		Color favColor = Color.black;
		foreach (Agency agency in AgencyManager.instance.activeAgencies)
		{
			if (agency.activeStops.Count > 0)
			{
				// Fallback color used only when no active service adds a color: the route color
				// when the stop has exactly one service, otherwise black.
				favColor = (agency.activeStops[0].services.Length == 1) ? agency.activeStops[0].services[0].direction.route.color : Color.black;
				vlist.Add(agency.activeStops[0].position);
				// Stops are drawn unrotated; buses use their heading.
				anilist.Add(0);
				bool isFavorite = agency.activeStops[0].services.Any(s => s.isFavorite);
				foreach (Stop s in agency.activeStops)
				{
					foreach (Service serv in s.services)
					{
						if (serv.isActive)
						{
							clist.Add(serv.direction.route.color);
						}
					}
				}
				if (isFavorite)
				{
					activeVP.material = favoriteStopMaterial;
				}
				else
				{
					activeVP.material = selectedStopMaterial;
				}
			}
			else if (agency.activeBuses.Count > 0)
			{
				vlist.Add(agency.activeBuses[0].position);
				clist.Add(agency.activeBuses[0].route.color);
				anilist.Add(agency.activeBuses[0].heading);				
				activeVP.material = busMaterial;
			}
		}
		if (vlist.Count > 0)
		{
			activePoints = new Vector2[] { vlist[0] };
			activeColors = (clist.Count > 0) ? clist.ToArray() : new Color[] { favColor };
			float[] ani = anilist.ToArray();
			activeVP.SetPoints(activePoints);
			activeVP.SetRotations(ani);
			activeVP.color = activeColors[0];
			// Restarts color cycling at the first color whenever the active set is rebuilt.
			currColorIdx = nextColorIdx= 0;
			activeVP.active = true;
		}
		else
		{
			activeVP.active = false;
		}
		queRecalcActive = false;
	}
	
	void  RecalcBuses()
	{
		if (GameManager.showBuses)
		{
			List<Vector2> vlist = new List<Vector2>();
			List<Color> clist = new List<Color>();
			List<float> anilist = new List<float>();
			int busCount = 0;
			foreach (Agency agency in AgencyManager.instance.activeAgencies)
			{
				foreach (Bus b in agency.buses)
				{
					// In selected mode only buses on active routes are drawn.
					if (!isSelectedMode || (isSelectedMode && b.route.isActive))
					{
						vlist.Add(b.position);
						// Buses without predictions are drawn in translucent light gray instead of
						// the route color.
						clist.Add((b.predictable) ? b.route.color : new Color(0.8f, 0.8f, 0.8f, 0.5f));
						anilist.Add(b.heading);
						// Index of this bus in busPoints and busRotations, which PositionBusEnum
						// uses to update the arrays in place. Buses left out here keep whatever
						// number they had before.
						b.objectNumber = busCount++;
					}
				}
			}
			if (vlist.Count > 0)
			{
				busPoints = vlist.ToArray();
				busColors = clist.ToArray();
				busRotations = anilist.ToArray();
				
				busVP.SetPoints(busPoints);
				busVP.SetRotations(busRotations);
				busVP.SetVertexColors(busColors);
				busVP.active = true;
			} 
			else
			{
				busVP.active = false;
			}      
		}
		else
		{
			busVP.active = false;			
		}
		queRecalcBuses = false;
	}
	
	void  RecalcStops()
	{		
		List<Vector2> vlist = new List<Vector2>();
		List<Color> clist = new List<Color>();
		
		foreach (Agency agency in AgencyManager.instance.activeAgencies)
		{
			foreach (Stop s in agency.stops)
			{
				// In selected mode only stops served by an active route are kept; outside selected
				// mode, any open menu (menuInt other than 0) hides all ordinary stops.
				if (isSelectedMode)
				{
					if (!s.services.Any(serv => serv.direction.route.isActive))
					{
						continue;
					}
				} 
				else if (GUIManager.instance.menuInt != 0)
				{
					continue;
				}
				if (!s.isRunning && !GameManager.showClosed)
				{
					continue;
				}
				vlist.Add(s.position);
				Color c = Color.black;
				// Stop color: a single-service stop takes its route color. A multi-service stop
				// takes the color of its one running service (every service counts when closed
				// routes are shown); two or more running, or none, give black.
				if (s.services.Length == 1)
				{
					c = s.services[0].direction.route.color;
				} 
				else if (s.services.Length > 0)
				{
					int running = 0;
					foreach (Service serv in s.services)
					{
						if (serv.isRunning || GameManager.showClosed)
						{
							running++;
							c = serv.direction.route.color;
						}
					}
					if (running > 1)
					{
						c = Color.black;
					}
				}
				clist.Add(c);
			}
		}
		
		if (vlist.Count > 0)
		{
			stopPoints = vlist.ToArray();
			stopColors = clist.ToArray();
			
			stopVP.SetPoints(stopPoints);
			stopVP.SetVertexColors(stopColors);
			stopVP.active = true;		
		} 
		else
		{
			// An empty layer gets a one-point placeholder array before it is hidden.
			stopVP.SetPoints(new Vector2[1]);
			stopVP.active = false;
		}
		queRecalcStops = false;
	}
	
	void RecalcRoutes()
	{
		foreach (Agency a in AgencyManager.instance.activeAgencies)
		{
			foreach (Route r in a.routes)
			{
				if (r.routeLines != null)
				{
					// Style tiers match UpdateRoutes. Hidden-closed routes use the closed material
					// at 0.4 alpha (0.2 in selected mode) and depth 0. The active route uses the
					// selected material at 0.8 alpha and depth 2, above the rest. Other routes in
					// selected mode use the closed material at 0.2 alpha, and all others the
					// normal line material at 0.6, both at depth 1.
					if (!r.isRunning && !GameManager.showClosed)
					{
						r.routeLines.material = closedLineMaterial;
						r.routeLines.color = new Color(r.color.r, r.color.g, r.color.b, (isSelectedMode) ? 0.2f : 0.4f);
						r.routeLines.depth = 0;
					}
					else if (r.isActive)
					{						
						r.routeLines.material = selectedLineMaterial;
						r.routeLines.color = new Color(r.color.r, r.color.g, r.color.b, 0.8f);
						r.routeLines.depth = 2;
					} 
					else if (isSelectedMode)
					{						
						r.routeLines.material = closedLineMaterial; 
						r.routeLines.color = new Color(r.color.r, r.color.g, r.color.b, 0.2f);
						r.routeLines.depth = 1;
					}
					else
					{
						r.routeLines.material = lineMaterial;
						r.routeLines.color = new Color(r.color.r, r.color.g, r.color.b, 0.6f);
						r.routeLines.depth = 1;
					}
				}
			}
		}
		queRecalcRoutes = false;
	}

	void  RecalcSelected()
	{
		// Selection markers show only while a menu is open or the search term has at least three
		// characters. Favorites are left out here and drawn by RecalcFavorite in their own
		// material on the layer above.
		if (GUIManager.instance.menuInt != 0 || GUIManager.instance.searchTerm.Length > 2)
		{
			List<Vector2> vvlist = new List<Vector2>();
			List<Color> clist = new List<Color>();		
			foreach (Agency agency in AgencyManager.instance.activeAgencies)
			{
				foreach (Service s in agency.selectedServices)
				{
					if (!s.isFavorite)
					{
						vvlist.Add(s.stop.position);
						clist.Add(s.direction.route.color);
					}
				}
			}			
			if (vvlist.Count > 0)
			{
				selectedPoints = vvlist.ToArray();	
				selectedColors = clist.ToArray();
				selectedVP.SetPoints(selectedPoints);	
				selectedVP.SetVertexColors(selectedColors);
				selectedVP.active = true;
			}
			else
			{
				selectedVP.active = false;
			}
		} 
		else
		{
			selectedVP.active = false;
		}
	}

	void  RecalcFavorite()
	{
		if (GUIManager.instance.menuInt != 0 || GUIManager.instance.searchTerm.Length > 2)
		{
			List<Vector2> vlist = new List<Vector2>();
			List<Color> clist = new List<Color>();		
			foreach (Agency agency in AgencyManager.instance.activeAgencies)
			{
				foreach (Service s in agency.selectedServices)
				{
					if (s.isFavorite)
					{
						vlist.Add(s.stop.position);
						clist.Add(s.direction.route.color);
					}
				}
			}			
			if (vlist.Count > 0)
			{
				favoritePoints = vlist.ToArray();	
				favoriteColors = clist.ToArray();
				favoriteVP.SetPoints(favoritePoints);	
				favoriteVP.SetVertexColors(favoriteColors);
				favoriteVP.active = true;
			} 
			else
			{
				favoriteVP.active = false;
			}
		} 
		else
		{
			favoriteVP.active = false;
		}
		// Clears the flag shared with RecalcSelected, so both layers are rebuilt from the same
		// request.
		queRecalcSelected = false;
	}
	#endregion
	
	public void  PositionBus(Bus bus, Vector2 to, int rotation, float duration)
	{
		StartCoroutine(PositionBusEnum(bus, to, rotation, duration));
	}

	/// <summary>
	/// Moves the bus with ease-in-out over duration seconds, rounding the heading to an integer
	/// each frame. The bounds and -1 checks skip the array writes when objectNumber does not index
	/// the current bus arrays. Both recalc flags are raised every frame, so the bus layer and any
	/// active bus marker are rebuilt from bus.position.
	/// </summary>
	public IEnumerator PositionBusEnum(Bus bus, Vector2 to, int rotation, float duration)
	{
		Vector2 startPos = new Vector2(bus.position.x, bus.position.y);
		float startRot = bus.heading;
		float startTime = Time.time;		
		while ((Time.time - startTime) < duration)
		{
			bus.position = Vector2.Lerp(startPos, to, Easing.easeInOutQuad(Time.time - startTime, 0, 1, duration));
			bus.heading = (int)Mathf.Lerp(startRot, rotation, Easing.easeInOutQuad(Time.time - startTime, 0, 1, duration));
			if (busPoints.Length > bus.objectNumber && bus.objectNumber != -1)
			{
				busPoints[bus.objectNumber] = bus.position;
			}
			if (busRotations.Length > bus.objectNumber && bus.objectNumber != -1)
			{
				busRotations[bus.objectNumber] = bus.heading;
			}
			queRecalcBuses = true;
			queRecalcActive = true;
			yield return null;
		}
		// Snaps to the exact target after the loop, since the last frame's eased value can stop
		// just short of it.
		bus.position = to;
		bus.heading = rotation;
		queRecalcBuses = true;
		queRecalcActive = true;
	}
	#region GPS TWEENING
	/// <summary>
	/// These overloads start the coroutine versions below; the agency argument is not passed on.
	/// </summary>
	public void  TweenGpsAlpha(Agency agency, Material target, float from, float to, float duration)
	{
		StartCoroutine(TweenGpsAlpha(target, from, to, duration));
	}
	
	public void  TweenGpsPosition(Agency agency, Vector2 from, Vector2 to, float duration)
	{	
		StartCoroutine(TweenGpsPosition(from, to, duration));
	}

	public void  TweenGpsScale(Agency agency, float from, float to, float duration)
	{		
		StartCoroutine(TweenGpsScale(from, to, duration));
	}
	
	/// <summary>
	/// Tweens the material's _GlobalFade with ease-out-quart; when from equals to the loop is
	/// skipped and only the final value is written.
	/// </summary>
	public IEnumerator TweenGpsAlpha(Material target, float from, float to, float duration)
	{
		float startTime = Time.time;
		while ((Time.time - startTime) < duration && from != to)
		{
			target.SetFloat("_GlobalFade", Mathf.Lerp(from, to, Easing.easeOutQuart(Time.time - startTime, 0, 1, duration)));
			yield return null;
		}
		target.SetFloat("_GlobalFade", to);
	}
	
	/// <summary>
	/// Moves the GPS marker and the accuracy circle together, then snaps both to the target.
	/// </summary>
	public IEnumerator TweenGpsPosition(Vector2 from, Vector2 to, float duration)
	{
		float startTime = Time.time;
		while ((Time.time - startTime) < duration && from != to)
		{
			gpsPoint[0] = Vector2.Lerp(from, to, Easing.easeOutQuart(Time.time - startTime, 0, 1, duration));
			radiusGO.transform.position = new Vector3(gpsPoint[0].x, gpsPoint[0].y, -10);
			gpsVP.SetPoints(gpsPoint);
			yield return null;
		}
		gpsPoint[0] = to;
		gpsVP.SetPoints(gpsPoint);
		radiusGO.transform.position = new Vector3(gpsPoint[0].x, gpsPoint[0].y, -10);
	}
	
	/// <summary>
	/// Changes only radiusSize; UpdateGps applies it to the circle's scale while the search pulse
	/// is running.
	/// </summary>
	public IEnumerator TweenGpsScale(float from, float to, float duration)
	{
		float startTime = Time.time;
		while ((Time.time - startTime) < duration && from != to)
		{
			radiusSize = Mathf.Lerp(from, to, Easing.easeOutQuart(Time.time - startTime, 0, 1, duration));
			yield return null;
		}
		radiusSize = to;
	}
	#endregion
}

/// <summary>
/// Ordered 2D point list of a path; it can be serialized by Unity.
/// </summary>
[System.Serializable]
public class VectorPath
{
	public Vector2[] points;
	
	public VectorPath()
	{
		// Default path of two points at the origin.
		points = new Vector2[2];
	}
	
	public VectorPath(Vector2[] pts)
	{
		// Keeps the caller's array, so later changes to that array show in this path.
		points = pts;
	}
}
