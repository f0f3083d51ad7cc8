using UnityEngine;

/// <summary>
/// This object holds information about a single stop/service (From NextBus = "stop" and Transloc = stops)
/// Once loaded, this object needs to be immutable - 
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Stop : GUIObject
{
	public string name;				// stop's name
	public string shortTitle;		// For long names, provide a potential shortTitle (BusTime)
	public string stopId;			// Identifier (BusTime & Transloc)
	public string website;			// more info about this stop
    
    public Vector2 position;        // position coordinates for this stop
	public Service[] services;		// all the services for this Stop, one per direction/route
	public Type type;				// is this stop a plain stop or a station?

    [System.NonSerialized]
    public bool isRunning = true;   // is this route running during festivus?

	//various booleans for local navigation & functions
    public bool isActive;               // This marker is in an active statetype
    [System.NonSerialized]
    public bool isFavorite;             // A summary of all this stops services
    public bool isSelected;             // This marker is currently selected
	
	/// <summary>
	/// Stored as int, stop = 0 and station = 1, so reordering changes saved values.
	/// </summary>
	public enum Type: int {
		stop,
		station
	};

    public Stop()
    {
    }

	public string Name {
		get {
			// Shows shortTitle only when it is set and name has 30 or more characters, e.g. a
			// 35-character name with shortTitle "Main St" gives "Main St". Throws if name is null
			// while shortTitle is set.
			return (string.IsNullOrEmpty(shortTitle) || (name.Length < 30)) ? name : shortTitle;
		}
	}


    /// <summary>
    /// The Agency that this route is part of
    /// </summary>
    public Agency agency { get; set; }


    /// <summary>
    /// Simply add a service/route/direction combination to this stop
    /// </summary>
    /// <param name="service"></param>
	public void AddService(Service service) {
		// resizes the services array and add at the end
		if (services != null)
		{
			System.Array.Resize<Service>(ref services, services.Length + 1);
			services[services.Length - 1] = service;
		} else
		{
			services = new Service[] { service };
		}
		// A null service is already appended when this throws.
		service.stop = this;			// Set this service's stop
	}

} 
