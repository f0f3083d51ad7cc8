/*
 * Shows short timed messages in a top-level GUI group that is placed by an absolute rect and has
 * no parent. BeginMessage and EndMessage bracket the drawing and resize the group the same way
 * GUIObject.BeginGUI/EndGUI do. Each AddMessage call appends a GUIMessageLine to messages and
 * starts a timer that removes that line again once its duration has passed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIMessage : GUIObject {

	public List<GUIMessageLine> messages = new List<GUIMessageLine>();

	/// <summary>
	/// Unlike BeginGUI, the group is always drawn and takes its position from rect, not from a
	/// parent's flow.
	/// </summary>
	public void BeginMessage(Rect rect, GUIStyle style, int spacer = 0) {
		rectCount = 0;

		if (Event.current.type == EventType.Layout) {
			rects = new List<Rect>();
			nextObjectY = spacer;
			wantedHeight = spacer * 2;
			scrollRect = outerRect = new Rect(rect.x, rect.y, rect.width, guiHeight);
			innerRect = new Rect(spacer, spacer, outerRect.width - spacer * 2, guiHeight - spacer * 2);
		}

		//begin the group
		GUI.BeginGroup(outerRect, style);
	}

	public void EndMessage() {
		GUI.EndGroup();

		//adjust the height
		if (Event.current.type == EventType.Layout) {
			// On the first Layout guiHeight is 0, so it snaps to the target height; after that,
			// height changes are tweened over 0.5 s.
			if (wantedHeight < GUIManager.buttonSize) {
				wantedHeight = GUIManager.buttonSize;
			}

			if (guiHeight == 0) {
				guiHeight = wantedHeight;
			}

			//nothing to tween to at first
			if (guiHeight != wantedHeight) {
				if (!guiTweening) {
					new Task(TweenGuiHeight(guiHeight, wantedHeight, 0.5f), true);
				}
				else if (wantedHeight != tweenToHeight) {//adjust as needed
					tweenToHeight = wantedHeight;
				}
			}
			else {
				guiHeight = wantedHeight;
			}
		}
	}

	/// <summary>
	/// The returned line lets the caller remove it early with HideMessage; the timer's later
	/// removal then finds nothing to remove.
	/// </summary>
	public GUIMessageLine AddMessage(string buttonText, Action buttonAction, float duration) {
		GUIMessageLine message = new GUIMessageLine(buttonText, buttonAction);

		if (!messages.Contains(message)) {
			messages.Add(message);
		}

		new Task(ShowMessage(message, duration), true);

		return message;
	}

	public GUIMessageLine AddMessage(string text, float duration) {
		GUIMessageLine message = new GUIMessageLine(text, null);

		if (!messages.Contains(message)) {
			messages.Add(message);
		}

		new Task(ShowMessage(message, duration), true);

		return message;
	}

	/// <summary>
	/// Waits duration seconds of Time.time, one frame at a time, then removes the line.
	/// </summary>
	IEnumerator ShowMessage(GUIMessageLine message, float duration) {
		float startTime = Time.time;

		while (Time.time - startTime < duration) {
			yield return null;
		}

		HideMessage(message);
	}

	public void HideMessage(GUIMessageLine message) {
		if (messages.Contains(message)) {
			messages.Remove(message);
		}
	}
}
