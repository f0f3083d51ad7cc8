using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class AgencyJobsTests
{
	[Fact]
	public void StartupSyncListsTheServersAgenciesAndSavesThem()
	{
		using (App app = new App()) {
			app.Start();
			Assert.Equal(new[] { "California-Northern", "Maryland" }, AgencyManager.instance.regions.Select(r => r.name));
			Assert.Equal(new[] { "metro-nb", "campus-tl" }, AgencyManager.instance.agencies.Select(a => a.agencyTag));
			Assert.Equal(5, GameManager.launchCount);
			Assert.Equal(3, GameManager.tokens);
			Assert.Contains("\"tag\":\"metro-nb\"", File.ReadAllText(Path.Combine(app.Data, "agencies.txt")));
			app.Click("nb_listIconOff", 1);
			Assert.True(App.Shows("Harbor City Metro"));
			Assert.True(App.Shows("Campus Shuttle"));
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
			Stop middle = agency.stops.First(s => s.stopId == "1002");
			Assert.Equal(2, middle.services.Length);
			Assert.Same(agency.routes[0], middle.services[0].direction.route);
			Assert.NotNull(agency.routes[0].routeLines.gameObject);
			Assert.InRange(CameraController.instance.currentHeight, 500, 3000);
			Assert.Empty(Host.Errors);
		}
	}
}
