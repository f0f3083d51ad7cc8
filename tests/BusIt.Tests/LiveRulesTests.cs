/*
 * Checks the rules that live polling applies for both agency kinds: which vehicles a feed keeps,
 * when a failed vehicle request is retried, how prediction times become a message, when the route
 * list offers offline routes, which link a tweet gets, and where a second agency's buses land on
 * the shared map. Each test owns an App inside a using block, serves canned bodies at request
 * paths, drives polls and clicks, and checks model state, visible controls and an empty
 * Host.Errors.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static LiveJobsTests;

public class LiveRulesTests
{
	/// <summary>
	/// Counts exact matches of the failure line, so the assertions read it as a running total over
	/// every poll in the test.
	/// </summary>
	static int Failures() { return Host.Logs.Count(l => l == "Failed GetBuses: 404 Not Found"); }

	[Theory, InlineData(NB), InlineData(TL)]
	public void VehicleHandlersSkipUnknownRoutesKeepBusesOnEmptyTextAndRetryOnceAfterAFailure(string agency)
	{
		using (App app = new App()) {
			// Vehicle 71 is on the agency's own route at 400,0; the other vehicle is on route 99.
			string path = Vehicles(agency), feed = Feed(agency, "71:" + R(agency) + ":400,0", "79:99:0,0");
			app.Serve(path, feed);
			app.Start();
			Agency a = app.LoadAgency(agency);
			Assert.Equal("71@400,0", Buses(a)); // route 99 is not the agency's
			Poll(app, path, "");
			Assert.Equal("71@400,0", Buses(a));
			// A failed request is logged and retried once, and the buses are cleared, so the count
			// goes from 0 to 2.
			Poll(app, path, null);
			Assert.Equal(2, Failures()); // one retry
			Assert.Equal("", Buses(a));
			Poll(app, path, null);
			Assert.Equal(3, Failures()); // no more
			Poll(app, path, feed);
			// The successful poll just before re-arms the retry, so this failure logs twice more,
			// taking the count from 3 to 5.
			Poll(app, path, null);
			Assert.Equal(5, Failures()); // a success allows a retry again
			Assert.Empty(Host.Errors);
		}
	}

	[Theory, InlineData(NB), InlineData(TL)]
	public void PredictionHandlersShowThreeTimesAtMostAndUnavailableForEmptyOrMissingData(string agency)
	{
		using (App app = new App()) {
			string path = Predictions(agency);
			app.Serve(path, "");
			Service service = Select(app, Load(app, agency));
			Assert.Equal(Unavailable, service.nextBusMssg);
			// Four times are served but only the first three show, and 0 reads as Arriving.
			Poll(app, path, Pred(agency, 0, 3, 9, 15));
			Assert.Equal("Arriving, 3 Min, 9 Min", service.nextBusMssg);
			Poll(app, path, "{}");
			Assert.Equal(Unavailable, service.nextBusMssg);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void CheckForClosedKeepsOfferingOfflineRoutesAndSaysNoRoutesRunOnlyOnce()
	{
		using (App app = new App()) {
			app.Start();
			Agency a = app.LoadAgency(NB);
			app.Click("nb_listIconOff");
			Poll(app, App.NBVehicles, App.NBVehiclesXml);
			Assert.False(a.routes[2].isRunning);
			Assert.False(App.Shows("3 Harbor Express"));
			Assert.True(App.Shows("Show Offline Routes")); // route 3 is still offline
			// The first empty vehicle body says that no routes run; the next empty poll does not
			// show the message again.
			Poll(app, App.NBVehicles, App.Body(""));
			Assert.True(App.Shows("No routes appear to be currently running."));
			Poll(app, App.NBVehicles, App.Body(""));
			Assert.False(App.Shows("No routes appear to be currently running."));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LinkifyGivesATweetItsLastHttpLinkOnly()
	{
		using (App app = new App()) {
			string[] texts = { "Late, see http://metro.example/a", "No link today", "Mail mailto:info@metro.example", "Two https://metro.example/b then http://metro.example/c." };
			app.Serve(App.Tweets, "[" + string.Join(",", texts.Select(t => "{\"created_at\":\"x\",\"id_str\":\"1\",\"text\":\"" + t + "\",\"source\":\"web\",\"truncated\":false,\"favorited\":false,\"retweeted\":false}")) + "]");
			Agency a = Load(app, NB);
			app.Click("nb_alertsOff");
			Assert.Equal(new[] { "http://metro.example/a", null, null, "http://metro.example/c" }, a.tweets.Select(t => t.link));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void TransLocBusesOfASecondAgencyAreOnTheSharedMap()
	{
		using (App app = new App()) {
			GPSCoordinates near = new GPSCoordinates(App.NB.latitude + 0.009, App.NB.longitude); // 1002 m north
			app.Serve(App.Startup, App.StartupJson(App.AgencyJson("metro-nb", NB, "California", "nextbus", App.NB), App.AgencyJson("campus-tl", TL, "California", "transloc", near)));
			// Replaces the second agency's centre coordinates in the feed with the near point, so
			// its bus sits 1002 m north and the assertion reads 0,1002.
			app.Serve(App.TLVehicles, Feed(TL, "71:4001:0,0").Replace(App.TL.latitude + "", near.latitude + "").Replace(App.TL.longitude + "", near.longitude + ""));
			app.Start();
			app.LoadAgency(NB);
			app.Click("nb_listIconOff");
			app.Click("Agencies");
			app.Click(TL);
			app.Click("Load");
			app.Click("Yes", 3);
			Assert.Equal("71@0,1002", Buses(AgencyManager.instance.activeAgencies[1])); // at its agency's centre
			Assert.Empty(Host.Errors);
		}
	}
}
