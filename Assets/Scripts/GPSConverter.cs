using UnityEngine;
using System;

/// <summary>
/// Converts GPS coordinates to the map's UCS coordinates: metres east (x) and north (y) of a center
/// </summary>
public static class GPSConverter
{
	/// <summary>
	/// WGS 84 equatorial radius in metres.
	/// </summary>
	public const double earthRadius = 6378137.0;

	public static Vector2 ConvertGPStoUCS(GPSCoordinates point, GPSCoordinates center) {
		double metersPerDegree = earthRadius * Math.PI / 180.0;
		// Equirectangular approximation: a degree of longitude shrinks by the cosine of the
		// center's latitude, so accuracy falls with distance from the center.
		double x = (point.longitude - center.longitude) * metersPerDegree * Math.Cos(center.latitude * Math.PI / 180.0);
		double y = (point.latitude - center.latitude) * metersPerDegree;
		return new Vector2((float)x, (float)y);
	}
}
