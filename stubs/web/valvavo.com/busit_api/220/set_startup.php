{
 "currentTime": "2026-12-10 12:00:00",
 "user": {
  "launchCount": 5,
  "daysUsed": 3
 },
 "agencies": [
  {
   "tag": "metro-nb",
   "title": "Harbor City Metro",
   "shortTitle": "",
   "regionTitle": "California",
   "twitter": "harbormetro",
   "website": "http://metro-nb.example",
   "version": 1,
   "gpsCenter": "37.7749,-122.4194",
   "gpsMin": "37.76412,-122.433038",
   "gpsMax": "37.78568,-122.405762",
   "apiType": "nextbus",
   "isEnabled": "True"
  },
  {
   "tag": "campus-tl",
   "title": "Campus Shuttle",
   "shortTitle": "",
   "regionTitle": "Maryland",
   "twitter": "",
   "website": "http://campus-tl.example",
   "version": 1,
   "gpsCenter": "38.9869,-76.9426",
   "gpsMin": "38.979713,-76.951846",
   "gpsMax": "38.994087,-76.933354",
   "apiType": "transloc",
   "isEnabled": "True"
  }
 ],
 "tileMapping": [
  {
   "zoom": 10,
   "mapId": "busit.base"
  }
 ],
 "settings": [
  {
   "androidLink": "market://details?id=com.valvavo.busit_transit"
  }
 ]
}