using System;
using UnityEngine;
using System.Collections;
using MiniJSON;
using System.Collections.Generic; 

/// <summary>
/// This object holds metadata about a service/stop  (From UCMD - dirStops and "stop")
/// </summary>
[System.Serializable] //declare it to be serializable (for saving to file)
public class Service : GUIObject
{
	public string name;				// Stop Name
	public string shortTitle;		// Stop short title if it exists
	public string stopId;			// The ID of the stop from navLog - Not used by Data Sources
	public string stopTag;			// The system wide unique tag for this stop - used for Predictions

	// we should only need these when we are intialized.
	[System.NonSerialized]
	public string[] nextBusTimes;	// The amount of minutes to the next 3 arrivals of this service
	[System.NonSerialized]
	public string nextBusMssg;		// The message displayed beneath the name of the service in the details menu
	[System.NonSerialized]
	public bool isActive;			// Is this Route being shown in the map view
	[System.NonSerialized]
	public bool isSelected;			// Is this Route selected
	[System.NonSerialized]
	public bool isFavorite;			// Is this service a favorite

    [System.NonSerialized]
    public GUIObject serviceDetails = new GUIObject();     // the "details" image and text

    [System.NonSerialized]
    public bool isRunning = true;   // is this route running during Festivus?

    public Direction direction { get; set; }		// What direction is this service on?
    public Stop stop { get; set; }					// What stop is this?

    public Service()
    {
    }

	/// <summary>
	/// Saves the stop preference to disk
	/// </summary>
	/// <param name="shouldMakeFavorite">true or false depending if this service is a favorite</param>
	public void MakeFavorite(bool shouldMakeFavorite) {
        isFavorite = shouldMakeFavorite;
        // The key is agencyTag + routeTag + stopTag with no separator. LoadPrefs must build it
        // identically or saved favorites are not found.
        PlayerPrefs.SetInt(direction.route.agency.agencyTag + direction.route.routeTag + stopTag, isFavorite ? 1 : 0);
	}

    /// <summary>
    /// Loads this stop's preference from disk, if it exists
    /// </summary>
    public void LoadPrefs() {
        string prefsKey = direction.route.agency.agencyTag + direction.route.routeTag + stopTag;
        if (PlayerPrefs.HasKey(prefsKey))
        {
            // Any stored value other than 1 counts as not a favorite. A missing key does too.
            if (PlayerPrefs.GetInt(prefsKey) == 1)
            {
                isFavorite = true;
            }
            else
            {
                isFavorite = false;
            }
        }
        else
        {
            isFavorite = false;
        }
    }

	/// <summary>
	/// Gets the predictions.  A nextBus specific command
	/// </summary>
	public void GetPredictions() {
		// Emptied at once, so readers see no times until a reply arrives. Only the NextBus branch
		// resets nextBusMssg, so TransLoc keeps the previous message meanwhile.
		nextBusTimes = new string[0];		// clear old predictions
        // The tag comes from the route's agency, but the switch below reads stop.agency. Both must
        // be set.
        string agencyTag = direction.route.agency.agencyTag;       // by default, the agencyTag will be on the agency, but AvL stores it on the Route, so we need to get grab it
		// because of the formatting of the API between UMD-CPARK and UMD BALTO, we need to get rid of everything after and including the "-" for them to work
		agencyTag = (agencyTag == "umd-cpark" || agencyTag == "umd-balto") ? agencyTag.Substring(0, 3) : agencyTag;
		string routeTag = direction.route.routeTag;				// Dito on the route tag

		string url = string.Empty;	// the url to send

        // let's get the prediction based on the agency type
		switch (stop.agency.type) 
		{
			// For Next Bus send it after XML formatting
			case Agency.Type.nextbus:
				url = "http://webservices.nextbus.com/service/publicXMLFeed?command=predictions&a=" + WWW.EscapeURL (agencyTag) + "&r=" + WWW.EscapeURL (routeTag) + "&s=" + WWW.EscapeURL (stopTag);

				nextBusMssg = "Loading Times...";
				// A null progress delegate is allowed; WebManager checks it.
				WebManager.instance.DownloadText (url, GetPredictionsSuccess_NB, GetPredictionsFailure, null);
				break;

            // For Trans Loc, send it after JSON formatting with unix time stamps
			case Agency.Type.transloc:
				// TransLoc is queried by stop.stopId, not stopTag.
				url = "http://transit-api.example/busit_api/transloc/get_tl_arrival-estimates.php?agencies=" + WWW.EscapeURL(agencyTag) + "&routes=" + WWW.EscapeURL(routeTag) + "&stops=" + WWW.EscapeURL(stop.stopId);
			
				WebManager.instance.DownloadText (url, GetPredictionsSuccess_TL, GetPredictionsFailure, null);
				break;
		}
	}

