/*
 * Checks the geometric rules under the map: zoom levels against camera heights, GPS degrees
 * against local metres, LineWork vertex and index counts per line type at a 90° corner, how
 * SetViewToBounds frames bounds with and without the ad banner, the message for each way locating
 * can fail, and which services the Nearest menu picks. The pure conversions are called directly,
 * and the rest run in an App on the Harbor City Metro fixture.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MapRulesTests
{
	static void Near(Vector3 expected, Vector3 actual, float metres = 1) {
		Assert.True(Vector3.Distance(expected, actual) <= metres, "expected " + expected + " got " + actual);
	}

	[Fact]
	public void MapScaleFollowsZoomLevelsAndShrinksWithCosLatitude()
	{
		GPSCoordinates equator = new GPSCoordinates(0, 0), north = new GPSCoordinates(60, 10);
		// 156543.034 m a pixel at zoom 0 on the equator; a 1000 px map at zoom 18 is 597 m high
		Assert.Equal(298.58, OpenStreetMap.ZoomToHeight(18, equator, 1000), 2);
		// ZoomToHeight returns half the map height, 597.17 / 2 = 298.58; at 60° the cosine is 0.5,
		// which halves it to 149.29.
		Assert.Equal(149.29, OpenStreetMap.ZoomToHeight(18, north, 1000), 2);
		// Converting a level to a height and back gives the same level.
		foreach (int zoom in new[] { 3, 10, 18 })
			Assert.Equal(zoom, OpenStreetMap.HeightToZoom(OpenStreetMap.ZoomToHeight(zoom, north, 1104), north, 1104));
		// between two levels the nearer one
		float z15 = OpenStreetMap.ZoomToHeight(15, north, 1104);
		// Each level down doubles the height: 1.3x is 0.38 of a level above 15 and stays at 15,
		// while 1.5x is 0.58 of a level and rounds to 14.
		Assert.Equal(15, OpenStreetMap.HeightToZoom(z15 * 1.3f, north, 1104));
		Assert.Equal(14, OpenStreetMap.HeightToZoom(z15 * 1.5f, north, 1104));

		// 0.01° north and east of the centre: 1113.2 m north; east as much on the equator, half at 60°
		Near(new Vector3(1113.2f, 1113.2f, 0), GPSConverter.ConvertGPStoUCS(new GPSCoordinates(0.01, 0.01), equator), 0.1f);
		// At 60° the east distance halves to 556.6 m.
		Near(new Vector3(556.6f, 1113.2f, 0), GPSConverter.ConvertGPStoUCS(new GPSCoordinates(60.01, 10.01), north), 0.1f);
	}

	// a 90° corner between two 10 m segments
	[Theory]
	[InlineData(LineWork.LineType.Points, 0, 12, 12, MeshTopology.Quads)]
	[InlineData(LineWork.LineType.SimpleLines, 135, 6, 8, MeshTopology.Lines)]
	[InlineData(LineWork.LineType.SimpleLines, 45, 8, 12, MeshTopology.Lines)]
	[InlineData(LineWork.LineType.WeldedLines, 135, 12, 14, MeshTopology.Lines)]
	[InlineData(LineWork.LineType.WeldedLines, 45, 14, 16, MeshTopology.Lines)]
	[InlineData(LineWork.LineType.RoundedLines, 135, 12, 12, MeshTopology.Triangles)]
	[InlineData(LineWork.LineType.RoundedLines, 45, 14, 18, MeshTopology.Triangles)]
	public void LineWorkCountsVerticesAndIndicesPerTypeAndSplitsCornersOverTheBreakAngle(LineWork.LineType type, float breakAngle, int vertices, int indices, MeshTopology topology)
	{
		Host.Errors.Clear();
		// The path turns 90°: a break angle of 45 splits the corner and adds vertices (simple
		// lines go from 6 to 8, welded from 12 to 14, rounded from 12 to 14), while 135 leaves it
		// whole; points give 4 vertices each whatever the angle.
		LineWork line = new LineWork("corner", MapJobsTests.Points("0,0 10,0 10,10"), Color.white, new Material(Shader.Find("Unlit/Transparent")), 2, breakAngle, type);
		Mesh mesh = line.gameObject.GetComponent<MeshFilter>().sharedMesh;
		Assert.Equal(vertices, mesh.vertexCount);
		Assert.Equal(indices, mesh.GetIndices(0).Length);
		Assert.Equal(topology, mesh.GetTopology(0));
		Assert.Empty(Host.Errors);
		line.Destroy();
	}

	[Fact]
	public void ViewToBoundsLeavesRoomForTheBannerAndZoomsOnlyInWhenAsked()
	{
		using (App app = new App()) {
			app.Start();
			app.LoadAgency("Harbor City Metro");
			CameraController cam = CameraController.instance;
			Bounds stops = new Bounds(new Vector3(100, 200, 0), new Vector3(400, 1000, 0));
			// a 100 px banner under the 1104 px map: 1000 * 100 / 1104 m more below the bounds; 1.21 x the half height
			cam.SetViewToBounds(stops);
			Host.Run(3);
			Near(new Vector3(100, 154.7f, -659.8f), cam.myTransform.position);
			// With true, the larger bounds keep the current 659.8 instead of zooming out.
			cam.SetViewToBounds(new Bounds(Vector3.zero, new Vector3(2000, 3000, 0)), true);
			Host.Run(3);
			Assert.Equal(659.8, cam.currentHeight, 0);

			AdMan.instance.RemoveAds();
			// Without the banner, the bounds are centred and the height is 500 × 1.21 = 605; that
			// is below 659.8, so it zooms in.
			cam.SetViewToBounds(stops, true);
			Host.Run(3);
			Near(new Vector3(100, 200, -605), cam.myTransform.position);
			Assert.Empty(Host.Errors);
		}
	}

	[Theory]
	[InlineData("off", "Location services are not enabled.")]
	[InlineData("lost", "Unable to determine location.")]
	[InlineData("inaccurate", "Location services timed out.")]
	public void LocationFailureSaysWhyAndTheButtonThenFindsTheFix(string gps, string message)
	{
		using (App app = new App()) {
			app.Start();
			app.LoadAgency("Harbor City Metro");
			// the fixture starts with GPS off; "lost": it goes off while the service starts; "inaccurate": 2 km for 20 s
			if (gps != "off")
				Host.SetGPS(App.NB.latitude, App.NB.longitude, gps == "lost" ? 30 : 2000);
			Assert.True(Host.ClickText("nb_locationIconOff"));
			// A single step, so the fix can be lost while the service is still starting.
			Host.Step();
			if (gps == "lost")
				Host.GPSOff();
			// Runs past the 20 s of 2 km fixes so that the timeout message shows.
			Host.Run(gps == "inaccurate" ? 22 : 2);
			Assert.True(App.Shows(message), string.Join("\n", Host.Controls));

			// A good fix 0.011° east, or 968 m, centres the camera there at focusZoomHeight.
			Host.SetGPS(App.NB.latitude, App.NB.longitude + 0.011, 30);
			app.Click("nb_locationIconOff", 3);
			Near(new Vector3(968, 0, -CameraController.instance.focusZoomHeight), CameraController.instance.myTransform.position);
			Assert.Empty(Host.Errors);
		}
	}

	[Fact]
	public void NearestMenuSelectsTheSixServicesNearestTheFixAndFitsThem()
	{
		using (App app = new App()) {
			// a bus on route 3 too: all eight services run
			app.Serve(App.NBVehicles, App.Body(App.Vehicle("5501", "1", "1_out", App.NB.latitude, App.NB.longitude) + App.Vehicle("5503", "3", "3_pier", App.NB.latitude, App.NB.longitude)
				+ App.Vehicle("5502", "2", "2_north", App.NB.latitude, App.NB.longitude)));
			app.Start();
			Agency agency = app.LoadAgency("Harbor City Metro");
			Host.SetGPS(App.NB.latitude + 0.001, App.NB.longitude + 0.011, 30);
			app.Click("NEAREST", 3);
			// from (968, 111): 1003, 1007 (700,700), 1002 (both routes), 1005 (0,1000), 1004 (0,-1000); not 1006, 1001
			Assert.Equal(new[] { "1002", "1002", "1003", "1004", "1005", "1007" }, agency.selectedServices.Select(s => s.stopId));
			// The camera then fits the chosen stops.
			Near(new Vector3(500, -90.6f, -1319.6f), CameraController.instance.myTransform.position, 2);
			Assert.Empty(Host.Errors);
		}
	}
}
