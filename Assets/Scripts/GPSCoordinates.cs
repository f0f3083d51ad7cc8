using System.Globalization;

/// <summary>
/// A latitude and longitude in degrees
/// </summary>
[System.Serializable]
public class GPSCoordinates
{
	public double latitude;
	public double longitude;

	public GPSCoordinates(double latitude, double longitude) {
		this.latitude = latitude;
		this.longitude = longitude;
	}

	/// <summary>
	/// Reads "lat,lon", as the agencies file writes it
	/// </summary>
	public GPSCoordinates(string latLon) {
		// A string without a comma throws IndexOutOfRangeException, and anything after a second
		// comma is ignored. The invariant culture keeps "." as the decimal point.
		string[] parts = latLon.Split(',');
		latitude = double.Parse(parts[0], CultureInfo.InvariantCulture);
		longitude = double.Parse(parts[1], CultureInfo.InvariantCulture);
	}
}
