using UnityEngine;
using System.Collections;
using System.IO;

public class TileManager : MonoBehaviour {

	public static TileManager instance;

	// map zoom levels, closest first: route lines widen from routeZoomLevel in, stops show from stopZoomLevel, buses from busZoomLevel
	public int maxZoomLevel = 18;
	public int focusZoomLevel = 17;
	public int stopZoomLevel = 16;
	public int routeZoomLevel = 15;
	public int busZoomLevel = 14;
	public int minZoomLevel = 10;

	public IList mapIds;

	void Awake() {
		instance = this;
	}

	public void UpdateMapId(IList mapList) {
		mapIds = mapList;
	}

	/// <summary>
	/// Deletes the whole tiles folder recursively. A missing folder is skipped, but the log line
	/// still prints.
	/// </summary>
	public void DeleteCache() {
		string tilesPath = Application.persistentDataPath + "/tiles";
		if (Directory.Exists(tilesPath))
			Directory.Delete(tilesPath, true);
		Debug.Log("Deleted cached map tiles: " + tilesPath);
	}
}
