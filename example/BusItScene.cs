// The scene Unity would load for Bus it!, built on the Unity stand-in (stubs/UnityEngine): the Main Camera
// and the managers, with what the scene's inspector would hold (empty regions and agencies, blank
// placeholder materials and textures named after their fields, the GPS radius object, a placeholder skin).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Reflection;
using UnityEngine;

public static class BusItScene
{
	// the custom styles GUIManager.Awake looks up by name
	static readonly string[] styleNames = { "toolbar", "flatButton", "divider", "item", "category", "menuBar", "back", "labelSmallCentered", "boxGray", "boxTrans", "vignette", "popupTop", "popupBottom", "labelSmallWrap", "labelMedium", "blank", "white", "popupText", "switchLeft", "switchRight", "tokens", "bubbleLeft", "bubbleRight" };

	static WebServer web;

	/// <summary>Serves the remote hosts from this folder, through the HTTP proxy setting; the device trusts its https root.</summary>
	public static WebServer StartWeb(string dir)
	{
		if (web != null) web.Dispose();
		web = new WebServer(dir);
		HttpClient.DefaultProxy = new WebProxy(web.ProxyUrl);
		Host.TrustedRoot = web.RootCertificate;
		return web;
	}

	/// <summary>Starts the app as a new process would: fresh statics, the saved data in dataDir.</summary>
	public static void Play(string dataDir)
	{
		Host.Reset(dataDir);
		ResetStatics(typeof(GameManager).Assembly, typeof(Prime31.GoogleIAB).Assembly);

		GameObject cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.transform.position = new Vector3(0, 0, -800);
		cameraObject.AddComponent<Camera>().orthographic = true;
		cameraObject.AddComponent<CameraController>();

		Add<GameManager>(null);
		Add<GUIManager>(gui => gui.mySkin = PlaceholderSkin());
		Add<AgencyManager>(agencies => { agencies.regions = new Region[0]; agencies.agencies = new Agency[0]; });
		Add<VectorManager>(vectors => {
			GameObject radius = new GameObject("radiusGO");
			radius.AddComponent<MeshFilter>();
			radius.AddComponent<MeshRenderer>();
			vectors.radiusGO = radius;
		});
		Add<GPSManager>(null);
		Add<TileManager>(null);
		Add<WebManager>(null);
		GameObject ads = new GameObject("AdMan");
		ads.SetActive(false);
		ads.AddComponent<AdMan_iAd>().name = "iAd";
		ads.AddComponent<AdMan>();
		ads.SetActive(true);
		Add<IAPManager>(null);
	}

	// as in the scene, the inspector's values are set before Awake
	static void Add<T>(Action<T> inspector) where T : MonoBehaviour
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.SetActive(false);
		T component = go.AddComponent<T>();
		foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			if (field.FieldType == typeof(Material))
				field.SetValue(component, new Material(Shader.Find("Unlit/Transparent")) { name = field.Name });
			else if (field.FieldType == typeof(Texture2D))
				field.SetValue(component, new Texture2D(64, 64) { name = field.Name });
		}
		if (inspector != null) inspector(component);
		go.SetActive(true);
	}

	static GUISkin PlaceholderSkin()
	{
		GUISkin skin = ScriptableObject.CreateInstance<GUISkin>();
		skin.name = "BusItSkin";
		skin.customStyles = Array.ConvertAll(styleNames, n => new GUIStyle { name = n, fontSize = 48, wordWrap = n.Contains("Wrap") || n == "popupText" });
		return skin;
	}

	// a new process starts with the statics' initial values, as they were before the first start
	static List<KeyValuePair<FieldInfo, object>> initialStatics;

	static void ResetStatics(params Assembly[] assemblies)
	{
		if (initialStatics == null) {
			initialStatics = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Assembly assembly in assemblies)
				foreach (Type type in assembly.GetTypes())
					if (!type.IsGenericTypeDefinition)
						foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
							if (!field.IsLiteral && !field.IsInitOnly)
								initialStatics.Add(new KeyValuePair<FieldInfo, object>(field, field.GetValue(null)));
		}
		foreach (KeyValuePair<FieldInfo, object> initial in initialStatics)
			initial.Key.SetValue(null, initial.Value);
	}
}
