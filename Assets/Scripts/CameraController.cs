/*
 * Drives a map camera that looks at the z = 0 plane from negative z, so its height above the map
 * is -position.z. CheckForInput turns one-finger drags into Pan and two-finger pinches into Zoom,
 * which move the transform directly and leave a target in wantedPosition. TweenCamera clamps that
 * target to the limits SetupHeights computes and, while nothing is held, eases the camera toward
 * it. The fit and focus methods only set wantedPosition and leave the motion to TweenCamera.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CameraController : MonoBehaviour {
	public static CameraController instance;
	
	/// <summary>
	/// Heights are positive distances above the map; the camera z is their negative.
	/// </summary>
	[System.NonSerialized]
	public float minZoomHeight;
	[System.NonSerialized]
	public float maxZoomHeight = 200;
	[System.NonSerialized]
	public float focusZoomHeight;
	[System.NonSerialized]
	public float stopZoomHeight;
	[System.NonSerialized]
	public float busZoomHeight;
	[System.NonSerialized]
	public float routeZoomHeight;
	
	[System.NonSerialized]
	public int mapScreenHeight = 1024;
	
	/// <summary>
	/// World units per screen pixel at setup height, used to scale pixel deltas in Pan and Zoom.
	/// Example: z = -100 on a 1024-pixel screen gives 200 / 1024 ≈ 0.195.
	/// </summary>
	[System.NonSerialized]
	public float metersPerPixel = 1;
	[System.NonSerialized]
	public float scale = 1;
	private float metersPerPixelMax;
	private float metersPerPixelMin;
	
	[System.NonSerialized]
	public float aspectRatio;
	
	[System.NonSerialized]
	public float springStrength = 10;
	private float throwStrength = 10;
	
	/// <summary>
	/// Visible world rectangle captured by SetupCamera and tested by every isOnScreen overload.
	/// </summary>
	[System.NonSerialized]
	public Vector2 vMin = Vector2.zero, vMax = Vector2.zero;
	
	/// <summary>
	/// Target that TweenCamera eases toward; Pan stores a throw target here so a released drag
	/// keeps gliding.
	/// </summary>
	[System.NonSerialized]
	public Vector3 wantedPosition;
	
	[System.NonSerialized]
	public bool isMoving;
	[System.NonSerialized]
	public bool canAnimate;
	
	[System.NonSerialized]
	public float currentHeight;
	
	[System.NonSerialized]
	public Transform myTransform;
	[System.NonSerialized]
	public Camera myCamera;
	
	//inputs saved
	
	private Vector2 touchStartPosition;
	private Vector2 touchVelocity;
	
	/// <summary>
	/// Finger spread on the previous frame; 0 means no baseline, which skips the zoom step.
	/// </summary>
	private float lastDistance;
	
	private bool twoTouching = false;
	private bool oneTouching = false;
	private bool mouseDown = false;


	void Awake () {
		instance = this;
		myCamera = GetComponent<Camera>();
		myTransform = transform;

		wantedPosition = myTransform.position;
	}

	public void SetupCamera () {

		mapScreenHeight = Camera.main.pixelHeight;
		metersPerPixel = -myTransform.position.z * 2 / mapScreenHeight;

		aspectRatio = Camera.main.aspect;
		
		// Half-extents are the height vertically and height times aspect horizontally. Example:
		// camera at (0, 0, -100) with aspect 1.5 gives x from -150 to 150 and y from -100 to 100.
		vMax.y = myTransform.position.y - instance.myTransform.position.z;
		vMin.y = myTransform.position.y + instance.myTransform.position.z;
		vMax.x = myTransform.position.x - myTransform.position.z*aspectRatio;
		vMin.x = myTransform.position.x + myTransform.position.z*aspectRatio;
	}
	
	public void CheckForInput(){
		if(Input.touchCount == 0){
			oneTouching = twoTouching = false;
		}
		
		if(Input.touchCount == 1)
		{
			Touch touch = Input.GetTouch(0);
			
			// Re-anchors on a new touch or when a pinch drops to one finger, so the jump to the
			// remaining finger is not read as a drag.
			if(touch.phase == TouchPhase.Began || twoTouching){
				touchStartPosition = touch.position;
				touchVelocity = Vector2.zero;
				oneTouching = true;
				twoTouching = false;
			}
			
			if(touch.phase == TouchPhase.Ended){
				oneTouching = false;
			}
			
			Vector2 currentDeltaPosition = touch.position - touchStartPosition;
			
			// touchStartPosition is reset every frame, so this is the frame's movement; over 10
			// pixels (squared 100) starts a pan, after which any movement continues it.
			if(oneTouching && touch.phase == TouchPhase.Moved && (currentDeltaPosition.sqrMagnitude > 100f || isMoving)){
				Pan (currentDeltaPosition);
			} else if (oneTouching) {
				wantedPosition.x = myTransform.position.x;
				wantedPosition.y = myTransform.position.y;
			}
			
			touchStartPosition = touch.position;
		}
		
		if(Input.touchCount == 2)
		{
			Touch touch0 = Input.GetTouch(0);
			Touch touch1 = Input.GetTouch(1);
			
			if(touch0.phase == TouchPhase.Began || touch1.phase == TouchPhase.Began || oneTouching){
				touchStartPosition = (touch0.position + touch1.position) / 2;
				touchVelocity = Vector2.zero;
				lastDistance = Vector2.Distance(touch0.position, touch1.position);
				twoTouching = true;
				oneTouching = false;
			}
			
			if(touch0.phase == TouchPhase.Ended || touch1.phase == TouchPhase.Ended){
				twoTouching = false;
			}
			
			Vector2 centerPosition = (touch0.position + touch1.position) / 2;
			
			Vector2 currentDeltaPosition0 = touch0.position - touchStartPosition;
			Vector2 currentDeltaPosition1 = touch1.position - touchStartPosition;
			// Averaging both offsets from the previous midpoint equals the midpoint's own
			// movement.
			Vector2 averageDeltaPosition = (currentDeltaPosition0 + currentDeltaPosition1) / 2;
			float currentDistance = Vector2.Distance(touch0.position, touch1.position);
			
			// Spreading fingers gives a positive delta, which Zoom turns into a lower camera.
			if(lastDistance != 0){
				Zoom(currentDistance - lastDistance);
			}
			lastDistance = currentDistance;
			
			if (twoTouching){
				if((touch0.phase == TouchPhase.Moved || touch1.phase == TouchPhase.Moved)
					&& (averageDeltaPosition.sqrMagnitude > 100f || isMoving)){
					Pan (averageDeltaPosition);
				}
			}
			// Two-finger gestures leave no throw target; the camera stays where the fingers put
			// it.
			wantedPosition.x = myTransform.position.x;
			wantedPosition.y = myTransform.position.y;
			
			touchStartPosition = centerPosition;
		}
	}
	
	public void TweenCamera () {

		// Keeps the target inside a square of half-width maxZoomHeight + 200 around the agency
		// center. Example: maxZoomHeight 200 and center x 0 pull a target x of 550 back to 400.
		if(Mathf.Abs (wantedPosition.y - AgencyManager.instance.ucsCenter.y) > maxZoomHeight + 200){
			if(wantedPosition.y > AgencyManager.instance.ucsCenter.y){
				wantedPosition.y = AgencyManager.instance.ucsCenter.y + maxZoomHeight + 200;
			} else {
				wantedPosition.y = AgencyManager.instance.ucsCenter.y - (maxZoomHeight + 200);
			}
		}
		if(Mathf.Abs (wantedPosition.x - AgencyManager.instance.ucsCenter.x) > maxZoomHeight + 200){
			if(wantedPosition.x > AgencyManager.instance.ucsCenter.x){
				wantedPosition.x = AgencyManager.instance.ucsCenter.x + maxZoomHeight + 200;
			} else {
				wantedPosition.x = AgencyManager.instance.ucsCenter.x - (maxZoomHeight + 200);
			}
		}

		if(-wantedPosition.z > maxZoomHeight){
			wantedPosition.z = -maxZoomHeight;
		} else if(-wantedPosition.z < minZoomHeight){
			wantedPosition.z = -minZoomHeight;
		}
		if(myCamera.orthographic){
			myCamera.orthographicSize = -myTransform.position.z;
		}

		// Easing runs only when no key, mouse button or touch is held, so it never fights a
		// gesture; lastDistance is cleared for the next pinch.
		if(!Input.anyKey && Input.touchCount == 0){
			lastDistance = 0;
			if(myTransform.position != wantedPosition){
				isMoving = true;
				canAnimate = !isMoving;
				if(myTransform.position != wantedPosition){
					// Each frame moves deltaTime × springStrength of the remaining way (about 1/6
					// at 60 fps), then snaps once within about 0.32 units so it ends exactly on
					// target.
					if(Mathf.Abs((wantedPosition - myTransform.position).sqrMagnitude) > .1f){
						myTransform.position = Vector3.Slerp (myTransform.position, wantedPosition, Time.deltaTime * springStrength);
					} else {
						myTransform.position = wantedPosition;
					}
				}
			} else if(isMoving){
				Reset ();
			}
		}
		
		currentHeight = -myTransform.position.z;
		// The map plane lies height units ahead, so a 100-unit band on each side keeps it within
		// the clip range.
		myCamera.farClipPlane = currentHeight + 100 ;
		myCamera.nearClipPlane = currentHeight - 100 ;
	}
	
	void Pan(Vector2 deltaPosition){
		isMoving = true;
		canAnimate = !isMoving;

		// Subtracting the scaled delta makes the map follow the finger; the Vector2 cast leaves z
		// at 0, so height is untouched.
		myTransform.position -= (Vector3)(deltaPosition*metersPerPixel);
		
		// Weights old velocity 2:1 against this frame's delta. Example: 30 px/frame at 0.195 m/px
		// with strength 10 puts the throw target about 58.5 units ahead.
		touchVelocity.x = (touchVelocity.x * 2 + deltaPosition.x) / 3;
		touchVelocity.y = (touchVelocity.y * 2 + deltaPosition.y) / 3;
		wantedPosition.x = myTransform.position.x - throwStrength * metersPerPixel * touchVelocity.x;
		wantedPosition.y = myTransform.position.y - throwStrength * metersPerPixel * touchVelocity.y;
	}
	
	void Zoom (float deltaDistance) {
		isMoving = true;
		canAnimate = !isMoving;

		Vector3 temp = myTransform.position;
		temp.z += deltaDistance * metersPerPixel;
		myTransform.position = temp;
		
		if(myCamera.orthographic){
			myCamera.orthographicSize = -myTransform.position.z;
		}
		
		// The target shifts equally so TweenCamera does not undo the pinch, and its height clamp
		// still applies.
		wantedPosition.z += deltaDistance * metersPerPixel;
	}
	
	void Reset(){
		StartCoroutine(Reset (.1f));
	}
	IEnumerator Reset(float duration){
		canAnimate = true;
		yield return new WaitForSeconds(duration);
		isMoving = false;
	}

	public void SetupHeights(Bounds bounds){
		mapScreenHeight = Camera.main.pixelHeight;
		aspectRatio = Camera.main.aspect;

		// Each tile zoom level becomes a camera height for the map center; maxZoomLevel gives the
		// lowest height.
		minZoomHeight = OpenStreetMap.ZoomToHeight(TileManager.instance.maxZoomLevel, GPSManager.instance.gpsCenter, mapScreenHeight);
		focusZoomHeight = OpenStreetMap.ZoomToHeight(TileManager.instance.focusZoomLevel, GPSManager.instance.gpsCenter, mapScreenHeight);
		stopZoomHeight = OpenStreetMap.ZoomToHeight(TileManager.instance.stopZoomLevel, GPSManager.instance.gpsCenter, mapScreenHeight);
		busZoomHeight = OpenStreetMap.ZoomToHeight(TileManager.instance.busZoomLevel, GPSManager.instance.gpsCenter, mapScreenHeight);
		routeZoomHeight = OpenStreetMap.ZoomToHeight(TileManager.instance.routeZoomLevel, GPSManager.instance.gpsCenter, mapScreenHeight);

		// Dividing x by the aspect puts both half-extents in vertical units, so the larger decides
		// the fit.
		float ySize = bounds.extents.y;
		float xSize = bounds.extents.x / aspectRatio;
		float size = xSize > ySize ? xSize : ySize;
		
		//this may be wrong, but we let cameras field of view be what it currently is
		size *= 1.5f;
		// Perspective needs distance = half-size / tan(fov/2). Example: extents (300, 200), aspect
		// 1.5 give 200, ×1.5 = 300, and at 60° 300 / 0.577 ≈ 520.
		if(!myCamera.orthographic){
			float cameraRadians = myCamera.fieldOfView/2 * Mathf.Deg2Rad;
			size /= Mathf.Tan(cameraRadians);
		}
		
		maxZoomHeight = size;
		int zoomLevel = OpenStreetMap.HeightToZoom(maxZoomHeight, GPSManager.instance.gpsCenter, mapScreenHeight);
		TileManager.instance.minZoomLevel = zoomLevel;
	}
	
	public void ResetHeight (Bounds bounds, Vector2 pos, bool onlyIfZoomIn) {
		float ySize = bounds.extents.y;
		float xSize = bounds.extents.x / aspectRatio;
		float size = xSize > ySize ? xSize : ySize;
		size *= 1.2f;
		
		float height = Mathf.Clamp (size, minZoomHeight, maxZoomHeight);
		// With onlyIfZoomIn, acts only if the camera is above the target. Within 50 units of it
		// and given a nonzero screen point, only recenters; otherwise refits.
		if(onlyIfZoomIn == false || currentHeight > height){
			if(currentHeight > height + 50 || currentHeight < height - 50 || pos == Vector2.zero){
				SetViewToBounds (bounds, onlyIfZoomIn);
			} else {
				FocusViewToPosition(myCamera.ScreenToWorldPoint((Vector3)pos));
			}
		}
	}
	
	public void FocusViewToPosition(Vector3 position){
		FocusViewToPosition(position, focusZoomHeight);
	}
	public void FocusViewToPosition(Vector3 position, float height){
		wantedPosition.x = position.x;
		wantedPosition.y = position.y;
		// Height is floored at focusZoomHeight and only applied when the camera is higher, so this
		// never zooms out. Example: focus 50, request 30, camera at 40 keeps 40.
		height = height > focusZoomHeight ? height : focusZoomHeight;
		if(-myTransform.position.z > height){
			wantedPosition.z = -height;
		}
	}
	
	public void SetViewToBounds (Bounds bounds, bool onlyIfZoomIn = false) {
		
		// With ads shown, grows the bounds downward by the banner height scaled by bounds height
		// per screen pixel. Example: 100-pixel banner, 400-unit bounds, 1024-pixel screen add
		// about 39 units.
		if(!GameManager.adFree){
			float pixelsPerViewport = DeviceDetector.bannerSize * (bounds.size.y / mapScreenHeight);
			Vector3 exPoint = bounds.center;
			exPoint.y -= bounds.extents.y + (pixelsPerViewport);
			bounds.Encapsulate( exPoint);
		}
		
		float ySize = bounds.extents.y;
		float xSize = bounds.extents.x / aspectRatio;
		float size = xSize > ySize ? xSize : ySize;
		if(!myCamera.orthographic){
			float cameraRadians = myCamera.fieldOfView/2f * Mathf.Deg2Rad;
			size /= Mathf.Tan(cameraRadians);
		}
		if(onlyIfZoomIn == false || currentHeight > size){
			wantedPosition = bounds.center;
			wantedPosition.z = -size * 1.21f;
		}
	}
	
	public bool isOnScreen(Vector2 p1){
		return (!(p1.x < vMin.x || p1.x > vMax.x || p1.y < vMin.y || p1.y > vMax.y)); 
	}
	/// <summary>
	/// Off screen only when both ends lie beyond the same edge, so a segment passing a corner
	/// diagonally still counts.
	/// </summary>
	public bool isOnScreen(Vector2 p1, Vector2 p2){
		return(!( (p1.x < vMin.x && p2.x < vMin.x) || (p1.x > vMax.x && p2.x > vMax.x) || (p1.y < vMin.y && p2.y < vMin.y) || (p1.y > vMax.y && p2.y > vMax.y) )); 
	}
	
	public bool isOnScreen(Route route){
		// Checks vertices only, returning at the first point inside the rectangle.
		foreach(VectorPath path in route.paths){
			for(int x = 0; x < path.points.Length; x ++){
				if(isOnScreen (path.points[x])){
					return true;
				}
			}
		}
		return false;
	}
	
}
