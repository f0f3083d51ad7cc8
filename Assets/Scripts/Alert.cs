using UnityEngine;

/// <summary>
/// This object holds application info for displaying alerts
/// </summary>
public class Alert : GUIObject
{
	public string text;		//this alert's text

    /// <summary>
    /// Leaves text null until a caller assigns it.
    /// </summary>
    public Alert()
    {
    }
} 
