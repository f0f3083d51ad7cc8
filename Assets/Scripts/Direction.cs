using UnityEngine;

/// <summary>
/// This object holds application info for one Direction
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Direction : GUIObject
{
	public string name;				// The Direction name for just a stopNumber
	public string dirTag;			// The system wide unique tag for this Direction - used for merging grouped Service Data objects

	public Service[] services;		// an array of Service objects

	// we should only need these when we are intialized.
	[System.NonSerialized]
	public bool isActive;			// Is this Direction being shown in the map view
	[System.NonSerialized]
	public bool isSelected;			// Is this Direction selected

    public Route route { get; set; }		// What route is this Direction a part of?

    public Direction()
    {
    }

	/// <summary>
	/// This defines the Direction with its dirTag, but doesn't do a whole lot else.
	/// </summary>
	/// <param name="dirTag">the direction's tag</param>
	public Direction(string dirTag) {
		// Only the tag is set; services stays null until the first AddService.
		this.dirTag = dirTag;
    }

	/// <summary>
	/// Adds the service to the end of this Direction's services array
	/// </summary>
	/// <param name="service">the Service to add</param>
	public void AddService(Service service) {
		// resizes the services array and add at the end
		if (services != null)
		{
			// Grows by exactly one slot per call, copying every existing entry each time.
			System.Array.Resize<Service>(ref services, services.Length + 1);
			services[services.Length - 1] = service;
		} else
		{
			services = new Service[] { service };
		}
		// Runs in both branches; a null service is stored first and then throws here.
		service.direction = this;			// Set this service's Direction
	}

} 
