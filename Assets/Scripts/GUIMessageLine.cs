/*
 * Holds one message entry: either plain text, or button text with the action the button runs.
 */
using UnityEngine;
using System;

public class GUIMessageLine : GUIObject {

	public Action buttonAction;
	public string text = String.Empty;
	public string buttonText = String.Empty;

	/// <summary>
	/// A non-null buttonAction files text as buttonText; otherwise text is stored as plain text.
	/// </summary>
	public GUIMessageLine(string text, Action buttonAction = null) {
		if (buttonAction != null) {
			this.buttonText = text;
			this.buttonAction = buttonAction;
		}
		else {
			this.text = text;
		}
	}
}
