// Stand-in of Unity's engine API (namespace UnityEngine) so the app's scripts run under .NET; not Unity.
// Rendering without drawing: Camera (its viewport and the screen/world mapping), Mesh, MeshFilter,
// Renderer/MeshRenderer, Material, Shader, Texture, Texture2D. They keep what the scripts give them,
// check it as Unity does (errors through Debug.LogError), and nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A camera looking along +z, unrotated (the map is the x/y plane, the camera at negative z).</summary>
	public class Camera : Behaviour
	{
		double vx, vy, vw = 1, vh = 1;   // the viewport, normalized
		float? aspectOverride;

		/// <summary>The first enabled camera on an active GameObject tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (GameObject go in Host.AllGameObjects())
					if (go.tag == "MainCamera" && go.activeInHierarchy)
						foreach (Camera cam in go.GetComponents<Camera>())
							if (cam.enabled) return cam;
				return null;
			}
		}

		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public Color backgroundColor { get; set; }

		/// <summary>The viewport on the screen, normalized (0..1).</summary>
		public Rect rect
		{
			get { return new Rect((float)vx, (float)vy, (float)vw, (float)vh); }
			set { vx = value.x; vy = value.y; vw = value.width; vh = value.height; }
		}
		/// <summary>The viewport on the screen in pixels (origin bottom left); full screen by default.</summary>
		public Rect pixelRect
		{
			get { return new Rect((float)(vx * Screen.width), (float)(vy * Screen.height), (float)(vw * Screen.width), (float)(vh * Screen.height)); }
			set { vx = (double)value.x / Screen.width; vy = (double)value.y / Screen.height; vw = (double)value.width / Screen.width; vh = (double)value.height / Screen.height; }
		}
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }
		public float aspect
		{
			get { return aspectOverride ?? (pixelRect.height == 0 ? 1f : pixelRect.width / pixelRect.height); }
			set { aspectOverride = value; }
		}
		public void ResetAspect() { aspectOverride = null; }

		/// <summary>Half the visible height at distance z from the camera.</summary>
		float HalfHeight(float z)
		{
			return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Math.PI / 360.0);
		}

		/// <summary>Screen point (pixels, origin bottom left; z = distance in front of the camera) to world.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			Vector3 cam = transform.position;
			float h = r.height == 0 ? 1 : r.height;
			float half = HalfHeight(position.z);
			float x = (position.x - (r.x + r.width / 2)) / h * 2 * half;
			float y = (position.y - (r.y + r.height / 2)) / h * 2 * half;
			return new Vector3(cam.x + x, cam.y + y, cam.z + position.z);
		}

		/// <summary>World point to screen (pixels, origin bottom left; z = distance in front of the camera).</summary>
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			Vector3 cam = transform.position;
			float z = position.z - cam.z;
			float half = HalfHeight(z);
			if (half == 0) half = 1;
			float h = r.height;
			return new Vector3(r.x + r.width / 2 + (position.x - cam.x) / (2 * half) * h,
				r.y + r.height / 2 + (position.y - cam.y) / (2 * half) * h, z);
		}
	}

	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

	public sealed class Mesh : Object
	{
		Vector3[] vertexArray = new Vector3[0];
		Vector3[] normalArray = new Vector3[0];
		Vector2[] uvArray = new Vector2[0];
		Vector2[] uv2Array = new Vector2[0];
		Color[] colorArray = new Color[0];
		readonly List<int[]> subIndices = new List<int[]> { new int[0] };
		readonly List<MeshTopology> subTopology = new List<MeshTopology> { MeshTopology.Triangles };

		public Mesh() { }

		public int vertexCount { get { return vertexArray.Length; } }

		public Vector3[] vertices
		{
			get { return (Vector3[])vertexArray.Clone(); }
			set
			{
				value = value ?? new Vector3[0];
				foreach (int[] ind in subIndices)
					foreach (int i in ind)
						if (i >= value.Length)
						{
							Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
							return;
						}
				if (value.Length != vertexArray.Length)
				{
					normalArray = Resize(normalArray, value.Length);
					uvArray = Resize(uvArray, value.Length);
					uv2Array = Resize(uv2Array, value.Length);
					colorArray = Resize(colorArray, value.Length);
				}
				vertexArray = (Vector3[])value.Clone();
			}
		}
		public Vector3[] normals { get { return (Vector3[])normalArray.Clone(); } set { SetChannel(ref normalArray, value, "normals"); } }
		public Vector2[] uv { get { return (Vector2[])uvArray.Clone(); } set { SetChannel(ref uvArray, value, "uv"); } }
		public Vector2[] uv2 { get { return (Vector2[])uv2Array.Clone(); } set { SetChannel(ref uv2Array, value, "uv2"); } }
		public Color[] colors { get { return (Color[])colorArray.Clone(); } set { SetChannel(ref colorArray, value, "colors"); } }

		static T[] Resize<T>(T[] array, int length)
		{
			if (array.Length == 0) return array;
			Array.Resize(ref array, length);
			return array;
		}

		void SetChannel<T>(ref T[] channel, T[] value, string channelName)
		{
			if (value == null || value.Length == 0) { channel = new T[0]; return; }
			if (value.Length != vertexArray.Length)
			{
				Debug.LogError("Mesh." + channelName + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
				return;
			}
			channel = (T[])value.Clone();
		}

		public int subMeshCount
		{
			get { return subIndices.Count; }
			set
			{
				while (subIndices.Count < value) { subIndices.Add(new int[0]); subTopology.Add(MeshTopology.Triangles); }
				while (subIndices.Count > Math.Max(value, 1)) { subIndices.RemoveAt(subIndices.Count - 1); subTopology.RemoveAt(subTopology.Count - 1); }
			}
		}

		/// <summary>
		/// Setting indices leaves bounds unchanged until RecalculateBounds is called, unlike Unity,
		/// where assigning triangles or indices recalculates the bounds by default.
		/// </summary>
		public void SetIndices(int[] indices, MeshTopology topology, int submesh)
		{
			indices = indices ?? new int[0];
			if (submesh < 0 || submesh >= subIndices.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
			int per = topology == MeshTopology.Triangles ? 3 : topology == MeshTopology.Quads ? 4 : topology == MeshTopology.Lines ? 2 : 1;
			if (indices.Length % per != 0)
			{
				Debug.LogError("Failed setting triangles. The number of supplied indices must be a multiple of " + per + " for " + topology + ".");
				return;
			}
			foreach (int i in indices)
				if (i < 0 || i >= vertexArray.Length)
				{
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices. IndexCount: " + indices.Length + ", VertexCount: " + vertexArray.Length);
					return;
				}
			subIndices[submesh] = (int[])indices.Clone();
			subTopology[submesh] = topology;
		}
		public void SetTriangles(int[] triangles, int submesh) { SetIndices(triangles, MeshTopology.Triangles, submesh); }
		public int[] GetIndices(int submesh) { return (int[])subIndices[submesh].Clone(); }
		public int[] GetTriangles(int submesh) { return subTopology[submesh] == MeshTopology.Triangles ? GetIndices(submesh) : new int[0]; }
		public MeshTopology GetTopology(int submesh) { return subTopology[submesh]; }
		public int[] triangles { get { return GetTriangles(0); } set { SetTriangles(value, 0); } }

		public Bounds bounds { get; set; }

		public void RecalculateBounds()
		{
			if (vertexArray.Length == 0) { bounds = new Bounds(new Vector3(0, 0, 0), new Vector3(0, 0, 0)); return; }
			Vector3 min = vertexArray[0], max = vertexArray[0];
			foreach (Vector3 v in vertexArray)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds(new Vector3((min.x + max.x) / 2, (min.y + max.y) / 2, (min.z + max.z) / 2),
				new Vector3(max.x - min.x, max.y - min.y, max.z - min.z));
		}
		/// <summary>
		/// Every normal here becomes the zero vector, unlike Unity, which computes normals from the
		/// triangles and vertex positions.
		/// </summary>
		public void RecalculateNormals() { normalArray = new Vector3[vertexArray.Length]; }

		public void Clear()
		{
			vertexArray = new Vector3[0];
			normalArray = new Vector3[0];
			uvArray = new Vector2[0];
			uv2Array = new Vector2[0];
			colorArray = new Color[0];
			for (int i = 0; i < subIndices.Count; i++) subIndices[i] = new int[0];
		}

		internal Mesh Copy()
		{
			var m = new Mesh { name = name + " Instance" };
			m.vertexArray = vertexArray; m.normalArray = normalArray; m.uvArray = uvArray; m.uv2Array = uv2Array; m.colorArray = colorArray;
			m.subIndices.Clear(); m.subIndices.AddRange(subIndices);
			m.subTopology.Clear(); m.subTopology.AddRange(subTopology);
			m.bounds = bounds;
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh shared;
		bool owned;

		public Mesh sharedMesh { get { return shared; } set { shared = value; owned = false; } }
		/// <summary>This filter's own copy of the shared mesh, made on first access as Unity does.</summary>
		public Mesh mesh
		{
			get
			{
				if (!owned) { shared = shared != null ? shared.Copy() : new Mesh(); owned = true; }
				return shared;
			}
			set { shared = value; owned = true; }
		}
	}

	public class Renderer : Component
	{
		Material shared;
		bool owned;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get { return shared; } set { shared = value; owned = false; } }
		/// <summary>The renderer's own copy of its material, made on first access after each assignment, as Unity hands it out.</summary>
		public Material material
		{
			get
			{
				if (!owned && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; owned = true; }
				return shared;
			}
			set { shared = value; owned = false; }
		}
		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				// Only the transform's position is added to the mesh bounds' center; rotation and
				// scale are ignored, unlike Unity, whose renderer bounds are the mesh bounds taken
				// through the whole transform.
				if (f == null || f.sharedMesh == null) return new Bounds(transform.position, new Vector3(0, 0, 0));
				Bounds b = f.sharedMesh.bounds;
				Vector3 p = transform.position, c = b.center;
				return new Bounds(new Vector3(p.x + c.x, p.y + c.y, p.z + c.z), b.size);
			}
		}
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>Every shader name is found here.</summary>
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader s)) shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	/// <summary>Keeps named properties; a property exists once set (and _Color, _MainTex always do).</summary>
	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colorProps = new Dictionary<string, Color>();
		readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			foreach (var p in source.floats) floats[p.Key] = p.Value;
			foreach (var p in source.colorProps) colorProps[p.Key] = p.Value;
			foreach (var p in source.textures) textures[p.Key] = p.Value;
			foreach (var p in source.offsets) offsets[p.Key] = p.Value;
			foreach (var p in source.scales) scales[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		/// <summary>
		/// The answer depends only on what has been set on this material (plus _Color and
		/// _MainTex), not on the shader, unlike Unity, where the shader's declared properties
		/// decide.
		/// </summary>
		public bool HasProperty(string propertyName)
		{
			return propertyName == "_Color" || propertyName == "_MainTex" || floats.ContainsKey(propertyName) || colorProps.ContainsKey(propertyName)
				|| textures.ContainsKey(propertyName);
		}

		public void SetFloat(string propertyName, float value) { floats[propertyName] = value; }
		public float GetFloat(string propertyName) { return floats.TryGetValue(propertyName, out float v) ? v : 0f; }
		public void SetInt(string propertyName, int value) { floats[propertyName] = value; }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
		public void SetColor(string propertyName, Color value) { colorProps[propertyName] = value; }
		public Color GetColor(string propertyName) { return colorProps.TryGetValue(propertyName, out Color c) ? c : new Color(1, 1, 1, 1); }
		public void SetTexture(string propertyName, Texture value) { textures[propertyName] = value; }
		public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
		public void SetTextureOffset(string propertyName, Vector2 value) { offsets[propertyName] = value; }
		public Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out Vector2 v) ? v : new Vector2(0, 0); }
		public void SetTextureScale(string propertyName, Vector2 value) { scales[propertyName] = value; }
		public Vector2 GetTextureScale(string propertyName) { return scales.TryGetValue(propertyName, out Vector2 v) ? v : new Vector2(1, 1); }
	}

	public class Texture : Object
	{
		int w, h;
		public virtual int width { get { return w; } set { w = value; } }
		public virtual int height { get { return h; } set { h = value; } }
	}

	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12 }

	/// <summary>Keeps its size and pixels (nothing is uploaded anywhere).</summary>
	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			base.width = width;
			base.height = height;
			this.format = format;
			pixels = new Color[Math.Max(0, width * height)];
		}

		public TextureFormat format { get; private set; }
		public override int width { get { return base.width; } set { Debug.LogError("Can't set width of a Texture2D; use Resize."); } }
		public override int height { get { return base.height; } set { Debug.LogError("Can't set height of a Texture2D; use Resize."); } }

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped to the edge here; Unity clamps or
			// repeats them according to the texture's wrap mode.
			x = Math.Clamp(x, 0, Math.Max(0, width - 1));
			y = Math.Clamp(y, 0, Math.Max(0, height - 1));
			return pixels.Length == 0 ? new Color(0, 0, 0, 0) : pixels[y * width + x];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
		}

		public Color[] GetPixels() { return GetPixels(0); }
		/// <summary>The pixels of a mip level (width >> level by height >> level, nearest sample).</summary>
		public Color[] GetPixels(int miplevel)
		{
			int mw = Math.Max(1, width >> miplevel), mh = Math.Max(1, height >> miplevel);
			if (miplevel == 0) return (Color[])pixels.Clone();
			var result = new Color[mw * mh];
			for (int y = 0; y < mh; y++)
				for (int x = 0; x < mw; x++)
					result[y * mw + x] = GetPixel(x << miplevel, y << miplevel);
			return result;
		}
		public void SetPixels(Color[] colors) { SetPixels(colors, 0); }
		public void SetPixels(Color[] colors, int miplevel)
		{
			int mw = Math.Max(1, width >> miplevel), mh = Math.Max(1, height >> miplevel);
			if (colors == null || colors.Length != mw * mh)
			{
				Debug.LogError("SetPixels called with invalid number of pixels in the array");
				return;
			}
			// A miplevel above 0 passes the size check and is then dropped without storing
			// anything, unlike Unity, which writes that mip level.
			if (miplevel == 0) pixels = (Color[])colors.Clone();
		}
		/// <summary>
		/// Apply does nothing here, so mip levels are never regenerated; GetPixels for a level
		/// above 0 samples the level-0 pixels directly instead.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}
}
