using UnityEngine;

/// <summary>
/// This object holds information about a single bus at a single point in time
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Bus : GUIObject
{
	public string name;                 // vehicle's public id
    public string busId;                // bus identifier
	public string routeTag;				// route this bus is operating on
	public string dirTag;				// direction this bus is traveling in
	public int secsSinceReport;			// how many seconds since this report from AvL
	public float timeOfReport;			// at what time (relatively) was this report was made
	public bool predictable;            // can arrivals of this bus be predicted?
	public int heading;					// current heading of this bus (degrees)
    public float speed;					// current speed (metres per second)
  
    public Route route;                    // route this bus is serving
    public Direction direction;            // direction this bus is traveling in

    /// <summary>
    /// The attribute applies only to objectNumber, so this index is never written to file and reads
    /// as zero on a loaded copy; the fields below it are still saved.
    /// </summary>
    [System.NonSerialized]
    public int objectNumber;            // this is this bus's index number as set by the ServiceData
    public Vector2 position;			// latitude/longitude of current position
    public bool isActive;				// we use this to determine whether the bus is on selected route/dir
    public bool isSelected;				// have we tapped on this bus recently?
    public bool stillExists;			// this is used to determine which buses are gone - we delete them
    public bool isFavorite;				// is this bus a favorite
    public bool checkingIn;             // are we in midst of a check-in from this bus
    public bool isCheckedIn;            // has this bus been checked in

    /// <summary>
    /// Set in the field initializer so every Bus, including one made by the empty constructor,
    /// starts with a non-null details object.
    /// </summary>
    public GUIObject busDetails = new GUIObject();     //contains a reference to the "details" image and text

    public Bus()
    {
    }
} 
