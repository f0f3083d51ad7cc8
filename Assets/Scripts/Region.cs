using UnityEngine;

/// <summary>
/// This object holds information about a single Region, which is a collection of agencies
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Region : GUIObject
{
	public string name;			// name of the region
	// we should only need these when we are intialized.
	[System.NonSerialized]
	public bool isSelected = true;		// Is this Region selected
    [System.NonSerialized]
    public bool isActive = true;		// Is this Region's preference selected
	public Agency[] agencies;			// an array of Agency objects

	/// <summary>
	/// Adds the Agency to the end of this region's agencies array
	/// </summary>
	/// <param name="agency">the Agency to add</param>
	public void AddAgency(Agency agency) {
		// resizes the agency array and add at the end
		if (agencies != null) {
			// Grows by one slot per call, copying all existing agencies each time.
			System.Array.Resize <Agency> (ref agencies, agencies.Length + 1);
			agencies[agencies.Length - 1] = agency;
		} else {
			agencies = new Agency[] { agency };
		}
		// A null agency is already in the array when this throws.
		agency.region = this;			// set this agency's region
	}

} 
