/*
 * Scrolls GUI content by touch drag or by a scroll view's own scrollbars, with inertia after
 * release and a scrollbar alpha that fades out. CheckForScroll is called per frame to update
 * scrollPosition and scrolling. BeginScroll and EndScroll then wrap GUI.BeginScrollView and size
 * the content from what children report. Child GUIObjects copy scrolling and scrollPosition in
 * BeginGUI, so their clicks are blocked while a scroll or tween runs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIScroll : GUIObject {

	public float scrollBarAlpha = 0.0f;
	Vector2 throwPosition;
	float touchVelocity = 0.0f;
	float timeTouchPhaseEnded;
	float inertiaDuration = 1.5f;
	Vector2 lastPosition;
	bool startTouch = false;

	/// <summary>
	/// Handles only single-touch input; lastPosition keeps raw screen coordinates, while the
	/// converted point is only used to check that the touch starts inside scrollRect.
	/// </summary>
	public void CheckForScroll() {
		if (Input.touchCount == 1) {
			Vector2 position = VALVAVO.ScreenToGUIPoint(Input.GetTouch(0).position);
			Touch touch = Input.GetTouch(0);

			//if touch starts
			if (touch.phase == TouchPhase.Began && scrollRect.Contains(position)) {
				startTouch = true;
				touchVelocity = 0.0f;
				lastPosition = touch.position;
			}

			//if touch ends
			if (startTouch && (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)) {
				startTouch = false;
				timeTouchPhaseEnded = Time.time;
			}

			//if touch continues
			Vector2 touchDeltaPosition = touch.position - lastPosition;
			// A drag begins once the finger moves more than 10 pixels vertically in one frame and
			// continues on every move after that. Screen y grows upward, so dragging up raises
			// scrollPosition.y.
			if (startTouch && touch.phase == TouchPhase.Moved && (Mathf.Abs(touchDeltaPosition.y) > 10.0f || scrolling)) {
				scrolling = true;
				scrollPosition.y += touchDeltaPosition.y;
				// Smoothed velocity: from 0, two moves of 30 give 10 and then about 16.7. Any
				// frame without a move zeroes it, so holding still cancels inertia.
				touchVelocity = (touchVelocity * 2 + touchDeltaPosition.y) / 3;
			}
			else if (startTouch) {
				touchVelocity = 0;
			}

			lastPosition = touch.position;
		}

		if (!Input.anyKey) {
			//inertia after touch ends
			if (Mathf.Abs(touchVelocity) >= 10.0f) {
				float delta = (Time.time - timeTouchPhaseEnded) / inertiaDuration;
				float velocity = Mathf.Lerp(touchVelocity, 0.0f, delta);

				scrollPosition.y = Mathf.Clamp(scrollPosition.y + velocity, 0.0f, outerRect.height - scrollRect.height);

				if (delta >= 1.0f && !startTouch && scrolling) {
					new Task(Reset(), true);
				}
			}
			else if (!startTouch && scrolling) {
				new Task(Reset(), true);
			}
		}

		//alpha fade for vertical scrollbar
		if (scrolling) {
			// Shows the scrollbar at full alpha while scrolling, then eases it toward 0 by
			// 2·deltaTime each frame, snapping to 0 below 0.1.
			scrollBarAlpha = 100;
		}
		else if (scrollBarAlpha != 0) {
			if (Mathf.Abs(0 - scrollBarAlpha) > 0.1f) {
				scrollBarAlpha = Mathf.Lerp(scrollBarAlpha, 0, 2 * Time.deltaTime);
			}
			else {
				scrollBarAlpha = 0;
			}
		}
	}

	public void TweenPosition(Vector2 newPosition) {
		new Task(TweenPositionEnum(newPosition, 0.5f), true);
	}

	/// <summary>
	/// Holds scrolling true for the whole tween so children ignore clicks, then sets the exact
	/// target.
	/// </summary>
	IEnumerator TweenPositionEnum(Vector2 newPosition, float duration) {
		scrolling = true;
		float startTime = Time.time;
		Vector2 startPosition = new Vector2(scrollPosition.x, scrollPosition.y);

		while (Time.time - startTime < duration) {
			scrollPosition = Vector2.Lerp(startPosition, newPosition, Easing.easeInOutQuad(Time.time - startTime, 0, 1, duration));
			yield return null;
		}

		scrollPosition = newPosition;

		scrolling = false;
	}

	/// <summary>
	/// Waits one frame and clears scrolling only if no new touch began in the meantime.
	/// </summary>
	IEnumerator Reset() {
		yield return null;
		if (!startTouch) {
			touchVelocity = 0;
			scrolling = false;
		}
	}

	/// <summary>
	/// Content rect sits at 0,0 with the view's width and the current animated height;
	/// BeginScrollView returns the position after scrollbar input.
	/// </summary>
	public void BeginScroll(Rect scrollRect, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, int spacer = 0) {
		rectCount = 0;

		//set rects and coordinates during layout
		if (Event.current.type == EventType.Layout) {
			rects = new List<Rect>();
			this.scrollRect = scrollRect;
			nextObjectY = spacer;
			wantedHeight = spacer * 2;
			outerRect = new Rect(0, 0, scrollRect.width, guiHeight);
			innerRect = new Rect(spacer, spacer, outerRect.width - spacer * 2, guiHeight - spacer * 2);
		}

		//begin the scrolling
		scrollPosition = GUI.BeginScrollView(scrollRect, scrollPosition, outerRect, horizontalScrollbar, verticalScrollbar);
	}

	/// <summary>
	/// Sizes itself like EndGUI, but with no minimum height and no parent to report to.
	/// </summary>
	public void EndScroll() {
		GUI.EndScrollView();

		//end the scrolling
		if (Event.current.type == EventType.Layout) {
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
}
