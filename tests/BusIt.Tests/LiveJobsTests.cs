/*
 * Exercises live data for both agency APIs: buses from the vehicles feed, stop predictions, a
 * favourite kept across a restart, alerts with tweets, and launch and location reports. The
 * helpers write each feed in the form its agency's API uses, XML for metro and JSON for campus,
 * with vehicle positions given in metres from the agency centre. Poll swaps a served file and then
 * runs past the next 15 s poll. Load serves one bus before starting so the route is running, and
 * Select opens the second stop of the first route, the stop whose predictions file Predictions
 * names.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class LiveJobsTests
{
	internal const string NB = "Harbor City Metro", TL = "Campus Shuttle", Unavailable = "Predictions Unavilable.";

	/// <summary>
	/// The tag of the one route each test uses: 1 for metro and 4001 for the campus loop.
	/// </summary>
	internal static string R(string agency) { return agency == NB ? "1" : "4001"; }

	internal static string Vehicles(string agency) { return agency == NB ? App.NBVehicles : App.TLVehicles; }

	// the agency's vehicles feed: "id:route:x,y" in metres east and north of its centre
	internal static string Feed(string agency, params string[] vehicles) {
		bool nb = agency == NB;
		GPSCoordinates c = nb ? App.NB : App.TL;
		string all = string.Join(nb ? "" : ",", vehicles.Select(v => {
			// Splitting on both ':' and ',' gives id, route, x and y, so 71:1:400,0 is bus 71 on
			// route 1, 400 m east.
			string[] f = v.Split(':', ',');
			// 111319.49 equals 6378137·π/180, metres per degree, and longitude degrees are widened
			// by 1/cos(latitude). So 400 m east of metro adds about 0.0045 degrees of longitude.
			double lat = c.latitude + int.Parse(f[3]) / 111319.49, lon = c.longitude + int.Parse(f[2]) / 111319.49 / Math.Cos(c.latitude * Math.PI / 180);
			// Metro vehicles get the direction tag route + _out, which matches route 1's 1_out.
			return nb ? App.Vehicle(f[0], f[1], f[1] + "_out", lat, lon) : "{\"vehicle_id\":\"" + f[0] + "\",\"call_name\":\"12\",\"heading\":0,\"location\":{\"lat\":" + lat + ",\"lng\":" + lon
				+ "},\"tracking_status\":\"up\",\"last_updated_on\":\"2026-12-10T11:59:40+00:00\",\"speed\":20.5,\"route_id\":\"" + f[1] + "\"}";
		}));
		// Metro vehicles are joined without a separator inside the XML body, while campus ones
		// form a JSON array keyed by agency tag. With no vehicles the data object stays empty.
		return nb ? App.Body(all) : "{\"generated_on\":\"2026-12-10T12:00:00+00:00\",\"data\":{" + (all == "" ? "" : "\"campus-tl\":[" + all + "]") + "}}";
	}

	internal static string Buses(Agency a) {
		// Sorted by id and rounded to whole metres, for example 71@400,0 72@0,300.
		return string.Join(" ", a.buses.OrderBy(b => b.busId).Select(b => b.busId + "@" + Mathf.RoundToInt(b.position.x) + "," + Mathf.RoundToInt(b.position.y)));
	}

	/// <summary>Serves the file (removes it if null) and runs to after the next 15 s poll.</summary>
	internal static void Poll(App app, string path, string body) {
		if (body == null) app.Remove(path); else app.Serve(path, body);
		Host.Run(15);
	}

	internal static Agency Load(App app, string agency) {
		// One bus on the test route, so the route is running once loaded.
		app.Serve(Vehicles(agency), Feed(agency, "71:" + R(agency) + ":400,0"));
		app.Start();
		return app.LoadAgency(agency);
	}

	// predictions for stop X002 of the first route, as the user selects it in the route list
	internal static string Predictions(string agency) {
		// Stops 1002 and 2002 are the second services of each agency's first route, the ones
		// Select picks.
		return agency == NB ? App.Feed + "command=predictions&a=metro-nb&r=1&s=1002" : App.TLArrivals + "agencies=campus-tl&routes=4001&stops=2002";
	}

	internal static string Pred(string agency, params int[] minutes) {
		// For metro, one prediction element per minute value; no minutes gives an empty body.
		if (agency == NB)
			return App.Body(minutes.Length == 0 ? "" : "<predictions><direction>" + string.Concat(minutes.Select(m => "<prediction minutes=\"" + m + "\"/>")) + "</direction></predictions>");
		// Campus arrivals are written at 12:MM against generated_on 12:00, so each lies m minutes
		// ahead; 3 gives 12:03.
		return "{\"generated_on\":\"2026-12-10T12:00:00+00:00\",\"data\":[" + (minutes.Length == 0 ? "" : "{\"arrivals\":["
			+ string.Join(",", minutes.Select(m => "{\"arrival_at\":\"2026-12-10T12:" + m.ToString("00") + ":00+00:00\"}")) + "]}") + "]}";
	}

	internal static Service Select(App app, Agency a) {
		Route route = a.routes[0];
		// The second service of the first direction: Stop 1002 for metro, Stop 2002 for the campus
		// loop.
		Service service = route.directions[0].services[1];
		app.Click("nb_listIconOff");
		app.Click(route.name);
		app.Click(service.stop.Name);
		return service;
	}

	[Theory, InlineData(NB), InlineData(TL)]
	public void LiveBusesAreAddedMovedAndRemovedAndTheirRouteClosesAndReopens(string agency)
	{
		using (App app = new App()) {
			string r = R(agency), path = Vehicles(agency);
			// Two buses: 71 sits 400 m east of the centre and 72 sits 300 m north.
			app.Serve(path, Feed(agency, "71:" + r + ":400,0", "72:" + r + ":0,300"));
			app.Start();
			Agency a = app.LoadAgency(agency);
			Route route = a.routes.First(x => x.routeTag == r);
			Assert.Equal("71@400,0 72@0,300", Buses(a));

			app.Serve(path, Feed(agency, "71:" + r + ":800,0"));
			App.CommaLocale(() => { // the feed's decimals keep their dots
				Host.Run(12); // to just before the next poll
				float x = a.buses[0].position.x;
				// Steps frame by frame, at most 300 times, until bus 71's x changes, to catch it
				// between its old and new positions.
				for (int i = 0; i < 300 && a.buses[0].position.x == x; i++)
					Host.Step();
				// Once moving, the bus must be at least half a metre past its start and short of
				// 800, so it is animated rather than jumped.
				Assert.InRange(a.buses[0].position.x, x + 0.5f, 799); // on its way
				Host.Run(2);
			});
			Assert.Equal("71@800,0", Buses(a));

			// An empty feed removes every bus, closing the route and bringing up the no-routes
			// message.
			Poll(app, path, Feed(agency));
			Assert.Equal("", Buses(a));
			Assert.False(route.isRunning);
			Assert.True(App.Shows("No routes appear to be currently running."));
			app.Click("Show Closed Routes");
			app.Click("nb_listIconOff");
			Assert.True(App.Shows(route.name)); // listed though closed

			app.Serve(path, Feed(agency, "73:" + r + ":0,300"));
			Host.Run(12); // past the next poll
			Assert.True(route.isRunning);
			Assert.Equal("73@0,300", Buses(a));
			Assert.Empty(Host.Errors);
		}
	}

	[Theory, InlineData(NB), InlineData(TL)]
	public void PredictionsOfTheSelectedStopServiceAreShown(string agency)
	{
		using (App app = new App()) {
			string path = Predictions(agency);
			app.Serve(path, Pred(agency, 3, 9));
			Agency a = Load(app, agency);
			Select(app, a);
			// Minutes 3 and 9 are joined as 3 Min, 9 Min.
			Assert.True(App.Shows("3 Min, 9 Min"));
			Poll(app, path, Pred(agency, 0));
			// 0 minutes reads as Arriving.
			Assert.True(App.Shows("Arriving"));
			Poll(app, path, Pred(agency));
			// An answer with no predictions shows Unavailable.
			Assert.True(App.Shows(Unavailable));
			Poll(app, path, null);
			// Removing the file makes the request fail, and its 404 status is shown.
			Assert.True(App.Shows("404 Not Found"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void AFavouriteStopServiceIsKeptAcrossARestart()
	{
		using (App app = new App()) {
			Service service = Select(app, Load(app, NB));
			app.Click("nb_favIconOff");
			Assert.True(service.isFavorite);
			// After a restart with 4 s, the favourite must come back from saved data, so only Stop
			// 1002 is listed under route 1.
			app.Start(4);
			app.Click("nb_listIconOff");
			app.Click("FAVORITES");
			app.Click("1 California");
			Assert.True(App.Shows("Stop 1002"));
			Assert.False(App.Shows("Stop 1001"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void AlertsAndTweetsAreShownAndATweetsLinkOpens()
	{
		using (App app = new App()) {
			// Metro's messages feed carries one alert, and the tweets answer is for the account
			// named in the standard startup.
			app.Serve(App.Feed + "command=messages&a=metro-nb", App.Body("<route><message><text>Detour on Pier Road.</text></message></route>"));
			app.Serve(App.Tweets, "[{\"created_at\":\"Wed Dec 09 08:15:00 +0000 2026\",\"id_str\":\"1\",\"text\":\"Route 1 late, see http://metro.example/late\",\"source\":\"web\",\"truncated\":false,\"favorited\":false,\"retweeted\":false}]");
			Load(app, NB);
			app.Click("nb_alertsOff");
			app.Click("harbormetro");
			app.Click(NB);
			Assert.True(App.Shows("Detour on Pier Road."));
			// The tweet is clicked where it is visible on screen, so its link opens.
			Rect tweet = Host.Controls.First(c => c.text.Contains("Route 1 late")).visibleRect;
			Host.Click(tweet.center.x, tweet.center.y);
			Host.Step();
			Assert.Equal(new[] { "http://metro.example/late" }, Host.OpenedURLs);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LaunchAndLocationReportsReachTheServer()
	{
		using (App app = new App()) {
			// The launch and location files are served at the exact queries the app is expected to
			// send, with this device's id and metro's tag.
			string report = "busit-data.example/busit_api/220/set_", query = "udid=" + SystemInfo.deviceUniqueIdentifier + "&agency=metro-nb";
			app.Serve(report + "launch.php/" + query, "OK");
			// The location query carries the GPS fix set below, 37.75 and -122.4375, with
			// showLocation=0.
			app.Serve(report + "location.php/" + query + "&lat=37.75&lon=-122.4375&showLocation=0", "OK");
			Agency a = Load(app, NB);
			Assert.True(App.Logged("Launch message Sent to BELTAZO"));
			Host.SetGPS(37.75, -122.4375, 10);
			app.Click("nb_locationIconOff", 3);
			App.CommaLocale(() => { a.SendLocation(); Host.Run(1); }); // the app never calls it; the query keeps dots
			Assert.True(App.Logged("Location message Sent to BELTAZO"));
			Assert.Contains(app.Server.Requests, u => u.StartsWith("https://" + report + "location.php?")); // encrypted
			Assert.Empty(Host.Errors);
		}
	}
}
