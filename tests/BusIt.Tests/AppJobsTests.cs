/*
 * Covers app-wide jobs: settings toggles that survive a restart, deleting cached map tiles,
 * opening the rate link, the offline warning, a popup sent by the server, the order in which the
 * back key closes things, ad scheduling from the ads answer, and the ad-free purchase. Tests drive
 * the settings panel and popups by control text, then restart with Start to check what was saved.
 * Turning tile saving off raises a delete prompt, so two tests pass through TurnOffSaveTiles
 * before going on.
 */
using System.IO;
using Prime31;
using UnityEngine;
using Xunit;

public class AppJobsTests
{
	/// <summary>
	/// Inserted into the startup answer just before its settings key. Its yes and no texts become
	/// the popup's buttons, and yesLink is opened on yes.
	/// </summary>
	const string Popup = "\"popup\":{\"text\":\"Rate us?\",\"yesText\":\"Sure\",\"yesLink\":\"market://rate\",\"noText\":\"Later\"},";
	const string NoRoutes = "No routes appear to be currently running.";

	// the stand-in starts GameManager.saveTiles false (its statics lose their initial values), the app true: click until it turns off
	static void TurnOffSaveTiles(App app) {
		// If the first click turned saving on, no popup appears, and the second click turns it off
		// and raises the delete prompt.
		app.Click("Save Map Tiles");
		if (!GUIManager.instance.showPopup) app.Click("Save Map Tiles");
	}

	[Fact]
	public void SettingsToggleKeepAndDeleteTilesOpenLinksAndWarnOffline()
	{
		using (App app = new App()) {
			app.Start();
			// A tile file is written under the app's tiles folder so that its deletion can be
			// seen.
			string tiles = Path.Combine(Application.persistentDataPath, "tiles");
			Directory.CreateDirectory(tiles);
			File.WriteAllText(Path.Combine(tiles, "15_1_1.png"), "png");
			// The current toggles are kept so that after the restart each one can be checked as
			// flipped.
			bool buses = GameManager.showBuses, closed = GameManager.showClosed;
			app.Click("nb_settingsOff");
			TurnOffSaveTiles(app);
			Assert.True(App.Shows("Delete Previously Cached Map Tiles?") && App.Shows("No"));
			app.Click("Yes");
			Assert.False(Directory.Exists(tiles));
			app.Click("Show Buses");
			app.Click("Show Offline Routes");
			app.Click("Rate Bus it!");
			Assert.Equal(new[] { "market://details?id=busit" }, Host.OpenedURLs); // the startup answer's link
			Assert.Empty(Host.Errors);

			// After the restart the toggles must come back from saved settings.
			app.Start();
			Assert.False(GameManager.saveTiles);
			Assert.Equal(!buses, GameManager.showBuses);
			Assert.Equal(!closed, GameManager.showClosed);
			// Internet is switched off between pause and resume, so the app finds it gone when it
			// resumes.
			Host.Pause();
			Host.SetInternet(false);
			Host.Resume();
			Host.Run(1);
			Assert.True(App.Shows("No Internet Connection."));
			Assert.True(GameManager.showClosed);
		}
	}

