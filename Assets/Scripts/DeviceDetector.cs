using UnityEngine;

/// <summary>
/// What kind of device this is, from the Screen and SystemInfo
/// </summary>
public static class DeviceDetector
{
	public enum PerformanceLevel { high, medium, low }

	/// <summary>
	/// GUI scale from 1 (160 dpi) to 4 (640 dpi); the GUI skin is made for 4
	/// </summary>
	public static float scaleFactor {
		// Rounds to the nearest multiple of 160 dpi: 326 dpi gives 2, and an unknown dpi of 0
		// clamps to 1.
		get { return Mathf.Clamp(Mathf.RoundToInt(Screen.dpi / 160f), 1, 4); }
	}

	public static PerformanceLevel preformanceLevel {
		get {
			// systemMemorySize is in megabytes.
			if (SystemInfo.systemMemorySize >= 2048)
				return PerformanceLevel.high;
			if (SystemInfo.systemMemorySize >= 1024)
				return PerformanceLevel.medium;
			return PerformanceLevel.low;
		}
	}

	/// <summary>
	/// The iOS version, as in "iPhone OS 7.0"; 0 on other systems
	/// </summary>
	public static float iOSVersion {
		get {
			string os = SystemInfo.operatingSystem;
			float version;
			// Takes the first word after the 10-character prefix and parses it with the invariant
			// culture, so "." is the decimal point in every locale. A three-part version such as
			// "7.0.4" does not parse and gives 0.
			if (os.StartsWith("iPhone OS ") && float.TryParse(os.Substring(10).Split(' ')[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out version))
				return version;
			return 0;
		}
	}

	public static int shortSide {
		get { return Mathf.Min(Screen.width, Screen.height); }
	}

	/// <summary>
	/// A short side of 3.5 inches or more (7" tablets and up)
	/// </summary>
	public static bool isTablet {
		// Screen.dpi is 0 when unknown, which yields false instead of dividing by zero.
		get { return Screen.dpi > 0 && shortSide / Screen.dpi >= 3.5f; }
	}

	public static bool isLandscape {
		get { return Screen.width > Screen.height; }
	}

	/// <summary>
	/// The banner ad's height in pixels
	/// </summary>
	public static int bannerSize {
		// For example, a phone at scale 2 gets 100 pixels and a tablet at scale 2 gets 180.
		get { return (isTablet ? 90 : 50) * (int)scaleFactor; }
	}
}
