{
 "adMan": [
  {
   "loadBannerOnStartUp": 1,
   "refreshBannerPeriodically": 1,
   "cycleThroughBannerNetworks": 1,
   "bannerPeriodicFrequency": 30,
   "loadInterstitialOnStartUp": 0,
   "loadInterstitialPeriodically": 1,
   "cycleThroughInterstitialNetworks": 1,
   "interstitialPeriodicFrequency": 120,
   "loadVideoOnStartUp": 0,
   "loadVideoPeriodically": 0,
   "cycleThroughVideoNetworks": 0,
   "videoPeriodicFrequency": 300,
   "daysBeforeAds": 1
  }
 ],
 "adNetworks": [
  {
   "name": "iAd",
   "bannerPriority": 0,
   "interstitialPriority": 0,
   "videoPriority": -1
  }
 ]
}