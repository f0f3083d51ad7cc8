/*
 * Holds one transit agency's network and live state, and drives its loading, selection and live
 * data. LoadAgency gets an AgencyConfig from a downloaded asset bundle or from Resources.
 * InitializeAgency then links stops, routes, directions and services, places them in map units
 * through MoveAgency, and sets up the GUI and camera through the shared managers. FilterStops
 * chooses which services are selected for the list, while the SetActive and ResetActive methods
 * change isActive flags and ask VectorManager to redraw. GetBuses, GetAlerts and GetTweets start
 * web requests whose callbacks replace the agency's buses, alerts and tweets and raise the static
 * events.
 */
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class Agency : GUIObject
{
    public string name;
    public Agency.Type type;
    /// <summary>
    /// GPS extents of the agency. MoveAgency and ResetUcsBounds convert them into the ucs fields
    /// relative to GPSManager's current centre.
    /// </summary>
    public GPSCoordinates gpsCenter = new GPSCoordinates(0.0, 0.0);
    public GPSCoordinates gpsMin = new GPSCoordinates(0.0, 0.0);
    public GPSCoordinates gpsMax = new GPSCoordinates(0.0, 0.0);
    /// <summary>
    /// Added to GameManager's version to form the version number passed to the asset bundle
    /// download.
    /// </summary>
    public int version = 100;
    [NonSerialized]
    private Region m_Region;
    public string shortTitle;
    public string agencyTag;
    public string twitterUsername;
    public string website;
    public string phone;
    public bool isEnabled = true;
    public bool hasBuses = true;
    [NonSerialized]
    public bool isFavorite;
    [NonSerialized]
    public bool isDefault;
    public bool isSelected;
    [NonSerialized]
    public bool isActive;
    [NonSerialized]
    public bool isSelectedMode;
    [NonSerialized]
    public Vector2 ucsCenter;
    [NonSerialized]
    public Vector2 ucsMin;
    [NonSerialized]
    public Vector2 ucsMax;
    [NonSerialized]
    public Vector2 ucsOffset;
    [NonSerialized]
    public Bounds ucsBounds;
    [NonSerialized]
    public Route[] routes = new Route[0];
    [NonSerialized]
    public Stop[] stops = new Stop[0];
    [NonSerialized]
    public bool allRoutesClosed;
    [NonSerialized]
    public bool downloading;
    [NonSerialized]
    public float loadingProgress;
    [NonSerialized]
    public GameObject agencyGameObject;
    [NonSerialized]
    public bool isSetup;
    /// <summary>
    /// Allows one automatic retry after a failed bus request. It is cleared before the retry and
    /// set back by either success handler.
    /// </summary>
    private bool retryGetBuses = true;
    [NonSerialized]
    public System.Collections.Generic.List<Bus> buses = new System.Collections.Generic.List<Bus>();
    [NonSerialized]
    public Alert[] alerts = new Alert[0];
    [NonSerialized]
    public Tweet[] tweets = new Tweet[0];
    [NonSerialized]
    public GUIObject nextBusContainer = new GUIObject();
    [NonSerialized]
    public GUIObject checkinContainer = new GUIObject();
    [NonSerialized]
    public GUIObject tweetContainer = new GUIObject();
    [NonSerialized]
    public System.Collections.Generic.List<Bus> activeBuses = new System.Collections.Generic.List<Bus>();
    [NonSerialized]
    public System.Collections.Generic.List<Stop> activeStops = new System.Collections.Generic.List<Stop>();
    [NonSerialized]
    public System.Collections.Generic.List<Service> activeServices = new System.Collections.Generic.List<Service>();
    [NonSerialized]
    public System.Collections.Generic.List<Route> activeRoutes = new System.Collections.Generic.List<Route>();
    [NonSerialized]
    public System.Collections.Generic.List<Route> selectedRoutes = new System.Collections.Generic.List<Route>();
    [NonSerialized]
    public System.Collections.Generic.List<Service> selectedServices = new System.Collections.Generic.List<Service>();
    /// <summary>
    /// Lookups keyed by vehicle id, stop id and route tag. Stops and routes are rebuilt in
    /// InitializeAgency. Buses are kept across polls, so a vehicle that is reported again reuses
    /// its Bus.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, Bus> busDictionary = new System.Collections.Generic.Dictionary<string, Bus>();
    private System.Collections.Generic.Dictionary<string, Stop> stopDictionary = new System.Collections.Generic.Dictionary<string, Stop>();
    private System.Collections.Generic.Dictionary<string, Route> routeDictionary = new System.Collections.Generic.Dictionary<string, Route>();

    public static event Agency.selectionHandler onNewSelection;

    public static event Agency.activeHandler onNewActive;

    public static event Agency.busHandler onNewBuses;

    public string Name
    {
        get
        {
            // shortTitle is used only when it is set and name has at least 30 characters. A
            // 35-character name with a shortTitle returns shortTitle; a 20-character name returns
            // name.
            return string.IsNullOrEmpty(this.shortTitle) || this.name.Length < 30 ? this.name : this.shortTitle;
        }
    }

    public Region region
    {
        get
        {
            return this.m_Region;
        }
        set
        {
            this.m_Region = value;
        }
    }

    /// <summary>
    /// In stand-alone builds the default flag comes only from matching standAloneAgencyTag.
    /// Otherwise it comes from PlayerPrefs when a value is stored, where 1 means true and any other
    /// value means false.
    /// </summary>
    public void LoadPrefs()
    {
        if (GameManager.instance.isStandAlone)
            this.isDefault = this.agencyTag == GameManager.instance.standAloneAgencyTag;
        else if (PlayerPrefs.HasKey(this.agencyTag + "isDefault"))
            this.isDefault = PlayerPrefs.GetInt(this.agencyTag + "isDefault") == 1;
        if (PlayerPrefs.HasKey(this.agencyTag + "isFavorite"))
            this.isFavorite = PlayerPrefs.GetInt(this.agencyTag + "isFavorite") == 1;
        // The Contains check keeps repeated LoadPrefs calls from listing the agency twice.
        if (this.isDefault && !AgencyManager.instance.defaultAgencies.Contains(this))
            AgencyManager.instance.defaultAgencies.Add(this);
    }

    public void MakeFavorite(bool shouldMakeFavorite)
    {
        this.isFavorite = shouldMakeFavorite;
        PlayerPrefs.SetInt(this.agencyTag + "isFavorite", this.isFavorite ? 1 : 0);
    }

    public void MakeDefault(bool shouldMakeDefault)
    {
        this.isDefault = shouldMakeDefault;
        PlayerPrefs.SetInt(this.agencyTag + "isDefault", this.isDefault ? 1 : 0);
        // Removing first and adding back only when the flag is true keeps this method from listing
        // the agency twice, and takes it out of the list when the flag is cleared.
        AgencyManager.instance.defaultAgencies.Remove(this);
        if (!this.isDefault)
            return;
        AgencyManager.instance.defaultAgencies.Add(this);
    }

    /// <summary>
    /// Clears isActive and showChildren on each active service, then assigns a new list instead of
    /// clearing the old one. A list passed earlier to SetActiveServices therefore keeps its
    /// contents.
    /// </summary>
    public void ResetActiveServices()
    {
        foreach (Service service in this.activeServices)
            service.showChildren = service.isActive = false;
        this.activeServices = new System.Collections.Generic.List<Service>();
        VectorManager.instance.queRecalcAll = true;
    }

    public void ResetActiveBuses()
    {
        // Active services are cleared as well, so resetting buses also drops any activation made
        // through services.
        this.ResetActiveServices();
        foreach (Bus bus in this.activeBuses)
            bus.showChildren = bus.isActive = false;
        this.activeBuses = new System.Collections.Generic.List<Bus>();
        VectorManager.instance.queRecalcAll = true;
    }

    public void ResetActiveStops()
    {
        this.ResetActiveServices();
        foreach (Stop stop in this.activeStops)
            stop.showChildren = stop.isActive = false;
        this.activeStops = new System.Collections.Generic.List<Stop>();
        VectorManager.instance.queRecalcAll = true;
    }

    /// <summary>
    /// Unlike the other resets, this one raises onNewActive instead of queuing a redraw.
    /// </summary>
    public void ResetActiveRoutes()
    {
        foreach (Route route in this.activeRoutes)
            route.showChildren = route.isActive = false;
        this.activeRoutes = new System.Collections.Generic.List<Route>();
        if (Agency.onNewActive == null)
            return;
        Agency.onNewActive(true);
    }

    /// <summary>
    /// Clears all four active lists and leaves selected mode. Routes lose only isActive; their
    /// showChildren stays as it was. No event is raised.
    /// </summary>
    public void ResetActiveAll()
    {
        this.isSelectedMode = false;
        foreach (Service service in this.activeServices)
            service.showChildren = service.isActive = false;
        foreach (Stop stop in this.activeStops)
            stop.showChildren = stop.isActive = false;
        foreach (Bus bus in this.activeBuses)
            bus.showChildren = bus.isActive = false;
        foreach (Route route in this.activeRoutes)
            route.isActive = false;
        this.activeServices = new System.Collections.Generic.List<Service>();
        this.activeStops = new System.Collections.Generic.List<Stop>();
        this.activeBuses = new System.Collections.Generic.List<Bus>();
        this.activeRoutes = new System.Collections.Generic.List<Route>();
        VectorManager.instance.queRecalcAll = true;
    }

    /// <summary>
    /// Each service activates its stop, direction and route and turns on selected mode. Routes and
    /// stops are appended without duplicates. Only services are reset first, so activeRoutes and
    /// activeStops keep entries from earlier calls. The list passed in becomes activeServices
    /// itself. An empty list leaves everything reset and raises no event.
    /// </summary>
    public void SetActiveServices(System.Collections.Generic.List<Service> newActiveServices)
    {
        this.ResetActiveServices();
        if (newActiveServices.Count <= 0)
            return;
        this.activeServices = newActiveServices;
        foreach (Service service in this.activeServices)
        {
            Stop stop = service.stop;
            Direction direction = service.direction;
            Route route = service.direction.route;
            // The chained assignment sets all five flags to true.
            service.isActive = stop.isActive = direction.isActive = route.isActive = this.isSelectedMode = true;
            stop.showChildren = true;
            if (!this.activeRoutes.Contains(route))
                this.activeRoutes.Add(route);
            if (!this.activeStops.Contains(stop))
                this.activeStops.Add(stop);
        }
        AgencyManager.instance.getNextbus = true;
        VectorManager.instance.queRecalcAll = true;
        if (Agency.onNewActive == null)
            return;
        Agency.onNewActive(true);
    }

    /// <summary>
    /// Activates each bus and its route while keeping the bus's children hidden. Routes are
    /// appended to activeRoutes without duplicates, and the list passed in becomes activeBuses.
    /// </summary>
    public void SetActiveBuses(System.Collections.Generic.List<Bus> newActiveBuses)
    {
        this.ResetActiveBuses();
        if (newActiveBuses.Count <= 0)
            return;
        this.activeBuses = newActiveBuses;
        foreach (Bus bus in this.activeBuses)
        {
            Route route = bus.route;
            route.isActive = bus.isActive = this.isSelectedMode = true;
            bus.showChildren = false;
            if (!this.activeRoutes.Contains(route))
                this.activeRoutes.Add(route);
        }
        VectorManager.instance.queRecalcAll = true;
    }

    /// <summary>
    /// Activates and expands the given stops. Routes are not touched; services are cleared only by
    /// the reset inside ResetActiveStops.
    /// </summary>
    public void SetActiveStops(System.Collections.Generic.List<Stop> newActiveStops)
    {
        this.ResetActiveStops();
        if (newActiveStops.Count <= 0)
            return;
        this.activeStops = newActiveStops;
        foreach (Stop stop in this.activeStops)
        {
            stop.isActive = true;
            stop.showChildren = true;
        }
        VectorManager.instance.queRecalcAll = true;
    }

    /// <summary>
    /// Resets every active list first, so activating routes drops any active buses, stops or
    /// services. An empty list therefore clears everything.
    /// </summary>
    public void SetActiveRoutes(System.Collections.Generic.List<Route> newActiveRoutes)
    {
        this.ResetActiveAll();
        if (newActiveRoutes.Count <= 0)
            return;
        this.activeRoutes = newActiveRoutes;
        foreach (Route route in this.activeRoutes)
            route.isActive = this.isSelectedMode = true;
        VectorManager.instance.queRecalcAll = true;
    }

    /// <summary>
    /// Selects services for the list and returns whether any were selected. menuInt 0 takes every
    /// running service, 1 takes only favourites, and 2 takes up to six services from the stops
    /// nearest the user. When GameManager.showClosed is set, services that are not running count as
    /// well. A search term longer than two characters then keeps only services whose name or route
    /// name contains it, ignoring case.
    /// </summary>
    public bool FilterStops(int menuInt)
    {
        this.ResetActiveAll();
        bool anySelected = false;
        string searchTerm = GUIManager.instance.searchTerm;
        // Flags from the previous result are cleared before the lists are replaced; without this,
        // earlier items would stay marked as selected.
        foreach (Route route in this.selectedRoutes)
            route.isSelected = false;
        foreach (Service service in this.selectedServices)
            service.direction.route.isSelected = service.direction.isSelected = service.stop.isSelected = service.isSelected = false;
        int count = 0;
        this.selectedRoutes = new System.Collections.Generic.List<Route>();
        this.selectedServices = new System.Collections.Generic.List<Service>();
        System.Collections.Generic.HashSet<Service> serviceHashSet = new System.Collections.Generic.HashSet<Service>();
        System.Collections.Generic.HashSet<Route> routeHashSet = new System.Collections.Generic.HashSet<Route>();
        // Nearest-stop mode walks stops from closest to farthest, so the first six services picked
        // belong to the closest stops.
        if (menuInt == 2)
        {
            // Sorts the agency's stops array in place, so later loops over stops also see the new
            // order.
            Array.Sort(this.stops, this.CompareDistanceToLocation);
            foreach (Stop stop in this.stops)
            {
                if (stop.isRunning || GameManager.showClosed)
                {
                    foreach (Service service in stop.services)
                    {
                        if (service.isRunning || GameManager.showClosed)
                        {
                            Direction direction = service.direction;
                            Route route = service.direction.route;
                            bool showService = false;
                            // count counts selected services, not stops. If the nearest stop has
                            // four services and the next has three, all four are taken plus the
                            // first two of the next stop. Without a location fix nothing is
                            // selected.
                            if (count < 6 && GPSManager.instance.locationFound)
                                showService = true;
                            // Terms of one or two characters are ignored, so typing "bu" shows the
                            // full list while "bus" filters it.
                            if (showService && searchTerm.Length > 2)
                                showService = service.name.ToLower().Contains(searchTerm.ToLower()) || route.name.ToLower().Contains(searchTerm.ToLower());
                            if (showService)
                            {
                                service.isSelected = stop.isSelected = direction.isSelected = route.isSelected = anySelected = true;
                                // The sets keep a route or service from being listed twice when
                                // the walk reaches it more than once.
                                if (!routeHashSet.Contains(route))
                                    routeHashSet.Add(route);
                                ++count;
                                if (!serviceHashSet.Contains(service))
                                    serviceHashSet.Add(service);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // Menus 0 and 1 walk routes, directions and services in their stored order.
            foreach (Route route in this.routes)
            {
                if (route.isRunning || GameManager.showClosed)
                {
                    foreach (Direction direction in route.directions)
                    {
                        foreach (Service service in direction.services)
                        {
                            if (service.isRunning || GameManager.showClosed)
                            {
                                Stop stop = service.stop;
                                bool showService = false;
                                if (menuInt == 0)
                                    showService = true;
                                else if (menuInt == 1)
                                {
                                    if (service.isFavorite)
                                        showService = true;
                                }
                                else if (menuInt == 2 && count < 6 && GPSManager.instance.locationFound)
                                    showService = true;
                                if (showService && searchTerm.Length > 2)
                                    showService = service.name.ToLower().Contains(searchTerm.ToLower()) || route.name.ToLower().Contains(searchTerm.ToLower());
                                if (showService)
                                {
                                    service.isSelected = stop.isSelected = direction.isSelected = route.isSelected = anySelected = true;
                                    if (!routeHashSet.Contains(route))
                                        routeHashSet.Add(route);
                                    ++count;
                                    if (!serviceHashSet.Contains(service))
                                        serviceHashSet.Add(service);
                                }
                            }
                        }
                    }
                }
            }
        }
        // The lists stay empty when nothing matched. Routes come out in set order, and services
        // are sorted by stopId.
        if (routeHashSet.Count > 0)
            this.selectedRoutes = routeHashSet.ToList();
        if (serviceHashSet.Count > 0)
        {
            this.selectedServices = serviceHashSet.OrderBy(s => s.stopId).ToList();
        }
        return anySelected;
    }

    /// <summary>
    /// Starts loading the config once; if the agency is already set up, it only runs
    /// InitializeAgency again. With useAssetBundle the config comes from a download whose callbacks
    /// report progress, success or failure. Otherwise LoadAgencyEnum reads it from Resources.
    /// </summary>
    public void LoadAgency(bool useAssetBundle)
    {
        if (!this.isSetup)
        {
            this.loadingProgress = 0.0f;
            GUIManager.instance.showLoading = true;
            if (useAssetBundle)
            {
                this.downloading = true;
                Debug.Log("Loading AssetBundle version: " + this.version.ToString());
                // The download path is built from the game version, the platform folder and
                // agencyTag. The version passed on is the game version plus this agency's version,
                // so raising either number changes it.
                string url = "http://busit-data.example/busit_abs/" + GameManager.instance.version.ToString() + "/Android/" + this.agencyTag + ".unity3d";
                Debug.Log("Downloading: " + url + " version: " + (GameManager.instance.version + this.version).ToString());
                WebManager.instance.DownloadAssetBundle(url, GameManager.instance.version + this.version, this.LoadAgencySuccess, this.LoadAgencyFailure, this.LoadAgencyProgress);
            }
            else
            {
                new Task(this.LoadAgencyEnum(), true);
            }
        }
        else
            this.InitializeAgency();
    }

    /// <summary>
    /// Loads AgencyConfigs/ plus agencyTag from Resources. A missing config is only logged, which
    /// leaves showLoading on and the agency not set up.
    /// </summary>
    public System.Collections.IEnumerator LoadAgencyEnum()
    {
        this.loadingProgress = 1f;
        GUIManager.instance.showLoading = true;
        // Yielding once before the synchronous load gives the loading indicator a frame to appear.
        yield return null;
        AgencyConfig resource = (AgencyConfig) Resources.Load("AgencyConfigs/" + this.agencyTag);
        if (resource != null)
            this.LoadAgencySuccess(resource);
        else
            Debug.Log("Load AgencyConfig Failed");
    }

    /// <summary>
    /// Treats the first asset name in the bundle as the AgencyConfig. The bundle is unloaded
    /// afterwards whichever way the load went.
    /// </summary>
    private void LoadAgencySuccess(AssetBundle bundle)
    {
        this.loadingProgress = 1f;
        Debug.Log("LoadAgencySuccess: " + (bundle.mainAsset is AgencyConfig).ToString());
        string[] allAssetNames = bundle.GetAllAssetNames();
        AgencyConfig agencyConfig = bundle.LoadAsset<AgencyConfig>(allAssetNames[0]);
        if (agencyConfig != null)
            this.LoadAgencySuccess(agencyConfig);
        else
            this.LoadAgencyFailure("Asset Bundle did not contain an AgencyConfig");
        // Unload(true) also destroys objects loaded from the bundle. By then the config's routes
        // and stops arrays have already been assigned to this agency by reference.
        bundle.Unload(true);
    }

    /// <summary>
    /// Takes the config's routes and stops arrays directly, replacing whatever the agency held, and
    /// leaves everything else to InitializeAgency.
    /// </summary>
    private void LoadAgencySuccess(AgencyConfig config)
    {
        this.loadingProgress = 1f;
        this.downloading = false;
        this.routes = config.routes;
        this.stops = config.stops;
        this.InitializeAgency();
    }

    /// <summary>
    /// Hides the loading indicator, shows a message naming the agency and has AgencyManager unload
    /// it.
    /// </summary>
    private void LoadAgencyFailure(string error)
    {
        Debug.Log("Loading Agency failed: " + error);
        GUIManager.instance.showLoading = false;
        GUIManager.instance.ShowMessage("Unable to load " + this.name, 3f);
        AgencyManager.instance.UnloadAgency(this);
    }

    /// <summary>
    /// Each progress report keeps downloading true and stores the reported fraction.
    /// </summary>
    private void LoadAgencyProgress(float progress)
    {
        this.downloading = true;
        this.loadingProgress = progress;
    }

    /// <summary>
    /// Recomputes map positions relative to GPSManager's current centre. Bounds are rebuilt from
    /// the GPS extents. Stops and buses move by the change in offset since the last call. Route
    /// lines are placed at the new offset, and each route's bounds are converted again.
    /// </summary>
    public void MoveAgency()
    {
        Debug.Log("Moving Agency: " + this.name);
        GPSCoordinates gpsCenter = GPSManager.instance.gpsCenter;
        this.ucsCenter = GPSConverter.ConvertGPStoUCS(this.gpsCenter, gpsCenter);
        this.ucsMin = GPSConverter.ConvertGPStoUCS(this.gpsMin, gpsCenter);
        this.ucsMax = GPSConverter.ConvertGPStoUCS(this.gpsMax, gpsCenter);
        // Size is max minus min, centred on the converted centre point rather than on the midpoint
        // of min and max.
        this.ucsBounds = new Bounds(this.ucsCenter, this.ucsMax - this.ucsMin);
        Vector2 newOffset = GPSConverter.ConvertGPStoUCS(this.gpsCenter, gpsCenter);
        // With ucsOffset at (10, 0) and a new offset of (4, 0), every stop and bus moves by (-6,
        // 0). On the first call ucsOffset is still zero, so the shift is the whole new offset.
        Vector2 shift = newOffset != this.ucsOffset ? newOffset - this.ucsOffset : Vector2.zero;
        this.ucsOffset = newOffset;
        foreach (Stop stop in this.stops)
            stop.position = stop.position + shift;
        foreach (Route route in this.routes)
        {
            // Route lines are set to the offset as an absolute value, whereas stops and buses are
            // moved relative to where they were.
            route.routeLines.position = this.ucsOffset;
            route.ucsMin = GPSConverter.ConvertGPStoUCS(route.gpsMin, gpsCenter);
            route.ucsMax = GPSConverter.ConvertGPStoUCS(route.gpsMax, gpsCenter);
            route.ucsCenter = (route.ucsMin + route.ucsMax) / 2f;
            route.ucsBounds = new Bounds(route.ucsCenter, route.ucsMax - route.ucsMin);
        }
        foreach (Bus bus in this.buses)
            bus.position = bus.position + shift;
    }

    /// <summary>
    /// Links the loaded data and brings the agency on screen. Stops are indexed first so that
    /// services can find their stop by id. Each route, direction and service gets its
    /// back-references before route.Initialize runs. After that, positions move to the current
    /// centre, the GUI resets, the agency becomes default, filtering and the camera reset, and bus
    /// polling is requested.
    /// </summary>
    public void InitializeAgency()
    {
        this.isActive = true;
        if (!AgencyManager.instance.activeAgencies.Contains(this))
            AgencyManager.instance.activeAgencies.Add(this);
        // New dictionaries are made on every run, so a repeat run picks up the current stops and
        // routes. busDictionary is reset too, which makes every bus look new on the next poll.
        this.busDictionary = new System.Collections.Generic.Dictionary<string, Bus>();
        this.stopDictionary = new System.Collections.Generic.Dictionary<string, Stop>();
        this.routeDictionary = new System.Collections.Generic.Dictionary<string, Route>();
        if (this.agencyGameObject == null)
            this.agencyGameObject = new GameObject(this.agencyTag);
        foreach (Stop stop in this.stops)
        {
            stop.agency = this;
            // When stop ids or route tags repeat, the first entry is kept.
            if (!this.stopDictionary.ContainsKey(stop.stopId))
                this.stopDictionary.Add(stop.stopId, stop);
        }
        foreach (Route route in this.routes)
        {
            route.agency = this;
            if (!this.routeDictionary.ContainsKey(route.routeTag))
                this.routeDictionary.Add(route.routeTag, route);
            foreach (Direction direction in route.directions)
            {
                direction.route = route;
                foreach (Service service in direction.services)
                {
                    service.direction = direction;
                    service.LoadPrefs();
                    // A service whose stopId matches no stop gets no stop link and is added to no
                    // stop.
                    if (this.stopDictionary.ContainsKey(service.stopId))
                    {
                        Stop stop = this.stopDictionary[service.stopId];
                        service.stop = stop;
                        // The Contains check keeps repeated initialisation from adding the same
                        // service to a stop twice.
                        if (!stop.services.Contains(service))
                            stop.AddService(service);
                    }
                }
            }
            route.Initialize();
            route.showChildren = false;
        }
        // This runs after linking, so the stops and route bounds exist to be moved.
        this.MoveAgency();
        if (PlayerPrefs.HasKey("showClosed"))
            GameManager.showClosed = PlayerPrefs.GetInt("showClosed") == 1;
        GUIManager.instance.SetState(GUIManager.GuiState.hideList);
        GUIManager.instance.showLoading = false;
        GUIManager.instance.menuInt = 0;
        if (GameManager.launchCount <= 1)
            GUIManager.instance.showInstructions = true;
        // Loading an agency makes it the default and stores that in PlayerPrefs.
        if (!this.isDefault)
            this.MakeDefault(true);
        AgencyManager.instance.ResetUcsBounds();
        // Runs the list filter with menu 0, matching the menuInt set above.
        AgencyManager.instance.FilterStops(0, false);
        AgencyManager.instance.ZoomExtents(Vector2.zero, false);
        AgencyManager.instance.ResetCamera();
        GameManager.instance.ShowBuses(true);
        AgencyManager.instance.getBusLocations = true;
        VectorManager.instance.queRecalcAll = true;
        this.SendAgencyState();
        Debug.Log("Agency Loaded: " + this.name);
        // Set last, so if anything above throws, the next LoadAgency runs initialisation again.
        this.isSetup = true;
    }

    /// <summary>
    /// Hides the agency, destroys each route's lines and clears its default flag. Loaded data and
    /// isSetup are kept.
    /// </summary>
    public void Unload()
    {
        this.isActive = false;
        this.showChildren = false;
        foreach (Route route in this.routes)
            route.routeLines.Destroy();
        this.MakeDefault(false);
    }

    /// <summary>
    /// Marks every known bus as not reported, then requests positions from the feed that matches
    /// the agency's type. The matching success handler marks reported buses again and drops the
    /// rest. Other types request nothing.
    /// </summary>
    public void GetBuses()
    {
        foreach (Bus bus in this.busDictionary.Values)
            bus.stillExists = false;
        // The tags umd-cpark and umd-balto are both sent as their first three characters, umd;
        // other tags are sent unchanged.
        string str1 = this.agencyTag == "umd-cpark" || this.agencyTag == "umd-balto" ? this.agencyTag.Substring(0, 3) : this.agencyTag;
        switch (this.type)
        {
            case Agency.Type.transloc:
                string url1 = "http://busit-data.example/busit_api/transloc/get_tl_vehicles.php?agencies=" + WWW.EscapeURL(this.agencyTag);
                WebManager.instance.DownloadText(url1, this.GetBusesSuccess_TL, this.GetBusesFailure, null);
                break;
            case Agency.Type.nextbus:
                string url2 = "http://webservices.nextbus.com/service/publicXMLFeed?command=vehicleLocations&a=" + str1 + "&t=0";
                WebManager.instance.DownloadText(url2, this.GetBusesSuccess_NB, this.GetBusesFailure, null);
                break;
        }
    }

    /// <summary>
    /// Parses a JSON vehicle list with MiniJSON and updates the buses listed under this agency's
    /// tag. Known vehicle ids are moved through VectorManager; new ids get a Bus with its position
    /// set directly. Afterwards, ids missing from this reply are removed from busDictionary and
    /// buses, and onNewBuses(false) is raised.
    /// </summary>
    private void GetBusesSuccess_TL(string text)
    {
        try
        {
            this.retryGetBuses = true;
            // A reply of one character or less is ignored, and the previous buses are kept.
            if (text.Length <= 1)
                return;
            System.Collections.IDictionary json = (System.Collections.IDictionary) MiniJSON.Json.Deserialize(text);
            if (json == null)
                return;
            // Falls back to the local clock when the reply has no generated_on.
            DateTime generatedOn = DateTime.Now;
            if (json["generated_on"] != null)
                generatedOn = DateTime.Parse(json["generated_on"].ToString());
            if (json["data"] == null)
                return;
            System.Collections.IDictionary data = (System.Collections.IDictionary) json["data"];
            // Only vehicles under this agency's tag are read; if that entry is missing, there are
            // no buses.
            System.Collections.IList vehicles = (System.Collections.IList) data[this.agencyTag];
            if (vehicles != null)
            {
                this.hasBuses = true;
                // Every route starts without buses and gets the flag back when a bus on that route
                // is seen.
                foreach (Route route in this.routes)
                    route.hasBuses = false;
                foreach (System.Collections.IDictionary vehicle in vehicles)
                {
                    Bus bus1 = new Bus();
                    string vehicleId = string.Empty;
                    Vector2 position = Vector2.zero;
                    int heading = 0;
                    if (vehicle["heading"] != null)
                        heading = int.Parse(vehicle["heading"].ToString());
                    if (vehicle["vehicle_id"] != null)
                        vehicleId = vehicle["vehicle_id"].ToString();
                    if (vehicle["location"] != null)
                    {
                        System.Collections.IDictionary location = (System.Collections.IDictionary) vehicle["location"];
                        GPSCoordinates coordinates = new GPSCoordinates(double.Parse(location["lat"].ToString()), double.Parse(location["lng"].ToString()));
                        position = GPSConverter.ConvertGPStoUCS(coordinates, GPSManager.instance.gpsCenter);
                    }
                    if (this.busDictionary.ContainsKey(vehicleId))
                    {
                        bus1 = this.busDictionary[vehicleId];
                        bus1.stillExists = true;
                        bus1.objectNumber = -1;
                        // Only a changed position is passed to PositionBus, so a bus that has not
                        // moved is not placed again.
                        if (position != bus1.position)
                            VectorManager.instance.PositionBus(bus1, position, heading, 1f);
                    }
                    else
                    {
                        bus1.busId = vehicleId;
                        bus1.objectNumber = -1;
                        bus1.position = position;
                        bus1.heading = heading;
                        this.busDictionary.Add(vehicleId, bus1);
                        bus1.stillExists = true;
                    }
                    if (vehicle["call_name"] != null)
                        bus1.name = vehicle["call_name"].ToString();
                    if (vehicle["tracking_status"] != null)
                        bus1.predictable = vehicle["tracking_status"].ToString() == "up";
                    // The report's age is measured against the feed's own timestamp: a
                    // generated_on 30 seconds after last_updated_on gives 30.
                    if (vehicle["last_updated_on"] != null)
                        bus1.secsSinceReport = (int) (generatedOn - DateTime.Parse(vehicle["last_updated_on"].ToString())).TotalSeconds;
                    bus1.timeOfReport = UnityEngine.Time.time;
                    // Multiplies by 1/3.6, the factor from kilometres per hour to metres per
                    // second, so 36 becomes 10.
                    if (vehicle["speed"] != null)
                        bus1.speed = 0.2777778f * float.Parse(vehicle["speed"].ToString());
                    if (vehicle["route_id"] != null)
                        bus1.routeTag = vehicle["route_id"].ToString();
                    // Buses with an unknown route id stay in busDictionary but never enter buses.
                    // A matched bus takes the route's first direction.
                    if (this.routeDictionary.ContainsKey(bus1.routeTag))
                    {
                        bus1.route = this.routeDictionary[bus1.routeTag];
                        bus1.direction = bus1.route.directions.First();
                        if (bus1.route != null)
                        {
                            bus1.route.hasBuses = true;
                            if (!this.buses.Contains(bus1))
                                this.buses.Add(bus1);
                        }
                    }
                }
                // Removal takes two passes because a dictionary or list cannot be changed while it
                // is being enumerated.
                System.Collections.Generic.List<string> stringList = new System.Collections.Generic.List<string>();
                foreach (System.Collections.Generic.KeyValuePair<string, Bus> entry in this.busDictionary)
                {
                    if (!entry.Value.stillExists)
                        stringList.Add(entry.Key);
                }
                foreach (string busId in stringList)
                    this.busDictionary.Remove(busId);
                System.Collections.Generic.List<Bus> busList = new System.Collections.Generic.List<Bus>();
                foreach (Bus bus in this.buses)
                {
                    if (!bus.stillExists)
                        busList.Add(bus);
                }
                foreach (Bus bus in busList)
                    this.buses.Remove(bus);
            }
            else
            {
                // With no vehicle list, buses is cleared but busDictionary is left as it is. Its
                // stale ids go on the next reply that has a list.
                this.hasBuses = false;
                this.buses.Clear();
            }
            if (Agency.onNewBuses == null)
                return;
            Agency.onNewBuses(false);
        }
        catch (Exception ex)
        {
            // Any parse failure stops processing where it happened and logs the raw text. Stale
            // removal and the event are then skipped.
            Debug.Log("Failed to parse JSON from GetBuses. Error: " + ex.Message + "\nText:\n:" + text);
        }
    }

    /// <summary>
    /// Performs the same update for the XML reply, reading vehicles under body&gt;0&gt;vehicle. New
    /// buses are named by their id, and the direction is matched by dirTag. Nothing is caught here,
    /// so a missing or malformed number throws out of the callback.
    /// </summary>
    private void GetBusesSuccess_NB(string text)
    {
        this.retryGetBuses = true;
        if (text.Length <= 1)
            return;
        XMLParser xmlParser = new XMLParser();
        XMLNodeList nodeList = xmlParser.Parse(text).GetNodeList("body>0>vehicle");
        if (nodeList != null)
        {
            this.hasBuses = true;
            foreach (Route route in this.routes)
                route.hasBuses = false;
            for (int index = 0; index < nodeList.Count; ++index)
            {
                XMLNode xmlNode = (XMLNode) nodeList[index];
                Bus bus1 = new Bus();
                string vehicleId = VALVAVO.GetNamedAttribute(xmlNode, "id");
                // InvariantCulture keeps "." as the decimal separator whatever the device locale.
                double lat = double.Parse(VALVAVO.GetNamedAttribute(xmlNode, "lat"), System.Globalization.CultureInfo.InvariantCulture);
                double lon = double.Parse(VALVAVO.GetNamedAttribute(xmlNode, "lon"), System.Globalization.CultureInfo.InvariantCulture);
                Vector2 position = GPSConverter.ConvertGPStoUCS(new GPSCoordinates(lat, lon), GPSManager.instance.gpsCenter);
                int heading = int.Parse(VALVAVO.GetNamedAttribute(xmlNode, "heading"));
                if (this.busDictionary.ContainsKey(vehicleId))
                {
                    bus1 = this.busDictionary[vehicleId];
                    bus1.stillExists = true;
                    bus1.objectNumber = -1;
                    if (position != bus1.position)
                        VectorManager.instance.PositionBus(bus1, position, heading, 1f);
                }
                else
                {
                    bus1.busId = vehicleId;
                    bus1.name = vehicleId;
                    bus1.objectNumber = -1;
                    bus1.position = position;
                    bus1.heading = heading;
                    this.busDictionary.Add(vehicleId, bus1);
                    bus1.stillExists = true;
                }
                // predictable is true only for the exact string "true".
                bus1.predictable = VALVAVO.GetNamedAttribute(xmlNode, "predictable") == "true";
                bus1.secsSinceReport = int.Parse(VALVAVO.GetNamedAttribute(xmlNode, "secsSinceReport"));
                bus1.timeOfReport = UnityEngine.Time.time;
                string speedKmHr = VALVAVO.GetNamedAttribute(xmlNode, "speedKmHr");
                // When speedKmHr is absent, the speed keeps its earlier value, or its default for
                // a new bus.
                if (!string.IsNullOrEmpty(speedKmHr))
                    bus1.speed = 0.2777778f * float.Parse(speedKmHr, System.Globalization.CultureInfo.InvariantCulture);
                bus1.dirTag = VALVAVO.GetNamedAttribute(xmlNode, "dirTag");
                bus1.routeTag = VALVAVO.GetNamedAttribute(xmlNode, "routeTag");
                if (this.routeDictionary.ContainsKey(bus1.routeTag))
                {
                    bus1.route = this.routeDictionary[bus1.routeTag];
                    // Starts with a Direction built from the tag, then swaps in the route's own
                    // direction when one has the same dirTag.
                    bus1.direction = new Direction(bus1.dirTag);
                    if (bus1.route != null)
                    {
                        bus1.route.hasBuses = true;
                        if (!this.buses.Contains(bus1))
                            this.buses.Add(bus1);
                        foreach (Direction direction in bus1.route.directions)
                        {
                            if (direction.dirTag == bus1.dirTag)
                            {
                                bus1.direction = direction;
                                break;
                            }
                        }
                    }
                }
            }
            System.Collections.Generic.List<string> stringList = new System.Collections.Generic.List<string>();
            foreach (System.Collections.Generic.KeyValuePair<string, Bus> entry in this.busDictionary)
            {
                if (!entry.Value.stillExists)
                    stringList.Add(entry.Key);
            }
            foreach (string busId in stringList)
                this.busDictionary.Remove(busId);
            System.Collections.Generic.List<Bus> busList = new System.Collections.Generic.List<Bus>();
            foreach (Bus bus in this.buses)
            {
                if (!bus.stillExists)
                    busList.Add(bus);
            }
            foreach (Bus bus in busList)
                this.buses.Remove(bus);
        }
        else
        {
            this.hasBuses = false;
            this.buses.Clear();
        }
        if (Agency.onNewBuses == null)
            return;
        Agency.onNewBuses(false);
    }

    /// <summary>
    /// Drops all buses, raises onNewBuses(true) and retries once. The retry clears retryGetBuses,
    /// and only a success sets it back, so after two failures in a row no further retry happens
    /// until a request succeeds.
    /// </summary>
    private void GetBusesFailure(string error)
    {
        Debug.Log("Failed GetBuses: " + error);
        this.buses = new System.Collections.Generic.List<Bus>();
        this.busDictionary = new System.Collections.Generic.Dictionary<string, Bus>();
        if (Agency.onNewBuses != null)
            Agency.onNewBuses(true);
        if (!this.retryGetBuses)
            return;
        this.retryGetBuses = false;
        this.GetBuses();
    }

    /// <summary>
    /// Requests service messages from the XML feed, shortening the tag the same way GetBuses does.
    /// </summary>
    public void GetAlerts()
    {
        string str = this.agencyTag == "umd-cpark" || this.agencyTag == "umd-balto" ? this.agencyTag.Substring(0, 3) : this.agencyTag;
        string url = "http://webservices.nextbus.com/service/publicXMLFeed?command=messages&a=" + str;
        WebManager.instance.DownloadText(url, this.GetAlertsSuccess, this.GetAlertsFailure, null);
    }

    private void GetAlertsSuccess(string text)
    {
        if (text.Length <= 1)
            return;
        // Only messages under the first route element are read. When there are none, the previous
        // alerts stay.
        XMLNodeList nodeList = new XMLParser().Parse(text).GetNodeList("body>0>route>0>message");
        if (nodeList == null)
            return;
        // alerts is replaced as a whole, with one Alert per message holding the inner text of its
        // first text element.
        this.alerts = new Alert[nodeList.Count];
        for (int index = 0; index < nodeList.Count; ++index)
        {
            XMLNode xmlNode = (XMLNode) nodeList[index];
            this.alerts[index] = new Alert();
            this.alerts[index].text = VALVAVO.GetInnerText(xmlNode, "text>0>_text");
        }
    }

    private void GetAlertsFailure(string error)
    {
        Debug.Log("Failed GetAlerts: " + error);
        this.alerts = new Alert[0];
    }

    public void GetTweets()
    {
        // Asks for ten posts for twitterUsername. Without a username, the failure path empties
        // tweets.
        if (!string.IsNullOrEmpty(this.twitterUsername))
        {
            string str = WWW.EscapeURL(this.twitterUsername);
            string url = "http://busit-data.example/busit_api/" + GameManager.instance.version.ToString() + "/get_twitter.php?screen_name=" + str + "&count=10";
            WebManager.instance.DownloadText(url, this.GetTweetsSuccess, this.GetTweetsFailure, null);
        }
        else
            this.GetTweetsFailure("No username");
    }

    /// <summary>
    /// Expects a JSON array of objects. tweets is allocated at full size before the loop, so when a
    /// field is missing or has the wrong type, the exception is logged and the entries from that
    /// point on stay null.
    /// </summary>
    private void GetTweetsSuccess(string text)
    {
        try
        {
            System.Collections.IList list = (System.Collections.IList) MiniJSON.Json.Deserialize(text);
            this.tweets = new Tweet[list.Count];
            for (int index = 0; index < list.Count; ++index)
            {
                System.Collections.IDictionary dictionary = list[index] as System.Collections.IDictionary;
                Tweet tweet = new Tweet();
                // Removes " +0000 " followed by four digits from created_at.
                tweet.created_at = System.Text.RegularExpressions.Regex.Replace(dictionary["created_at"].ToString(), " \\+0000 \\d{4}", string.Empty);
                tweet.id_str = (string) dictionary["id_str"];
                tweet.text = (string) dictionary["text"];
                // link is set only when the text contains an address starting with http, and it
                // holds the last such match.
                string link = this.Linkify(tweet.text);
                if (link != string.Empty)
                    tweet.link = link;
                tweet.source = (string) dictionary["source"];
                // These direct casts throw if the fields are missing or not booleans, and the
                // catch below handles that.
                tweet.truncated = (bool) dictionary["truncated"];
                tweet.favorited = (bool) dictionary["favorited"];
                tweet.retweeted = (bool) dictionary["retweeted"];
                this.tweets[index] = tweet;
            }
        }
        catch (Exception ex)
        {
            Debug.Log("Failed to parse JSON from Twitter Predictions. Error: " + ex.Message + "\nText:\n:" + text);
        }
    }

    private void GetTweetsFailure(string error)
    {
        Debug.Log("Failed GetTweets: " + error);
        this.tweets = new Tweet[0];
    }

    /// <summary>
    /// Returns the last match that starts with http, or an empty string when there is none. Matches
    /// found only through @ or mailto: are skipped.
    /// </summary>
    private string Linkify(string SearchText)
    {
        SearchText = SearchText.Replace("&nbsp;", " ");
        // Matches a run of non-space characters that contains @, mailto:, or news, http, https,
        // ftp or ftps followed by ://, bounded by word boundaries.
        System.Text.RegularExpressions.MatchCollection matchCollection = new System.Text.RegularExpressions.Regex("\\b(((\\S+)?)(@|mailto\\:|(news|(ht|f)tp(s?))\\://)\\S+)\\b", System.Text.RegularExpressions.RegexOptions.IgnoreCase).Matches(SearchText);
        string str = string.Empty;
        foreach (System.Text.RegularExpressions.Match match in matchCollection)
        {
            if (match.Value.StartsWith("http"))
            {
                SearchText = SearchText.Replace(match.Value, "<a href='" + match.Value + "'>" + match.Value + "</a>");
                str = match.Value;
            }
        }
        return str;
    }

    /// <summary>
    /// Sends the device identifier and agencyTag to the server once the agency has been
    /// initialised. Both callbacks only log.
    /// </summary>
    public void SendAgencyState()
    {
        string url = "http://busit-data.example/busit_api/" + GameManager.instance.version.ToString() + "/set_launch.php?udid=" + SystemInfo.deviceUniqueIdentifier + "&agency=" + this.agencyTag;
        Debug.Log("Sending Launch info to BELTAZO: " + url);
        WebManager.instance.DownloadText(url, this.SendAgencyStateSuccess, this.SendAgencyStateFailure, null);
    }

    private void SendAgencyStateSuccess(string text)
    {
        Debug.Log("Launch message Sent to BELTAZO");
    }

    private void SendAgencyStateFailure(string error)
    {
        Debug.Log("Seems Launch Update didn't work" + error);
    }

    public void SendLocation()
    {
        // Latitude and longitude use InvariantCulture so the query carries "." decimals, and
        // showLocation is sent as 1 or 0.
        string url = "https://busit-data.example/busit_api/" + GameManager.instance.version.ToString() + "/set_location.php?udid=" + SystemInfo.deviceUniqueIdentifier + "&agency=" + this.agencyTag + "&lat=" + GPSManager.instance.gpsLocation.latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&lon=" + GPSManager.instance.gpsLocation.longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "&showLocation=" + (GameManager.showLocation ? 1 : 0).ToString();
        WebManager.instance.DownloadText(url, this.SendLocationSuccess, this.SendLocationFailure, null);
    }

    private void SendLocationSuccess(string text)
    {
        Debug.Log("Location message Sent to BELTAZO");
    }

    private void SendLocationFailure(string error)
    {
        Debug.Log("Seems Location Update didn't work" + error);
    }

    public void AskToMakeDefault(bool resetAgencies)
    {
        // Does nothing for the current default. Otherwise it shows a popup whose callback makes
        // this agency the default; when resetAgencies is true, it first clears the flag on every
        // agency in AgencyManager.agencies.
        if (this.isDefault)
            return;
        string message = "Would you like to load\n" + this.name + "\nwhen Bus it! first starts?";
        GUIManager.instance.ShowPopup(new Popup(message, "No Thanks", "OK", null, () =>
        {
            if (resetAgencies)
            {
                foreach (Agency agency in AgencyManager.instance.agencies)
                    agency.MakeDefault(false);
            }
            this.MakeDefault(true);
        }));
    }

    /// <summary>
    /// Fits the ucs bounds around the running routes, or around all routes when showClosed is set.
    /// If no route qualifies, or their extents come to zero size, it falls back to the converted
    /// GPS extents, the same way MoveAgency computes them.
    /// </summary>
    public void ResetUcsBounds()
    {
        Bounds bounds = new Bounds();
        foreach (Route route in this.routes)
        {
            if (route.isRunning || GameManager.showClosed)
            {
                // A new Bounds has zero size, so the first qualifying route seeds it at its
                // centre, and each route's min and max then grow it. Routes spanning (0,0)-(2,2)
                // and (4,1)-(6,3) give min (0,0) and max (6,3).
                if (bounds.size == Vector3.zero)
                    bounds = new Bounds(route.ucsCenter, Vector3.zero);
                bounds.Encapsulate(route.ucsMin);
                bounds.Encapsulate(route.ucsMax);
            }
        }
        if (bounds.size != Vector3.zero)
        {
            this.ucsCenter = bounds.center;
            this.ucsMin = bounds.min;
            this.ucsMax = bounds.max;
            this.ucsBounds = bounds;
        }
        else
        {
            GPSCoordinates gpsCenter = GPSManager.instance.gpsCenter;
            this.ucsCenter = GPSConverter.ConvertGPStoUCS(this.gpsCenter, gpsCenter);
            this.ucsMin = GPSConverter.ConvertGPStoUCS(this.gpsMin, gpsCenter);
            this.ucsMax = GPSConverter.ConvertGPStoUCS(this.gpsMax, gpsCenter);
            this.ucsBounds = new Bounds(this.ucsCenter, this.ucsMax - this.ucsMin);
        }
    }

    /// <summary>
    /// Orders stops by squared distance to the touch point, which gives the same order as plain
    /// distance without a square root.
    /// </summary>
    private int compareStopDistanceToTouch(Stop a, Stop b)
    {
        float num1 = (a.position - AgencyManager.instance.touchPoint).sqrMagnitude;
        float num2 = (b.position - AgencyManager.instance.touchPoint).sqrMagnitude;
        return num1.CompareTo(num2);
    }

    /// <summary>
    /// Gives the same ordering for services, using the position of each service's stop.
    /// </summary>
    private int compareServiceDistanceToTouch(Service a, Service b)
    {
        float num1 = (a.stop.position - AgencyManager.instance.touchPoint).sqrMagnitude;
        float num2 = (b.stop.position - AgencyManager.instance.touchPoint).sqrMagnitude;
        return num1.CompareTo(num2);
    }

    /// <summary>
    /// Used by FilterStops to order stops nearest-first from GPSManager's ucsLocation.
    /// </summary>
    private int CompareDistanceToLocation(Stop a, Stop b)
    {
        float num1 = (a.position - GPSManager.instance.ucsLocation).sqrMagnitude;
        float num2 = (b.position - GPSManager.instance.ucsLocation).sqrMagnitude;
        return num1.CompareTo(num2);
    }

    /// <summary>
    /// Chooses which vehicle feed GetBuses queries and which parser handles the reply.
    /// </summary>
    public enum Type
    {
        transloc,
        nextbus,
    }

    public delegate void selectionHandler(bool selectedFound);

    /// <summary>
    /// Raised with true by ResetActiveRoutes and by SetActiveServices.
    /// </summary>
    public delegate void activeHandler(bool didReset);

    /// <summary>
    /// The flag is false after a normal bus update and true when a failure has emptied the bus
    /// lists.
    /// </summary>
    public delegate void busHandler(bool didReset);
}
