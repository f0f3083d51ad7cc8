/*
 * Lays out and draws immediate-mode GUI in two phases inside OnGUI. During the Layout event, each
 * element call places a rect in a left-to-right row flow and appends it to rects. In every event,
 * including Layout, the same calls draw their control from rects by the running index rectCount.
 * Objects nest: BeginGUI copies the parent's scroll state and places this object below the
 * parent's earlier content, and EndGUI reports the heights back to the parent. Changes in height
 * are animated by TweenGuiHeight. Calls must run in the same order in every event: BeginGUI, then
 * BeginRow, the elements and EndRow for each row, then EndGUI.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIObject {

	[NonSerialized]
	public bool showChildren = false;
	[NonSerialized]
	public float guiHeight = 0;
	[NonSerialized]
	public float nextObjectY = 0;
	[NonSerialized]
	public float wantedHeight = 0;
	/// <summary>
	/// Row cursor: next free x, width still unclaimed in the row, and tallest element so far; only
	/// written during Layout.
	/// </summary>
	float rowX = 0;
	float rowWidth = 0;
	float rowHeight = 0;

	public GUIObject parent { get; set; }

	[NonSerialized]
	public Vector2 topLimit = Vector2.zero;
	[NonSerialized]
	public Vector2 bottomLimit;
	[NonSerialized]
	public bool isOnScreen = true;

	[NonSerialized]
	public Rect scrollRect = new Rect();
	[NonSerialized]
	public bool scrolling = false;
	[NonSerialized]
	public Vector2 scrollPosition = Vector2.zero;
	[NonSerialized]
	public Rect outerRect;
	[NonSerialized]
	public Rect innerRect;
	[NonSerialized]
	public bool isTweening = false;
	[NonSerialized]
	public bool guiTweening = false;
	[NonSerialized]
	public float tweenToHeight;
	/// <summary>
	/// Index of the next rect to consume; reset at each Begin call, so drawing stays in step with
	/// the Layout pass that filled rects.
	/// </summary>
	[NonSerialized]
	public int rectCount = 0;

	/// <summary>
	/// Last computed rect, also what EndRow returns when rects has no slot left at rectCount.
	/// </summary>
	Rect rect = new Rect();
	Rect rowRect = new Rect();
	[NonSerialized]
	public List<Rect> rects = new List<Rect>();

	public enum Justification { left, center, right }

	public void BeginGUI(GUIObject myParent, GUIStyle style, int spacer = 0) {
		BeginGUI(myParent, style, Color.white, spacer);
	}

	public void BeginGUI(GUIObject myParent, GUIStyle style, Color backgroundColor, int spacer = 0) {
		rectCount = 0;

		//set rects and coordinates during layout
		if (Event.current.type == EventType.Layout) {
			// A fresh list each Layout; between Layout events the rects stay fixed and are only
			// read.
			rects = new List<Rect>();
			parent = myParent;
			scrollRect = parent.scrollRect;
			scrolling = parent.scrolling;
			scrollPosition = parent.scrollPosition;
			// Moves the scroll offset into this child's coordinates by subtracting the child's top
			// inside the parent.
			scrollPosition.y -= parent.nextObjectY;
			nextObjectY = spacer;
			wantedHeight = spacer * 2;
			// Uses guiHeight, the current animated height, so the group grows or shrinks as a
			// tween runs.
			outerRect = new Rect(parent.innerRect.x, parent.nextObjectY, parent.innerRect.width, guiHeight);
			innerRect = new Rect(spacer, spacer, outerRect.width - spacer * 2, guiHeight - spacer * 2);

			// Visible if the child's top lies above the view's bottom and its bottom lies below
			// the view's top. With a parent scroll of y 100 and a child at y 300, scrollPosition.y
			// is -200 and 200 < height. A child at y 50 with height 40 gives -50 + 40 = -10, so it
			// counts as scrolled off.
			isOnScreen = parent.isOnScreen && (-scrollPosition.y < scrollRect.height && -scrollPosition.y + guiHeight > 0);
		}

		//begin the group
		if (isOnScreen) {
			// The tint only affects the group box; resetting to white keeps it off the child
			// controls.
			GUI.backgroundColor = backgroundColor;
			GUI.BeginGroup(outerRect, style);
			GUI.backgroundColor = Color.white;
		}
	}

	public void EndGUI() {
		//end the group
		if (isOnScreen) {
			GUI.EndGroup();
		}

		if (Event.current.type == EventType.Layout) {
			// Every object is at least GUIManager.buttonSize tall.
			if (wantedHeight < GUIManager.buttonSize) {
				wantedHeight = GUIManager.buttonSize;
			}

			if (guiHeight == 0) {
				guiHeight = wantedHeight;
			}

			//nothing to tween to at first
			if (guiHeight != wantedHeight) {
				// Only one tween runs at a time; a running tween is sent to a new target through
				// tweenToHeight.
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

			// The parent places the next object by this object's current animated height but adds
			// the target height to its own, so its target reflects the settled size.
			parent.nextObjectY += guiHeight;
			parent.wantedHeight += wantedHeight;
		}
	}

	public void BeginRow() {
		if (Event.current.type == EventType.Layout) {
			rowX = innerRect.x;
			rowHeight = 0;
			rowWidth = innerRect.width;
		}
	}

	/// <summary>
	/// Closes a row: the row rect spans the full inner width at the row's top, with the tallest
	/// element's height, and moves nextObjectY down by that height.
	/// </summary>
	public Rect EndRow() {
		if (Event.current.type == EventType.Layout) {
			rect = new Rect(innerRect.x, nextObjectY, innerRect.width, rowHeight);
			wantedHeight += rowHeight;
			nextObjectY += rowHeight;
			rects.Add(rect);
		}

		// The row rect takes one slot in rects, so EndRow counts as an entry in the per-event
		// sequence.
		if (rects.Count > rectCount) {
			return rects[rectCount++];
		}

		return rect;
	}

	/// <summary>
	/// The placement steps here are shared by every element method: size, justify, store the rect,
	/// grow rowHeight, shrink rowWidth.
	/// </summary>
	public void Box(GUIContent content, GUIStyle style, Color contentColor, float contentHeight = 0, float contentWidth = 0, Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			// Zero width takes the rest of the row; zero height lets the style measure the content
			// at that width.
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(content, contentWidth);
			}

			float x = 0;

			// With rowX 0 and rowWidth 300, a 100-wide item sits at x 0 (left), 100 (center) or
			// 200 (right). Left and center advance rowX by 100; right leaves rowX unchanged, so a
			// later left item starts at 0.
			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			// After this, rowWidth holds the width the next item takes when it is given width 0.
			rowWidth -= contentWidth;
		}

		// If rects has no entry at rectCount, the draw is skipped without consuming a slot.
		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.contentColor = contentColor;
				GUI.Box(rects[rectCount++], content, style);
				GUI.contentColor = Color.white;
			}
		}
	}

	/// <summary>
	/// Draws outerBadge in contentColor and then innerBadge in white over the same rect; the height
	/// is measured from outerBadge.
	/// </summary>
	public void Badge(GUIContent outerBadge, GUIContent innerBadge, GUIStyle style, Color contentColor, float contentHeight = 0, float contentWidth = 0, Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(outerBadge, contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.contentColor = contentColor;
				GUI.Box(rects[rectCount], outerBadge, style);
				GUI.contentColor = Color.white;
				GUI.Box(rects[rectCount++], innerBadge, style);
			}
		}
	}

	/// <summary>
	/// A click counts only when not scrolling and not tweening, so a drag or resize doesn't trigger
	/// it. Off screen it returns false.
	/// </summary>
	public bool Button(GUIContent content, GUIStyle style, Color backgroundColor, Color contentColor, float contentHeight = 0, float contentWidth = 0, Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(content, contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		bool returnValue = false;

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.backgroundColor = backgroundColor;
				GUI.contentColor = contentColor;
				returnValue = GUI.Button(rects[rectCount++], content, style) && !scrolling && !guiTweening;
				GUI.backgroundColor = GUI.contentColor = Color.white;
			}
		}

		return returnValue;
	}

	/// <summary>
	/// Returns the value GUI.Toggle produced, except while scrolling or tweening, when the incoming
	/// value is kept so a drag cannot flip it.
	/// </summary>
	public bool Toggle(
		bool toggleValue, 
		GUIContent content, 
		GUIStyle style, 
		Color backgroundColor, 
		Color contentColor, 
		float contentHeight = 0, 
		float contentWidth = 0, 
		Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(content, contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		bool returnValue = toggleValue;

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.backgroundColor = backgroundColor;
				GUI.contentColor = contentColor;
				returnValue = GUI.Toggle(rects[rectCount++], toggleValue, content, style);
				if (!scrolling && !guiTweening) {
					toggleValue = returnValue;//override bc gui automatically modifies it
				}
				GUI.backgroundColor = GUI.contentColor = Color.white;
			}
		}

		return toggleValue;
	}

	public void Label(GUIContent content, GUIStyle style, Color contentColor, float contentHeight = 0, float contentWidth = 0, Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(content, contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.contentColor = contentColor;
				GUI.Label(rects[rectCount++], content, style);
				GUI.contentColor = Color.white;
			}
		}
	}

	/// <summary>
	/// Ends any open row and adds a vertical gap without storing a rect, so it takes no slot in
	/// rects.
	/// </summary>
	public void Spacer(float contentHeight = 0) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			rowX = innerRect.x;
			rowHeight = 0;
			rowWidth = innerRect.width;
			wantedHeight += contentHeight;
			nextObjectY += contentHeight;
		}
	}

	/// <summary>
	/// The height is measured from the current text; the edited text is returned, or the input
	/// unchanged when off screen.
	/// </summary>
	public string TextField(
		string text, 
		GUIStyle style, 
		Color contentColor, 
		float contentHeight = 0, 
		float contentWidth = 0, 
		Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(new GUIContent(text), contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.contentColor = contentColor;
				text = GUI.TextField(rects[rectCount++], text, style);
				GUI.contentColor = Color.white;
			}
		}

		return text;
	}

	public string TextArea(
		string text, 
		GUIStyle style, 
		Color contentColor, 
		float contentHeight = 0, 
		float contentWidth = 0, 
		Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(new GUIContent(text), contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		if (isOnScreen) {
			if (rects.Count > rectCount) {
				GUI.contentColor = contentColor;
				// Input is capped at 140 characters.
				text = GUI.TextArea(rects[rectCount++], text, 140, style);
				GUI.contentColor = Color.white;
			}
		}

		return text;
	}

	/// <summary>
	/// Stores two rects per call: the field, and a square clear button at its right end with sides
	/// equal to contentHeight. A 200×30 field at x 0 puts the button at x 170, 30×30.
	/// </summary>
	public string SearchBar(
		string text, 
		GUIStyle style, 
		Color color, 
		float contentHeight = 0, 
		float contentWidth = 0, 
		Justification justified = Justification.left) {
		//get sizes in the layout cycle
		if (Event.current.type == EventType.Layout) {
			if (contentWidth == 0) {
				contentWidth = rowWidth;
			}

			if (contentHeight == 0) {
				contentHeight = style.CalcHeight(new GUIContent(text), contentWidth);
			}

			float x = 0;

			switch (justified) {
			case Justification.left : 
				x = rowX;
				rowX += contentWidth;
				break;
			case Justification.center : 
				x = rowX + (rowWidth / 2) - (contentWidth) / 2;
				rowX += contentWidth;
				break;
			case Justification.right : 
				x = rowX + rowWidth - contentWidth;
				break;
			}

			rect = new Rect(x, nextObjectY, contentWidth, contentHeight);

			rects.Add(rect);

			rect = new Rect(x + contentWidth - contentHeight, nextObjectY, contentHeight, contentHeight);

			rects.Add(rect);

			if (contentHeight > rowHeight) {
				rowHeight = contentHeight;
			}

			rowWidth -= contentWidth;
		}

		if (isOnScreen) {
			if (rects.Count > rectCount + 1) {
				// The invisible button is drawn before the text field so it handles a click in
				// their shared area first; the click then empties the text.
				if (GUI.Button(rects[rectCount + 1], String.Empty, GUI.skin.label) && !scrolling && !guiTweening) {
					text = String.Empty;
				}
				GUI.contentColor = color;
				text = GUI.TextField(rects[rectCount], text, style);
				GUI.contentColor = Color.white;
				// The icon is drawn after the field so it shows on top; together the two controls
				// consume two slots.
				GUI.Label(rects[rectCount + 1], GUIManager.instance.closeIcon, GUI.skin.label);
				rectCount += 2;
			}
		}

		return text;
	}

	/// <summary>
	/// Sets guiTweening for the whole run, which blocks Button and Toggle input and makes EndGUI
	/// retarget instead of starting another tween.
	/// </summary>
	public IEnumerator TweenGuiHeight(float from, float to, float duration) {
		guiTweening = true;

		tweenToHeight = to;
		float startTime = Time.time;

		while (Time.time - startTime < duration && guiHeight != tweenToHeight) {
			// tweenToHeight is read every frame, so a retarget from EndGUI takes effect mid-tween;
			// from stays as first given.
			guiHeight = Mathf.Lerp(from, tweenToHeight, Easing.easeInOutQuad(Time.time - startTime, 0, 1, duration));
			yield return null;
		}

		// Snaps to the target, because the loop can stop at the time limit before reaching it.
		guiHeight = tweenToHeight;

		guiTweening = false;
	}
}
