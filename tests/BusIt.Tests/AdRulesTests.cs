/*
 * Checks the order in which AdMan asks its ad networks for banners, interstitials and videos.
 * Start serves an ads settings answer, plays the scene, adds a Net component beside iAd and runs
 * the host clock. Asked then rebuilds from the log which network was asked for each kind, and in
 * what order.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class AdRulesTests
{
	// a second ad network beside the app's iAd (which always fails): it logs each request and fills it, or fails
	class Net : AdMan_AdNetwork
	{
		public bool fills;
		void Ask(string kind, SuccessDelegate<AdMan_AdNetwork> success, FailureDelegate failure) {
			// The line has no space before the kind, as in "[Net] RequestingBanner", which is the
			// form Asked matches.
			Debug.Log("[Net] Requesting" + kind);
			if (fills) success(this); else failure();
		}
		public override void Initialize() { }
		public override void RequestBanner(SuccessDelegate<AdMan_AdNetwork> s, FailureDelegate f = null) { Ask("Banner", s, f); }
		public override void RequestInterstitial(SuccessDelegate<AdMan_AdNetwork> s, FailureDelegate f = null) { Ask("Interstitial", s, f); }
		public override void RequestVideo(SuccessDelegate<AdMan_AdNetwork> s, FailureDelegate f = null) { Ask("Video", s, f); }
		public override void ShowBanner() { }
		public override void HideBanner() { }
		public override void ShowInterstitial() { }
		public override void HideInterstitial() { }
	}

	// starts the app with Net added; the ads API asks for all three kinds every 5 s from the start, priorities "banner,interstitial,video"
	static void Start(App app, int cycle, bool netFills, string iAd, string net, float seconds) {
		string s = "";
		foreach (string kind in new[] { "Banner", "Interstitial", "Video" })
			s += "\"loadXOnStartUp\":1,\"refreshXPeriodically\":1,\"loadXPeriodically\":1,\"cycleThroughXNetworks\":C,\"xPeriodicFrequency\":5,".Replace("X", kind).Replace("x", kind.ToLower()).Replace("C", "" + cycle);
		string p = "\"bannerPriority\":{0},\"interstitialPriority\":{1},\"videoPriority\":{2}";
		// Split gives three strings for the three placeholders: iAd "1,-1,-1" becomes
		// bannerPriority 1, interstitialPriority -1 and videoPriority -1.
		app.Serve(App.Ads, "{\"adMan\":[{" + s + "\"daysBeforeAds\":0}],\"adNetworks\":[{\"name\":\"iAd\"," + string.Format(p, iAd.Split(',')) + "},{\"name\":\"Net\"," + string.Format(p, net.Split(',')) + "}]}");
		BusItScene.StartWeb(app.Web);
		BusItScene.Play(app.Data);
		Net n = AdMan.instance.gameObject.AddComponent<Net>();
		n.name = "Net";
		n.fills = netFills;
		// The network list is read again so that the added Net is part of it; its name matches the
		// second adNetworks entry.
		AdMan.instance.adNetworks = AdMan.instance.GetComponents<AdMan_AdNetwork>();
		Host.Run(seconds);
	}

	static string Asked(string kind) {
		// Takes the text between the leading '[' and the first ']', so "[Net] RequestingBanner"
		// gives "Net".
		return string.Join(" ", Host.Logs.Where(l => l.EndsWith("] Requesting" + kind)).Select(l => l.Substring(1, l.IndexOf(']') - 1)));
	}

	[Fact]
	public void NetworksAreAskedByPriorityWithoutExcludedOnesOnceEachPerRequest()
	{
		using (App app = new App()) {
			// Net's priority 0 comes before iAd's 1, and -1 leaves a network out. Banners
			// therefore ask Net and then iAd, interstitials ask only Net, and videos ask no
			// network. Net fails, so each listed network is tried once.
			Start(app, 0, false, "1,-1,-1", "0,0,-1", 1);
			Assert.Equal("Net iAd", Asked("Banner"));
			Assert.Equal("Net", Asked("Interstitial"));
			Assert.Equal("", Asked("Video"));
			Assert.Empty(Host.Errors);
		}
	}

	[Theory]
	[InlineData(1, "Net iAd Net iAd Net", "Net iAd Net iAd Net")]
	[InlineData(0, "Net", "Net Net Net")]
	public void CyclingStartsEachPeriodAtTheNextNetworkAndWraps(int cycle, string banners, string others)
	{
		using (App app = new App()) {
			Start(app, cycle, true, "1,1,1", "0,0,0", 12);
			Assert.Equal(banners, Asked("Banner"));
			Assert.Equal(others, Asked("Interstitial"));
			Assert.Equal(others, Asked("Video"));
			Assert.Empty(Host.Errors);
		}
	}
}
