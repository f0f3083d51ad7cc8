// Stands in for MiniJSON (Calvin Rien's Json.cs for Unity): only Json.Deserialize, the one call the
// scripts make. The parsing is handed to System.Text.Json. Results as MiniJSON gives them: objects
// as Dictionary<string, object>, arrays as List<object>, strings, whole numbers as long, other
// numbers as double, bools and null; text that is not valid JSON gives null.
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			json = json.TrimStart('\uFEFF');
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
					return Convert(doc.RootElement);
			}
			catch (JsonException) { return null; }
		}

		static object Convert(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item));
					return list;
				case JsonValueKind.String: return e.GetString();
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					long l;
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True: return true;
				case JsonValueKind.False: return false;
				default: return null;
			}
		}
	}
}