    /// <summary>
    /// Parses Trans Loc's JSON predictions into minutes until arrival
    /// </summary>
    /// <param name="text"></param>
    void GetPredictionsSuccess_TL(string text)
    {
        // Any cast or parse error, or a null text, lands in the catch and shows the unavailable
        // message.
        try {
            // MiniJSON text to array
            if (text.Length > 1)
            {
                IDictionary jsonData = (IDictionary)MiniJSON.Json.Deserialize(text);
                // Falls back to the device clock when generated_on is absent.
                System.DateTime serverTime = System.DateTime.Now;
                if (jsonData["generated_on"] != null)
                {
                    serverTime = System.DateTime.Parse(jsonData["generated_on"].ToString());
                }
                if (jsonData["data"] != null)
                {
                    IList predictions = (IList)jsonData["data"];
                    if (predictions.Count > 0)
                    {
                        // Each prediction with arrivals overwrites nextBusTimes and nextBusMssg,
                        // so the last one in the list wins.
                        foreach (IDictionary prediction in predictions)
                        {
                            //for each prediction, if there are arrivals, let's create a string array of all the minutes to arrival
                            if (prediction["arrivals"] != null)
                            {
                                IList arrivals = (IList)prediction["arrivals"];    //get all the arrival listings
                                nextBusTimes = new string[arrivals.Count];         //create our nexttime array of all those arrivals

                                //loop through each arrivals
                                for (int arr = 0; arr < arrivals.Count; arr++)
                                {
                                    IDictionary arrival = (IDictionary)arrivals[arr];
                                    // An entry without arrival_at leaves a null slot, which
                                    // appends as empty text in the message.
                                    if (arrival["arrival_at"] != null)
                                    {
                                        System.DateTime arrivalTime = System.DateTime.Parse(arrival["arrival_at"].ToString());
                                        int diff;                    //difference in minutes
                                        //difference between arrival time and server (should be UTC now) time in minutes
                                        diff = (int)(arrivalTime - serverTime).TotalMinutes;

                                        //if difference is zero, then this is arriving now
                                        if (diff == 0) {
                                            nextBusTimes[arr] = "Arriving";
                                        }
                                        //otherwise show it in minutes to arrival
                                        else {
                                            nextBusTimes[arr] = diff + " Min";
                                        }
                                    }
                                }

                                //now display these times in min
                                nextBusMssg = string.Empty;  //clear out this message
                                // The message shows at most the first three times joined with ",
                                // ", e.g. "Arriving, 4 Min, 12 Min".
                                if (nextBusTimes.Length > 0)
                                {
                                    //we need a first prediction
                                    nextBusMssg += nextBusTimes[0];

                                    //maybe there's a second one
                                    if (nextBusTimes.Length > 1) {
                                        nextBusMssg += ", " + nextBusTimes[1];
                                    }
                                    //maybe there's a third one
                                    if (nextBusTimes.Length > 2) {
                                        nextBusMssg += ", " + nextBusTimes[2];
                                    }
                                }           //otherwise do nothing - don't want to write while downloading
                            }
                        }

                    }
                    else
                    {
                        nextBusMssg = "Predictions Unavilable.";
                    }
                }
                else
                {
                    nextBusMssg = "Predictions Unavilable.";
                }
            }
            else
            {
                nextBusMssg = "Predictions Unavilable.";
            }
        }
        catch (Exception e)
        {
            // if there is an error parsing show the full text so we can see what is wrong.
            Debug.Log("Failed to parse JSON from GetArrival Predictions. Error: " + e.Message + "\nText:\n:" + text);
            nextBusMssg = "Predictions Unavilable.";
        }
       
    }

    /// <summary>
    /// Parses Next Bus predictions for minutes until arrival
    /// </summary>
    void GetPredictionsSuccess_NB(string text)
    {
        // a little more error checking.  Sometimes the text is blank?
        if (text.Length > 1)
        {
            // Text of length 0 or 1 is treated as no predictions. A null text throws here, and
            // this method has no catch.
            XMLParser xmlParser = new XMLParser();
            XMLNode rootNode = xmlParser.Parse(text);
            // Takes only the first direction of the first predictions element. Predictions listed
            // under other directions are ignored.
            XMLNodeList preds = rootNode.GetNodeList("body>0>predictions>0>direction>0>prediction");
            //positively drill down to the list of predictions
            if (preds != null)
            {
                if (preds.Count > 0)
                {
                    nextBusTimes = new string[preds.Count];     // clear out the next bus times and get new predictions

                    //loop through each predictions XML Data
                    for (int i = 0; i < preds.Count; i++)
                    {
                        XMLNode xPred = preds[i] as XMLNode;
                        // minutes must be an integer string. Int32.Parse throws otherwise, and
                        // nothing in this method catches it.
                        int arrival = System.Int32.Parse(VALVAVO.GetNamedAttribute(xPred, "minutes"));
                        if (arrival == 0)
                        {
                            nextBusTimes[i] = "Arriving";
                        }
                        else
                        {
                            //set the next bus time to the number of minutes + " Min"
                            nextBusTimes[i] = arrival + " Min";
                        }
                    }

                    //now display these times in min
                    nextBusMssg = string.Empty;  //clear out this message
                    // Same three-time joining as the TransLoc parser.
                    if (nextBusTimes.Length > 0)
                    {
                        //we need a first prediction
                        nextBusMssg += nextBusTimes[0];

                        //maybe there's a second one
                        if (nextBusTimes.Length > 1)
                        {
                            nextBusMssg += ", " + nextBusTimes[1];
                        }
                        //maybe there's a third one
                        if (nextBusTimes.Length > 2)
                        {
                            nextBusMssg += ", " + nextBusTimes[2];
                        }
                        //otherwise do nothing - don't want to write while downloading
                    }

                }
                else
                {
                    nextBusMssg = "Predictions Unavilable.";
                }
            }
            else
            {
                nextBusMssg = "Predictions Unavilable.";
            }
        }
        else
        {
            nextBusMssg = "Predictions Unavilable.";
        }
    }
    /// <summary>
    /// The raw error string from the download becomes the message shown in the details menu.
    /// </summary>
    void GetPredictionsFailure(string error)
    {
        Debug.Log("Failed GetPredictions: " + error);
        
        //display the failure on the details menu
        nextBusMssg = error;
    }

}
