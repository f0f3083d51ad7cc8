/*
 * Checks how the agency list from the startup answer is applied: renamed and added agencies,
 * version bumps that reload an agency that is already loaded, filtering the agency and stop lists
 * by menu and search text, loading a second agency whose area overlaps the first, and a bundle
 * that cannot be fetched. Each test builds an App and either relies on its standard answers or
 * serves its own startup, bundle and vehicle files before Start, so the app reads them when it
 * asks. It then drives the UI by control text and checks AgencyManager's state. A second Start on
 * the same App is a restart that keeps the saved data folder.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AgencyRulesTests
{
	// metro's next version: route 3 gone, route 9 added
	static readonly string NewBundle = App.BundleJson("metro-nb", "1001:-1000,0 1002:0,0 1003:1000,0 1009:0,500",
		App.RouteJson(App.NB, "1", "1 California", "-1000,0 0,0 1000,0", "1_out:Outbound:1001,1002,1003"),
		App.RouteJson(App.NB, "9", "9 Night Owl", "0,0 0,500", "9_out:Outbound:1002,1009"));

	// Bay Ferry: beside metro, so their areas overlap
	static readonly GPSCoordinates BayCenter = new GPSCoordinates(App.NB.latitude + 0.009, App.NB.longitude);

	/// <summary>
	/// Metro comes at the given version and campus under the given title, followed by any extra
	/// agency entries. A metro version above the one last loaded leads the app to fetch metro's
	/// bundle again, as the first test checks.
	/// </summary>
	static string Startup(int metroVersion, string campusTitle, params string[] more) {
		return App.StartupJson(new[] { App.AgencyJson("metro-nb", "Harbor City Metro", "California", "nextbus", App.NB, metroVersion), App.AgencyJson("campus-tl", campusTitle, "Maryland", "transloc", App.TL) }.Concat(more).ToArray());
	}

	static string[] Tags(System.Collections.Generic.IEnumerable<Agency> agencies) { return agencies.Select(a => a.agencyTag).ToArray(); }

	/// <summary>
	/// Reaches the agency list from any state. It opens the list panel if its icon is off, switches
	/// to the Agencies tab only when at least one agency is loaded, and opens the named agency
	/// unless title is null, which leaves the list itself open.
	/// </summary>
	static void OpenAgencies(App app, string title) {
		if (App.Shows("nb_listIconOff"))
			app.Click("nb_listIconOff");
		if (AgencyManager.instance.activeAgencies.Count > 0)
			app.Click("Agencies");
		if (title != null)
			app.Click(title);
	}

	[Fact]
	public void ServerListUpdatesAgenciesInPlaceAndNewVersionsReload()
	{
		using (App app = new App()) {
			app.Start();
			app.LoadAgency("Harbor City Metro");
			// For the restart, metro moves to version 37, campus is renamed and a third agency in
			// Oregon is added.
			app.Serve(App.Startup, Startup(37, "Terrapin Shuttle", App.AgencyJson("rose", "Rose Transit", "Oregon", "nextbus", new GPSCoordinates(45.5, -122.6))));
			app.Serve(App.Bundles + "metro-nb.unity3d", NewBundle);
			app.Start(3);
			// Regions follow startup order, and metro's region is named California-Northern rather
			// than California; the search case northern below relies on that name.
			Assert.Equal(new[] { "California-Northern", "Maryland", "Oregon" }, AgencyManager.instance.regions.Select(r => r.name));
			Assert.Equal(new[] { "metro-nb", "campus-tl", "rose" }, Tags(AgencyManager.instance.agencies));
			Assert.Equal("Terrapin Shuttle", AgencyManager.instance.regions[1].agencies.Single().name);
			// The rename must reach the saved agencies.txt, not just memory.
			Assert.Contains("\"title\":\"Terrapin Shuttle\"", File.ReadAllText(Path.Combine(app.Data, "agencies.txt")));
			// the default agency comes up with its new version
			Agency metro = AgencyManager.instance.activeAgencies.Single();
			Assert.Equal(new[] { "1", "9" }, metro.routes.Select(r => r.routeTag));
			// a new version while it is loaded: the answer the app asks for at start
			app.Serve(App.Startup, Startup(38, "Terrapin Shuttle"));
			app.Serve(App.Bundles + "metro-nb.unity3d", App.NBBundle);
			AgencyManager.instance.MakeInitialContactWithBELTAZO();
			Host.Run(3);
			Assert.True(metro.isActive);
			Assert.Equal(new[] { "1", "2", "3" }, metro.routes.Select(r => r.routeTag));
			// Stop 1002 lies on routes 1 and 2 of the standard bundle, so after the reload it
			// carries one service from each.
			Assert.Equal(new[] { "1", "2" }, metro.stops.First(s => s.stopId == "1002").services.Select(s => s.direction.route.routeTag));
			// Three children, as many as the reloaded routes, means nothing is left over from
			// route 9's version.
			Assert.Equal(3, metro.agencyGameObject.transform.childCount);
			Assert.Empty(Host.Errors);
		}
	}

	/// <summary>
	/// Each case marks Campus Shuttle as a favourite, types the search text and then picks the
	/// menu. The listed value holds the agency tags expected to be selected, comma-separated and in
	/// list order.
	/// </summary>
	[Theory]
	[InlineData("ALL", "zq", "metro-nb,campus-tl")]	// two letters: no search
	[InlineData("ALL", "northern", "metro-nb")]	// the region's name
	[InlineData("FAVORITES", "", "campus-tl")]
	public void AgencyListFiltersByMenuAndSearch(string menu, string search, string listed)
	{
		using (App app = new App()) {
			app.Start();
			OpenAgencies(app, "Campus Shuttle");
			app.Click("Favorite");
			Host.Type(search);
			Host.Step(2);
			app.Click(menu);
			Assert.Equal(listed.Split(','), Tags(AgencyManager.instance.agencies.Where(a => a.isSelected)));
			Assert.False(App.Shows("You have not set any Favorites yet."));
			Assert.Empty(Host.Errors);
		}
	}

	/// <summary>
	/// ALL STOPS lists one entry per service: three on route 1, three on route 2 and two on route
	/// 3. Stop 1002 therefore appears twice and the full list has eight entries.
	/// </summary>
	[Theory]
	[InlineData("ALL STOPS", "Mi", "1001,1002,1002,1003,1004,1005,1006,1007")]	// two letters: no search
	[InlineData("ALL STOPS", "stop 1007", "1007")]	// the stop's name
	[InlineData("FAVORITES", "", "1005")]
	[InlineData("NEAREST", "", "1002,1002,1003,1004,1005,1007")]	// the six services nearest to 700,600
	public void StopListFiltersByMenuAndSearch(string menu, string search, string listed)
	{
		using (App app = new App()) {
			// One bus per route, route 3 included, which the standard vehicles feed leaves out, so
			// every route has a bus when the lists are built.
			app.Serve(App.NBVehicles, App.Body(App.Vehicle("5501", "1", "1_out", App.NB.latitude, App.NB.longitude) + App.Vehicle("5502", "2", "2_north", App.NB.latitude, App.NB.longitude) + App.Vehicle("5503", "3", "3_pier", App.NB.latitude, App.NB.longitude)));
			app.Start();
			// Marks stop 1005 as a favourite in saved preferences before the agency loads; the
			// FAVORITES case expects to find it.
			PlayerPrefs.SetInt("metro-nb21005", 1);
			Agency metro = app.LoadAgency("Harbor City Metro");
			double m = 6378137 * System.Math.PI / 180;
			// Places the device 600 m north and 700 m east of metro's centre, turning metres into
			// degrees with the 6378137 m radius and narrowing longitude by the cosine of the
			// latitude. From there 1007 is about 100 m away, 1003 671 m, 1005 806 m, 1002 922 m
			// and 1004 1746 m. 1001 at about 1803 m and 1006 at about 1910 m fall outside NEAREST,
			// and the expected list runs in stop-id order, not distance order.
			Host.SetGPS(App.NB.latitude + 600 / m, App.NB.longitude + 700 / (m * System.Math.Cos(App.NB.latitude * System.Math.PI / 180)), 20);
			app.Click("nb_listIconOff");
			Host.Type(search);
			Host.Step(2);
			app.Click(menu, 3);
			Assert.Equal(listed.Split(','), metro.selectedServices.Select(s => s.stopId));
			Assert.False(App.Shows("You have not set any Favorites yet."));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void OverlappingAgencyIsLoadedBesideOrInstead()
	{
		using (App app = new App()) {
			// Bay Ferry's centre is 0.009 degrees north of metro's, and each box spans ±0.01
			// degrees of latitude. Metro thus covers about 37.7649 to 37.7849 and Bay Ferry about
			// 37.7739 to 37.7939, so loading one asks about the other.
			app.Serve(App.Startup, Startup(1, "Campus Shuttle", App.AgencyJson("bay-nb", "Bay Ferry", "California", "nextbus", BayCenter)));
			app.Serve(App.Bundles + "bay-nb.unity3d", App.BundleJson("bay-nb", "3001:-300,0 3002:300,0", App.RouteJson(BayCenter, "F", "F Ferry", "-300,0 300,0", "f_out:To Pier:3001,3002")));
			app.Start();
			PlayerPrefs.SetInt("metro-nb21005", 1);
			Agency metro = app.LoadAgency("Harbor City Metro");
			OpenAgencies(app, "Bay Ferry");
			app.Click("Load");
			Assert.True(App.Shows("Would you like to load\nBay Ferry\nin addition to the currently loaded Agencies?"));
			// Yes keeps metro and adds Bay Ferry after it; the No branch further down replaces
			// instead.
			app.Click("Yes", 3);
			Assert.Equal(new[] { "metro-nb", "bay-nb" }, Tags(AgencyManager.instance.activeAgencies));
			Agency bay = AgencyManager.instance.activeAgencies[1];
			// favourites of either agency
			app.Click("nb_listIconOff");
			app.Click("FAVORITES");
			Assert.False(App.Shows("You have not set any Favorites yet."));
			// Only metro's favourite, stop 1005, exists, and the list still opens without the
			// empty-favourites message while two agencies are loaded.
			Assert.Equal("1005", metro.selectedServices.Single().stopId);
			// unloading the agency the map is centred on moves the other one
			OpenAgencies(app, null);
			// Clicks the first Unload control by its rectangle; the checks below show that it
			// unloads metro and leaves Bay Ferry.
			Rect unload = Host.Controls.First(c => c.text == "Unload").rect;
			Host.Click(unload.center.x, unload.center.y);
			Host.Run(1);
			Assert.Same(bay, AgencyManager.instance.activeAgencies.Single());
			// The GPS manager takes Bay Ferry's centre, and stop 3001 keeps its -300,0 position,
			// measured in metres from Bay Ferry's own centre.
			Assert.Same(bay.gpsCenter, GPSManager.instance.gpsCenter);
			Assert.Equal(new Vector2(-300, 0), bay.stops[0].position);
			OpenAgencies(app, "Harbor City Metro");
			app.Click("Load");
			// No loads metro in place of Bay Ferry, so only metro stays active.
			app.Click("No", 3);
			Assert.Same(metro, AgencyManager.instance.activeAgencies.Single());
			Assert.False(bay.isActive);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void MissingBundleShowsUnableToLoad()
	{
		using (App app = new App()) {
			// Ghost Line is listed in the startup answer, but no bundle file is served for its
			// tag, so its download fails.
			app.Serve(App.Startup, Startup(1, "Campus Shuttle", App.AgencyJson("ghost", "Ghost Line", "Maryland", "transloc", App.TL)));
			app.Start();
			OpenAgencies(app, "Ghost Line");
			app.Click("Load", 2);
			Assert.True(App.Shows("Unable to load Ghost Line"));
			Assert.Empty(AgencyManager.instance.activeAgencies);
			// The loading indicator must be cleared after the failure.
			Assert.False(GUIManager.instance.showLoading);
			// A restart must not bring back the agency that failed to load.
			app.Start();
			Assert.Empty(AgencyManager.instance.activeAgencies);
			Assert.Empty(Host.Errors);
		}
	}
}
