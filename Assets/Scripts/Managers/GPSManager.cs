/*
 * Runs one location search on the device through Unity's location service and reports the result
 * through the static onNewLocation and onFailed events. GetGPSLocation starts the coroutine, which
 * reads a fix about once a second, converts it to map units around gpsCenter, and fires
 * onNewLocation only when the position or accuracy changes. The search ends when accuracy drops
 * below 50 m or a shared budget of about 20 one-second waits runs out, and then stops the service.
 * The public fields hold the search state, and other components read them each frame through the
 * static instance.
 */
using UnityEngine;
using System.Collections;

public class GPSManager : MonoBehaviour
{
	public static GPSManager instance;
	[System.NonSerialized]
	public bool findingLocation;
	[System.NonSerialized]
	public bool locationFound;
	[System.NonSerialized]
	public bool timedOut;	
	[System.NonSerialized]
	public int accuracy;		
	[System.NonSerialized]
	public GPSCoordinates gpsCenter = new GPSCoordinates(0, 0);	
	[System.NonSerialized]
	public GPSCoordinates gpsLocation = new GPSCoordinates(0, 0);	
	[System.NonSerialized]
	public Vector2 ucsLocation = Vector2.zero;
	public delegate void gpsLocationHandler(Vector2 location, GPSCoordinates coordinates, float accuracy, bool offGrid);
	/// <summary>
	/// didTimeOut is true when either wait loop ran out; noGPS is true only when location services
	/// are disabled or the app runs in the editor; both false means the service reported Failed.
	/// </summary>
	public delegate void gpsFailHandler(bool didTimeOut, bool noGPS);
	public static event gpsLocationHandler onNewLocation;
	public static event gpsFailHandler onFailed;
	
	void  Awake()
	{
		instance = this;
	}
	void  Start()
	{
	}
	
	void  Update()
	{
	}

	public void  GetGPSLocation()
	{
		// Calls while a search is already running start a coroutine that exits at once through the
		// findingLocation guard.
		StartCoroutine(GetGPSLocationEnum());
	}
	
	IEnumerator GetGPSLocationEnum()
	{
		print ("Start Updating Location");
		// Guard against overlapping searches; a second call while findingLocation is true just
		// ends.
		if (!findingLocation)
		{
			GUIManager.instance.ShowMessage("Searching for GPS location...", 3);
			// One budget of waits shared by startup and polling: if startup takes 5 seconds, the
			// polling loop below gets only the remaining 15 reads.
			int maxWait = 20;
			locationFound = false;
			findingLocation = true;	
			ucsLocation = Vector2.zero;
			// Start from a coarse 1000 m so the first real reading counts as a change and is
			// reported.
			accuracy = 1000;
			Vector2 newLocation = ucsLocation;
			int newAccuracy = accuracy;
			// The editor always takes this path, so the failure event fires with noGPS set.
			if (!Input.location.isEnabledByUser || Application.isEditor)
			{
				Debug.Log("Location Services Not enabled");
				if (onFailed != null) { onFailed(false, true); }
				StopUpdatingLocation(); yield break;
			}
			// Asks for about 30 m desired accuracy and updates every 10 m of movement.
			Input.location.Start(30, 10);
			maxWait = 20;
			while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
			{
				Debug.Log("Location Services Initializing...");
				maxWait--;
				yield return new WaitForSeconds(1);
			}
			// Reaching zero here means the service never left Initializing within the budget.
			if (maxWait < 1)
			{				
				Debug.Log("GPS Initialization Timed out");
				timedOut = true;
				if (onFailed != null) { onFailed(true, false); }
				StopUpdatingLocation(); yield break;
			}
			if (Input.location.status == LocationServiceStatus.Failed)
			{
				Debug.Log("Unable to determine device location");
				if (onFailed != null) { onFailed(false, false); }
				StopUpdatingLocation(); yield break;
			}
			// Continues with whatever maxWait the startup loop left, and stops early if the
			// service leaves the Running state.
			while (maxWait > 0 && Input.location.status == LocationServiceStatus.Running)
			{					
				newAccuracy = (int)Input.location.lastData.horizontalAccuracy;
				gpsLocation = new GPSCoordinates(Input.location.lastData.latitude, Input.location.lastData.longitude);
				newLocation = GPSConverter.ConvertGPStoUCS(gpsLocation, gpsCenter);
				// Listeners are notified only on change, so repeated identical fixes cause no
				// events.
				if (newLocation != ucsLocation || newAccuracy != accuracy)
				{
					locationFound = true;
					ucsLocation = newLocation;
					accuracy = newAccuracy;
					// A fix is off-grid when it lies farther from the map origin than the camera's
					// highest zoom plus 500 units.
					bool offGrid = Vector2.Distance(ucsLocation, Vector2.zero) > CameraController.instance.maxZoomHeight + 500;
					if (onNewLocation != null)
					{						
						onNewLocation(ucsLocation, gpsLocation, accuracy, offGrid);
					}
				}
				// Zero is excluded because it is not treated as a valid accuracy; any value from 1
				// to 49 ends the search as good enough.
				if (accuracy < 50 && accuracy > 0)
				{
					findingLocation = false;
					break;
				}
				maxWait--;
				yield return new WaitForSeconds(1);
			}
			// A timeout is reported here only when the last accuracy is still worse than the 1000
			// m starting value.
			if ((maxWait < 1) && accuracy > 1000)
			{
				timedOut = true;
				if (onFailed != null) { onFailed(true, false); }
			}	
		}		
		else { yield break; }
		findingLocation = false;
		StopUpdatingLocation();
		Debug.Log("finished sucessfully updating Location");
	}
	
	public void  StopUpdatingLocation()
	{
		// Also called on each failure path, so the findingLocation guard is released before the
		// coroutine exits.
		findingLocation = false;
		Input.location.Stop();
	}	
}
