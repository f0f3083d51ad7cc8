/*
 * Popup constructors: one stores yes/no actions, the other stores two strings as noLink/yesLink or
 * noMessage/yesMessage depending on isL.
 */
using UnityEngine;
using System;

public partial class Popup {

	public bool isLink = false;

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
