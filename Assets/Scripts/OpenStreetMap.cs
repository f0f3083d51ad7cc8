using UnityEngine;
using System;

/// <summary>
/// Slippy map zoom levels: metres per pixel = 156543.034 * cos(latitude) / 2^zoom
/// </summary>
public static class OpenStreetMap
{
	static double MetersPerPixel(double zoom, GPSCoordinates center) {
		return 156543.034 * Math.Cos(center.latitude * Math.PI / 180.0) / Math.Pow(2, zoom);
	}

	/// <summary>
	/// The camera height (orthographic half-height in metres) at which a screen of screenHeight pixels shows this zoom level
	/// </summary>
	public static float ZoomToHeight(int zoom, GPSCoordinates center, int screenHeight) {
		// A half-height, hence the divide by 2. Example: zoom 8 at the equator with 1000 pixels
		// gives 611.5 * 500 ≈ 305748 metres.
		return (float)(MetersPerPixel(zoom, center) * screenHeight / 2.0);
	}

	/// <summary>
	/// The zoom level shown at this camera height
	/// </summary>
	public static int HeightToZoom(float height, GPSCoordinates center, int screenHeight) {
		// screenHeight must be non-zero.
		double metersPerPixel = height * 2.0 / screenHeight;
		// Worked example: at the equator, 156543.034 / 611.5 ≈ 256 = 2^8, so zoom 8. Heights
		// between levels round to the nearest level.
		return (int)Math.Round(Math.Log(MetersPerPixel(0, center) / metersPerPixel, 2));
	}
}
