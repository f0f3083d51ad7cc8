using UnityEngine;
using System;

public class Popup {

	public string text;
	public string yesText;
	public string yesLink;
	public string yesMessage;
	public Action yesAction;
	public string noText;
	public string noLink;
	public string noMessage;
	public Action noAction;
	public bool isLink = false;

	public Popup() {
	}

	public Popup(string t, string n, string y, Action nA, Action yA) {
		text = t;
		noText = n;
		yesText = y;
		noAction = nA;
		yesAction = yA;
	}

	public Popup(string t, string n, string y, string nL, string yL, bool isL) {
		text = t;
		noText = n;
		yesText = y;
		isLink = isL;
		if (isLink) {
			noLink = nL;
			yesLink = yL;
		}
		else {
			noMessage = nL;
			yesMessage = yL;
		}
	}
}
