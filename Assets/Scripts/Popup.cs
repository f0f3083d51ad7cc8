/*
 * Holds the text and handlers for the two-button popup that GUIManager.DrawPopup shows. Pressing a
 * button runs its link first, then a method named for SendMessage, then the delegate. An empty
 * label falls back to "OK" or "Cancel".
 */
using UnityEngine;
using System;

public partial class Popup {
	
	public string text;
	public string _yesText;//Yes
	public string _noText;//No
	
	public string yesText{
		get {
			if(string.IsNullOrEmpty(_yesText))
				return "OK";
			return _yesText;
		} set {
			_yesText = value;
		}
	}
	public string noText{
		get {
			if(string.IsNullOrEmpty(_noText))
				return "Cancel";
			return _noText;
		} set {
			_noText = value;
		}
	}
	
	public string _yesMessage;//Yes
	public string _noMessage;//No
	public string yesMessage{
		get {
			return _yesMessage;
		} set {
			_yesMessage = value;
		}
	}
	public string noMessage{
		get {
			return _noMessage;
		} set {
			_noMessage = value;
		}
	}
	
	public string _yesLink;
	public string _noLink;
	public string yesLink {
		get {
			return _yesLink;
		} set {
			_yesLink = value;
		}
	}
	public string noLink {
		get {
			return _noLink;
		} set {
			_noLink = value;
		}
	}
	
	public Action yesAction;
	public Action noAction;
	
	public Popup() {
		
	}
	
	/// <summary>
	/// The labels pass through the properties, so empty ones still get their default text when
	/// read.
	/// </summary>
	public Popup(string t, string yt, string nt, string ym, string nm, Action ya, Action na, string yl, string nl) {
		
		text = t;
		yesText = yt;
		noText = nt;
		yesMessage = ym;
		noMessage = nm;
		yesAction = ya;
		noAction = na;
		yesLink = yl;
		noLink = nl;
		
	}
	
}
