// Stand-in for the game's server. It has no game logic: it answers stored files.
//
// POST .../end_point.php with a form: the field `p` (Rijndael-256, as Model.EncryptRJ256) names the end point,
// and the reply is the file <data>/<end point>.json (an empty body when there is none).
// GET /lm/unity3d_android2/<anything> answers <data>/master_data.json; any other GET answers a blank
// (a 1x1 PNG for map images, an empty body otherwise).
// It listens on 127.0.0.1 only and keeps a record of the requests it received.

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
	// One request as the server received it.
	public class Request
	{
		public string Method;	// "POST", "GET", ...
		public string Path;		// the URL path, without the query
		public string Query;	// the URL query, unescaped, without '?' ("" when there is none)
		public string EndPoint;	// the decrypted `p` of a POST; null for a GET or when `p` is missing
		// Every form field: decrypted where it decrypts; the plain ones (os, version) as they are.
		public Dictionary<string, string> Fields = new Dictionary<string, string>();

		public override string ToString()
		{
			return EndPoint != null ? Method + " " + EndPoint : Method + " " + Path;
		}
	}

	public class Server : IDisposable
	{
		// The protocol's encoding: the placeholder key and IV of Model.EncryptRJ256.
		const string Key = "PLACEHOLDER_KEY_0000000000000000";
		const string IV = "PLACEHOLDER_IV_00000000000000000";

		static readonly byte[] BlankPng = Convert.FromBase64String(
			"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGNgAAIAAAUAAXpeqz8AAAAASUVORK5CYII=");

		// The folder of reply files; may be changed while the server runs.
		public string DataFolder { get; set; }

		// Where a line per request goes (null: nowhere).
		public TextWriter Log { get; set; }

		// The port in use while running, else 0.
		public int Port { get; private set; }

		readonly List<Request> requests = new List<Request>();
		readonly List<TcpClient> clients = new List<TcpClient>();
		readonly object handleLock = new object();
		TcpListener listener;
		Thread acceptThread;
		volatile bool stopping;

		public Server(string dataFolder)
		{
			DataFolder = dataFolder;
		}

		// A copy of the record of requests received so far, oldest first.
		public List<Request> Requests
		{
			get { lock (requests) return new List<Request>(requests); }
		}

		public void ClearRequests()
		{
			lock (requests) requests.Clear();
		}

		// Listens on 127.0.0.1:port (0 picks a free port) and returns the port in use.
		public int Start(int port)
		{
			if (listener != null)
				throw new InvalidOperationException("already started");
			stopping = false;
			listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			acceptThread = new Thread(AcceptLoop) { IsBackground = true, Name = "GameServer" };
			acceptThread.Start();
			return Port;
		}

		// Closes the port and every open connection.
		public void Stop()
		{
			if (listener == null)
				return;
			stopping = true;
			listener.Stop();
			lock (clients)
			{
				foreach (TcpClient client in clients)
					client.Close();
				clients.Clear();
			}
			acceptThread.Join(5000);
			listener = null;
			acceptThread = null;
			Port = 0;
		}

		public void Dispose()
		{
			Stop();
		}

		void AcceptLoop()
		{
			TcpListener own = listener;
			while (!stopping)
			{
				TcpClient client;
				try
				{
					client = own.AcceptTcpClient();
				}
				catch (Exception e)
				{
					if (stopping)
						return;
					WriteLog("accept failed: " + e.Message);
					Thread.Sleep(10);
					continue;
				}
				lock (clients)
				{
					if (stopping)
					{
						client.Close();
						return;
					}
					clients.Add(client);
				}
				new Thread(() => Serve(client)) { IsBackground = true, Name = "GameServer connection" }.Start();
			}
		}

		// One request per connection: the reply says "Connection: close", then the server waits for the client
		// to close first, so that no TIME_WAIT of the server's side holds the port after Stop.
		void Serve(TcpClient client)
		{
			try
			{
				client.NoDelay = true;
				NetworkStream network = client.GetStream();
				network.ReadTimeout = 30000;
				var input = new BufferedStream(network);
				if (ServeOne(input, network))
				{
					network.ReadTimeout = 10000;
					var rest = new byte[512];
					while (input.Read(rest, 0, rest.Length) > 0)
					{
					}
				}
			}
			catch (Exception e)
			{
				if (!stopping && !(e is IOException))
					WriteLog("connection failed: " + e);
			}
			finally
			{
				lock (clients)
					clients.Remove(client);
				client.Close();
			}
		}

		// Reads one request from input and writes the reply to output; false when there was no request.
		bool ServeOne(Stream input, Stream output)
		{
			string requestLine = ReadLine(input);
			if (string.IsNullOrEmpty(requestLine))
				return false;
			var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			string line;
			while (!string.IsNullOrEmpty(line = ReadLine(input)))
			{
				int colon = line.IndexOf(':');
				if (colon > 0)
					headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
			}
			string[] parts = requestLine.Split(' ');
			if (parts.Length < 2)
			{
				WriteReply(output, 400, "text/plain", new byte[0]);
				return true;
			}

			string value;
			if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
				WriteBytes(output, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
			byte[] body = ReadBody(input, headers);

			var request = new Request();
			request.Method = parts[0].ToUpperInvariant();
			string target = parts[1];
			int query = target.IndexOf('?');
			string path = query >= 0 ? target.Substring(0, query) : target;
			if (path.StartsWith("http://") || path.StartsWith("https://"))
				path = new Uri(path).AbsolutePath;
			request.Path = Uri.UnescapeDataString(path);
			request.Query = query >= 0 ? Uri.UnescapeDataString(target.Substring(query + 1)) : "";

			string contentType;
			headers.TryGetValue("Content-Type", out contentType);
			byte[] reply;
			string replyType;
			string note;
			lock (handleLock)
			{
				Answer(request, contentType ?? "", body, out reply, out replyType, out note);
				lock (requests)
					requests.Add(request);
				WriteLog(request + " -> " + note);
			}
			WriteReply(output, 200, replyType, reply);
			return true;
		}

		// The whole of the server's work: which stored file answers the request.
		void Answer(Request request, string contentType, byte[] body, out byte[] reply, out string replyType, out string note)
		{
			string data = DataFolder;
			replyType = "text/plain; charset=utf-8";
			if (request.Method == "POST")
			{
				foreach (KeyValuePair<string, string> field in ParseForm(contentType, body))
					request.Fields[field.Key] = field.Key == "os" || field.Key == "version" ? field.Value : TryDecrypt(field.Value);
				string endPoint;
				if (request.Path.EndsWith("end_point.php") && request.Fields.TryGetValue("p", out endPoint))
				{
					request.EndPoint = endPoint;
					reply = ReadReplyFile(data, endPoint, out note);
					if (reply.Length > 0)
						replyType = "application/json; charset=utf-8";
					return;
				}
				reply = new byte[0];
				note = "no end point (empty reply)";
				return;
			}
			if (request.Path.StartsWith("/lm/unity3d_android2/"))
			{
				reply = ReadReplyFile(data, "master_data", out note);
				replyType = "application/json; charset=utf-8";
				return;
			}
			string lower = request.Path.ToLowerInvariant();
			if (lower.Contains("staticmap") || lower.Contains("streetview") || lower.EndsWith(".png") || lower.EndsWith(".jpg") || lower.EndsWith(".jpeg"))
			{
				reply = BlankPng;
				replyType = "image/png";
				note = "blank image";
				return;
			}
			reply = new byte[0];
			note = "blank page";
		}

		// The file <data>/<name>.json as UTF-8 without a byte order mark, or nothing.
		static byte[] ReadReplyFile(string data, string name, out string note)
		{
			foreach (char c in name)
			{
				if (!char.IsLetterOrDigit(c) && c != '_' && c != '-')
				{
					note = "not a file name (empty reply)";
					return new byte[0];
				}
			}
			string file = Path.Combine(data ?? "", name + ".json");
			if (name.Length == 0 || !File.Exists(file))
			{
				note = "no file " + name + ".json (empty reply)";
				return new byte[0];
			}
			byte[] bytes = new UTF8Encoding(false).GetBytes(File.ReadAllText(file, Encoding.UTF8));
			note = name + ".json (" + bytes.Length + " bytes)";
			return bytes;
		}

		// The protocol's decryption (the inverse of Model.EncryptRJ256); the value itself when it does not decrypt.
		public static string TryDecrypt(string value)
		{
			try
			{
				byte[] encrypted = Convert.FromBase64String(value.Replace(' ', '+'));
				using (var rj = NewRijndael())
				using (ICryptoTransform decryptor = rj.CreateDecryptor())
				{
					byte[] plain = decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length);
					return new UTF8Encoding(false, true).GetString(plain);
				}
			}
			catch (Exception)
			{
				return value;
			}
		}

		// The protocol's encryption, as Model.EncryptRJ256 (for clients and tests).
		public static string Encrypt(string text)
		{
			using (var rj = NewRijndael())
			using (ICryptoTransform encryptor = rj.CreateEncryptor())
			{
				byte[] plain = Encoding.UTF8.GetBytes(text);
				return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
			}
		}

		static RijndaelManaged NewRijndael()
		{
			var rj = new RijndaelManaged();
			rj.Padding = PaddingMode.PKCS7;
			rj.Mode = CipherMode.CBC;
			rj.KeySize = 256;
			rj.BlockSize = 256;
			rj.Key = Encoding.UTF8.GetBytes(Key);
			rj.IV = Encoding.UTF8.GetBytes(IV);
			return rj;
		}

		// Fields of an application/x-www-form-urlencoded or multipart/form-data body, in order.
		static List<KeyValuePair<string, string>> ParseForm(string contentType, byte[] body)
		{
			var fields = new List<KeyValuePair<string, string>>();
			string text = Encoding.UTF8.GetString(body);
			int boundaryAt = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
			if (contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && boundaryAt >= 0)
			{
				string boundary = "--" + contentType.Substring(boundaryAt + 9).Split(';')[0].Trim().Trim('"');
				foreach (string part in text.Split(new[] { boundary }, StringSplitOptions.None))
				{
					int headEnd = part.IndexOf("\r\n\r\n");
					Match name = headEnd < 0 ? Match.Empty : Regex.Match(part.Substring(0, headEnd), "[;\\s]name=(?:\"([^\"]*)\"|([^;\\r\\n]*))");
					if (!name.Success)
						continue;
					string value = part.Substring(headEnd + 4);
					if (value.EndsWith("\r\n"))
						value = value.Substring(0, value.Length - 2);
					fields.Add(new KeyValuePair<string, string>(name.Groups[1].Success ? name.Groups[1].Value : name.Groups[2].Value.Trim(), value));
				}
				return fields;
			}
			foreach (string pair in text.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int equals = pair.IndexOf('=');
				string name = equals >= 0 ? pair.Substring(0, equals) : pair;
				string value = equals >= 0 ? pair.Substring(equals + 1) : "";
				fields.Add(new KeyValuePair<string, string>(UrlDecode(name), UrlDecode(value)));
			}
			return fields;
		}

		static string UrlDecode(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		static byte[] ReadBody(Stream input, Dictionary<string, string> headers)
		{
			string value;
			if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				var body = new MemoryStream();
				while (true)
				{
					string sizeLine = ReadLine(input) ?? "0";
					int size = Convert.ToInt32(sizeLine.Split(';')[0].Trim(), 16);
					if (size == 0)
					{
						while (!string.IsNullOrEmpty(ReadLine(input)))
						{
						}
						return body.ToArray();
					}
					byte[] chunk = ReadExactly(input, size);
					body.Write(chunk, 0, chunk.Length);
					ReadLine(input);
				}
			}
			if (headers.TryGetValue("Content-Length", out value))
				return ReadExactly(input, int.Parse(value));
			return new byte[0];
		}

		static byte[] ReadExactly(Stream input, int count)
		{
			var bytes = new byte[count];
			int done = 0;
			while (done < count)
			{
				int n = input.Read(bytes, done, count - done);
				if (n <= 0)
					throw new IOException("connection closed in the body");
				done += n;
			}
			return bytes;
		}

		// A header line without its line end; null at the end of the stream.
		static string ReadLine(Stream input)
		{
			var line = new StringBuilder();
			while (true)
			{
				int b = input.ReadByte();
				if (b < 0)
					return line.Length > 0 ? line.ToString() : null;
				if (b == '\n')
					return line.ToString().TrimEnd('\r');
				line.Append((char)b);
			}
		}

		static void WriteReply(Stream output, int status, string contentType, byte[] body)
		{
			string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Bad Request") + "\r\n"
				+ "Content-Type: " + contentType + "\r\n"
				+ "Content-Length: " + body.Length + "\r\n"
				+ "Connection: close\r\n\r\n";
			var reply = new MemoryStream();
			byte[] headBytes = Encoding.ASCII.GetBytes(head);
			reply.Write(headBytes, 0, headBytes.Length);
			reply.Write(body, 0, body.Length);
			WriteBytes(output, reply.ToArray());
		}

		static void WriteBytes(Stream output, byte[] bytes)
		{
			output.Write(bytes, 0, bytes.Length);
			output.Flush();
		}

		void WriteLog(string line)
		{
			TextWriter log = Log;
			if (log == null)
				return;
			lock (log)
				log.WriteLine(line);
		}
	}
}
