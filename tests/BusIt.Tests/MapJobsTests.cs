/*
 * Drives the map through an App and checks what the user sees: taps select the nearest bus or stop
 * and centre the camera, a double tap fits the view, drags and pinches pan and zoom within the
 * zoom-level heights, the location button frames the fix, and the stop, bus and route-line meshes
 * follow route state. The last test builds LineWork meshes directly, without an App, and checks
 * their vertices, indices, colours, normals and uvs after each update call. Near compares
 * positions within a tolerance in metres, and Points is shared with MapRulesTests.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MapJobsTests
{
	static void Near(Vector3 expected, Vector3 actual, float metres = 1) {
		Assert.True(Vector3.Distance(expected, actual) <= metres, "expected " + expected + " got " + actual);
	}

	/// <summary>
	/// Projects a world point to the screen and taps there, then runs the host on so the selection
	/// and the camera move settle before any assertion.
	/// </summary>
	static void TapAt(Vector2 world) {
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		Host.Tap(p.x, p.y);
		Host.Run(2);
	}

	static Mesh MeshOf(string name) { return GameObject.Find(name).GetComponent<MeshFilter>().sharedMesh; }

	/// <summary>
	/// Parses space-separated x,y pairs, so "0,0 10,0" gives two points on the x axis.
	/// </summary>
	public static Vector2[] Points(string xy) {
		return xy.Split(' ').Select(p => new Vector2(float.Parse(p.Split(',')[0]), float.Parse(p.Split(',')[1]))).ToArray();
	}

	[Fact]
	public void TappingTheMapSelectsTheNearestBusOrStopAndDoubleTapZoomsToExtents()
	{
		using (App app = new App()) {
			app.Start();
			Agency agency = app.LoadAgency("Harbor City Metro");
			CameraController cam = CameraController.instance;
			float fitHeight = cam.currentHeight;
			Bus bus = agency.buses.First(b => b.name == "5501");
			TapAt(bus.position);
			Assert.Equal(new[] { bus }, agency.activeBuses);
			Assert.True(App.Shows("#5501 1 California towards Outbound @ 12mph"), string.Join("\n", Host.Controls));
			// The camera sits focusZoomHeight back along z from the bus, centred over it.
			Near(bus.position, cam.myTransform.position + new Vector3(0, 0, cam.focusZoomHeight));

			// A double tap fits the agency again, back to the height taken right after loading.
			Host.Tap(360, 600, 2);
			Host.Run(2);
			Assert.Equal(fitHeight, cam.currentHeight, 1);

			Stop stop = agency.stops.First(s => s.stopId == "1003");
			TapAt(stop.position);
			Assert.Equal("1003", Assert.Single(agency.activeServices).stop.stopId);
			Assert.True(App.Shows("Stop 1003"));
			Assert.True(App.Shows("1 California towards Outbound"));
			Near(stop.position, cam.myTransform.position + new Vector3(0, 0, cam.focusZoomHeight));
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void DragPansThePinchZoomsWithinTheHeightsOfTheMapZoomLevels()
	{
		using (App app = new App()) {
			app.Start();
			app.LoadAgency("Harbor City Metro");
			CameraController cam = CameraController.instance;
			// zoom 18 at 37.77°N on a 1104 px map: 156543.034 * cos(lat) / 2^18 * 1104 / 2 metres; the fit (1.5 x bounds) is zoom 15
			Assert.Equal(260.55, cam.minZoomHeight, 1);
			Assert.Equal(15, TileManager.instance.minZoomLevel);

			// The world point under the finger at the start of the drag must still be under it at
			// the end.
			Vector3 grabbed = Camera.main.ScreenToWorldPoint(new Vector3(500, 700, 0));
			Host.Drag(new Vector2(500, 700), new Vector2(300, 500));
			Near(grabbed, Camera.main.ScreenToWorldPoint(new Vector3(300, 500, 0)));
			// Dragging left moves the camera right, and after release the remaining momentum keeps
			// it moving.
			float x = cam.myTransform.position.x;
			Host.Run(2);
			Assert.True(cam.myTransform.position.x > x + 100, "the fling carries the map on");

			Host.Pinch(new Vector2(360, 640), 100, 700);
			Assert.InRange(cam.currentHeight, 600, 700); // each 100 px of spread takes 100 px * metres per pixel off the height
			// A second spread would go below the lowest height, so the height stops at
			// minZoomHeight.
			Host.Pinch(new Vector2(360, 640), 100, 700);
			Host.Run(2);
			Assert.Equal(cam.minZoomHeight, cam.currentHeight, 1);
			// Three inward pinches clamp the height at the other end, maxZoomHeight.
			for (int i = 0; i < 3; i++)
				Host.Pinch(new Vector2(360, 640), 700, 100);
			Host.Run(2);
			Assert.Equal(cam.maxZoomHeight, cam.currentHeight, 1);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LocationButtonFocusesOnTheFixAndDrawsTheGPSDotWithItsRadius()
	{
		using (App app = new App()) {
			app.Start();
			app.LoadAgency("Harbor City Metro");
			// 0.001° north, 0.011° east of the agency centre: 111 m north, 968 m east
			Host.SetGPS(App.NB.latitude + 0.001, App.NB.longitude + 0.011, 500);
			app.Click("nb_locationIconOff", 3);
			Vector3 fix = new Vector3(968, 111, 0);
			CameraController cam = CameraController.instance;
			Near(fix, cam.myTransform.position + new Vector3(0, 0, 1000)); // twice the accuracy
			Assert.True(GameObject.Find("gpsLocation").activeSelf);
			// The GPS dot's first vertex lies at the fix itself.
			Near(fix, MeshOf("gpsLocation").vertices[0]);
			GameObject radius = VectorManager.instance.radiusGO;
			Assert.True(radius.GetComponent<Renderer>().enabled);
			// The accuracy circle is centred on the fix at z = -10 and scaled to at least the 500
			// m accuracy.
			Near(fix, radius.transform.position + new Vector3(0, 0, 10));
			Assert.InRange(radius.transform.localScale.x, 500, 600);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void MapDrawsRunningStopsBusesByHeadingAndRouteLinesByState()
	{
		using (App app = new App()) {
			app.Start();
			Agency agency = app.LoadAgency("Harbor City Metro");
			// Each stop is a quad of four vertices; the checks read vertex 0 of each quad for its
			// position and vertex 3 for its colour.
			Mesh stops = MeshOf("Stops");
			// route 3 has no buses: its stops 1006, 1007 are not drawn; 1002 serves two routes: black
			Assert.Equal(new Vector3[] { new Vector3(-1000, 0, 0), Vector3.zero, new Vector3(1000, 0, 0), new Vector3(0, -1000, 0), new Vector3(0, 1000, 0) },
				stops.vertices.Where((v, i) => i % 4 == 0));
			Color red = new Color(0.9f, 0.1f, 0.1f, 1);
			Assert.Equal(new[] { red, Color.black, red, red, red }, stops.colors.Where((c, i) => i % 4 == 3));
			Mesh buses = MeshOf("Buses");
			// Two buses at four vertices each.
			Assert.Equal(8, buses.vertexCount);
			Near(new Vector3(-1, 1, 0), buses.normals[0], 0.001f); // heading 90: the quad turned clockwise
			Near(new Vector3(-1, -1, 0), buses.normals[4], 0.001f); // heading 0

			Route[] r = agency.routes;
			// A running route uses lineMaterial at alpha 0.6, while route index 2, which has no
			// buses, uses closedLineMaterial at 0.4.
			Assert.StartsWith("lineMaterial", r[0].routeLines.material.name);
			Assert.Equal(0.6f, r[0].routeLines.color.a);
			Assert.StartsWith("closedLineMaterial", r[2].routeLines.material.name);
			Assert.Equal(0.4f, r[2].routeLines.color.a);

			// Selecting stop 1003 raises its route to selectedLineMaterial at 0.8 and drops the
			// other running route to closedLineMaterial at 0.2.
			TapAt(agency.stops.First(s => s.stopId == "1003").position);
			Assert.StartsWith("selectedLineMaterial", r[0].routeLines.material.name);
			Assert.Equal(0.8f, r[0].routeLines.color.a);
			Assert.StartsWith("closedLineMaterial", r[1].routeLines.material.name);
			Assert.Equal(0.2f, r[1].routeLines.color.a);
			Assert.Equal(4, MeshOf("Buses").vertexCount); // only the selected route's bus
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void LineWorkBuildsPointAndLineMeshesAndUpdatesThem()
	{
		// No App is made here, so errors left by an earlier test are cleared by hand.
		Host.Errors.Clear();
		Material material = new Material(Shader.Find("Unlit/Transparent"));
		// With no type given, each point becomes a quad of four vertices, so two points give 8.
		LineWork dots = new LineWork("dots", Points("0,0 10,0"), Color.white, material);
		Mesh mesh = dots.gameObject.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(MeshTopology.Quads, mesh.GetTopology(0));
		Assert.Equal(8, mesh.vertexCount);
		// Colours are set per point, and vertex 4 is the first vertex of the second quad.
		dots.SetVertexColors(new[] { Color.red, Color.green });
		Assert.Equal(Color.green, mesh.colors[4]);
		// Turned by 180, the second quad's corner normal becomes (1,1), where a heading of 0 gives
		// (-1,-1).
		dots.SetRotations(new float[] { 0, 180 });
		Near(new Vector3(1, 1, 0), mesh.normals[4], 0.001f);
		dots.SetPoints(Points("5,5 6,6"));
		// Every vertex of a quad sits at the point itself, so vertex 7 is exactly (6,6); the
		// corner direction is carried by the normals.
		Near(new Vector3(6, 6, 0), mesh.vertices[7], 0);
		// A third point grows the mesh to 12 vertices.
		dots.SetPoints(Points("1,1 2,2 3,3"));
		Assert.Equal(12, mesh.vertexCount);

		// Simple lines keep two vertices per point and repeat the first and last indices, so four
		// points give 8 vertices and 10 indices.
		LineWork line = new LineWork("line", Points("0,0 10,0 20,0 30,0"), Color.red, material, 2, 45, LineWork.LineType.SimpleLines);
		mesh = line.gameObject.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
		Assert.Equal(new[] { 0, 0, 1, 2, 3, 4, 5, 6, 7, 7 }, mesh.GetIndices(0));
		line.SetRange(1, 2); // the segment from point 1 to point 2
		Assert.Equal(new[] { 2, 2, 3, 4, 5, 5 }, mesh.GetIndices(0));
		line.uvScale = 2; // u is 1 + the length so far / uvScale
		// With points 10 apart, u runs 1, 6, 11 and 16, each value twice.
		Assert.Equal(new[] { 1f, 1f, 6f, 6f, 11f, 11f, 16f, 16f }, mesh.uv.Select(u => u.x));
		line.SetPoints(Points("0,5 10,5 20,5 30,5")); // two vertices a point, moved in place
		Near(new Vector3(30, 5, 0), mesh.vertices[7], 0);
		// Setting color writes through to the material.
		line.color = Color.blue;
		Assert.Equal(Color.blue, line.material.color);
		// Two polylines of 2 and 3 points give 10 vertices.
		line.Rebuild(new[] { Points("0,0 10,0"), Points("0,5 10,5 20,5") });
		Assert.Equal(10, mesh.vertexCount);
		line.Destroy();
		Assert.Null(GameObject.Find("line"));

		LineWork welded = new LineWork("welded", Points("0,0 10,0 10,10"), Color.white, material, 2, 0); // 4 vertices, 6 at the corner, 4
		mesh = welded.gameObject.GetComponent<MeshFilter>().sharedMesh;
		welded.SetVertexColors(new[] { Color.red, Color.green, Color.blue });
		// Vertices 0 to 3 are the start, 4 to 9 the split corner and 10 to 13 the end, so vertex 9
		// takes the corner's green and vertex 10 the end's blue.
		Assert.Equal(new[] { Color.green, Color.blue }, mesh.colors.Skip(9).Take(2));
		welded.SetLinePoints(Points("0,5 10,5 10,15"));
		// SetLinePoints moves the vertices in place: the corner's last vertex and the end's last
		// vertex follow the new points.
		Near(new Vector3(10, 5, 0), mesh.vertices[9], 0);
		Near(new Vector3(10, 15, 0), mesh.vertices[13], 0);
		welded.Destroy();
		Assert.Empty(Host.Errors);
	}
}
