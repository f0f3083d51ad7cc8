// Stand-in of Unity's engine API (namespace UnityEngine) so the app's scripts run under .NET; not Unity.
// WWW (a real HTTP GET through System.Net.Http and the default proxy, made in the constructor and
// reported done from the next frame; https trusts the system's roots and Host.TrustedRoot),
// Caching, and AssetBundle: here a bundle file is JSON { "<asset name>": { <fields> } } and LoadAsset
// fills a new object the way Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		static HttpClient client;
		static IWebProxy clientProxy;
		static readonly object noProxy = new object();
		readonly int createdFrame = Host.frame;
		byte[] data = new byte[0];
		AssetBundle bundle;
		bool bundleTried;

		public WWW(string url)
		{
			this.url = url;
			// The request completes here and blocks the caller, while in Unity the constructor
			// returns at once and the download runs in the background.
			Download();
		}

		/// <summary>The shared client, made again if HttpClient.DefaultProxy was changed since.</summary>
		static HttpClient Client
		{
			get
			{
				IWebProxy proxy = HttpClient.DefaultProxy;
				if (client == null || !ReferenceEquals(proxy, clientProxy))
				{
					client = new HttpClient(new HttpClientHandler { ServerCertificateCustomValidationCallback = Trusted }) { Timeout = TimeSpan.FromSeconds(30) };
					clientProxy = proxy;
				}
				return client;
			}
		}

		/// <summary>A valid certificate for the host, from the system's roots or Host.TrustedRoot.</summary>
		static bool Trusted(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None) return true;
			if (errors != SslPolicyErrors.RemoteCertificateChainErrors || Host.TrustedRoot == null) return false;
			using (X509Chain own = new X509Chain())
			{
				own.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
				own.ChainPolicy.CustomTrustStore.Add(Host.TrustedRoot);
				own.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				return own.Build(certificate);
			}
		}

		void Download()
		{
			try
			{
				if (!Host.InternetReachable)
				{
					Uri u = new Uri(url);
					throw new HttpRequestException("Could not resolve host: " + u.Host);
				}
				using (HttpResponseMessage response = Client.GetAsync(url).GetAwaiter().GetResult())
				{
					data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
					string charset = response.Content.Headers.ContentType?.CharSet;
					Encoding encoding = Encoding.UTF8;
					if (!string.IsNullOrEmpty(charset)) { try { encoding = Encoding.GetEncoding(charset.Trim('"')); } catch (ArgumentException) { } }
					text = encoding.GetString(data);
					if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
					foreach (var h in response.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (var h in response.Content.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is InvalidOperationException)
			{
				error = e.Message;
				data = new byte[0];
				text = "";
			}
		}

		public string url { get; }
		public string text { get; private set; } = "";
		public byte[] bytes { get { return data; } }
		/// <summary>Null on success; "404 Not Found" and the like, or the connection failure's message.</summary>
		public string error { get; private set; }
		/// <summary>The request is made at once in the constructor, but, as in Unity, a WWW is never done in the
		/// frame it was created: it is done from the next frame on (deterministic, one frame of latency).</summary>
		public bool isDone { get { return Host.frame != createdFrame; } }
		/// <summary>
		/// Progress is only ever 0 or 1 here, while Unity reports fractional progress during the
		/// download.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public Dictionary<string, string> responseHeaders { get; } = new Dictionary<string, string>();

		/// <summary>The bundle in the downloaded bytes (the stand-in's JSON bundle), or null with an error logged.</summary>
		public AssetBundle assetBundle
		{
			get
			{
				if (!bundleTried && error == null)
				{
					bundleTried = true;
					bundle = AssetBundle.FromBytes(data, url);
					if (bundle == null) Debug.LogError("The AssetBundle '" + url + "' can't be loaded because it was not built with the right version or build target.");
				}
				return bundle;
			}
		}

		/// <summary>
		/// This does nothing in this stub, while Unity's Dispose aborts a request that is still
		/// running and frees its data.
		/// </summary>
		public void Dispose() { }

		/// <summary>Downloads once per url and version; later calls give the cached bytes (Caching.CleanCache forgets them).</summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return LoadFromCacheOrDownload(url, version, 0); }
		/// <summary>
		/// The crc is ignored here, while Unity checks a nonzero crc against the bundle and fails
		/// on a mismatch. This cache lives only in memory, while Unity keeps it on disk across
		/// runs.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version, uint crc)
		{
			string key = url + "#" + version;
			if (Caching.cache.TryGetValue(key, out byte[] cached)) return new WWW(url, cached);
			var w = new WWW(url);
			if (w.error == null) Caching.cache[key] = w.data;
			return w;
		}

		WWW(string url, byte[] cached)
		{
			this.url = url;
			data = cached;
			text = Encoding.UTF8.GetString(cached);
		}

		/// <summary>Unity's form escaping: space as '+', reserved and non-ASCII bytes as lower-case %xx.</summary>
		public static string EscapeURL(string s)
		{
			if (s == null) return null;
			const string forbidden = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
			var sb = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') sb.Append('+');
				else if (b < 32 || b > 126 || forbidden.IndexOf((char)b) >= 0) sb.Append('%').Append(b.ToString("x2"));
				else sb.Append((char)b);
			}
			return sb.ToString();
		}

		public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }
	}

	public static class Caching
	{
		internal static readonly Dictionary<string, byte[]> cache = new Dictionary<string, byte[]>();
		public static bool CleanCache() { cache.Clear(); return true; }
	}

	/// <summary>The stand-in's bundle: JSON { "asset name": { fields } }. mainAsset is null, as in Unity 5.</summary>
	public class AssetBundle : Object
	{
		readonly List<string> names = new List<string>();
		readonly Dictionary<string, JsonElement> assets = new Dictionary<string, JsonElement>();
		readonly List<Object> loaded = new List<Object>();

		public Object mainAsset { get { return null; } }

		internal static AssetBundle FromBytes(byte[] data, string source)
		{
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(data))
				{
					if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
					var b = new AssetBundle { name = source };
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						b.names.Add(p.Name);
						b.assets[p.Name] = p.Value.Clone();
					}
					return b;
				}
			}
			catch (JsonException) { return null; }
		}

		public string[] GetAllAssetNames() { return names.ToArray(); }
		public bool Contains(string name) { return Find(name) != null; }

		/// <summary>By full name, or by file name without folder and extension, ignoring case (as Unity finds assets).</summary>
		string Find(string name)
		{
			if (name == null) return null;
			if (assets.ContainsKey(name)) return name;
			foreach (string n in names)
				if (string.Equals(n, name, StringComparison.OrdinalIgnoreCase) || string.Equals(ShortName(n), name, StringComparison.OrdinalIgnoreCase))
					return n;
			return null;
		}

		static string ShortName(string path)
		{
			string n = path.Substring(path.LastIndexOf('/') + 1);
			int dot = n.LastIndexOf('.');
			return dot > 0 ? n.Substring(0, dot) : n;
		}

		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		/// <summary>
		/// With no type given, this loads the asset as a ScriptableObject, unlike Unity, which
		/// accepts any Object.
		/// </summary>
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(ScriptableObject)); }
		public Object LoadAsset(string name, Type type)
		{
			string key = Find(name);
			if (key == null || destroyed || type.IsAbstract) return null;
			Object asset;
			if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = ScriptableObject.CreateInstance(type);
			else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, System.Type.EmptyTypes, null) != null)
				asset = (Object)Activator.CreateInstance(type, true);
			else return null;
			asset.name = ShortName(key);
			UnitySerializer.Fill(asset, assets[key], 0);
			loaded.Add(asset);
			return asset;
		}
		public T Load<T>(string name) where T : Object { return LoadAsset<T>(name); }
		public Object Load(string name, Type type) { return LoadAsset(name, type); }

		/// <summary>Unload(true) also destroys the objects loaded from the bundle, as in Unity.</summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in loaded) DestroyImmediate(o, true);
			loaded.Clear();
			destroyed = true;
		}
	}

	/// <summary>Fills objects from JSON following Unity's serialization rules.</summary>
	static class UnitySerializer
	{
		const int MaxDepth = 10;

		/// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized],
		/// of a serializable type; base classes first.</summary>
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			var chain = new List<Type>();
			for (Type t = type; t != null && t != typeof(object) && t.Assembly != typeof(UnitySerializer).Assembly; t = t.BaseType) chain.Insert(0, t);
			foreach (Type t in chain)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(CompilerGeneratedAttribute))) continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
					if (IsSerializable(f.FieldType)) yield return f;
				}
		}

		static bool IsUnityStruct(Type t) { return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace == "UnityEngine" && t.Assembly == typeof(UnitySerializer).Assembly; }
		static bool IsCustom(Type t)
		{
			return (t.IsClass || (t.IsValueType && !t.IsPrimitive && !t.IsEnum)) && !t.IsAbstract && !t.IsGenericType
				&& t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t.Assembly != typeof(UnitySerializer).Assembly;
		}
		static Type ElementType(Type t)
		{
			if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}
		static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum || IsUnityStruct(t) || IsCustom(t)) return true;
			Type e = ElementType(t);
			return e != null && ElementType(e) == null && IsSerializable(e);
		}

		internal static void Fill(object target, JsonElement json, int depth)
		{
			foreach (FieldInfo f in Fields(target.GetType()))
			{
				object current = f.GetValue(target);
				if (json.ValueKind == JsonValueKind.Object && json.TryGetProperty(f.Name, out JsonElement value) && value.ValueKind != JsonValueKind.Null)
					f.SetValue(target, Read(f.FieldType, value, current, depth + 1));
				else if (current == null)
					f.SetValue(target, Missing(f.FieldType, depth + 1));
			}
		}

		/// <summary>What Unity gives a field that has no value: "", an empty array or list, a new instance.</summary>
		static object Missing(Type t, int depth)
		{
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (ElementType(t) != null) return Activator.CreateInstance(t);
			if (IsCustom(t) && depth <= MaxDepth)
			{
				object o = New(t);
				Fill(o, default, depth);
				return o;
			}
			return null;
		}

		static object New(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		static object Read(Type t, JsonElement v, object current, int depth)
		{
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool))
				return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0)
					|| (v.ValueKind == JsonValueKind.String && (v.GetString() == "1" || v.GetString().Equals("true", StringComparison.OrdinalIgnoreCase)));
			if (t.IsEnum)
			{
				if (v.ValueKind == JsonValueKind.String && !double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out _))
					return Enum.Parse(t, v.GetString(), true);
				return Enum.ToObject(t, Convert.ToInt64(Number(v)));
			}
			if (t.IsPrimitive) return Convert.ChangeType(t == typeof(char) ? (object)(long)Number(v) : Number(v), t, CultureInfo.InvariantCulture);
			if (IsUnityStruct(t)) return ReadStruct(t, v);
			Type e = ElementType(t);
			if (e != null)
			{
				var items = new List<object>();
				if (v.ValueKind == JsonValueKind.Array)
					foreach (JsonElement item in v.EnumerateArray())
						items.Add(item.ValueKind == JsonValueKind.Null ? (e.IsValueType ? Activator.CreateInstance(e) : Missing(e, depth)) : Read(e, item, null, depth));
				if (t.IsArray)
				{
					Array a = Array.CreateInstance(e, items.Count);
					for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
					return a;
				}
				var list = (IList)Activator.CreateInstance(t);
				foreach (object o in items) list.Add(o);
				return list;
			}
			if (depth > MaxDepth) return current;
			object obj = current ?? New(t);
			Fill(obj, v, depth);
			return obj;
		}

		static double Number(JsonElement v)
		{
			if (v.ValueKind == JsonValueKind.Number) return v.GetDouble();
			if (v.ValueKind == JsonValueKind.String) return double.Parse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture);
			if (v.ValueKind == JsonValueKind.True) return 1;
			return 0;
		}

		/// <summary>Vector2/3/4, Color, Rect, Quaternion...: their public fields or settable properties by name.</summary>
		static object ReadStruct(Type t, JsonElement v)
		{
			object s = Activator.CreateInstance(t);
			if (v.ValueKind != JsonValueKind.Object) return s;
			foreach (JsonProperty p in v.EnumerateObject())
			{
				FieldInfo f = t.GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
				PropertyInfo pi = f == null ? t.GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public) : null;
				Type mt = f?.FieldType ?? (pi != null && pi.CanWrite ? pi.PropertyType : null);
				if (mt == null || !mt.IsPrimitive) continue;
				object value = Convert.ChangeType(Number(p.Value), mt, CultureInfo.InvariantCulture);
				if (f != null) f.SetValue(s, value); else pi.SetValue(s, value);
			}
			return s;
		}
	}
}