	[Fact]
	public void ServerPopupOpensItsLinkAndMessageButtonShowsClosedRoutesAndHelpTogglesInstructions()
	{
		using (App app = new App()) {
			app.Serve(App.Startup, App.StandardStartup.Replace("\"settings\"", Popup + "\"settings\""));
			// An empty vehicles feed leaves no route running, which brings up the no-routes
			// message once metro loads.
			app.Serve(App.NBVehicles, App.Body(""));
			app.Start();
			Assert.True(App.Shows("Rate us?") && App.Shows("Later") && App.Shows("Sure"));
			Assert.True(App.Shows("welcomeTopLeft"));
			app.Click("Sure");
			Assert.Equal(new[] { "market://rate" }, Host.OpenedURLs);
			Assert.False(App.Shows("Rate us?"));

			app.LoadAgency("Harbor City Metro");
			Assert.True(App.Shows(NoRoutes));
			Assert.False(GameManager.showClosed);
			app.Click("Show Closed Routes");
			Assert.True(GameManager.showClosed);
			// Choosing to show closed routes also dismisses the message.
			Assert.False(App.Shows("Show Closed Routes"));
			app.Click("nb_helpOff");
			Assert.True(App.Shows("instructTopLeft"));
			app.Click("nb_helpOn");
			Assert.False(App.Shows("instructTopLeft"));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void BackKeyClosesAllMessagesThenPopupThenPanelThenInstructionsThenQuits()
	{
		using (App app = new App()) {
			app.Serve(App.NBVehicles, App.Body(""));
			app.Start();
			app.LoadAgency("Harbor City Metro");
			app.Click("nb_settingsOff");
			TurnOffSaveTiles(app);
			// Three things are open at once: the no-routes message with its button, the
			// delete-tiles prompt and the settings panel.
			Assert.True(App.Shows(NoRoutes) && App.Shows("Show Closed Routes") && App.Shows("Yes"));
			// The first escape closes every message together.
			Host.PressEscape();
			Host.Run(0.5f);
			Assert.False(App.Shows(NoRoutes) || App.Shows("Show Closed Routes"));
			Assert.True(App.Shows("Yes"));
			// The second escape closes the prompt and leaves the settings panel.
			Host.PressEscape();
			Host.Run(0.5f);
			Assert.False(App.Shows("Yes"));
			Assert.True(App.Shows("Settings"));
			// The third escape closes the panel.
			Host.PressEscape();
			Host.Run(0.5f);
			Assert.False(App.Shows("Settings"));
			// With nothing else open, the instructions are opened so that the next escape can be
			// seen to close them.
			app.Click("nb_helpOff");
			Host.PressEscape();
			Host.Run(0.5f);
			Assert.False(App.Shows("instructTopLeft"));
			Assert.False(Host.QuitRequested);
			// Escape with nothing left open requests a quit, which is checked without running
			// further.
			Host.PressEscape();
			Assert.True(Host.QuitRequested);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void AdsFollowTheAdsApiWarnBeforeTheInterstitialAndKeepTheirSettings()
	{
		using (App app = new App()) {
			string ads;
			// The banner loads at start and again every 30 s, the interstitial only periodically
			// every 20 s, and video not at all.
			app.Serve(App.Ads, ads = "{\"adMan\":[{\"loadBannerOnStartUp\":1,\"refreshBannerPeriodically\":1,\"cycleThroughBannerNetworks\":1,\"bannerPeriodicFrequency\":30,\"loadInterstitialOnStartUp\":0,\"loadInterstitialPeriodically\":1,\"cycleThroughInterstitialNetworks\":1,\"interstitialPeriodicFrequency\":20,\"loadVideoOnStartUp\":0,\"loadVideoPeriodically\":0,\"cycleThroughVideoNetworks\":0,\"videoPeriodicFrequency\":300,\"daysBeforeAds\":1}],"
				+ "\"adNetworks\":[{\"name\":\"iAd\",\"bannerPriority\":0,\"interstitialPriority\":0,\"videoPriority\":-1}]}");
			app.Start(1);
			Assert.True(App.Logged("[AdMan] RequestBanner. Attempt: 1") && App.Logged("[iAd] RequestingBanner"));
			// At 11 s the countdown shows and the interstitial is not yet requested; by 21 s it
			// has been.
			Host.Run(10);
			Assert.Contains(Host.Controls, c => c.text != null && c.text.StartsWith("Fullscreen Ad will begin in "));
			Assert.True(App.Shows("Stop all Ads for just $0.99!"));
			Assert.False(App.Logged("RequestInterstitial"));
			Host.Run(10);
			Assert.True(App.Logged("[AdMan] RequestInterstitial. Attempt: 1") && App.Logged("[iAd] RequestingInterstitial"));
			Assert.Empty(Host.Errors);

			// the next start: the ads API sends no settings and no priorities, those saved are used
			app.Serve(App.Ads, "{\"adNetworks\":[]}");
			app.Start(1);
			Assert.True(App.Logged("[iAd] RequestingBanner"));
			Host.Run(10);
			Assert.True(App.Shows("Stop all Ads for just $0.99!"));
			Assert.Empty(Host.Errors);

			// a video due 5 s before the interstitial takes the warning; the interstitial warns once the video's turn is over
			app.Serve(App.Ads, ads.Replace("\"loadVideoPeriodically\":0", "\"loadVideoPeriodically\":1").Replace("300", "15"));
			app.Start(14);
			Assert.Empty(Host.Errors);
			Host.Run(2);
			// At 16 s the video's 15 s slot has passed, and the interstitial due at 20 s is 4 s
			// away.
			Assert.True(App.Shows("Fullscreen Ad will begin in 4 seconds"));
		}
	}

	[Fact]
	public void AdFreePurchaseFailsUnpaidAndWhenApprovedRemovesAdsForGood()
	{
		using (App app = new App()) {
			app.Start();
			app.Click("nb_settingsOff");
			// Without approved purchases the click fails and ads stay on.
			app.Click(GoogleIAB.TestPrice);
			Assert.False(GameManager.adFree);
			Assert.True(AdMan.instance.enabled);
			Assert.True(App.Shows("Remove All Ads!"));
			// Approval is switched back off in finally, so a failed click cannot leave later tests
			// approving purchases.
			GoogleIAB.TestApprovePurchases(true);
			try {
				app.Click(GoogleIAB.TestPrice);
			} finally {
				GoogleIAB.TestApprovePurchases(false);
			}
			Assert.True(GameManager.adFree);
			Assert.False(AdMan.instance.enabled);
			Assert.False(App.Shows("Remove All Ads!"));

			// After a restart the purchase must be read back from saved state and the price button
			// no longer offered.
			app.Start();
			Assert.True(GameManager.adFree);
			Assert.False(AdMan.instance.enabled);
			app.Click("nb_settingsOff");
			Assert.False(App.Shows(GoogleIAB.TestPrice));
			Assert.Empty(Host.Errors);
		}
	}
}
