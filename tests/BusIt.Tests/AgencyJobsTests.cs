/*
 * Drives the app through its agency screens and checks the results: the startup sync and its saved
 * file, the list filters, favorites and the default agency across restarts, and loading, unloading
 * and listing routes. It also covers an agency config built in code and served as a resource, and
 * skin scaling by screen density. Each test starts an App and acts through clicks, typing, GPS and
 * frame steps. It then reads AgencyManager, the controls shown and Host.Errors, which must stay
 * empty.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AgencyJobsTests
{
	/// <summary>
	/// First throws when no agency carries the tag, so a missing agency fails the test at once.
	/// </summary>
	static Agency Find(string tag) { return AgencyManager.instance.agencies.First(a => a.agencyTag == tag); }

	[Fact]
	public void StartupSyncListsTheServersAgenciesAndSavesThem()
	{
		using (App app = new App()) {
			app.Serve(App.Startup, App.StandardStartup.Replace("\"settings\"", "\"popup\":{\"text\":\"Rate Bus it!?\",\"yesText\":\"Sure\",\"yesLink\":\"market://rate\",\"noText\":\"Later\"},\"settings\""));
			app.Start();
			Assert.Equal(new[] { "California-Northern", "Maryland" }, AgencyManager.instance.regions.Select(r => r.name));
			Assert.Equal(new[] { "metro-nb", "campus-tl" }, AgencyManager.instance.agencies.Select(a => a.agencyTag));
			Assert.Equal(5, GameManager.launchCount);
			Assert.Equal(3, GameManager.tokens);
			// The sync writes the agencies to agencies.txt under the data folder, and the restart
			// below reads them back from there.
			Assert.Contains("\"tag\":\"metro-nb\"", File.ReadAllText(Path.Combine(app.Data, "agencies.txt")));
			Assert.True(App.Shows("Rate Bus it!?"));
			app.Click("Sure");
			Assert.Contains("market://rate", Host.OpenedURLs);
			app.Click("nb_listIconOff", 1);
			Assert.True(App.Shows("Harbor City Metro"));
			Assert.True(App.Shows("Campus Shuttle"));
			Assert.Empty(Host.Errors);
			// the next start without an answer lists the agencies from the saved file
			app.Remove(App.Startup);
			app.Start();
			Assert.Equal(new[] { "metro-nb", "campus-tl" }, AgencyManager.instance.agencies.Select(a => a.agencyTag));
			// The region and the transloc type come back from the saved file as well, not just the
			// tags.
			Assert.Equal("Maryland", Find("campus-tl").region.name);
			Assert.Equal(Agency.Type.transloc, Find("campus-tl").type);
		}
	}

	[Fact]
	public void BrowsingAgenciesFiltersByFavoritesSearchAndNearest()
	{
		using (App app = new App()) {
			// five more agencies near the campus: Nearest lists six
			app.Serve(App.Startup, App.StartupJson(new[] { App.AgencyJson("metro-nb", "Harbor City Metro", "California", "nextbus", App.NB), App.AgencyJson("campus-tl", "Campus Shuttle", "Maryland", "transloc", App.TL) }
				.Concat(Enumerable.Range(1, 5).Select(i => App.AgencyJson("md" + i, "Line " + i, "Maryland", "transloc", new GPSCoordinates(App.TL.latitude + i * 0.05, App.TL.longitude)))).ToArray()));
			app.Start();
			app.Click("nb_listIconOff");
			app.Click("FAVORITES");
			Assert.True(App.Shows("You have not set any Favorites yet."));
			Assert.True(Host.Controls.Single(c => c.text == "ALL").on);
			// The search text is lower case and still selects "Campus Shuttle", so matching
			// ignores case; two frames are stepped before the selection is read.
			Host.Type("shut");
			Host.Step(2);
			Assert.Equal(new[] { "Campus Shuttle" }, AgencyManager.instance.agencies.Where(a => a.isSelected).Select(a => a.name));
			Assert.False(App.Shows("Harbor City Metro"));
			Assert.True(App.Shows("Campus Shuttle"));
			// Four backspaces erase "shut", so Nearest works on the whole list.
			Host.Type("\b\b\b\b");
			Host.SetGPS(App.TL.latitude, App.TL.longitude, 20);
			app.Click("NEAREST", 3);
			// Six is the campus agency plus the five lines near it; the California agency is left
			// out.
			Assert.Equal(6, AgencyManager.instance.agencies.Count(a => a.isSelected));
			Assert.False(Find("metro-nb").isSelected);
			Assert.False(App.Shows("California-Northern"));
			Assert.True(App.Shows("Maryland"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void FavoriteAndDefaultAgencyAreKeptAcrossRestarts()
	{
		using (App app = new App()) {
			app.Start();
			app.Click("nb_listIconOff");
			app.Click("Campus Shuttle");
			app.Click("Favorite");
			// The restart must keep both the favorite flag and the campus agency as the active
			// one.
			app.Click("Load", 3);
			app.Start();
			Assert.True(Find("campus-tl").isFavorite);
			Assert.Equal(new[] { "campus-tl" }, AgencyManager.instance.activeAgencies.Select(a => a.agencyTag));
			// the app has no caller of the prompt: asked at the call
			Find("metro-nb").AskToMakeDefault(true);
			Host.Step();
			Assert.True(App.Shows("Would you like to load\nHarbor City Metro\nwhen Bus it! first starts?"));
			// Accepting makes metro-nb the default, so the next start activates it instead of the
			// campus agency that was loaded before.
			app.Click("OK");
			app.Start();
			Assert.Equal(new[] { "metro-nb" }, AgencyManager.instance.activeAgencies.Select(a => a.agencyTag));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LoadingAnAgencyJoinsRoutesAndStopsAndFitsTheCamera()
	{
		using (App app = new App()) {
			app.Start();
			Agency agency = app.LoadAgency("Harbor City Metro");
			Assert.True(agency.isActive);
			Assert.Equal(3, agency.routes.Length);
			// Stop 1002 is shared by two services, and its first service's direction leads back to
			// the very Route object held in routes[0].
			Stop middle = agency.stops.First(s => s.stopId == "1002");
			Assert.Equal(2, middle.services.Length);
			Assert.Same(agency.routes[0], middle.services[0].direction.route);
			Assert.NotNull(agency.routes[0].routeLines.gameObject);
			Assert.InRange(CameraController.instance.currentHeight, 500, 3000);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LoadingAnotherAgencyUnloadsAllAndUnloadClearsTheMap()
	{
		using (App app = new App()) {
			app.Start();
			Agency metro = app.LoadAgency("Harbor City Metro");
			app.Click("nb_listIconOff");
			app.Click("Agencies");
			app.Click("Campus Shuttle");
			app.Click("Load", 3);
			Assert.Equal(new[] { "campus-tl" }, AgencyManager.instance.activeAgencies.Select(a => a.agencyTag));
			Assert.False(metro.isActive);
			// The earlier agency lost its route line object when the campus agency replaced it.
			Assert.Null(metro.routes[0].routeLines.gameObject);
			app.Click("nb_listIconOff");
			app.Click("Agencies");
			app.Click("Unload");
			Assert.Empty(AgencyManager.instance.activeAgencies);
			Assert.True(App.Shows("splashScreen"));
			app.Start();
			Assert.Empty(AgencyManager.instance.activeAgencies);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void RouteListSelectsRoutesAndStopServices()
	{
		using (App app = new App()) {
			app.Start();
			Agency metro = app.LoadAgency("Harbor City Metro");
			app.Click("nb_listIconOff");
			Assert.True(App.Shows("1 California"));
			Assert.False(App.Shows("3 Harbor Express")); // no buses: closed
			app.Click("2 Mission");
			Assert.Equal(new[] { "2" }, metro.activeRoutes.Select(r => r.routeTag));
			app.Click("Stop 1005");
			// Clicking a stop row activates only that stop's service.
			Assert.Equal("1005", metro.activeServices.Single().stopId);
			app.Click("FAVORITES");
			Assert.True(App.Shows("You have not set any Favorites yet."));
			Host.Type("calif");
			Host.Step(2);
			// The search narrows selectedRoutes to route 1 and hides the row for route 2.
			Assert.Equal(new[] { "1" }, metro.selectedRoutes.Select(r => r.routeTag));
			Assert.False(App.Shows("2 Mission"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void AgencyBuiltInCodeLoadsFromResources()
	{
		using (App app = new App()) {
			app.Start();
			AgencyConfig config = ScriptableObject.CreateInstance<AgencyConfig>();
			// One route with one direction and a straight path from x -400 to 400. Each end has a
			// stop, and each stop's service is added to both the direction and the stop.
			Route route = new Route { name = "Built Loop", routeTag = "1", color = Color.blue, gpsMin = new GPSCoordinates(App.NB.latitude - 0.01, App.NB.longitude - 0.01), gpsMax = new GPSCoordinates(App.NB.latitude + 0.01, App.NB.longitude + 0.01) };
			Direction direction = new Direction("1_out") { name = "Outbound" };
			route.AddDirection(direction);
			route.AddPath(new VectorPath(new[] { new Vector2(-400, 0), new Vector2(400, 0) }));
			foreach (int x in new[] { -400, 400 }) {
				Stop stop = new Stop { stopId = "s" + x, name = "Built " + x, position = new Vector2(x, 0) };
				Service service = new Service { name = stop.name, stopId = stop.stopId, stopTag = stop.stopId };
				direction.AddService(service);
				stop.AddService(service);
				config.AddStop(stop);
			}
			config.AddRoute(route);
			// Registered under the agency's tag, metro-nb; the assertions below show that the load
			// picks up this config.
			Host.AddResource("AgencyConfigs/metro-nb", config);
			// Clears the private useAssetBundle flag so that the agency comes from resources
			// instead of a bundle.
			typeof(AgencyManager).GetField("useAssetBundle", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(AgencyManager.instance, false);
			Agency agency = app.LoadAgency("Harbor City Metro");
			Assert.Same(route, agency.routes.Single());
			// services[1] belongs to the stop at x 400, which loading links to the agency.
			Assert.Same(agency, direction.services[1].stop.agency);
			Assert.Single(agency.stops[1].services);
			Assert.NotEmpty(route.routeLines.gameObject.GetComponent<MeshFilter>().sharedMesh.vertices);
			app.Click("nb_listIconOff");
			Assert.True(App.Shows("Built Loop"));
			Assert.Empty(Host.Errors);
		}
	}

	[Theory]
	[InlineData(160, 12)]
	[InlineData(640, 48)]
	public void SkinIsScaledDownForSmallerScreens(int dpi, int fontSize)
	{
		using (App app = new App()) {
			// Sizes scale by dpi / 160: 640 dpi gives fonts of 48 and a list icon 32 × 640 / 160 =
			// 128 high, while 160 dpi keeps 12 and 32.
			Host.SetScreen(720, 1280, dpi);
			app.Start();
			Assert.All(GUIManager.instance.mySkin.customStyles, s => Assert.Equal(fontSize, s.fontSize));
			Assert.Equal(32 * dpi / 160, Host.Controls.First(c => c.image == "nb_listIconOff").rect.height);
			Assert.Empty(Host.Errors);
		}
	}
}
