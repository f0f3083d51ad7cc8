/*
 * Sets up one app run per test. A fresh temporary folder holds a web directory, whose files answer
 * the app's requests by host and path, and a data directory the app saves to. The static builders
 * write startup, bundle and vehicle answers as JSON or XML, placing stops and paths in metres
 * around an agency centre, and the constructor serves the standard metro and campus set unless
 * told not to. A file must be served before Start for the app to see it at start, later Serve
 * calls change what the next poll reads, and calling Start again plays the scene anew over the
 * same data directory. Click, Shows and LoadAgency find on-screen controls by text or image name,
 * and Dispose deletes the whole folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// the stand-in holds one scene at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The app as example/ plays it, with the web services stand-in serving this test's own response files.
/// </summary>
public class App : IDisposable
{
	/// <summary>
	/// Targets are written without a scheme; Serve turns each into a file path under Web.
	/// </summary>
	public const string Startup = "valvavo.com/busit_api/220/set_startup.php";
	public const string Bundles = "busit-data.example/busit_abs/220/Android/";
	public const string Feed = "webservices.nextbus.com/service/publicXMLFeed/";
	public const string NBVehicles = Feed + "command=vehicleLocations&a=metro-nb";
	public const string TLVehicles = "busit-data.example/busit_api/transloc/get_tl_vehicles.php/agencies=campus-tl";
	public const string TLArrivals = "transit-api.example/busit_api/transloc/get_tl_arrival-estimates.php/";
	public const string Tweets = "busit-data.example/busit_api/220/get_twitter.php/screen_name=harbormetro";
	public const string Ads = "ads.example/busit_api/220/get_networks.php";

	// agency centres; bundles place stops in metres around them
	public static readonly GPSCoordinates NB = new GPSCoordinates(37.7749, -122.4194), TL = new GPSCoordinates(38.9869, -76.9426);

	/// <summary>
	/// Each agency gets a box of ±0.01 degrees of latitude and ±0.013 degrees of longitude around
	/// c. Version defaults to 1, the version the standard startup uses, and twitter names the
	/// account whose tweets the Tweets file answers for.
	/// </summary>
	public static string AgencyJson(string tag, string title, string region, string api, GPSCoordinates c, int version = 1, string twitter = "") {
		return "{\"tag\":\"" + tag + "\",\"title\":\"" + title + "\",\"shortTitle\":\"\",\"regionTitle\":\"" + region + "\",\"twitter\":\"" + twitter + "\",\"website\":\"\",\"version\":" + version
			+ ",\"gpsCenter\":\"" + c.latitude + "," + c.longitude + "\",\"gpsMin\":\"" + (c.latitude - 0.01) + "," + (c.longitude - 0.013)
			+ "\",\"gpsMax\":\"" + (c.latitude + 0.01) + "," + (c.longitude + 0.013) + "\",\"apiType\":\"" + api + "\",\"isEnabled\":\"True\"}";
	}

	/// <summary>
	/// The settings entry's androidLink is what Rate Bus it! opens, as AppJobsTests checks;
	/// currentTime and user counts are fixed.
	/// </summary>
	public static string StartupJson(params string[] agencies) {
		return "{\"currentTime\":\"2026-12-10 12:00:00\",\"user\":{\"launchCount\":5,\"daysUsed\":3},\"agencies\":[" + string.Join(",", agencies) + "],\"settings\":[{\"androidLink\":\"market://details?id=busit\"}]}";
	}

	public static readonly string StandardStartup = StartupJson(
		AgencyJson("metro-nb", "Harbor City Metro", "California", "nextbus", NB, 1, "harbormetro"),
		AgencyJson("campus-tl", "Campus Shuttle", "Maryland", "transloc", TL));

	// route: tag, name, path points "x,y x,y", directions "dirTag:Name:stop,stop;..."
	public static string RouteJson(GPSCoordinates c, string tag, string name, string points, string directions) {
		// Each x,y pair becomes a point, so -1000,0 0,0 gives {x:-1000,y:0} and {x:0,y:0}.
		string pts = string.Join(",", points.Split(' ').Select(p => "{\"x\":" + p.Split(',')[0] + ",\"y\":" + p.Split(',')[1] + "}"));
		// Directions are split on ';' and each one on ':' into tag, name and stop list. For
		// example, 1_out:Outbound:1001,1002 gives direction Outbound with tag 1_out and services
		// named Stop 1001 and Stop 1002, each using the id as both stopId and stopTag.
		string dirs = string.Join(",", directions.Split(';').Select(d => {
			string[] f = d.Split(':');
			return "{\"name\":\"" + f[1] + "\",\"dirTag\":\"" + f[0] + "\",\"services\":[" + string.Join(",", f[2].Split(',').Select(s => "{\"name\":\"Stop " + s + "\",\"stopId\":\"" + s + "\",\"stopTag\":\"" + s + "\"}")) + "]}";
		}));
		// The route's box repeats AgencyJson's ±0.01 and ±0.013 degrees, and colour and type are
		// the same for every route.
		return "{\"name\":\"" + name + "\",\"routeTag\":\"" + tag + "\",\"color\":{\"r\":0.9,\"g\":0.1,\"b\":0.1,\"a\":1},\"gpsMin\":{\"latitude\":" + (c.latitude - 0.01) + ",\"longitude\":" + (c.longitude - 0.013)
			+ "},\"gpsMax\":{\"latitude\":" + (c.latitude + 0.01) + ",\"longitude\":" + (c.longitude + 0.013) + "},\"directions\":[" + dirs + "],\"paths\":[{\"points\":[" + pts + "]}],\"type\":3}";
	}

	// stops: "id:x,y id:x,y"
	public static string BundleJson(string tag, string stops, params string[] routes) {
		// Each id:x,y becomes a stop named Stop id at that position, so 1002:0,0 is Stop 1002 at
		// the centre; the name matches the services RouteJson makes for the same id.
		string s = string.Join(",", stops.Split(' ').Select(st => { string[] f = st.Split(':'); return "{\"name\":\"Stop " + f[0] + "\",\"stopId\":\"" + f[0] + "\",\"position\":{\"x\":" + f[1].Split(',')[0] + ",\"y\":" + f[1].Split(',')[1] + "}}"; }));
		// The whole bundle is a single object keyed by the agency tag.
		return "{\"" + tag + "\":{\"routes\":[" + string.Join(",", routes) + "],\"stops\":[" + s + "]}}";
	}

	// Harbor City Metro: route 1 along x with stops 1001-1003, route 2 along y through 1002, route 3 diagonal (no buses)
	public static readonly string NBBundle = BundleJson("metro-nb", "1001:-1000,0 1002:0,0 1003:1000,0 1004:0,-1000 1005:0,1000 1006:-700,-700 1007:700,700",
		RouteJson(NB, "1", "1 California", "-1000,0 0,0 1000,0", "1_out:Outbound:1001,1002,1003"),
		RouteJson(NB, "2", "2 Mission", "0,-1000 0,0 0,1000", "2_north:Northbound:1004,1002,1005"),
		RouteJson(NB, "3", "3 Harbor Express", "-700,-700 0,0 700,700", "3_pier:To Pier 39:1006,1007"));

	// Campus Shuttle: one loop
	public static readonly string TLBundle = BundleJson("campus-tl", "2001:-500,-500 2002:500,-500 2003:500,500 2004:-500,500",
		RouteJson(TL, "4001", "Campus Loop", "-500,-500 500,-500 500,500 -500,500 -500,-500", "loop:Clockwise:2001,2002,2003,2004"));

	/// <summary>
	/// Every vehicle reports 10 s since its last report and 20 km/h, heading 90 unless given.
	/// </summary>
	public static string Vehicle(string id, string route, string dir, double lat, double lon, int heading = 90) {
		return "<vehicle id=\"" + id + "\" routeTag=\"" + route + "\" dirTag=\"" + dir + "\" lat=\"" + lat + "\" lon=\"" + lon + "\" secsSinceReport=\"10\" predictable=\"true\" heading=\"" + heading + "\" speedKmHr=\"20\"/>";
	}

	/// <summary>
	/// Body("") is a vehicles feed with no vehicles, which tests use to leave every route without a
	/// running bus.
	/// </summary>
	public static string Body(string inner) { return "<?xml version=\"1.0\" encoding=\"utf-8\" ?><body copyright=\"NextBus\">" + inner + "</body>"; }

	/// <summary>
	/// Bus 5501 on route 1 sits 0.005 degrees east of the centre, and 5502 on route 2 sits 0.004
	/// degrees north with heading 0.
	/// </summary>
	public static readonly string NBVehiclesXml = Body(Vehicle("5501", "1", "1_out", NB.latitude, NB.longitude + 0.005) + Vehicle("5502", "2", "2_north", NB.latitude + 0.004, NB.longitude, 0));

	/// <summary>
	/// Web and Data are siblings under one root, which Dispose removes through Web's parent.
	/// </summary>
	public readonly string Web, Data;
	/// <summary>
	/// Set on each Start; tests read its Requests to see which URLs the app asked for.
	/// </summary>
	public WebServer Server;

	public App(bool standardData = true) {
		// A new GUID per App keeps each test's files apart.
		string root = Path.Combine(Path.GetTempPath(), "busit-test-" + Guid.NewGuid().ToString("N"));
		Web = Path.Combine(root, "web");
		Data = Path.Combine(root, "data");
		Directory.CreateDirectory(Web);
		Directory.CreateDirectory(Data);
		// Device state is reset here rather than in Start, so a restart keeps whatever a test set,
		// such as GPS or internet.
		Host.EchoLog = false;
		Host.SetScreen(720, 1280, 320);
		Host.SetInternet(true);
		Host.GPSOff();
		// Clears Unity's asset bundle cache so bundles downloaded in an earlier test are not
		// reused in place of this test's files.
		Caching.CleanCache();
		// Passing false serves nothing, so each request stays unanswered until a test serves it.
		if (standardData) {
			Serve(Startup, StandardStartup);
			Serve(Bundles + "metro-nb.unity3d", NBBundle);
			Serve(Bundles + "campus-tl.unity3d", TLBundle);
			Serve(NBVehicles, NBVehiclesXml);
		}
	}

	/// <summary>Writes the response for http://HOST/PATH, or with a query: "HOST/PATH/k=v&amp;k=v".</summary>
	public void Serve(string hostPath, string body) {
		// A query form keeps its k=v&k=v part as the last path segment, so NBVehicles becomes the
		// file command=vehicleLocations&a=metro-nb under the feed's folders.
		string file = Path.Combine(Web, hostPath);
		// The host and path folders are created first because WriteAllText needs them to exist.
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		File.WriteAllText(file, body);
	}

	/// <summary>
	/// Deleting the file makes the next request for it fail, which the predictions test expects to
	/// show as 404 Not Found.
	/// </summary>
	public void Remove(string hostPath) { File.Delete(Path.Combine(Web, hostPath)); }

	/// <summary>Starts the app, or starts it again with what it saved: a restart.</summary>
	public App Start(float seconds = 2) {
		// Each call starts a new web server and replaces Server.
		Server = BusItScene.StartWeb(Web);
		BusItScene.Play(Data);
		// Runs the given seconds of app time so startup requests and loads can finish before the
		// test checks anything.
		Host.Run(seconds);
		return this;
	}

	/// <summary>Runs the action with the device's locale set to one that writes decimals with a comma.</summary>
	public static void CommaLocale(Action action) {
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
		// The previous culture is restored in finally even if the action throws, so a failing
		// assertion leaves later tests with the usual locale.
		try { action(); } finally { CultureInfo.CurrentCulture = culture; }
	}

	public void Click(string textOrImage, float seconds = 1) {
		// When no control has that text or image, the test fails with the list of current
		// controls.
		Assert.True(Host.ClickText(textOrImage), "no control " + textOrImage + " in:\n" + string.Join("\n", Host.Controls));
		// One step follows the click, then the given seconds of run time, so effects that take
		// frames or requests have happened before the next check.
		Host.Step();
		Host.Run(seconds);
	}

	/// <summary>
	/// Strips markup tags, so &lt;b&gt;Arriving&lt;/b&gt; compares equal to Arriving; null stays
	/// null.
	/// </summary>
	static string Plain(string text) { return text == null ? null : Regex.Replace(text, "<[^>]+>", ""); }

	public static bool Shows(string text) {
		// A control counts if it is visible or has no rectangle, and it matches by raw text,
		// stripped text or image name.
		return Host.Controls.Any(c => (c.visible || !c.hasRect) && (c.text == text || Plain(c.text) == text || c.image == text));
	}

	/// <summary>
	/// Matches any log line that contains the text, not only whole lines.
	/// </summary>
	public static bool Logged(string text) { return Host.Logs.Any(l => l.Contains(text)); }

	/// <summary>Opens the agency list, opens the agency and clicks Load, as a user does.</summary>
	public Agency LoadAgency(string title, float seconds = 3) {
		Click("nb_listIconOff", 1);
		// When the Load button already shows, the agency page is open and clicking the title is
		// skipped.
		if (!Shows("Load"))
			Click(title);
		Click("Load", seconds);
		// On failure the message carries all logs and controls to show why the agency did not
		// load.
		Assert.True(AgencyManager.instance.activeAgencies.Any(a => a.name == title), string.Join("\n", Host.Logs) + string.Join("\n", Host.Controls));
		return AgencyManager.instance.activeAgencies.First(a => a.name == title);
	}

	public void Dispose() {
		// An IOException during cleanup is ignored so a test's result does not depend on deleting
		// its folder.
		try { Directory.Delete(Path.GetDirectoryName(Web), true); } catch (IOException) { }
	}
}
