// Stand-in of the remote web services the scripts call: the Bus it! API (startup, launch and
// location reports, tweets), the agency bundle host, the TransLoc proxy, the NextBus public XML
// feed and the ads settings API. None of them can be reached here, so this small HTTP server on a
// loopback port answers for all of them from a folder of response files. Clients reach it as an
// HTTP proxy (HttpClient with a WebProxy sends "GET http://HOST/PATH?QUERY HTTP/1.1").
//
// Rule: http://HOST/PATH?QUERY gets the file DIR/HOST/PATH. Where that is a folder, it gets the
// file in it whose name "k=v&k=v" holds only pairs the query has (the most pairs wins; ties go to
// the first name in ordinal order); the file named "_" holds no pairs and is the fallback.
// Anything else is 404. Pairs are compared unescaped (%xx and '+' as in WWW.EscapeURL).
// A direct request http://127.0.0.1:PORT/HOST/PATH?QUERY is served the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

public class WebServer : IDisposable
{
	public const string NoPairsFile = "_";

	readonly string dir;
	readonly TcpListener listener;
	readonly List<string> requests = new List<string>();
	volatile bool disposed;

	public WebServer(string dir)
	{
		this.dir = Path.GetFullPath(dir);
		listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		Task.Run(AcceptLoop);
	}

	public int Port { get; private set; }

	public string ProxyUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

	/// <summary>The URLs asked for so far, oldest first (a copy; safe to read from any thread).</summary>
	public List<string> Requests { get { lock (requests) return new List<string>(requests); } }

	public void ClearRequests() { lock (requests) requests.Clear(); }

	public void Dispose()
	{
		if (disposed) return;
		disposed = true;
		listener.Stop();
	}

	async Task AcceptLoop()
	{
		while (!disposed)
		{
			TcpClient client;
			try { client = await listener.AcceptTcpClientAsync(); }
			catch (Exception) { if (disposed) return; continue; }
			_ = Task.Run(() => Handle(client));
		}
	}

	void Handle(TcpClient client)
	{
		using (client)
		{
			try
			{
				NetworkStream stream = client.GetStream();
				string requestLine = ReadLine(stream);
				if (string.IsNullOrEmpty(requestLine)) return;
				string hostHeader = null;
				long contentLength = 0;
				string line;
				while (!string.IsNullOrEmpty(line = ReadLine(stream)))
				{
					int colon = line.IndexOf(':');
					if (colon <= 0) continue;
					string name = line.Substring(0, colon).Trim();
					string value = line.Substring(colon + 1).Trim();
					if (name.Equals("Host", StringComparison.OrdinalIgnoreCase)) hostHeader = value;
					else if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase)) long.TryParse(value, out contentLength);
				}
				for (long i = 0; i < contentLength && stream.ReadByte() >= 0; i++) { } // a body is read and ignored

				string[] parts = requestLine.Split(' ');
				if (parts.Length < 2 || parts[0] == "CONNECT")
				{
					Reply(stream, "501 Not Implemented", Encoding.UTF8.GetBytes("Not Implemented"));
					return;
				}
				string url = parts[1];
				if (url.StartsWith("/")) url = DirectUrl(url, hostHeader);
				lock (requests) requests.Add(url);

				string file = FindFile(url);
				if (file == null) Reply(stream, "404 Not Found", Encoding.UTF8.GetBytes("Not Found"));
				else Reply(stream, "200 OK", File.ReadAllBytes(file));
			}
			catch (Exception) { } // the client went away
		}
	}

	/// <summary>An origin-form target: /HOST/PATH when the request was sent to this server itself, else Host + target.</summary>
	string DirectUrl(string target, string hostHeader)
	{
		string host = hostHeader ?? "";
		bool self = host == "127.0.0.1:" + Port || host == "localhost:" + Port || host == "";
		return self ? "http:/" + target : "http://" + host + target;
	}

	string FindFile(string url)
	{
		Uri uri;
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != "http") return null;
		List<string> segments = new List<string> { dir, uri.Host };
		foreach (string s in uri.AbsolutePath.Split('/'))
		{
			string seg = Uri.UnescapeDataString(s);
			if (seg == "" || seg == ".") continue;
			if (seg == ".." || seg.Contains('/') || seg.Contains('\\')) return null;
			segments.Add(seg);
		}
		string path = Path.Combine(segments.ToArray());
		if (File.Exists(path)) return path;
		if (!Directory.Exists(path)) return null;

		HashSet<string> query = Pairs(uri.Query.TrimStart('?'));
		string best = null;
		int bestCount = -1;
		foreach (string file in Directory.GetFiles(path).OrderBy(f => Path.GetFileName(f), StringComparer.Ordinal))
		{
			string name = Path.GetFileName(file);
			HashSet<string> pairs = name == NoPairsFile ? new HashSet<string>() : Pairs(name);
			if (name != NoPairsFile && pairs.Count == 0) continue;
			if (!pairs.IsSubsetOf(query)) continue;
			if (pairs.Count > bestCount) { best = file; bestCount = pairs.Count; }
		}
		return best;
	}

	static HashSet<string> Pairs(string text)
	{
		HashSet<string> pairs = new HashSet<string>(StringComparer.Ordinal);
		foreach (string pair in text.Split('&'))
		{
			if (pair == "") continue;
			int eq = pair.IndexOf('=');
			string key = eq < 0 ? pair : pair.Substring(0, eq);
			string value = eq < 0 ? "" : pair.Substring(eq + 1);
			pairs.Add(Unescape(key) + "=" + Unescape(value));
		}
		return pairs;
	}

	static string Unescape(string s) { return Uri.UnescapeDataString(s.Replace('+', ' ')); }

	static string ReadLine(Stream stream)
	{
		StringBuilder sb = new StringBuilder();
		int b;
		while ((b = stream.ReadByte()) >= 0)
		{
			if (b == '\n') break;
			if (b != '\r') sb.Append((char)b);
			if (sb.Length > 65536) break;
		}
		return b < 0 && sb.Length == 0 ? null : sb.ToString();
	}

	static void Reply(Stream stream, string status, byte[] body)
	{
		byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
		stream.Write(head, 0, head.Length);
		stream.Write(body, 0, body.Length);
		stream.Flush();
	}
}
