// Stand-in of the remote web services the scripts call: the Bus it! API (startup, launch and
// location reports, tweets), the agency bundle host, the TransLoc proxy, the NextBus public XML
// feed and the ads settings API. None of them can be reached here, so this small HTTP server on a
// loopback port answers for all of them from a folder of response files. Clients reach it as an
// HTTP proxy (HttpClient with a WebProxy sends "GET http://HOST/PATH?QUERY HTTP/1.1"; for https it
// sends "CONNECT HOST:443", and the server answers the tunnel with TLS, with a certificate for HOST
// signed by its own root, RootCertificate, which a client must trust as the device trusts its roots).
//
// Rule: http://HOST/PATH?QUERY (or https) gets the file DIR/HOST/PATH. Where that is a folder, it gets the
// file in it whose name "k=v&k=v" holds only pairs the query has (the most pairs wins; ties go to
// the first name in ordinal order); the file named "_" holds no pairs and is the fallback.
// Anything else is 404. Pairs are compared unescaped (%xx and '+' as in WWW.EscapeURL).
// A direct request http://127.0.0.1:PORT/HOST/PATH?QUERY is served the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

public class WebServer : IDisposable
{
	public const string NoPairsFile = "_";

	readonly string dir;
	readonly TcpListener listener;
	readonly List<string> requests = new List<string>();
	readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>();
	volatile bool disposed;

	public WebServer(string dir)
	{
		this.dir = Path.GetFullPath(dir);
		listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		Port = ((IPEndPoint)listener.LocalEndpoint).Port;
		using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
		{
			CertificateRequest request = new CertificateRequest("CN=Bus it! web stand-in root", key, HashAlgorithmName.SHA256);
			request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
			request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
			RootCertificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
		}
		Task.Run(AcceptLoop);
	}

	public int Port { get; private set; }

	/// <summary>The root that signs the certificates of the https hosts this server answers for.</summary>
	public X509Certificate2 RootCertificate { get; private set; }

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
			try { Serve(client.GetStream(), null); }
			catch (Exception) { } // the client went away
		}
	}

	/// <summary>Answers one request; tlsHost is the host of the CONNECT tunnel it came through, if any.</summary>
	void Serve(Stream stream, string tlsHost)
	{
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
		if (parts.Length >= 2 && parts[0] == "CONNECT" && tlsHost == null)
		{
			string host = parts[1].Split(':')[0];
			byte[] established = Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n");
			stream.Write(established, 0, established.Length);
			using (SslStream tls = new SslStream(stream))
			{
				tls.AuthenticateAsServer(CertificateFor(host));
				Serve(tls, host);
			}
			return;
		}
		if (parts.Length < 2 || parts[0] == "CONNECT")
		{
			Reply(stream, "501 Not Implemented", Encoding.UTF8.GetBytes("Not Implemented"));
			return;
		}
		string url = parts[1];
		if (tlsHost != null) url = "https://" + tlsHost + url;
		else if (url.StartsWith("/")) url = DirectUrl(url, hostHeader);
		lock (requests) requests.Add(url);

		string file = FindFile(url);
		if (file == null) Reply(stream, "404 Not Found", Encoding.UTF8.GetBytes("Not Found"));
		else Reply(stream, "200 OK", File.ReadAllBytes(file));
	}

	/// <summary>A certificate for the host, signed by RootCertificate, made once.</summary>
	X509Certificate2 CertificateFor(string host)
	{
		lock (certificates)
		{
			X509Certificate2 certificate;
			if (certificates.TryGetValue(host, out certificate)) return certificate;
			using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
			{
				CertificateRequest request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
				SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
				names.AddDnsName(host);
				request.CertificateExtensions.Add(names.Build());
				byte[] serial = Guid.NewGuid().ToByteArray();
				using (X509Certificate2 issued = request.Create(RootCertificate, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddMonths(6), serial))
					certificate = issued.CopyWithPrivateKey(key);
			}
			return certificates[host] = certificate;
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
		if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.Scheme != "http" && uri.Scheme != "https") return null;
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
