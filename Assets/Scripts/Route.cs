using UnityEngine;
using System.Linq;

/// <summary>
/// This object holds parsed information about a single route.
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Route : GUIObject
{
	public string name;				// route name (full)
	public string shortTitle;		// short route name (if it even exists)
	public string routeTag;			// route identifier (or short title)
	public string description;		// route's description text, if any
	public string website;			// route website, if any
	public Color color;				// color to use when painting this route's lines
	public GPSCoordinates gpsMin;			//min GPS coord for this Route
	public GPSCoordinates gpsMax;			// max GPS Coord for this Route
	public Direction[] directions;			// array of Direction objects
	public VectorPath[] paths;				// array of paths for drawing the route

	/// <summary>
	/// Not saved, so Initialize must run again after loading to rebuild the lines.
	/// </summary>
	[System.NonSerialized]
	public LineWork routeLines;				// object that defines how to draw this route

	public Type type;					// The kind of vehicle serving this route

	// Some variables that are in UCS coordinates
    // we do not need to archive these at all
	[System.NonSerialized]
	public Vector2 ucsCenter;			// Center of the route in UCS coordinates
	/// <summary>
	/// The UCS fields are not saved with the route.
	/// </summary>
	[System.NonSerialized]
	public Vector2 ucsMin;			// min UCS Coord for this Route
	[System.NonSerialized]
	public Vector2 ucsMax;			// max UCS Coord for this Route
	[System.NonSerialized]
	public Bounds ucsBounds;		// bounding box for the whole route in ucs coordinates

	// we should only need these when we are intialized.
	[System.NonSerialized]
	public bool isActive;			// Is this Route being shown in the map view
	[System.NonSerialized]
	public bool isSelected;			// Is this Route selected
	[System.NonSerialized]
	public bool hasBuses;			// Does this Route have any visible buses?

    [System.NonSerialized]
    public bool isRunning = true;   // is this route running now?  (for Festivus)

    /// <summary>
    /// Values follow declaration order starting at 0. type is serialized, so reordering or
    /// inserting members changes what saved routes load as.
    /// </summary>
    public enum Type : int    //Official Type values - they are highly agency dependent
    {
        light_rail,     // Or a tram - Next Bus
        subway,         // Or metro - Next bus /metro & transLoc
        rail,           // Comuter rail, metro North - Next bus
        bus,            // Every thing else - All Data Sources
        ferry,          // Boat - transLoc
        cable_car,      // Cable car - transLoc
        gondola,        // ski gondola - transLoc
        funicular       // like a cable car - transLoc
    };

    /// <summary>
    /// Returns the short name of the route if the name is longer than 20 characters. Returns the full name if not.
    /// </summary>
    public string ShortName
    {
        get
        {
            // shortTitle is used only when name exceeds 20 characters and shortTitle is non-empty.
            // A null name throws.
            if (name.Length > 20)
            {
                if (!string.IsNullOrEmpty(shortTitle))
                    return shortTitle;
                else
                    return name;
            }
            else
                return name;
        }
    }

    /// <summary>
    /// The Agency that this route is part of
    /// </summary>
    public Agency agency { get; set; }


	/// <summary>
	/// Creates a new LineWork object from the route's paths
	/// </summary>
	public void Initialize() {
		// Requires paths and every points array to be non-null. Paths with fewer than two points
		// are only logged and are still handed to LineWork.
		Vector2[][] path = new Vector2[paths.Length][];
		int totalPoints = 0;
		for (int i = 0; i < paths.Length; i++) {
			path[i] = paths[i].points;
			totalPoints += paths[i].points.Length;
			if (paths[i].points.Length < 2) {
				Debug.Log("Empty Path: " + paths[i].points.Length);
			}
		}

        // set this route's lineWork based on the device performance level
        switch (DeviceDetector.preformanceLevel)
        {
            case DeviceDetector.PerformanceLevel.high:
                routeLines = new LineWork(routeTag, path, color, VectorManager.instance.lineMaterial, 10.0f, 45f, LineWork.LineType.RoundedLines);	// set a minumum segment length of 10, and subdivide the a bit for every 45 degrees of rotation
                break;

            case DeviceDetector.PerformanceLevel.medium:
                routeLines = new LineWork(routeTag, path, color, VectorManager.instance.lineMaterial, 10.0f, 135f, LineWork.LineType.WeldedLines);	// set a minumum segment length of 10, and subdivide the a bit for every 135 degrees of rotation
                break;

            case DeviceDetector.PerformanceLevel.low:
                routeLines = new LineWork(routeTag, path, color, VectorManager.instance.lineMaterial, 10.0f, 135f, LineWork.LineType.SimpleLines);	// set a minumum segment length of 10, and subdivide the a bit for every 135 degrees of rotation
                break;

        }

        // agency and its agencyGameObject must be set before Initialize runs.
        routeLines.parent = agency.agencyGameObject.transform;			// to organize the hierarchy
	}

    /// <summary>
    /// This route is no longer running, so let's shut it down
    /// </summary>
    public void CloseRoute()
    {
        //if this route is running, then shut it down and let us know
        if (isRunning)
        {
            // A second close only logs, so calling it repeatedly is harmless.
            isRunning = false;  //route is no longer running

            //loop through all the directions in this route
            foreach (Direction direction in directions)
            {
                //loop through every service in this direction
                foreach (Service service in direction.services)
                {
                    service.isRunning = false;      //service is no longer running
                    //let's see all the services at this stop. If any of them are running, then keep this stop open
                    //otherwise close it.
                    service.stop.isRunning = service.stop.services.Any(s => s.isRunning);
                }
            }
        }
        //this route is already shutdown, so let's say nothing and move along
        else
            Debug.Log("OpenRoute: Route already closed");
    }
    /// <summary>
    /// Re-enables the route
    /// </summary>
    public void OpenRoute()
    {
        //if this route is not running, then start it up again
        if (!isRunning)
        {
            isRunning = true;  //route is running again

            //loop through all the directions in this route
            foreach (Direction direction in directions)
            {
                //loop through every service in this direction
                foreach (Service service in direction.services)
                {
                    service.isRunning = true;      //service is running again
                    // Reopening marks every stop on the route running unconditionally, without
                    // checking its other services.
                    service.stop.isRunning = true;  //the stop is running again
                }
            }
        }
        else
            Debug.Log("OpenRoute: Route already running");
    }

	/// <summary>
	/// Adds the direction to the end of this route's direction array
	/// </summary>
	/// <param name="direction">the Direction to add</param>
	public void AddDirection(Direction direction) {
		// resizes the directions array and add at the end
		if (directions != null)
		{
			// Each add reallocates and copies the array, so adding n items costs O(n²). A null
			// array starts as a one-element array.
			System.Array.Resize<Direction>(ref directions, directions.Length + 1);
			directions[directions.Length - 1] = direction;
		} else
		{
			directions = new Direction[] { direction };
		}
		// The back reference is set on every path, including the first add.
		direction.route = this;			// Set this direction's route
	}

	/// <summary>
	/// Adds a new path to the Route object
	/// </summary>
	/// <param name="path">the new path to add</param>
	public void AddPath(VectorPath path) {
		if (paths != null)
		{
			// Same growth rule as AddDirection. The path gets no back reference.
			System.Array.Resize<VectorPath>(ref paths, paths.Length + 1);
			paths[paths.Length - 1] = path;
		} else
		{
			paths = new VectorPath[] { path };
		}
	}

} 
